using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SeekerEnemyController : MonoBehaviour {
	public float Delay;
	public GameObject Target;
	public GameObject Weapon;
	public GameObject Shuriken;
	private Queue<Vector2> _path;
	private bool _go;
	private bool _rage;
	private NinjaController _player;
	private CircleCollider2D _collider;
	private SpriteRenderer _sprite;
	private SpriteRenderer _weaponSprite;
	private BoxCollider2D _weaponCollider;
	private Rigidbody2D _rigidBody;
	private Rigidbody2D _weaponRigidBody;
	private bool _coroutineStarted;
	private bool _finished;
	private bool _shotShurikens;

	void Awake()
	{
		_path = new Queue<Vector2>();
		_go = false;
		_rage = false;
		_finished = false;

		_player = Target.GetComponent<NinjaController>();

		_collider = GetComponent<CircleCollider2D>();
		_collider.enabled = false;

		_sprite = GetComponent<SpriteRenderer>();
		_sprite.enabled = false;

		_weaponSprite = Weapon.GetComponent<SpriteRenderer>();
		_weaponSprite.enabled = false;

		_weaponCollider = Weapon.GetComponent<BoxCollider2D>();
		_weaponCollider.enabled = false;

		_coroutineStarted = false;

		_rigidBody = GetComponent<Rigidbody2D>();
		_weaponRigidBody = Weapon.GetComponent<Rigidbody2D>();

		_shotShurikens = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Get the current Player State
		var playerState = _player.GetState();

		// Don't do anything if there is not a level started
		if (GameManager.Instance.LevelStarted && !_finished)
		{
			// While the player is not dead or respawning
			if (playerState != NinjaController.stateEnum.DEAD &&
				playerState != NinjaController.stateEnum.INACTIVE && 
				playerState != NinjaController.stateEnum.TELEPORTING)
			{
				if (!_coroutineStarted)
				{
					StartCoroutine(Wait());
					// Without the flag, a new Wait would start every frame.
					_coroutineStarted = true;
				}

				// Follow Player
				if (!_rage)
				{
					// Falling more than 1 unit below the enemy triggers rage, but only once _go is
					// set.
					if (Target.transform.position.y >= (this.transform.position.y - 1f))
					{
						// Save Player location to our Queue
						_path.Enqueue(Target.transform.position);
					}
					else if (_go && !_rage)
					{
						_rage = true;
						_shotShurikens = true;
						Weapon.transform.SetParent(null);
						_weaponRigidBody.gravityScale = 1;
						_weaponRigidBody.isKinematic = false;
						_weaponRigidBody.AddForce((_player.transform.position - this.transform.position).normalized * 20f, ForceMode2D.Impulse);
					}

					// Start moving towards this location
					if (_go && _path.Count > 0)
					{
						// One position is consumed per frame, so the enemy replays the player's
						// path with a delay.
						Vector2 newPos = _path.Dequeue();
						this.transform.position = newPos;
					}
				}

				// Throw a Shuriken whenever we are allowed to
				if (_shotShurikens)
				{
					Vector3 targetPosition = _player.transform.position;

					Hashtable data = new Hashtable()
					{
						{ "position", this.transform.position },
						{ "direction", (targetPosition - this.transform.position).normalized },
						{ "enemyProjectile", true }
					};
					PoolManager.Instance.Borrow(Shuriken.name, data);
					// The coroutine clears _shotShurikens before its first yield, so only one
					// shuriken is fired per 0.2 s.
					StartCoroutine(TimerToShotShurikens());
				}

				// Rotate Weapon
				if (_player != null && !_rage && !_finished)
				{
					// Subtracting 90 makes the weapon's local up axis point at the player.
					float angle = Mathf.Rad2Deg * Mathf.Atan2(_player.transform.position.y - Weapon.transform.position.y, _player.transform.position.x - Weapon.transform.position.x) - 90;
					Weapon.transform.rotation = Quaternion.Euler (new Vector3 (0, 0, angle));
				}
			}
			else // Otherwise, fall
			{
				_rigidBody.gravityScale = 1;
				_rigidBody.isKinematic = false;
				_weaponRigidBody.gravityScale = 1;
				_weaponRigidBody.isKinematic = false;
				Weapon.transform.SetParent(null);
				// Stops all further Update work, so the fall happens only once.
				_finished = true;

				if(playerState == NinjaController.stateEnum.TELEPORTING)
				{
					_weaponRigidBody.AddForce((_player.transform.position - this.transform.position).normalized * 20f, ForceMode2D.Impulse);
				}
			}
		}
	}

	// Wait for a duration before chasing Player
	IEnumerator Wait()
	{
		// Wait until it appears on the screen
		yield return new WaitForSeconds(Delay * 1f/4f);
		_sprite.enabled = true;
		_weaponSprite.enabled = true;

		// Wait until it can attack player
		yield return new WaitForSeconds(Delay * 3f/4f);
		_collider.enabled = true;
		_weaponCollider.enabled = true;
		_go = true;
		StartCoroutine(SpeedUp());
	}

	IEnumerator SpeedUp()
	{
		yield return new WaitForSeconds(1.5f);

		// Skip some of the saved positions
		if (_path.Count > 0)
		{
			// Drops about 0.05 s worth of recorded frames each time, e.g. at 60 fps (deltaTime ≈
			// 0.0167) it removes 3 positions, shortening the enemy's lag behind the player.
			int loops = Mathf.RoundToInt((1 / Time.deltaTime) * 0.05f);
			for (int i = 0; i < loops; i++)
			{
				if (_path.Count > 0)
					_path.Dequeue();
			}
		}

		// Reschedules itself every 1.5 s with no exit condition, so the skipping never stops.
		StartCoroutine(SpeedUp());
	}

	IEnumerator TimerToShotShurikens()
	{
		_shotShurikens = false;
		yield return new WaitForSeconds(0.2f);
		_shotShurikens = true;
	}
}
