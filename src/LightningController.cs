/*
 * A hazard that rises after the player. It appears once the target climbs past OffsetToShow above
 * it, starts moving up once the target passes OffsetToActivate, and hides again when the player
 * dies or goes inactive.
 */
using UnityEngine;

public class LightningController : MonoBehaviour 
{
	// parametros 
	public float Speed;
	public float Speed2;
	public float Speed3;
	public float ShiftSpeedTime1;
	public float ShiftSpeedTime2;
	public GameObject Target;
	public float OffsetToActivate;
	public float OffsetToShow;
	
	// resto
	private bool _active;	
	private SpriteRenderer _sprite;
	private BoxCollider2D _collider;	
	private NinjaController _player;
	private AudioSource _audioSource;	
	private ClockManager clockChangeSpeed1;
	private ClockManager clockChangeSpeed2;
	
	void Awake()
	{	
		_active = false;
		
		_sprite = GetComponent<SpriteRenderer>();
		_sprite.enabled = false; 
				
		_collider = GetComponent<BoxCollider2D>();
		_collider.enabled = false;  
		
		_player = Target.GetComponent<NinjaController>();		
		
		_audioSource = GetComponent<AudioSource>();
	}
		
	// Update is called once per frame
	void Update () 
	{		
		if (!_active)
		{
			if (Target.transform.position.y >  transform.position.y + OffsetToShow && !_collider.enabled) 
			{
					_sprite.enabled = true;
					_collider.enabled = true;
				
					_audioSource.Play();
			}
			
			if (Target.transform.position.y > transform.position.y + OffsetToActivate)
			{
				_active = true;
				
				clockChangeSpeed1 = new ClockManager(ShiftSpeedTime1);
				clockChangeSpeed2 = new ClockManager(ShiftSpeedTime2);
			}
		}
		else
		{
			float s = Speed;
			
			// Speed2 applies after the first clock expires and Speed3 after the second. The second
			// check comes last, so it wins when both clocks have expired.
			if (clockChangeSpeed1.Expired())
				s = Speed2;
			
			if (clockChangeSpeed2.Expired())
				s = Speed3;
			
			transform.position = new Vector3(transform.position.x, transform.position.y + (s * Time.deltaTime), transform.position.z);
		}
		
		// The && binds before the ||, so the lightning is hidden when its collider is on and the
		// player is dead, or whenever the player is inactive.
		if (_collider.enabled && _player.GetState().Equals(NinjaController.stateEnum.DEAD) ||  _player.GetState().Equals(NinjaController.stateEnum.INACTIVE))
		{
			_collider.enabled = false;
			_sprite.enabled = false;
			_audioSource.Stop();
		} 
	}
}
