using UnityEngine;

/// <summary>
/// While enabled, fades the sprite out as it nears the centre of the main camera.
/// </summary>
public class FadeSpriteOutCamera : MonoBehaviour
{
    /// <summary>
    /// Distance from the camera centre within which the sprite is fully invisible
    /// </summary>
    private const float _invisibleDistance = 2f;
    /// <summary>
    /// Distance from the camera centre beyond which the sprite is fully visible
    /// </summary>
    private const float _visibleDistance = 4f;

    private SpriteRenderer _spriteRenderer;

    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void LateUpdate()
    {
        float distance = Vector2.Distance(transform.position, Camera.main.transform.position);
        Color color = _spriteRenderer.color;
        _spriteRenderer.color = new Color(color.r, color.g, color.b, Mathf.InverseLerp(_invisibleDistance, _visibleDistance, distance));
    }
}
