/*
 * Shifts the main texture's vertical offset in step with the main camera's vertical movement,
 * scaled by ScrollSpeed and the texture's vertical tiling.
 */
using UnityEngine;

#pragma warning disable 0649

public class UVScroller : MonoBehaviour
{
    private Vector2 _UVOffset = new Vector2(0.0f, 0.0f);
    private Camera _camera;
    private float _cameraLastPosition;
    private Renderer _renderer;

    public float ScrollSpeed;

    void Awake()
    {
        _camera = Camera.main;
        _cameraLastPosition = 0.0f;
        _renderer = GetComponent<Renderer>();
    }

    void Update()
    {
        var toAdd = ScrollSpeed;
        if (GameManager.Instance.CameraUpsideDown)
        {
            toAdd = ScrollSpeed - 1;
        }

        // The camera's rise this frame is multiplied by 5 and clamped to [-5, 1]. A rise of 0.1
        // gives 0.5, so with ScrollSpeed 0.2 and tiling 1 the offset grows by 0.1.
        var currentCameraSpeed = Mathf.Clamp((_camera.transform.position.y - _cameraLastPosition) * 5.0f, -5.0f, 1.0f);

        var scrollVector = new Vector2(0, -1) * toAdd * _renderer.material.mainTextureScale.y * currentCameraSpeed;
        _UVOffset -= scrollVector;
        _renderer.materials[0].SetTextureOffset("_MainTex", _UVOffset);
        _cameraLastPosition = _camera.transform.position.y;
    }
}
