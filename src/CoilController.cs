using UnityEngine;
using DG.Tweening;

/// <summary>
/// This class controls coils and the jumping
/// </summary>
public class CoilController : MonoBehaviour
{
    /// <summary>
    /// The power
    /// </summary>
    public float Power;

    /// <summary>
    /// Called when on collision with another object
    /// </summary>
    /// <param name="collision">The collision.</param>
	void OnCollisionEnter2D(Collision2D collision)
    {
        // Only a Player-tagged collider bounces, using ArrowJump with Power. The coil squashes to
        // half height in 0.2 s and springs back in the next 0.2 s.
        if(collision.collider.gameObject.tag.Equals("Player"))
        {
            collision.collider.gameObject.GetComponent<NinjaController>().ArrowJump(Power);
            gameObject.transform.DOScaleY(0.5f, 0.2f).SetLoops(2, LoopType.Yoyo);
        }
    }
}
