using System.Collections;
using UnityEngine;

/// <summary>
/// A power-up; the tutorial's copy of a picked-up one hides until the dojo refills.
/// </summary>
public class PowerUpController : MonoBehaviour
{
    private Collider2D _collider;
    private SpriteRenderer _spriteRenderer;

    void Awake()
    {
        _collider = GetComponent<Collider2D>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Hides at once and shows again when GameManager.TimeToRefillDojo is reached.
    /// </summary>
    public void DeactivateTemp()
    {
        _collider.enabled = false;
        _spriteRenderer.enabled = false;
        StartCoroutine(ShowAtRefill());
    }

    private IEnumerator ShowAtRefill()
    {
        yield return new WaitWhile(() => GameManager.Instance.TimeToRefillDojo > Time.time);
        _collider.enabled = true;
        _spriteRenderer.enabled = true;
    }
}
