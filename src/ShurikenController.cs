/*
 * Drives one pooled shuriken from launch until it returns to the pool. OnBorrow arms it from a
 * parameter table with position, direction and owner, and Update spins and moves it until it
 * leaves the camera's extended view. OnTriggerEnter2D then picks an outcome by what it hits. It
 * can kill the player or an enemy, stick in a wall on a child anchor, bounce off metal and fall,
 * or be deflected by a weapon. Pending 2-second fades and delayed releases go through
 * TimerToDisable and DisableTail. OnBorrow must reset the physics and fade state those outcomes
 * leave behind.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ShurikenController : PoolableMonoBehaviour
{
	public AudioClip ShurikenHitSound, MetalHit;
	public GameObject Tail, Torch;
	/// <summary>
	/// Spin in degrees per second, applied around Z while flying.
	/// </summary>
	private const float _rotationSpeed = 500;
	/// <summary>
	/// World units per second along Direction, which OnBorrow and the weapon deflection keep
	/// normalized.
	/// </summary>
	private const float _speed = 10f;
	private bool _flying;
	/// <summary>
	/// Grace period after OnBorrow during which walls, ground and similar layers are ignored, so a
	/// throw starting inside or against a wall is not stuck at once.
	/// </summary>
	private const float _minimunTimeToCollideWithWalls = 0.1f;
	private float _birthTime;
	/// <summary>
	/// True while the shuriken can kill the player; a weapon deflection sets it to false so it
	/// counts as the player's.
	/// </summary>
	private bool _enemyProjectile;
	[HideInInspector]
	public Vector2 Direction;
	private GhostSprites _ghostSprites;
	private Collider2D _collider;
	private Rigidbody2D _rigidBody;
	private SpriteRenderer _renderer;
	private Vector3 _originalScale;
	private AudioSource _audioSource;
	/// <summary>
	/// Set by CoroutineDisableTail so the check at the end of OnTriggerEnter2D starts only one tail
	/// coroutine.
	/// </summary>
	private bool disablingTail;

    void Awake()
    {
    	_ghostSprites = GetComponent<GhostSprites>();
    	_collider = GetComponent<Collider2D>();
    	_rigidBody = GetComponent<Rigidbody2D>();
    	_renderer = GetComponent<SpriteRenderer>();
    	_originalScale = transform.localScale;
        _audioSource = GetComponent<AudioSource>();
        disablingTail = false;
        // Only objects whose name contains "Player" get the skin; when the skin reports no special
        // effects, the Tail and Torch children are hidden.
        if(gameObject.name.Contains("Player"))
        {
            bool specialEffects;
            GameManager.Instance.LoadSkin(gameObject, "ShurikenPlayer", out specialEffects);
            if(!specialEffects){
				if(Tail!=null)
	            	Tail.SetActive(false);
	            if(Torch!=null)
	            	Torch.SetActive(false);
            }
        }
    }

    void Start()
    {
    }

    void Update()
    {    
    	// Movement stops once _flying is cleared, for example when stuck, falling or deflected
    	// while stuck.
    	if(!Direction.Equals(Vector2.zero) && _flying)
    	{
    		transform.Rotate (new Vector3(0, 0, _rotationSpeed*Time.deltaTime));
    		Vector3 tempDir = new Vector3(Direction.x, Direction.y, 0);
    		transform.position += tempDir * _speed * Time.deltaTime;
    	}
    	
    	// Viewport coordinates run 0 to 1 across the screen. The shuriken is released past 1.5 or
    	// -0.5 horizontally, above 1.1 or below -2 vertically, so x = 1.6 releases it but y = -1.5
    	// does not.
    	Vector3 position = Camera.main.WorldToViewportPoint (transform.position);
    	if (_flying)
    	{
	    	if (position.x > 1.5f ||
		    	position.x < -0.5f ||
		    	position.y > 1.1f ||
		    	position.y < -2f)
				PoolManager.Instance.Release(gameObject.name, gameObject, false);
    	}
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
    	// Skips triggers that arrive after the object has been released and deactivated.
    	if (!gameObject.activeSelf)
    		return;

    	// Enemy shurikens react only to the Player tag in this chain, but the obstacle and wall
    	// checks below are a separate if and still apply to them.
    	if (_enemyProjectile)
    	{
    		if (collider.gameObject.tag == "Player")
    		{
    			_audioSource.PlayOneShot(ShurikenHitSound, 0.3f);
                collider.gameObject.GetComponent<NinjaController>().Die();
                PoolManager.Instance.Release(gameObject.name, gameObject, false);
    		}
    	}
    	else if (collider.gameObject.tag == "Destructible")
        {
        	//Destruir shuriken si choca un enemigo
        	if(_flying)
        	{
				// Pushes the shuriken a quarter unit further along its path before the copy is
				// made, so the copy sits deeper in the enemy.
				Vector3 tempDir = new Vector3(Direction.x, Direction.y, 0);
	    		transform.position += tempDir * 0.25f;
	            _collider.enabled = false;
	            _flying = false;
	            
	            // The copy is not taken from the pool; it stays parented to the enemy while this
	            // pooled instance goes back. It is made after the collider is disabled, so it does
	            // not trigger again.
	            GameObject shuriken = Instantiate(this.gameObject) as GameObject;
				shuriken.transform.SetParent(collider.gameObject.transform);
				shuriken.GetComponent<ShurikenController>().CoroutineDisableTail();
				shuriken.GetComponent<AudioSource>().PlayOneShot(ShurikenHitSound, 0.3f);
				PoolManager.Instance.Release(gameObject.name, gameObject, false);
			}

			//Destruir enemigo
        	collider.gameObject.GetComponent<EnemyController>().Die();
        }
        // Metal obstacles knock a flying shuriken loose: gravity and dynamic physics take over, it
        // spins and is flung up, and it fades out before release after 2 seconds.
        if (collider.gameObject.layer.Equals(LayerMask.NameToLayer("Obstacle")))
        {
        	if(_flying){
				_audioSource.PlayOneShot(MetalHit, 0.2f);
            	_flying = false;
        		_rigidBody.gravityScale = 1f;
	        	_rigidBody.isKinematic = false;
	        	_collider.enabled = false;
	        	_rigidBody.AddTorque(20f, ForceMode2D.Impulse);
				// Horizontal impulse opposes the travel direction (-sign of Direction.x; a vertical
				// throw counts as travelling right).
				_rigidBody.AddForce(new Vector2 (-Mathf.Sign(Direction.x) * Random.Range(1f, 2f), Random.Range(3f, 6f)), ForceMode2D.Impulse);
				_renderer.DOFade(0,2);
	        	if(gameObject.activeSelf)
	        	{
					StartCoroutine(TimerToDisable(2));
				}
			}
        }
        else if ((Time.time - _birthTime > _minimunTimeToCollideWithWalls) &&
        	(collider.gameObject.layer.Equals(LayerMask.NameToLayer("Wall")) ||
        	collider.gameObject.layer.Equals(LayerMask.NameToLayer("SpecialWall")) ||
        	collider.gameObject.layer.Equals(LayerMask.NameToLayer("Ground")) ||
        	collider.gameObject.layer.Equals(LayerMask.NameToLayer("NeutralObstacle")) ||
        	collider.gameObject.layer.Equals(LayerMask.NameToLayer("WallTop"))))
        {
        	// Same quarter-unit push as for enemies, so the blade looks embedded in the surface.
        	Vector3 tempDir = new Vector3(Direction.x, Direction.y, 0);
            transform.position += tempDir * 0.25f;
	        
	        //Parentear al pincho padre
	        GameObject auxObject = new GameObject("AuxObject");
	        auxObject.transform.SetParent(collider.transform);
	        // The anchor's scale is the inverse of the hit object's own scale. A wall scaled (2,
	        // 4) gives an anchor of (0.5, 0.25), so the shuriken keeps _originalScale as seen in
	        // the world.
	        auxObject.transform.localScale = new Vector3(1f/collider.transform.localScale.x, 1f/collider.transform.localScale.y, 1);
	        auxObject.transform.position = transform.position;
	        auxObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
	        transform.SetParent(auxObject.transform);
	        transform.localScale = _originalScale;
	        transform.localPosition = Vector2.zero;
	        _flying = false;
	        
	        if(gameObject.activeSelf){
				StartCoroutine(TimerToDisable(1));
	        }

	        if(collider.gameObject.layer.Equals(LayerMask.NameToLayer("Wall")) || 
	        	collider.gameObject.layer.Equals(LayerMask.NameToLayer("SpecialWall")))
	        {
	        	Hashtable paramenters = new Hashtable();
	        	// The spark effect is turned 270 degrees around Y when the wall is to the right of
	        	// the shuriken and 90 otherwise. Z = -0.5 puts it in front of the wall.
	        	if(collider.transform.position.x > transform.position.x)
	        	{
	        		paramenters.Add("position", new Vector3(transform.position.x, transform.position.y, -.5f));
	        		paramenters.Add("rotation", Quaternion.Euler(new Vector3(0, 270, 0)));
	        	}
	        	else
	        	{
	        		paramenters.Add("position", new Vector3(transform.position.x, transform.position.y, -.5f));
	        		paramenters.Add("rotation", Quaternion.Euler(new Vector3(0, 90, 0)));
	        	}
	        	PoolManager.Instance.Borrow("WallHitParticles", paramenters);
	        }

	        _audioSource.PlayOneShot(ShurikenHitSound, 0.3f);
        }
        else if (collider.gameObject.tag == "Weapon")
        {
        	if(_enemyProjectile && _flying)
        	{
        		_audioSource.PlayOneShot(MetalHit, 0.2f);
        		// The reflected direction gets one axis scaled by 0.6 to 1 and the other by 1 to
        		// 1.4, then is renormalized. For example (0.6, 0.8) becomes (-0.6, -0.8), then
        		// (-0.48, -0.96) with factors 0.8 and 1.2, then about (-0.447, -0.894).
        		Direction = -Direction;
				if(Random.Range(0,2)==0)
					Direction = new Vector2(Direction.x * Random.Range(.6f, 1f), Direction.y * Random.Range(1f, 1.4f));
				else
					Direction = new Vector2(Direction.x * Random.Range(1f, 1.4f), Direction.y * Random.Range(.6f, 1f));
				Direction = Direction.normalized;
				_enemyProjectile = false;
			}

			// A shuriken already stuck in a wall is unparented from its anchor and knocked down
			// the same way as on a metal hit.
			if(!_flying)
			{
				_audioSource.PlayOneShot(MetalHit, 0.2f);
				transform.SetParent(null);
	        	_rigidBody.gravityScale = 1f;
	        	_rigidBody.isKinematic = false;
	        	_collider.enabled = false;
	        	_rigidBody.AddTorque(20f, ForceMode2D.Impulse);
				_rigidBody.AddForce(new Vector2 (-Mathf.Sign(Direction.x) * Random.Range(1f, 2f), Random.Range(3f, 6f)), ForceMode2D.Impulse);
				_renderer.DOFade(0,2);

				StartCoroutine(TimerToDisable(2f));
        	}
        }

        // Any contact that has ended flight hides the tail half a second later; disablingTail
        // keeps it to one coroutine per instance.
        if(!_flying && Tail!=null && Tail.activeSelf && !disablingTail && gameObject.activeSelf)
        {
        	CoroutineDisableTail();
        }
    }

    public void CoroutineDisableTail()
    {
    	StartCoroutine(DisableTail());
        disablingTail = true;
    }

	public override void OnInstantiate()
	{
	}

	/// <summary>
	/// Expects "position" and "direction" as Vector3 and "enemyProjectile" as bool in the table; a
	/// missing key or another type makes the cast throw.
	/// </summary>
	public override void OnBorrow(Hashtable parameters)
	{
		transform.localScale = _originalScale;
		_birthTime = Time.time;
		_flying = true;
		transform.position = (Vector3)parameters["position"];
		Direction = (Vector3)parameters["direction"];
		_enemyProjectile = (bool)parameters["enemyProjectile"];
		_collider.enabled = true;
		// Restores full alpha after a DOFade to 0 from an earlier use.
		_renderer.color = new Color(_renderer.color.r, _renderer.color.g, _renderer.color.b, 1);
		_rigidBody.gravityScale = 0;
		_rigidBody.isKinematic = true;
		// A bounce off metal leaves velocity and spin behind.
		_rigidBody.velocity = Vector2.zero;
		_rigidBody.angularVelocity = 0;
	}

	public override void OnRelease(OnReleaseCallback callback)
	{
	}

	/// <summary>
	/// Rechecks activeSelf after the wait because the object may already have been released by
	/// leaving the screen or by another hit.
	/// </summary>
	IEnumerator TimerToDisable(float time) {
		yield return new WaitForSeconds(time);
		if(gameObject.activeSelf)
			PoolManager.Instance.Release(gameObject.name, gameObject, false);
	}

	void OnDisable() {
		// Clears the afterimage trail so a reused shuriken does not draw a trail from its previous
		// position.
		_ghostSprites.ClearTrail ();
	}

	IEnumerator DisableTail()
	{		
		yield return new WaitForSeconds(0.5f);
		if(gameObject.activeSelf && Tail!=null)
			Tail.SetActive(false);
	}
}
