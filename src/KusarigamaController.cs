/*
 * A hazard that turns each frame to keep facing away from the player and kills the player on
 * trigger contact. Disable makes it harmless by turning off its collider.
 */
using UnityEngine;

public class KusarigamaController : MonoBehaviour
{
	private GameObject _player;
	private Collider2D _collider;
	
	void Awake()
	{
		_player = GameObject.FindGameObjectWithTag("Player");
		_collider = GetComponent<Collider2D>();
	}
	
	// Update is called once per frame
	void Update ()
	{				
		if (_player != null)
		{						
			// Subtracting 180 degrees points the object's local negative x axis at the player.
			var angle = Mathf.Atan2(_player.transform.position.y - transform.position.y, _player.transform.position.x - transform.position.x) * Mathf.Rad2Deg - 180;
		
			transform.rotation = Quaternion.Euler (new Vector3 (0, 0, angle));					
		}
	}
	
	void OnTriggerEnter2D(Collider2D collider)
	{
		if (collider.gameObject.tag == "Player") 
		{					
			collider.GetComponent<NinjaController>().Die();
		}	 
	}
	
	public void Disable()
	{		
		_collider.enabled = false;
	}
}
