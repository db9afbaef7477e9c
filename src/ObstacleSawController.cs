/*
 * Spins a saw obstacle in a random direction and knocks Fragment-tagged colliders up and sideways.
 * When it has a movement offset, DOTween moves it there once or back and forth forever.
 */
using UnityEngine;
using DG.Tweening;

public class ObstacleSawController : MonoBehaviour {

    private float _rotationSpeed = 200f;
    public Vector2 MovementDirection;
    public float MovementDuration;
    public Ease EaseType;
    public float Delay;
    public bool NoReturn;

	void Awake() {
        // Random.Range with int bounds excludes the upper one, so this is an even choice between
        // the two spin directions.
        if (Random.Range(0, 2) == 0) {
            _rotationSpeed *= -1f;
        }

        if (MovementDirection != Vector2.zero) {
            if (NoReturn) {                
                this.transform.DOMove(this.transform.position + new Vector3(MovementDirection.x, MovementDirection.y, 0f), MovementDuration).SetEase(EaseType).SetDelay(Delay);
            } else {
                this.transform.DOMove(this.transform.position + new Vector3(MovementDirection.x, MovementDirection.y, 0f), MovementDuration).SetLoops(-1, LoopType.Yoyo).SetEase(EaseType).SetDelay(Delay);
            }
        }
    }
	
	void Update() {
        this.transform.Rotate(new Vector3(0, 0, _rotationSpeed * Time.deltaTime));
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (collision.collider.tag.Equals("Fragment")) {
            // Dividing the speed by its absolute value gives its sign. A positive speed therefore
            // pushes the fragment with an impulse of (-5, 5), and a negative one with (5, 5).
            collision.collider.GetComponent<Rigidbody2D>().AddForce(new Vector2(-5f * ((_rotationSpeed) / Mathf.Abs(_rotationSpeed)), 5f), ForceMode2D.Impulse);
        }
    }
}
