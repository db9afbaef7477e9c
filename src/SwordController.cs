/*
 * Kills any Destructible-tagged object the sword's trigger touches and plays a hit sound chosen by
 * the saved "SelectedSword" value, where 3 and 2 pick their own sounds. It also clears the
 * afterimage trail on disable.
 */
using UnityEngine;

public class SwordController : MonoBehaviour
{
	public AudioClip SwordHitSound, SmashHitSound, WoodHitSound;
    private GhostSprites _ghostSprites;
    private AudioSource _audioSource;
	private bool _flail;
	private bool _wood;

    void Awake()
    {
    	_ghostSprites = GetComponent<GhostSprites>();
    	_audioSource = GetComponent<AudioSource>();
    	_flail = false;
    	_wood = false;

    	// Reads the saved choice once on Awake, so a change takes effect only for a newly created
    	// sword.
    	int skin = PlayerPrefs.GetInt("SelectedSword", 0);

    	if(skin.Equals(3))
    		_flail = true;
    	else if(skin.Equals(2))
    		_wood = true;
    }

    void Update()
    {    
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.tag == "Destructible")
        {
        	// Assumes every Destructible object carries an EnemyController.
        	collider.GetComponent<EnemyController>().Die();

        	if(_flail)
				_audioSource.PlayOneShot(SmashHitSound, 0.5f);
			else if(_wood)
				_audioSource.PlayOneShot(WoodHitSound, 0.9f);
			else
				_audioSource.PlayOneShot(SwordHitSound, 0.5f);
        }
    }

    void OnDisable() {
    	_ghostSprites.ClearTrail ();
    }
}
