/*
 * Runs a scripted tutorial in two passes. The first pass is a watch-and-learn demo: a tap
 * indicator, tap and hold markers and their hint texts play three timed tracks, while delayed
 * coroutines make the ninja perform the matching moves. The second pass replays the same tracks as
 * hints for the player. Update advances the drag, single-tap and single-hold tracks on their own,
 * all timed against _startTime, and restarts the cycle when all three are exhausted. After the
 * demo, UnlockWatchAndLearn or SkipWatchAndLearn calls Ready, which resets the ninja and scene and
 * restarts the tracks. Once the level has started and the replay has ended, Update hides the
 * tutorial UI a single time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

#pragma warning disable 0649

public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Both tips are only copied onto GameManager in Awake.
    /// </summary>
    public string ComplementaryTip;
    public string CorrectiveTip;
    public GameObject TutorialTap;
    public GameObject TutorialSingleTap;
    public GameObject TutorialSingleHold;
    public Text DragText;
    public Text TapText;
    public Text HoldText;
    public Text ReleaseText;
    public Text WatchAndLearnText;
    public GameObject WatchAndLearnSkipButton;
    public float SecondsBeforeHoldEndsToShowRelease;
    /// <summary>
    /// Drag waypoints: x and y are world positions. The z of the first entry is its start time
    /// after _startTime, and the z of each later entry is the tween duration to reach it.
    /// </summary>
    public List<Vector3> Taptracker;
    /// <summary>
    /// For single taps and holds, x and y are the marker position and z is the time after
    /// _startTime at which it appears. Entries are taken in list order, so their times should
    /// ascend.
    /// </summary>
    public List<Vector3> SingleTapTracker;
    public List<Vector3> SingleHoldTracker;
    private GameObject _tap;
    private GameObject _singleTap;
    private GhostSprites _tapGhost;
    /// <summary>
    /// Index of the next drag waypoint. It rises once on reaching the first point and once per
    /// finished tween.
    /// </summary>
    private int _tapStep;
    private int _singleTapStep;
    private int _singleHoldStep;
    /// <summary>
    /// True while a drag tween runs; Update starts no new drag until TapMoveCompleted clears it.
    /// </summary>
    private bool _moving;
    /// <summary>
    /// Reference time for all three tracks. Awake sets it 3 s ahead so the demo starts after the
    /// watch-and-learn text has slid in.
    /// </summary>
    private float _startTime;
    private bool _endDrags;
    private bool _endTaps;
    private bool _endHolds;
    /// <summary>
    /// Absolute times at which the tap and hold hints expire; 0 means none is scheduled.
    /// </summary>
    private float _timeToDisableTapText;
    private float _timeToDisableHoldText;
    /// <summary>
    /// Set once the post-tutorial teardown in Update has run, so that teardown happens only once.
    /// </summary>
    private bool _tutorialInterrupted;
    /// <summary>
    /// The first cycle is the demo with ninja moves. The second is the player's hinted replay, and
    /// its end allows the teardown once the level starts.
    /// </summary>
    private bool _firstCycleCompleted;
    private bool _secondCycleCompleted;
    private NinjaController _ninjaController;
    private Vector3 _originalNinjaPosition;
    private const float _extraDelay = 0.5f;
    /// <summary>
    /// Set by a skip; every delayed ninja action checks it before firing.
    /// </summary>
    private bool _watchAndLearnInterrupted;
    private const float _wathAndLearnStartWarningTime = 3f;
    private const float _wathAndLearnTextStartPositionOffset = 0.6f;
    private CanvasController _canvasController;

    private void Awake()
    {
        var canvas = GameObject.FindObjectOfType<Canvas>();
        _canvasController = canvas.GetComponent<CanvasController>(); 
    

        _startTime = Time.time + _wathAndLearnStartWarningTime;
        _tap = Instantiate(TutorialTap) as GameObject;
        _tapGhost = _tap.GetComponent<GhostSprites>();
        // The indicator stays hidden until the first drag starts.
        DisableTap();

        _endDrags = false;
        _endHolds = false;
        _endTaps = false;
        _tapStep = 0;
        _singleTapStep = 0;
        _singleHoldStep = 0;
        _timeToDisableHoldText = 0.0f;
        _timeToDisableHoldText = 0.0f;
        _tutorialInterrupted = false;
        _firstCycleCompleted = false;
        _secondCycleCompleted = false;
        _ninjaController = GameObject.FindObjectOfType<NinjaController>();
        // Saved so Ready can put the ninja back where the demo started.
        _originalNinjaPosition = _ninjaController.gameObject.transform.position;

        WatchAndLearnText.text = I18N.Instance.Get("Tutorial_WatchAndLearn");
        _watchAndLearnInterrupted = false;

        // Held at float.MaxValue until Ready sets it to the current time.
        GameManager.Instance.TimeToRefillDojo = float.MaxValue;
        GameManager.Instance.CorrectiveTip = CorrectiveTip;
        GameManager.Instance.ComplementaryTip = ComplementaryTip;
    }

    private void Update()
    {
        // Once the level starts, the intro text is hidden.
        if (GameManager.Instance.LevelStarted && WatchAndLearnText.enabled)
        {
            WatchAndLearnText.enabled = false;
        }

        // Teardown waits until the hinted replay has finished and the level has begun; until then
        // the tracks keep playing in the else branch.
        if (GameManager.Instance.LevelStarted && _secondCycleCompleted)
        {
            if (!_tutorialInterrupted)
            {
                // The tutorial panel is hidden and the pause button shown only when the ninja is
                // neither DEAD nor INACTIVE. The rest of the teardown runs either way.
                if (!_ninjaController.GetState().Equals(NinjaController.stateEnum.DEAD) && 
                    !_ninjaController.GetState().Equals(NinjaController.stateEnum.INACTIVE))
                {
                    _canvasController.TutorialPanel.gameObject.SetActive(false);
                    _canvasController.PauseButton.gameObject.SetActive(true);
                }
                // Killing the tween without completing it keeps TapMoveCompleted from firing.
                _tap.transform.DOKill(false);
                DisableTap();                

                DragText.enabled = false;
                TapText.enabled = false;
                HoldText.enabled = false;
                _tutorialInterrupted = true;
            }            
        }
        else
        {
            if (GameManager.Instance.IntroFinished && !_firstCycleCompleted && !WatchAndLearnText.enabled)
            {
                // The text drops by 0.6 screen heights and then tweens back to its layout position
                // over the same 3 s by which _startTime was pushed ahead.
                WatchAndLearnText.rectTransform.position = new Vector3(WatchAndLearnText.rectTransform.position.x, WatchAndLearnText.rectTransform.position.y - Screen.height * _wathAndLearnTextStartPositionOffset, WatchAndLearnText.rectTransform.position.z);
                WatchAndLearnText.enabled = true;
                WatchAndLearnText.rectTransform.DOMoveY(WatchAndLearnText.rectTransform.position.y + Screen.height * _wathAndLearnTextStartPositionOffset, _wathAndLearnStartWarningTime, false).SetEase(Ease.InOutExpo);

                // A level enters this list only after its demo has played to the end, so the skip
                // button appears on later visits.
                if (GameManager.Instance.AllowSkipWatchAndLearn.Contains(GameManager.Instance.CurrentLevel))
                {
                    WatchAndLearnSkipButton.SetActive(true);
                }
            }

            if (TapText.enabled && _timeToDisableTapText > 0.0f && Time.time > _timeToDisableTapText)
            {
                TapText.enabled = false;
            }

            // With SecondsBeforeHoldEndsToShowRelease at 0.5 and a hold shown at time t, Hold is
            // swapped for Release at t + 1.5, and both are hidden at t + 2.
            if (HoldText.enabled && _timeToDisableHoldText > 0.0f && SecondsBeforeHoldEndsToShowRelease > 0.0f && Time.time > _timeToDisableHoldText - SecondsBeforeHoldEndsToShowRelease)
            {
                HoldText.enabled = false;
                ReleaseText.transform.position = HoldText.transform.position;
                ReleaseText.enabled = true;
            }

            if (HoldText.enabled || ReleaseText.enabled)
            {
                if (_timeToDisableHoldText > 0.0f && Time.time > _timeToDisableHoldText)
                {
                    HoldText.enabled = false;
                    ReleaseText.enabled = false;
                }
            }

            int i = 0;
            // Only one drag runs at a time, so waypoints are read only while no tween is moving.
            if (!_moving)
            {
                Vector3 last = Vector3.zero;

                foreach (var position in Taptracker)
                {
                    // The first waypoint only places the indicator once its start time is reached.
                    // Because the step becomes 1 inside the loop, the next iteration starts the
                    // first drag in the same frame.
                    if (_tapStep == 0)
                    {
                        if (_tapStep == i && Time.time - _startTime >= position.z)
                        {
                            _tap.transform.position = new Vector2(position.x, position.y);
                            _tapStep++;
                        }
                    }
                    else
                    {
                        if (_tapStep == i)
                        {
                            _moving = true;
                            // A waypoint within 0.1 units of the current spot acts as a pause: the
                            // indicator is hidden while a tween of z seconds still runs to keep
                            // the timing.
                            if (Vector2.Distance(_tap.transform.position, new Vector2(position.x, position.y)) < 0.1f)
                            {
                                DisableTap();
                            }
                            else
                            {
                                _tapGhost.ClearTrail();
                                EnableTap();

                                // DragText sits at the screen point halfway between the current
                                // spot and the target.
                                DragText.transform.position = Camera.main.WorldToScreenPoint(new Vector2((_tap.transform.position.x + position.x) / 2, (_tap.transform.position.y + position.y) / 2));
                                DragText.enabled = true;

                                if (!_firstCycleCompleted)
                                {
                                    // The ninja jump uses the offset from the previous waypoint
                                    // and waits for the tween duration, so it fires as the
                                    // indicator arrives.
                                    StartCoroutine(NinjaJumpWithDelay(new Vector2(position.x - last.x, position.y - last.y), position.z));
                                }
                            }

                            // TapMoveCompleted advances to the next waypoint when this tween
                            // finishes.
                            _tap.transform.DOMove(new Vector2(position.x, position.y), position.z).OnComplete(TapMoveCompleted);
                        }
                    }
                    i++;
                    last = position;
                }

                // When i equals _tapStep, every waypoint has been passed. An empty Taptracker ends
                // drags at once, but the end of the cycle then indexes Taptracker[0], so the list
                // needs at least one entry.
                if (_tapStep == i)
                {
                    DisableTap();
                    _endDrags = true;
                }
            }

            i = 0;
            foreach (var position in SingleTapTracker)
            {
                // Only the entry at the current step is checked, but the step rises inside the
                // loop, so several due entries can fire in one frame.
                if (_singleTapStep == i && Time.time - _startTime >= position.z)
                {
                    var go = Instantiate(TutorialSingleTap, new Vector2(position.x, position.y), Quaternion.identity) as GameObject;

                    // The hint text sits 6% of the screen height below the marker, and the expiry
                    // check above hides it one second later.
                    TapText.transform.position = Camera.main.WorldToScreenPoint(new Vector2(position.x, position.y)) + new Vector3(0, -Screen.height * 0.06f, 0);
                    TapText.enabled = true;
                    _timeToDisableTapText = Time.time + 1.0f;

                    Destroy(go, 1.0f);
                    _singleTapStep++;

                    if (!_firstCycleCompleted)
                    {
                        // 0.8 s later the ninja swings its sword if MOVING, or otherwise throws a
                        // shuriken at the marker.
                        StartCoroutine(TapWithDelay(new Vector2(position.x, position.y), 0.8f));
                    }
                }
                i++;
            }

            if (_singleTapStep == i)
            {
                _endTaps = true;
            }

            i = 0;
            foreach (var position in SingleHoldTracker)
            {
                if (_singleHoldStep == i && Time.time - _startTime >= position.z)
                {
                    var go = Instantiate(TutorialSingleHold, new Vector2(position.x, position.y), Quaternion.identity) as GameObject;

                    HoldText.transform.position = Camera.main.WorldToScreenPoint(new Vector2(position.x, position.y)) + new Vector3(0, -Screen.height * 0.06f, 0);
                    HoldText.enabled = true;
                    // The hold hint lasts 2 s, while the marker object lives 5 s.
                    _timeToDisableHoldText = Time.time + 2.0f;

                    Destroy(go, 5.0f);
                    _singleHoldStep++;

                    if (!_firstCycleCompleted)
                    {
                        // A zero release lead selects the teleport demo and freezes the ninja
                        // first. Any other value selects an arrow throw 1.6 s later.
                        if (SecondsBeforeHoldEndsToShowRelease == 0.0f)
                        {
                            _ninjaController.FreezeNinja();
                            StartCoroutine(TeleportWithDelay(new Vector2(position.x, position.y), 0.5f));
                        }
                        else
                        {
                            StartCoroutine(ThrowArrowWithDelay(new Vector2(position.x, position.y), 1.6f));
                        }
                    }
                }
                i++;
            }

            if (_singleHoldStep == i)
            {
                _endHolds = true;
            }

            // A cycle ends when all three tracks are exhausted, and the tracks restart 0.5 s
            // later.
            if (_endDrags && _endHolds && _endTaps)
            {
                _startTime = Time.time + _extraDelay;
                _endDrags = false;
                _endHolds = false;
                _endTaps = false;
                _tapStep = 0;
                _singleTapStep = 0;
                _singleHoldStep = 0;

                if (!_firstCycleCompleted && !_watchAndLearnInterrupted)
                {
                    // After the demo the tracks restart at now + 0.5 s, and the first drag begins
                    // Taptracker[0].z after that. Ready is scheduled for that moment and restarts
                    // the tracks itself.
                    StartCoroutine(UnlockWatchAndLearn(_extraDelay + Taptracker[0].z));
                } else
                {
                    // Reached when the cycle that just ended was the player's replay or followed a
                    // skip.
                    _secondCycleCompleted = true;
                }

                // Set before the replay begins so that no further ninja moves are scheduled.
                _firstCycleCompleted = true;
            }
        }
    }

    private void TapMoveCompleted()
    {
        // A completion that arrives while the step is 0 leaves the counter untouched.
        if (_tapStep > 0)
        {
            _tapStep++;
            _moving = false;
            DragText.enabled = false;
        }
    }

    private void DisableTap()
    {
        // The trail is cleared before hiding, so no old trail remains when the indicator is shown
        // again.
        _tapGhost.ClearTrail();
        _tapGhost.gameObject.SetActive(false);
    }

    private void EnableTap()
    {
        _tapGhost.gameObject.SetActive(true);
    }

    /// <summary>
    /// Acts only if no skip happened during the delay. It registers the level for skipping, without
    /// duplicates, then hands control to the player.
    /// </summary>
    private IEnumerator UnlockWatchAndLearn(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!_watchAndLearnInterrupted)
        {
            if (!GameManager.Instance.AllowSkipWatchAndLearn.Contains(GameManager.Instance.CurrentLevel))
            {
                GameManager.Instance.AllowSkipWatchAndLearn.Add(GameManager.Instance.CurrentLevel);
            }

            Ready();
        }
    }

    /// <summary>
    /// Each delayed action drops out if a skip happened while it waited.
    /// </summary>
    private IEnumerator NinjaJumpWithDelay(Vector2 vector, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!_watchAndLearnInterrupted)
        {
            _ninjaController.SimulateJump(vector);
        }
    }

    private IEnumerator TapWithDelay(Vector2 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!_watchAndLearnInterrupted)
        {
            if (_ninjaController.GetState() == NinjaController.stateEnum.MOVING)
            {
                _ninjaController.SwingSword();
            }
            else
            {
                _ninjaController.ThrowShuriken(position);
            }
        }
    }

    private IEnumerator ThrowArrowWithDelay(Vector2 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!_watchAndLearnInterrupted)
        {
            _ninjaController.ThrowArrow(position);
        }
    }

    private IEnumerator TeleportWithDelay(Vector2 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!_watchAndLearnInterrupted)
        {
            _ninjaController.Teleport(position);
        }
    }

    /// <summary>
    /// Public entry for the skip button; the check runs after a short delay.
    /// </summary>
    public void SkipWatchAndLearn()
    {
        StartCoroutine(SkipWatchAndLearnDelay(0.1f));
    }

    private IEnumerator SkipWatchAndLearnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // A skip pressed during a teleport is ignored and must be repeated.
        if (!_ninjaController.GetState().Equals(NinjaController.stateEnum.TELEPORTING))
        {
            _firstCycleCompleted = true;
            _watchAndLearnInterrupted = true;
            Ready();
        }
    }

    /// <summary>
    /// Hands control to the player. It returns the ninja to its saved position with zero velocity
    /// and reset power-ups, clears GameManager's watch-and-learn flag and returns active arrows to
    /// the pool. It then shows the try-it text, hides the hints and restarts all tracks from a new
    /// _startTime.
    /// </summary>
    private void Ready()
    {
        // Replaces the float.MaxValue set in Awake.
        GameManager.Instance.TimeToRefillDojo = Time.time;
        _startTime = Time.time + _extraDelay;
        _endDrags = false;
        _endHolds = false;
        _endTaps = false;
        _tapStep = 0;
        _singleTapStep = 0;
        _singleHoldStep = 0;
        // A drag tween still running would advance the replay's steps when it completes.
        _tap.transform.DOKill(false);

        _ninjaController.gameObject.transform.position = _originalNinjaPosition;
        _ninjaController.gameObject.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
        _ninjaController.ResetPowerUps();

        GameManager.Instance.WatchAndLearn = false;
        foreach (var arrow in GameObject.FindObjectsOfType<ArrowController>())
        {
            if (arrow.gameObject.activeSelf)
            {
                PoolManager.Instance.Release(arrow.gameObject.name, arrow.gameObject, false);
            }
        }

        WatchAndLearnText.text = I18N.Instance.Get("Tutorial_NowYouTry");
        WatchAndLearnText.color = new Color(0, 0.2f, 0.95f);
        WatchAndLearnSkipButton.SetActive(false);

        _moving = false;
        DragText.enabled = false;
        HoldText.enabled = false;
        ReleaseText.enabled = false;
        TapText.enabled = false;
        DisableTap();
    }
}
