using UnityEngine;
using DG.Tweening;

/// <summary>
/// This class controls flying objectsthat cant be destroyed
/// </summary>
public class FlyingSpecialWallController : MonoBehaviour
{
    /// <summary>
    /// The movement direction
    /// </summary>
    public Vector2 MovementDirection;
    /// <summary>
    /// The movement duration
    /// </summary>
    public float MovementDuration;
    /// <summary>
    /// The ease type
    /// </summary>
    public Ease EaseType;
    /// <summary>
    /// The delay
    /// </summary>
    public float Delay;

    /// <summary>
    /// Called when the object is first instatiated
    /// </summary>
    void Awake()
    {
        // A zero direction keeps the wall still. Otherwise it yoyos forever between its start and
        // start + MovementDirection, each leg taking MovementDuration, with Delay applied once
        // before the first leg.
        if (MovementDirection != Vector2.zero)
        {
            transform.DOMove(transform.position + new Vector3(MovementDirection.x, MovementDirection.y, 0f), MovementDuration).SetLoops(-1, LoopType.Yoyo).SetEase(EaseType).SetDelay(Delay);
        }
    }

    /// <summary>
    /// Gets called every frame
    /// </summary>
    void Update()
    {

    }
}
