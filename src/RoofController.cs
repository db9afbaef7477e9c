using UnityEngine;

/// <summary>
/// The roof ends the level when the player reaches it.
/// </summary>
public class RoofController : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.tag.Equals("Player"))
        {
            // As the bonus level's end: once only, and no end for a dead ninja.
            NinjaController ninja = collider.GetComponent<NinjaController>();
            if (ninja.GetState() != NinjaController.stateEnum.INACTIVE && ninja.EndLevelInactivate())
            {
                ninja.RoofHit();
            }
        }
    }
}
