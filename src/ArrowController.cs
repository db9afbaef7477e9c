/*
 * A pooled projectile that flies in a straight line, reacts to what it hits, and returns itself to
 * the pool. OnBorrow places and aims it and sets _flying. Update moves it while flying and
 * releases it once it leaves a viewport window. OnTriggerEnter2D picks the reaction from the
 * collider's tag or layer. A Destructible gets a stuck copy and dies, an Obstacle knocks the arrow
 * away, and walls or ground hold it in place. A non-flying arrow touched by the Player launches
 * them upward.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ArrowController : PoolableMonoBehaviour
{
	// Config
	private const float _speed           = 10f;
	/// <summary>
	/// Set true only in OnBorrow and cleared by every hit reaction; it gates movement, the release
	/// bounds and most hit branches.
	/// </summary>
	private bool        _flying          = false;

	// Public references
	public AudioClip ArrowHitSound;
	public AudioClip MetalHit;
	public GameObject Fire;

	[HideInInspector]
	public Vector2 Direction;

	// Private references
	private AudioSource _audioSource;

	// Constants
	private const float _forceUp                      = 1000f;
	/// <summary>
	/// Walls are ignored until more than 0.2 seconds after OnBorrow, measured from _birthTime.
	/// </summary>
	private const float _minimunTimeToCollideWithWalls = 0.2f;

	// Others
	private float     _birthTime;
	private Collider2D _collider;
	private Rigidbody2D _rigidBody;
	private SpriteRenderer _renderer;
	/// <summary>
	/// Captured once in Awake and restored whenever the arrow is reused or re-parented, since
	/// parenting under scaled objects changes it.
	/// </summary>
	private Vector3 _originalScale;

	void Awake ()
	{
		this._collider = GetComponent<Collider2D>();
		this._rigidBody = GetComponent <Rigidbody2D>();
		this._renderer = GetComponent <SpriteRenderer>();
		this._originalScale = this.transform.localScale;
		this._audioSource = GetComponent <AudioSource> ();

		bool specialEffects;
		// Without the special-effects arrow skin, the Fire child is hidden.
		GameManager.Instance.LoadSkin (this.gameObject, "ArrowPlayer", out specialEffects);

		if (!specialEffects && this.Fire != null) {
			this.Fire.SetActive(false);
		}
	}

	void Start ()
	{
	
	}
	
	void Update ()
	{
		// Direction is not normalized here, so speed scales with its length: (0,1) at 60 frames
		// per second moves about 0.167 units a frame.
		if (!Direction.Equals (Vector2.zero) && _flying) {
			Vector3 dir = new Vector3 (this.Direction.x, this.Direction.y, 0f);
			transform.position += dir * _speed * Time.deltaTime;
		}

		Vector3 viewportPosition = Camera.main.WorldToViewportPoint (transform.position);
		// A stuck or fallen arrow is only released once it is more than ten viewport heights below
		// the bottom; a flying one is released when x leaves -0.5..1.5 or y leaves -5..1.25.
		if (!_flying) {
			if (viewportPosition.y < -10) {
				PoolManager.Instance.Release (this.gameObject.name, this.gameObject, false);
			}
		} else if (viewportPosition.x > 1.5f || viewportPosition.x < -0.5f || viewportPosition.y > 1.25f || viewportPosition.y < -5f) {
			PoolManager.Instance.Release(this.gameObject.name, this.gameObject, false);
		}
	}
		
	void OnTriggerEnter2D (Collider2D collider)
	{
		if (collider.gameObject.tag == "Destructible") {
			if (this._flying) {
				Vector3 dir = new Vector3 (this.Direction.x, this.Direction.y, 0f);
				// Pushes the arrow half a unit further along its direction so it appears embedded.
				transform.position += dir*0.5f;

				this._collider.enabled = false;
				this._flying = false;

				// The clone stays parented to the enemy, so this pooled instance can be released
				// at once; the hit sound plays on the clone for the same reason.
				GameObject newArrow = Instantiate (this.gameObject) as GameObject;
				newArrow.transform.SetParent (collider.gameObject.transform);
				newArrow.GetComponent<AudioSource>().PlayOneShot(this.ArrowHitSound);

				PoolManager.Instance.Release (this.gameObject.name, this.gameObject, false);
			}
			// Die is called on any contact with a Destructible, whether or not this arrow is
			// flying.
			collider.gameObject.GetComponent <EnemyController> ().Die ();
		} else if (collider.gameObject.layer.Equals (LayerMask.NameToLayer ("Obstacle"))) {
			if (this._flying) {
				this._audioSource.PlayOneShot (MetalHit, 0.2f);

				this._flying = false;
				// Turns the arrow into a dynamic body under gravity; OnBorrow sets it back to
				// kinematic.
				this._rigidBody.gravityScale = 1;
				this._rigidBody.isKinematic = false;
				this._collider.enabled = false;
				// Gives the arrow a spin and a push back against its direction so it falls away (a
				// vertical arrow counts as flying right).
				this._rigidBody.AddTorque (Random.Range (2f,8f), ForceMode2D.Impulse);
				this._rigidBody.AddForce (new Vector2 (-Mathf.Sign (Direction.x) * Random.Range (1f, 4f), 0), ForceMode2D.Impulse);

				// Fades to transparent over 2 seconds; OnBorrow restores alpha to 1.
				this._renderer.DOFade(0, 2f);
			}
		} else if (this._flying && (Time.time - this._birthTime) > _minimunTimeToCollideWithWalls
		          && (collider.gameObject.layer.Equals (LayerMask.NameToLayer ("Wall"))
		            || collider.gameObject.layer.Equals (LayerMask.NameToLayer ("SpecialWall"))
		            || collider.gameObject.layer.Equals (LayerMask.NameToLayer ("Ground"))
		            || collider.gameObject.layer.Equals (LayerMask.NameToLayer ("NeutralObstacle"))
		            || collider.gameObject.layer.Equals (LayerMask.NameToLayer ("WallTop")))) {

			Vector3 dir = new Vector3 (this.Direction.x, this.Direction.y, 0f);
			transform.position += dir*0.5f;

			// The holder's scale is the inverse of the collider's local scale, so the arrow under
			// it keeps its look. A wall scaled (2,4) gets a holder scaled (0.5,0.25).
			GameObject auxGameObject = new GameObject("AuxObject");
			auxGameObject.transform.SetParent(collider.transform);
			auxGameObject.transform.localScale = new Vector3(1/collider.transform.localScale.x, 1/collider.transform.localScale.y, 1);
			auxGameObject.transform.position = this.transform.position;
			auxGameObject.transform.localRotation = Quaternion.Euler (Vector3.zero);

			// Parented through the holder, the arrow follows the collider from now on.
			this.transform.SetParent(auxGameObject.transform);
			this.transform.localScale = this._originalScale;
			this.transform.localPosition = Vector2.zero;
			this._flying = false;

			// Particles only for Wall and SpecialWall. Rotation is 270 degrees on y when the
			// wall's centre is right of the arrow and 90 otherwise; position is the same in both
			// cases.
			if (collider.gameObject.layer.Equals (LayerMask.NameToLayer ("Wall")) || collider.gameObject.layer.Equals (LayerMask.NameToLayer ("SpecialWall"))) {
				Hashtable particlesParameters = new Hashtable ();
				if (collider.transform.position.x > this.transform.position.x) {
					particlesParameters.Add ("position", new Vector3 (this.transform.position.x, this.transform.position.y, -0.5f));
					particlesParameters.Add ("rotation", Quaternion.Euler(new Vector3(0, 270, 0)));
				} else {
					particlesParameters.Add ("position", new Vector3 (this.transform.position.x, this.transform.position.y, -0.5f));
					particlesParameters.Add ("rotation", Quaternion.Euler(new Vector3(0, 90, 0)));
				}

				PoolManager.Instance.Borrow("WallHitParticles", particlesParameters);
			}

			this._audioSource.PlayOneShot(this.ArrowHitSound);

		} else if (!this._flying && collider.gameObject.tag.Equals("Player")) {
			// A stuck or fallen arrow works as a springboard, passing _forceUp of 1000 to
			// ArrowJump.
			collider.gameObject.GetComponent <NinjaController> ().ArrowJump (_forceUp);
		}
	}

	public override void OnInstantiate ()
	{
		return;
	}

	/// <summary>
	/// Expects boxed Vector3 values under "position" and "direction"; the direction's z is dropped.
	/// The angle subtracts 90 degrees, so (1,0) gives -90 and (0,1) gives 0.
	/// </summary>
	public override void OnBorrow (Hashtable parameters)
	{
		this.transform.localScale = this._originalScale;
		this._flying        = true;
		this._birthTime = Time.time;
		transform.position = (Vector3)parameters ["position"];
		this.Direction = (Vector3)parameters ["direction"];
		transform.localEulerAngles = new Vector3 (0, 0, Mathf.Atan2 (Direction.y, Direction.x) * 180 / Mathf.PI - 90);
		this._collider.enabled = true;
		this._renderer.color = new Color (this._renderer.color.r, this._renderer.color.g, this._renderer.color.b, 1f);
		// Kinematic with no gravity while flying; only a metal bounce turns physics on, and the
		// velocity and spin it left are cleared.
		this._rigidBody.gravityScale = 0;
		this._rigidBody.isKinematic = true;
		this._rigidBody.velocity = Vector2.zero;
		this._rigidBody.angularVelocity = 0;
	}

	public override void OnRelease (OnReleaseCallback callback)
	{
		return;
	}
}
