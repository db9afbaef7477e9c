using UnityEngine;

/// <summary>
/// This class controls the objects on credits scene
/// </summary>
public class CreditsObjectController : MonoBehaviour
{
    /// <summary>
    /// If on object should rotate
    /// </summary>
    public bool Rotate;
    /// <summary>
    /// If an object should move
    /// </summary>
    public bool Move;
    /// <summary>
    /// The direction
    /// </summary>
    private Vector2 _direction;
    /// <summary>
    /// The rotation direction
    /// </summary>
    private int _rotationDirection;

    /// <summary>
    /// Called when the object is first instatiated
    /// </summary>
    private void Awake()
    {
        _rotationDirection = 1;
        // The start direction is random, with each component in [-1, 1], so speed differs per
        // object.
        Redirection(0);
    }

    /// <summary>
    /// Gets called every frame
    /// </summary>
    private void Update()
    {
        // Rotation runs at 100 degrees per second; movement runs at 200 units per second, scaled
        // by each direction component.
        float moveValue = 100.0f * Time.deltaTime;

        if(Rotate == true)
        {
            transform.Rotate(new Vector3(0, 0, moveValue * _rotationDirection));
        }

        moveValue = 200.0f * Time.deltaTime;

        if (Move == true)
        {
            transform.position = transform.position + new Vector3(_direction.x * moveValue, _direction.y * moveValue);
        }

        // Bounds are screen pixels, so the object must sit in screen-space coordinates. x is
        // checked first, so a corner hit reflects only x in that frame.
        if (transform.position.x <= 0 || transform.position.x >= Screen.width)
        {
            Redirection(1);
        }
        else if (transform.position.y <= 0 || transform.position.y >= Screen.height)
        {
            Redirection(2);
        }
    }

    /// <summary>
    /// This method gives the two dimentions for directional move.
    /// </summary>
    /// <param name="axis">The axis.</param>
    private void Redirection(int axis)
    {
        if(axis == 0)
        {            
            _direction = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
        }
        else if(axis == 1)
        {
            // A bounce flips the axis that hit the edge, picks a new other component in [-0.5,
            // 0.5], and reverses the spin.
            _direction = new Vector2(_direction.x * -1, Random.Range(-0.5f, 0.5f));
            _rotationDirection = _rotationDirection * -1;
        }
        else if(axis == 2)
        {
            _direction = new Vector2(Random.Range(-0.5f, 0.5f), _direction.y * -1);
            _rotationDirection = _rotationDirection * -1;
        }
    }
}
