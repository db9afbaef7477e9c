using UnityEngine;
using DG.Tweening;

/// <summary>
/// This is the camera controller
/// </summary>
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Offset for shot targeting
    /// </summary>
    public Vector2 Offset;
    /// <summary>
    /// The camera speed on delay
    /// </summary>
    public float CameraSpeedOnDelay;
    /// <summary>
    /// If the camera shoult have a delay on shot
    /// </summary>
    public bool ActivateDelay;
    /// <summary>
    /// if the delay should be deactivated autmatically
    /// </summary>
    public bool DeactivateDelayAutomatically;
    /// <summary>
    /// Player to follow
    /// </summary>
    private GameObject _player;
    /// <summary>
    /// The ninja controller
    /// </summary>
    private NinjaController _ninjaController;
    /// <summary>
    /// The camera
    /// </summary>
    private Camera _camera;
    /// <summary>
    /// if the end animation was started
    /// </summary>
    private bool _endStageAnimationBegun;
    /// <summary>
    /// Min Y
    /// </summary>
    private float _minY;

    /// <summary>
    /// Gets called when the object is intanciated first time
    /// </summary>
    private void Awake()
    {
        // The delay always starts off in each scene, whatever the inspector says.
        ActivateDelay = false;

        // At least one object tagged Player must exist, or indexing the result throws.
        _player = GameObject.FindGameObjectsWithTag("Player")[0];
        _ninjaController = _player.GetComponent<NinjaController>();
        // The camera never goes below the height it had with the player at the spawn point.
        _minY = _player.transform.position.y + Offset.y;
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        _camera = GetComponent<Camera>();

        // The intro zoom plays only on attempt 1. It starts at size 2 centred on the player, then
        // eases back to the original size and height over 3 s. Following waits for IntroFinished.
        if(GameManager.Instance.Attempt == 1)
        {
            float originalSize = _camera.orthographicSize;
            Vector3 originalPosition = new Vector3(transform.position.x, _player.transform.position.y + Offset.y, transform.position.z);

            _camera.orthographicSize = 2;
            transform.position = new Vector3(_player.transform.position.x, _player.transform.position.y, transform.position.z);

            _camera.DOOrthoSize(originalSize, 3).SetEase(Ease.InCubic);
            transform.DOMove(originalPosition, 3).SetEase(Ease.InSine).OnComplete(StartAnimationFinished);
        }
        else
        {
            // Later attempts skip the intro, so following starts at once.
            GameManager.Instance.IntroFinished = true;
        }
    }

    /// <summary>
    /// Starts the animation finished.
    /// </summary>
    private void StartAnimationFinished()
    {
        GameManager.Instance.IntroFinished = true;
    }

    /// <summary>
    /// Update this instance. Gets called every frame.
    /// </summary>
    void LateUpdate()
    {
        // Following stops while paused (timeScale 0) and for good once the end-stage animation
        // begins.
        if(_player != null && GameManager.Instance.IntroFinished == true 
            && _endStageAnimationBegun == false && Time.timeScale > 0)
        {
            //calculation of position to follow
            float delayMoveValue = CameraSpeedOnDelay * Time.deltaTime;
            float newY = _player.transform.position.y + Offset.y;
            float yDifference = newY - transform.position.y;

            float moveY = newY;
            if (!Mathf.Approximately(yDifference, 0))
            {
                // With the delay on, the camera moves at most CameraSpeedOnDelay units per second
                // toward the target height. For example, speed 5 at 0.02 s per frame gives 0.1 per
                // frame, so a gap of 1 closes in 10 frames.
                if (ActivateDelay == true && Mathf.Abs(yDifference) >= delayMoveValue)
                {
                    moveY = transform.position.y + (delayMoveValue * (yDifference / Mathf.Abs(yDifference)));
                }
                else
                {
                    // Once the gap is smaller than one step, moveY snaps to the target. An
                    // automatic delay switches off here unless the ninja is teleporting.
                    if(DeactivateDelayAutomatically == true && _ninjaController.GetState() != NinjaController.stateEnum.TELEPORTING)
                    {
                        ActivateDelay = false;
                    }
                }
            }

            if(moveY < _minY)
            {
                moveY = _minY;
            }
            
            //movement
            transform.position = new Vector3(transform.position.x, moveY, transform.position.z);

            //movement at the end of stage
            if (_ninjaController.GetState() == NinjaController.stateEnum.INACTIVE)
            {
                // This is reached once, when the ninja turns INACTIVE. After it, the else branch
                // eases the camera toward the player by 2 × deltaTime of the remaining distance
                // each frame.
                _camera.DOOrthoSize(3f, 2f).SetEase(Ease.InCubic);
                _endStageAnimationBegun = true;
            }
        }
        else if(_endStageAnimationBegun == true)
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3(_player.transform.position.x, _player.transform.position.y, transform.position.z), 2 * Time.deltaTime);
        }
    }
}
