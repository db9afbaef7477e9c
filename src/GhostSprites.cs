using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// While enabled, leaves a short trail of fading copies of the object's sprite behind it.
/// </summary>
public class GhostSprites : MonoBehaviour
{
    /// <summary>
    /// Frames between two copies
    /// </summary>
    private const int _framesBetweenGhosts = 2;
    /// <summary>
    /// Seconds a copy takes to fade out and go
    /// </summary>
    private const float _fadeTime = 0.25f;
    /// <summary>
    /// Alpha of a new copy
    /// </summary>
    private const float _startAlpha = 0.5f;

    private SpriteRenderer _spriteRenderer;
    private readonly List<GameObject> _ghosts = new List<GameObject>();
    private int _frames;

    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        _frames++;
        if (_frames < _framesBetweenGhosts)
        {
            return;
        }
        _frames = 0;
        _ghosts.RemoveAll(g => g == null);

        // A plain copy at the root, so it stays where the object was.
        GameObject ghost = new GameObject(name + "Ghost");
        ghost.transform.position = transform.position;
        ghost.transform.rotation = transform.rotation;
        ghost.transform.localScale = transform.lossyScale;
        SpriteRenderer ghostRenderer = ghost.AddComponent<SpriteRenderer>();
        ghostRenderer.sprite = _spriteRenderer.sprite;
        ghostRenderer.flipX = _spriteRenderer.flipX;
        ghostRenderer.sortingLayerID = _spriteRenderer.sortingLayerID;
        ghostRenderer.sortingOrder = _spriteRenderer.sortingOrder - 1;
        Color color = _spriteRenderer.color;
        ghostRenderer.color = new Color(color.r, color.g, color.b, color.a * _startAlpha);
        ghostRenderer.DOFade(0f, _fadeTime);
        Destroy(ghost, _fadeTime);
        _ghosts.Add(ghost);
    }

    /// <summary>
    /// Removes every copy at once.
    /// </summary>
    public void ClearTrail()
    {
        foreach (GameObject ghost in _ghosts)
        {
            if (ghost != null)
            {
                Destroy(ghost);
            }
        }
        _ghosts.Clear();
    }
}
