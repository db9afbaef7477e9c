/*
 * Controls the player ninja in a 2D level. Each frame, Update reads touch drags from TouchManager
 * and turns them into a jump, a teleport, a sword swing, a shuriken throw or an arrow shot,
 * according to the state field. Collision callbacks move that state along: Wall and SpecialWall
 * contacts hold the ninja with zero gravity, Ground contacts set GROUND one frame later, and
 * Obstacle contacts call Die. Die scatters the body fragments and schedules a scene reload, which
 * may wait for a video ad. EndLevelInactivate and RoofHit finish a level, and regular stages write
 * gold and best scores to PlayerPrefs. Awake must run before Update, because it fetches the
 * components, the canvas and the stage type from the scene name.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour on the ninja object. Awake dereferences the public GameObject fields (Sword,
/// Bow, the eye and tattoo objects, the fragment sets and SmokeActiveIndicator), so they must be
/// set before the scene starts.
/// </summary>
public class NinjaController : MonoBehaviour
{
	/// <summary>
	/// The integer stored under "SelectedSkin" is cast straight to this enum, so the declared order
	/// is what the stored values mean: 0 Black, 1 Green, 2 Pink, 3 White. The enum name also builds
	/// the sprite prefix, for example "NinjaPink".
	/// </summary>
	public enum SpriteColor { Black, Green, Pink, White };
	
	/// <summary>
	/// How the code uses each state: GROUND is standing on Ground, MOVING is flying after a jump or
	/// after leaving a wall, WALLGRABBING is held on a Wall, STATIC is held on a SpecialWall,
	/// TELEPORTING lasts between Teleport and TeleportStep2Finished, DEAD follows Die, and INACTIVE
	/// follows EndLevelInactivate. Most input checks exclude DEAD, INACTIVE and TELEPORTING.
	/// </summary>
	public enum stateEnum { GROUND, MOVING, WALLGRABBING, STATIC, TELEPORTING, DEAD, INACTIVE };
	private stateEnum _state;
	private enum wallEnum { LEFT, RIGHT };
	/// <summary>
	/// The side of the last wall hit, judged by the wall's x against the ninja's x. It decides the
	/// only direction a wall jump may take and which way the wall squash shifts. It starts as LEFT,
	/// the enum default.
	/// </summary>
	private wallEnum _currentWall;
	
	/// <summary>
	/// Explosion, Shuriken, Arrow and HitWallParticle are used only by name, as keys for
	/// PoolManager.Borrow. Sword and Bow are live child objects that are shown and hidden.
	/// </summary>
	public GameObject Sword, Bow, Explosion, Shuriken, Arrow, HitWallParticle, SpiralParticle, SmokeActiveIndicator;
	/// <summary>
	/// One of the four colour fragment sets, chosen in Awake from NinjaColor. Die detaches its
	/// Rigidbody2D children and pushes them apart.
	/// </summary>
	private GameObject _ninjaFragments;
	public GameObject NinjaFragmentsBlack, NinjaFragmentsGreen, NinjaFragmentsWhite, NinjaFragmentsPink;
	public SpriteColor NinjaColor;
	/// <summary>
	/// Every sprite under Resources "Skins/". LateUpdate looks up the sprite for the current
	/// animation frame in this array by name.
	/// </summary>
	private Sprite[] _skins;
	public GameObject EyesDefault, EyesSpecialTatics, EyesRage, EyesHeartGlasses, Injuries, TatooYinYang, RedBelt;
	
	// For tutorial
	public List<ParticleSystem> PredictionLineDots;

    private Rigidbody2D _rigidBody, _swordRigidBody;
    private BoxCollider2D _swordCollider;
    /// <summary>
    /// _grabClock limits how long a Wall grip holds. _bowClock is null while the bow is hidden, and
    /// a non-null clock means the bow is waiting to be hidden.
    /// </summary>
    private ClockManager _grabClock, _bowClock;
    private SpriteRenderer _spriteRenderer;
    private CameraController _cameraController;
    private GhostSprites _ghostSprites;
    private Animator _animator;
    private Collider2D _collider;
    /// <summary>
    /// Stored by Teleport and used by TeleportStep2Finished, so these fields carry the target
    /// across the two smoke steps.
    /// </summary>
    private Vector3 _teleportNewPosition;
    /// <summary>
    /// _freezeVelocity is saved by FreezeNinja. A teleport in watch-and-learn mode uses it when the
    /// body was frozen to a standstill.
    /// </summary>
    private Vector2 _teleportCurrentVelocity, _freezeVelocity;
    private CanvasController _canvasController;
    /// <summary>
    /// The grip time before gravity returns on a Wall. Update checks it through _grabClock.
    /// </summary>
    private const float _timeToGrabWall = 0.4f;
    /// <summary>
    /// A release that barely moved but was held at least this long fires an arrow instead of a
    /// sword or shuriken.
    /// </summary>
    private const float _timeToTriggerArrow = 0.4f;
    /// <summary>
    /// A drag still held after this many seconds jumps at once, without waiting for the release.
    /// </summary>
    private const float _maxTimeHoldForJump = 0.5f;
    private const float _timeToHoldForTeleport = 0.2f;
    private const float _timeToShowBow = 0.5f;
    /// <summary>
    /// A vertical speed above this counts as airborne, both for the animator and for allowing sword
    /// swings.
    /// </summary>
    private const float _lowVerticalSpeedLimit = 2f;
    /// <summary>
    /// A fraction of the screen dpi. At 320 dpi the drag tolerance is 32 pixels, and moves inside
    /// it count as taps.
    /// </summary>
    private const float _percentageToleranceToConsiderDrag = 0.1f;
    /// <summary>
    /// A shuriken pickup gives 3, or 40 on a bonus stage. An arrow pickup gives 3 on either.
    /// </summary>
    private const int _powerUpShurikenQuantity = 3, _powerUpShurikenQuantityBonus = 40, _powerUpArrowQuantity = 3, _powerUpArrowQuantityBonus = 3;
    private const float _powerUpSmokeBombTime = 5f;
    private const float _secondsToShowWeaponQuantity = 2f;
    private float _timeToHideWeaponQuantity;
    /// <summary>
    /// _autoClickWhenPossible stores a tap made when the sword could not swing and turns it into a
    /// sword hit on a later frame. _swordAttackInCooldown allows one swing per flight, and a
    /// landing, a wall contact or a jump clears it.
    /// </summary>
    private bool _autoClickWhenPossible, _swordAttackInCooldown;
    /// <summary>
    /// Touch ids already used up (by a jump, a teleport, or beginning while time was stopped).
    /// Later phases of those touches are skipped, and their ENDED phase removes the id.
    /// </summary>
    private List<int> _dragsToIgnore;
    private bool _rotatingSword;
    private List<Transform> _ninjaFragmentsList;
    private int _shurikenQuantity, _arrowQuantity;
    /// <summary>
    /// Created in Awake with zero duration and replaced by a 5 s clock on a smoke bomb pickup. A
    /// teleport needs it unexpired, and TeleportStep2Finished forces it to expire.
    /// </summary>
    private ClockManager _smokeBombClock;
    private bool _predictionLineActivated;
    /// <summary>
    /// Stage type, set in Awake from the scene name. It changes input, scoring, restart delay and
    /// messages.
    /// </summary>
    private bool _dojo, _secret, _bonus;
    /// <summary>
    /// Stays at -1 until the first release after the intro starts the level. SetGround checks the
    /// sign to skip the landing squash and sound before the start.
    /// </summary>
    private float _startTime;
    private int _enemiesKilled;
    private const int _goldBasicTraining = 30;
    /// <summary>
    /// _maxGoldDueTime and _maxGoldDueKills are passed to GetScore and also used as the full marks
    /// in the penalty lines of the end message.
    /// </summary>
    private const int _goldFirstFinish = 50, _goldReplay = 20, _maxGoldDueTime = 70, _maxGoldDueKills = 30;
    /// <summary>
    /// The scale captured in Awake. Every squash tween returns the transform to it.
    /// </summary>
    private Vector2 _originalScale;
    private AudioSource _audioSource;
    public AudioClip ArrowAndShurikenThrowSound, ArrowJumpSound, ArrowJumpFXSound, DeathSound1, DeathSound2, DeathFXSound, GroundHitSound, PowerUpSound, SwordSwingSound, WallHitSound, SmokeBombSound, FinishLevelSound, WeaponDepletedSound, PowerUpSmokeBombSound;
    private bool _levelHasArrow, _levelHasShuriken;
    private float _toleranceToConsiderDrag;
	private bool _onAir;
	/// <summary>
	/// Upside-down stage flags. _warningDeviceFlatPenalty allows one flat reading without penalty.
	/// _deviceFlatPenalty halves the final score parts in EndLevelInactivate.
	/// </summary>
	private bool _upsidedownStage, _upsidedownCamera, _deviceFlatPenalty, _warningDeviceFlatPenalty;
	/// <summary>
	/// Side of the square, in world units, around the ninja's centre that counts as tapping the
	/// ninja, so it reaches 0.9 each way.
	/// </summary>
	private const float _ninjaSize = 1.8f;
	private string _spritePrefix;
	/// <summary>
	/// Set by Die on regular stages. RestartNow offers a video ad only when it is above 60.
	/// </summary>
	private int _percentageProgression;
	/// <summary>
	/// A release restarts a dead ninja only from 0.75 s after this time.
	/// </summary>
	private float _timeOfDeath;
	private stateEnum lastState;
	private float _lastKill;
	/// <summary>
	/// _lastKill is the time of the previous kill. _comboKill counts kills that come within one
	/// second of each other.
	/// </summary>
	private int _comboKill;
	/// <summary>
	/// The pending delayed restart. It is stopped when a tap restarts early, so RestartNow does not
	/// also run from the coroutine.
	/// </summary>
	private Coroutine _restartCoroutine;

    /// <summary>
    /// Runs on each scene load, and every restart reloads the scene, so each attempt starts here.
    /// It resets the GameManager flags and this ninja's counters, finds components, sets the stage
    /// flags, applies the saved skin, eyes and tattoo, and increments Attempt.
    /// </summary>
    private void Awake()
    {
    	// Garbage collector
    	System.GC.Collect();
    	
    	// Time scale
    	Time.timeScale = 1f;
    	
    	// Start Pool
    	PoolManager.Instance.Setup();
    	
    	// Check state
		GameManager.Instance.IntroFinished = false;
		// LevelStarted becomes true only on the first release after the intro, in Update.
		GameManager.Instance.LevelStarted = false;
		GameManager.Instance.CheckForInvisibility();
		
		// Define tolerance based on screen
		_toleranceToConsiderDrag = Screen.dpi * _percentageToleranceToConsiderDrag;
		
        // Get component objects
        this._rigidBody = GetComponent<Rigidbody2D>();
        // The sword's own body and collider only matter after death, when Die turns the sword into
        // a loose physics object. The collider is kept off until then.
        this._swordRigidBody = Sword.GetComponent<Rigidbody2D>();
        this._swordCollider = Sword.GetComponent<BoxCollider2D>();		
        this._swordCollider.enabled = false;
        this._spriteRenderer = GetComponent<SpriteRenderer>();
        // Camera.main must carry a CameraController, which Teleport uses.
        this._cameraController = Camera.main.GetComponent<CameraController>();
        this._ghostSprites = GetComponent<GhostSprites>();
        this._animator = GetComponent<Animator>();
        // The ghost trail stays off until ArrowJump turns it on. Update turns it off again once
        // the ninja stops rising.
        this._ghostSprites.enabled = false;
		
		// Grab
		this._grabClock = new ClockManager(_timeToGrabWall);
		
        // Initial state
        this._state = stateEnum.GROUND;

        // Initialize touch
        TouchManager.Instance.Setup(10f, 2f);

        // Initialize dragsToIgnore
        this._dragsToIgnore = new List<int>();
        
        // Original scale
        this._originalScale = transform.localScale;
        
        // Get canvas object
        Canvas canvas = FindObjectOfType<Canvas>();
        canvas.transform.SetParent(null);
        this._canvasController = canvas.GetComponent<CanvasController>();
        
        // Get collider
        this._collider = GetComponent<Collider2D>();
        
        // Reset auto-click
        this._autoClickWhenPossible = false;
        
        // Reset sword cooldown
        this._swordAttackInCooldown = false;
        
        // Reset power ups
        this._shurikenQuantity = 0;
        this._arrowQuantity = 0;
        
        // Reset progression
        this._percentageProgression = 0;
        
        // Create clocks
        this._smokeBombClock = new ClockManager(0f);
        
        // Hide weapon counter
        this._canvasController.WeaponCounter.text = _shurikenQuantity.ToString();
        // The counter starts hidden with text "0". ShowWeaponQuantity shows it on pickups and
        // throws.
        this._canvasController.WeaponCounter.enabled = false;
        this._canvasController.ShurikenImage.enabled = false;
        this._canvasController.ArrowImage.enabled = false;
        
        // Hide pause button
        this._canvasController.PauseButton.gameObject.SetActive(false);
        
        // Restart weapon hide time
        this._timeToHideWeaponQuantity = 0f;
        
        // Reset time of death
        this._timeOfDeath = 0f;
        
        // Prediction line
        _predictionLineActivated = false;
        // WatchAndLearn blocks every drag branch in Update. Dojo scenes set it to true below, so
        // input waits until other code clears it.
        GameManager.Instance.WatchAndLearn = false;
        
        // Set type of stage
        _dojo = false;
        _secret = false;
        _bonus = false;
        string stageName = SceneManager.GetActiveScene().name;
        // The names are tested in order, so a name containing both "Dojo" and "Secret" counts as a
        // dojo.
        if (stageName.Contains("Dojo")) { // Tutorial Stage
        	_predictionLineActivated = true;
        	GameManager.Instance.WatchAndLearn = true;
        	_dojo = true;
        } else if (stageName.Contains("Secret")) { // Secret Stage
        	_secret = true;
        } else if (stageName.Contains("Bonus")) { // Bonus Stage
        	_bonus = true;
        	// Fly, you fools!
        	_rigidBody.gravityScale = 0f;
        	_state = stateEnum.GROUND;
        }
        _enemiesKilled = 0;
        _startTime = -1f;
        
        // Set Audio Source
        _audioSource = GetComponent<AudioSource>();
        
        // Load sword and bow skins
        GameManager.Instance.LoadSkin(Sword);
        GameManager.Instance.LoadSkin(Bow);
        
        // Load ninja skin
        NinjaColor = (SpriteColor)PlayerPrefs.GetInt("SelectedSkin", 0);
        this._spritePrefix = "Ninja" + Enum.GetName(typeof(SpriteColor), NinjaColor);
        
        // Load eyes or glasses
        int selectedEyes = PlayerPrefs.GetInt("SelectedEye", 0);	
		EyesDefault.SetActive(false);
		EyesSpecialTatics.SetActive(false);
		EyesRage.SetActive(false);
		EyesHeartGlasses.SetActive(false);
		if (selectedEyes == 0) {
			EyesDefault.SetActive(true);
		} else if (selectedEyes == 1) {
			EyesSpecialTatics.SetActive(true);
		} else if (selectedEyes == 2) {
			EyesRage.SetActive(true);
		} else if (selectedEyes == 3) {
			EyesHeartGlasses.SetActive(true);
		}
		
		// Load tatoo
		int selectedTatoo = PlayerPrefs.GetInt("SelectedTatoo", 0);	
		Injuries.SetActive(false);
	    TatooYinYang.SetActive(false);
	    RedBelt.SetActive(false);
		if (selectedTatoo == 1) {
			Injuries.SetActive(true);
		} else if (selectedTatoo == 2) {
			TatooYinYang.SetActive(true);
		} else if (selectedTatoo == 3) {
			RedBelt.SetActive(true);
		}
		
		// Load skins
		this._skins = Resources.LoadAll<Sprite>("Skins/");
		// Get ninja fragments
		switch (NinjaColor)
		{
			case SpriteColor.Black: this._ninjaFragments = NinjaFragmentsBlack; break;
			case SpriteColor.Green: this._ninjaFragments = NinjaFragmentsGreen; break;
			case SpriteColor.White: this._ninjaFragments = NinjaFragmentsWhite; break;
			case SpriteColor.Pink: this._ninjaFragments = NinjaFragmentsPink; break;
		}

		// Power ups
		_levelHasArrow = false;
		_levelHasShuriken = false;
		// These flags decide whether an empty shuriken or arrow count plays the depleted sound. On
		// levels without that pickup, an empty tap stays silent.
		if (GameObject.FindGameObjectsWithTag("PowerUpArrow").Length > 0) {
			_levelHasArrow = true;
		}
		if (GameObject.FindGameObjectsWithTag("PowerUpShuriken").Length > 0) {
			_levelHasShuriken = true;
		}
		
		// Down
		_onAir = false;

        // Update attempt
        GameManager.Instance.Attempt++;
        
		// Upside-down stage
		_deviceFlatPenalty = false;
		_warningDeviceFlatPenalty = false; // Smooths the automatic gyroscope adjustment
		_upsidedownCamera = false;
		GameManager.Instance.CameraUpsideDown = _upsidedownCamera; // Inverted arrows, and intro story
		// TurnScreen reschedules itself, so starting it here once keeps it polling for as long as
		// this object exists.
		if (GameManager.Instance.CheckForUpsidedown()) {
			_upsidedownStage = true;
			StartCoroutine(TurnScreen(GameManager.Instance.Attempt > 1));
		}

        // Show sword
        if (!_dojo && !_bonus && GameManager.Instance.Attempt == 1)
        {
		    Sword.SetActive(true);
			Sword.transform.DOMoveY(Sword.transform.position.y - 0.25f, 0.5f);
	    	Sword.transform.DORotate(new Vector3(0, 0, -100f), 2.9f, RotateMode.Fast).SetEase(Ease.InOutExpo).OnComplete(ResetSword);
        }
    }
    
    /// <summary>
    /// Hides the sword, zeroes its rotation and raises it by the 0.25 that Awake's tween took off,
    /// so SwingSword later starts from the resting pose.
    /// </summary>
    private void ResetSword() {
    	Sword.SetActive(false);
    	Sword.transform.rotation = Quaternion.Euler(Vector3.zero);
    	Sword.transform.position = new Vector3(Sword.transform.position.x, Sword.transform.position.y + 0.25f, Sword.transform.position.z);    	
    }
    
    /// <summary>
    /// Polls every 2 s. On an upside-down stage it flips the camera 180° unless the device is held
    /// portrait upside down, and it counts flat-device readings toward a score penalty. Each pass
    /// ends by starting a fresh coroutine rather than looping. The first call uses 3 s rotations on
    /// a first attempt, and every later pass uses 1 s.
    /// </summary>
    private IEnumerator TurnScreen(bool quick) {
		if (_upsidedownStage) {
			if (!_deviceFlatPenalty && GameManager.Instance.LevelStarted) {
				// The angle between the device's z axis and the measured acceleration. A device
				// lying flat reads near 0° or near 180°, so readings under 25° or over 155° count
				// as flat.
				int angle = Mathf.RoundToInt(Mathf.Rad2Deg * Mathf.Acos(Input.acceleration.normalized.z));
				if (angle < 25 || angle > 155) {
					// The first flat reading only sets the warning. The warning is never cleared,
					// so any later flat reading, even many polls afterwards, sets the penalty.
					// Once the penalty is set, no more readings are taken.
					if (!_warningDeviceFlatPenalty) { // Smooths the process, and gives a last chance
						_warningDeviceFlatPenalty = true;
					} else {
						_deviceFlatPenalty = true;
					}
				}
			}
			
			bool portraitUpsideDown = Input.deviceOrientation.Equals(DeviceOrientation.PortraitUpsideDown);
			
			// The stage is shown inverted unless the player physically turns the phone upside
			// down, in which case the camera goes back to 0°. Each branch runs only on a change,
			// so the rotation is not restarted every poll.
			if (!_upsidedownCamera && !portraitUpsideDown) {
				Camera.main.transform.DORotate(new Vector3(0f, 0f, 180f), quick ? 1f : 3f, RotateMode.Fast);
				_upsidedownCamera = true;
			} else if (_upsidedownCamera && portraitUpsideDown) {
				Camera.main.transform.DORotate(new Vector3(0f, 0f, 0f), quick ? 1f : 3f, RotateMode.Fast);
				_upsidedownCamera = false;
			}
			
			GameManager.Instance.CameraUpsideDown = _upsidedownCamera;
		}
		
		// Repeat every 2s
		yield return new WaitForSeconds(2f);
		StartCoroutine(TurnScreen(true));
	}

    /// <summary>
    /// Shows the main and HUD panels, plus the tutorial panel in a dojo. On regular stages the
    /// level name gets a new line with the localized "Attempt" format, filled with the attempt
    /// number.
    /// </summary>
    private void Start()
    {
    	// Show dynamic texts
		_canvasController.MainPanel.gameObject.SetActive(true);
		_canvasController.HUDPanel.gameObject.SetActive(true);
		if (_dojo) {
			_canvasController.TutorialPanel.gameObject.SetActive(true);
		}
		_canvasController.LevelName.text = GameManager.Instance.GetLevelName() + (_dojo || _secret || _bonus ? string.Empty : Environment.NewLine +  string.Format(I18N.Instance.Get("Attempt"), GameManager.Instance.Attempt));
    }

    /// <summary>
    /// Works in two passes. It first reads every active drag into local flags (jump, teleport,
    /// sword, arrow, prediction preview), then applies them in a fixed order: jump or teleport,
    /// then sword, then shuriken if the sword did not swing, then arrow. At most one of the three
    /// weapons fires per frame. The rest is per-frame upkeep: bow timeout, counter hiding, ghost
    /// trail, animator air flags, the dead-body position, the smoke indicator, the prediction dots
    /// and a push away from walls.
    /// </summary>
    private void Update()
    {
    	// Bonus level has no deaths, so it ends by time
    	if (GameManager.Instance.LevelStarted && _bonus && _state != stateEnum.INACTIVE && Time.time - _startTime > GameManager.BonusLevelDuration) {
			EndLevelInactivate();    		
    	    // Simulate the roof reached, to show message at the end of the level
    		RoofHit();
    	}

        // Local variables
        float powerFactor = 0f;
        // These stay at their defaults unless a drag sets them this frame. tapPosition in
        // particular stays at the world origin on frames with no release or teleport.
        int direction = 1;
		bool jump = false, teleport = false, swordHit = false, arrowHit = false;
		bool showPredictionLine = false;
		Vector2 dragEndPosition = Vector2.zero;
		Vector3 tapPosition = Vector3.zero;
		
		// Hide main panel at any touch, or first movement
		if (_canvasController.MainPanel.gameObject.activeSelf && _state != stateEnum.DEAD)
		{
	    	// && binds tighter than ||, so the panel hides when a dojo's intro has finished or
	    	// when a non-dojo level has started.
	    	if (_dojo && GameManager.Instance.IntroFinished || !_dojo && GameManager.Instance.LevelStarted) {
				_canvasController.MainPanel.gameObject.SetActive(false);
			}
		}
		
        // Check the drag vector of each current drag
        for (int i = 0; i < TouchManager.Instance.DragPhase.Count; i++)
        {
            // Every current touch is handled in the same frame. When several touches set the same
            // local, the later index overwrites the earlier one.
            switch (TouchManager.Instance.DragPhase[i])
            {
                case TouchManager.DragPhaseEnum.BEGAN:
                	// A touch that begins while time is stopped goes into the ignore list, so none
                	// of its later phases acts.
                	if (Time.timeScale > 0f) {
						// The touch-down squash needs a grounded or clinging ninja (not flying,
						// teleporting, dead or finished), an intro that has finished and no
						// watch-and-learn mode.
						if (_state != stateEnum.INACTIVE && _state != stateEnum.DEAD && _state != stateEnum.TELEPORTING && _state != stateEnum.MOVING && GameManager.Instance.IntroFinished && !GameManager.Instance.WatchAndLearn)
						{
							if (_dragsToIgnore.Count == 0 || !_dragsToIgnore.Contains(TouchManager.Instance.DragTouchId[i]))
							{
						    	// A squash on touch-down gives feedback before the drag is
						    	// resolved; each half lasts 0.5 s.
						    	Deformation(0.5f);
							}
						}
                	} else {
                		_dragsToIgnore.Add(TouchManager.Instance.DragTouchId[i]);
                	}
                    break;
                case TouchManager.DragPhaseEnum.DRAGGING:
                    if (_state != stateEnum.INACTIVE && _state != stateEnum.DEAD && _state != stateEnum.TELEPORTING && GameManager.Instance.IntroFinished && !GameManager.Instance.WatchAndLearn)
                    {
                        if (_dragsToIgnore.Count == 0 || !_dragsToIgnore.Contains(TouchManager.Instance.DragTouchId[i]))
                        {
                            if (_state == stateEnum.MOVING) // Check for teleport
                            {
                                // A teleport needs a flying ninja, a touch held at least 0.2 s and
                                // a running smoke bomb clock.
                                if (TouchManager.Instance.GetDragDuration(i) >= _timeToHoldForTeleport && !_smokeBombClock.Expired())
                                {
                                    // The touch must have stayed within the drag tolerance, so a
                                    // hold teleports while a swipe does not.
                                    if (TouchManager.Instance.GetCurrentDragVector(i).magnitude <= _toleranceToConsiderDrag)
                                    {
					                    dragEndPosition = TouchManager.Instance.GetCurrentPosition(i);
					                    tapPosition = Camera.main.ScreenToWorldPoint(dragEndPosition);
					                    // Check between walls
										if (CheckBetweenWalls(tapPosition)) {
	                                        teleport = true;
	                                        _dragsToIgnore.Add(TouchManager.Instance.DragTouchId[i]);
										}
                                    }
                                }
                            }
                            else // Check for jump
                            {
								// Once a drag has lasted 0.5 s and left the tolerance, it jumps at
								// once and its id is consumed. A quicker drag jumps on its release
								// in the ENDED branch instead.
								if (TouchManager.Instance.GetDragDuration(i) >= _maxTimeHoldForJump)
								{
									Vector2 dragVector = TouchManager.Instance.GetCurrentDragVector(i);
		                            if (dragVector.magnitude > _toleranceToConsiderDrag)
		                            {
		                                jump = CheckForJump(dragVector, out direction, out powerFactor);
		                                // the drag has been consumed
		                                _dragsToIgnore.Add(TouchManager.Instance.DragTouchId[i]);
		                            }
								} else if (_predictionLineActivated) {
									Vector2 dragVector = TouchManager.Instance.GetCurrentDragVector(i);
		                            if (dragVector.magnitude > _toleranceToConsiderDrag)
		                            {
		                                showPredictionLine = CheckForJump(dragVector, out direction, out powerFactor);
		                            }
								}
                            }
                        }
                    }
                    break;
                case TouchManager.DragPhaseEnum.ENDED:
		    		// Back to normal
			    	DOTween.Kill(transform);
					transform.DOScale(_originalScale, 0.5f);
                    if (_state != stateEnum.INACTIVE && _state != stateEnum.DEAD && GameManager.Instance.IntroFinished && !GameManager.Instance.WatchAndLearn && Time.timeScale > 0f)
                    {
                        // Ignored ids skip the action, and the else branch removes them, so the
                        // list holds only live touches.
                        if (_dragsToIgnore.Count == 0 || !_dragsToIgnore.Contains(TouchManager.Instance.DragTouchId[i]))
                        {
                        	Vector2 dragVector = TouchManager.Instance.GetCurrentDragVector(i);
                        	dragEndPosition = TouchManager.Instance.DragEndPosition[i];
							tapPosition = Camera.main.ScreenToWorldPoint(dragEndPosition);
                            // Each release is read as one action. A drag past the tolerance is a
                            // jump. A still hold of at least 0.4 s is an arrow. Anything else is a
                            // tap for the sword or shuriken. While MOVING, the first two are
                            // excluded, so every release in flight is a tap.
                            if (dragVector.magnitude > _toleranceToConsiderDrag && _state != stateEnum.MOVING) // Check for jump
                            {
                            	if (_state != stateEnum.TELEPORTING) {
									jump = CheckForJump(dragVector, out direction, out powerFactor);
                            	}
                            }
                            else if (TouchManager.Instance.GetDragDuration(i) >= _timeToTriggerArrow && _state != stateEnum.MOVING) // Try arrow
                            {
                            	if (_state != stateEnum.TELEPORTING) {
		                        	arrowHit = true;
                            	}
                            }
                            else // Check for sword or shuriken
                            {
                            	if (_state != stateEnum.TELEPORTING) {
			                        swordHit = true;
                            	}
                                // Auto-click on next possible drag
                                if (((_state == stateEnum.STATIC || _state == stateEnum.GROUND || _state == stateEnum.WALLGRABBING) && TouchManager.Instance.DragTouchId.Count == 2) || (_state == stateEnum.TELEPORTING || _rotatingSword)) {
                                    _autoClickWhenPossible = true;
                                }
                            }
                        }
                        else if (_dragsToIgnore.Count > 0)
                        {
                            _dragsToIgnore.Remove(TouchManager.Instance.DragTouchId[i]);
                        }
                    } else if (_state == stateEnum.DEAD && !_dojo && Time.time >= _timeOfDeath + 0.75f) {
                    	if (_restartCoroutine != null) {
                    		StopCoroutine(_restartCoroutine);
                    		_restartCoroutine = null;
                    	}
						RestartNow();
				    }
                    TouchManager.Instance.ClearDrag(i);
                    // Start level
                    if (!GameManager.Instance.LevelStarted && GameManager.Instance.IntroFinished && !GameManager.Instance.WatchAndLearn) {
    					GameManager.Instance.LevelStarted = true;
    					_startTime = Time.time;
    					if (!_dojo) {
    						_canvasController.PauseButton.gameObject.SetActive(true);
    					}
                    }
                    break;
            }
        }
        
        // Auto-Click Management
		if (_state == stateEnum.MOVING || ((_state == stateEnum.STATIC || _state == stateEnum.GROUND || _state == stateEnum.WALLGRABBING) && _autoClickWhenPossible))
		{
        	if (_autoClickWhenPossible) {
        		swordHit = true;
        	}
			_autoClickWhenPossible = false;
        }
		
		// Check if needed to show or hide prediction line, of needed to execute jump, sword, shuriken, or arrow actions
		if (jump && _state != stateEnum.TELEPORTING && !_bonus)
		{
			DoJump(powerFactor, direction);
			_swordAttackInCooldown = false;
		}
		else if (teleport)
		{
			Teleport(tapPosition);
		}
		
		// After grab wall time, falls becouse wall is not solid anymore
		if (_state == stateEnum.WALLGRABBING && _grabClock.Expired() && !GameManager.Instance.WatchAndLearn) {
			_rigidBody.gravityScale = 1f;
		}
		
		// Sword hit
		bool weaponUsed = false;
		if (swordHit && !_swordAttackInCooldown && !_rotatingSword) {
			// A swing needs a flying ninja or a vertical speed above 2. A ninja holding still
			// swings only when the tap lands inside its own square; otherwise the tap goes to the
			// shuriken branch.
			if (_state == stateEnum.MOVING || (Mathf.Abs(_rigidBody.velocity.y) > _lowVerticalSpeedLimit || ((_state == stateEnum.STATIC || _state == stateEnum.GROUND || _state == stateEnum.WALLGRABBING) && CheckNinjaClick(tapPosition)))) {
				// Attack in progress while moving, so no more hits until stop
				if (_state == stateEnum.MOVING) {
					_swordAttackInCooldown = true;
				}
				SwingSword();
				weaponUsed = true;
			}
		}
		
		// Shuriken hit, when the sword was not swung
		if (swordHit && !weaponUsed) {
			if (_state == stateEnum.GROUND || _state == stateEnum.STATIC || _state == stateEnum.WALLGRABBING) {
				if (_shurikenQuantity <= 0) {
					if (_levelHasShuriken) {
		                _audioSource.PlayOneShot(WeaponDepletedSound, 0.065f);
		                ShowWeaponQuantity(false, 0);
					}
				} else {
		        	ThrowShuriken(tapPosition);
		        	_shurikenQuantity--;
		            ShowWeaponQuantity(false, -1);
		        }
				weaponUsed = true;
			}
		}		
		
		// Arrow hit
		if (arrowHit && !weaponUsed) {
			if (_state == stateEnum.GROUND || _state == stateEnum.STATIC || _state == stateEnum.WALLGRABBING) {
				if (_arrowQuantity <= 0) {
					if (_levelHasArrow) {
		                _audioSource.PlayOneShot(WeaponDepletedSound, 0.065f);
		                ShowWeaponQuantity(true, 0);
					}
				} else {
		        	ThrowArrow(tapPosition);
		        	_arrowQuantity--;
		            ShowWeaponQuantity(true, -1);
				}
			}
		}
		
		// Bow
        if (_bowClock != null && _bowClock.Expired()) {
        	_bowClock = null;
            Bow.SetActive(false);
        }        
		
		// Hide weapon counter
        if (Time.time > _timeToHideWeaponQuantity)
        {
            HideWeaponQuantity();
        }
        
        // Clear sprite shadow
        if (_rigidBody.velocity.y <= 0 && _ghostSprites.isActiveAndEnabled) {
        	_ghostSprites.enabled = false;
        	_ghostSprites.ClearTrail();
        }
        
		// On Air
		if (gameObject.activeSelf)
		{
			bool onAir = false;
			// Zero gravity (clinging, teleporting, or a bonus stage) never counts as airborne, and
			// neither does a vertical speed of 2 or less.
			if (_state != stateEnum.GROUND && _rigidBody.gravityScale == 1f && _state != stateEnum.DEAD) {
		        if (Mathf.Abs(_rigidBody.velocity.y) > _lowVerticalSpeedLimit)
		        {
		        	onAir = true;
		        }
			}
			if (onAir)
			{
				// The animator's OnAir bool is written only when airborne status changes, not
				// every frame.
				if (!_onAir) {
					_animator.SetBool("OnAir", true);			
					_onAir = true;
				}		
				// Vertical Speed
				if (jump || Time.frameCount % 2 == 0) { // Every two frames
					_animator.SetFloat("VerticalSpeed", _rigidBody.velocity.y);
				}
			}
			else if (_onAir)
			{
				_animator.SetBool("OnAir", false);
				_onAir = false;
			}
		}		

		// Dead ninja recenter
		if (_state == stateEnum.DEAD) {
			// A dead ninja's transform follows the centre of its scattered fragments. The Vector2
			// sets z to 0.
			transform.position = GetAverageFragmentPosition();
		}
		
		// Smoke Active Indicator
		if (SmokeActiveIndicator.activeSelf && _smokeBombClock.Expired()) {
			SmokeActiveIndicator.SetActive(false);
		}
		
		// Draw Prediction Line
		if (showPredictionLine) {
			DrawPredictionLine(powerFactor, direction);
		}

		// Avoid low hits
		if (_state == stateEnum.MOVING)
		{
	        // A flying ninja with almost no horizontal speed that is falling faster than 1 is
	        // nudged away from a wall closer than 1 unit. Both rays must find a wall within 50
	        // units. The right side is checked first, so a right wall 0.8 away gives a -0.5
	        // impulse even if the left wall is also close.
	        if (System.Math.Abs(_rigidBody.velocity.x) < 0.01f)
	        {
	        	if (_rigidBody.velocity.y < -1) {
	        		RaycastHit2D hit, hit2;
					hit = Physics2D.Raycast(transform.position, Vector2.left, 50f, LayerMask.GetMask("Wall"));
					if (hit.collider != null)
					{
						float left = hit.distance;
						hit2 = Physics2D.Raycast(transform.position, Vector2.right, 50f, LayerMask.GetMask("Wall"));
						if (hit2.collider != null)
						{
							float right = hit2.distance;
							if (right <= 1) {
								_rigidBody.AddForce(new Vector3(-0.5f, 0f, 0f), ForceMode2D.Impulse);
							} else if (left <= 1) {
								_rigidBody.AddForce(new Vector3(0.5f, 0f, 0f), ForceMode2D.Impulse);
							}
						}
					}
				}
	        }
		}
    }

	/// <summary>
	/// Runs after the animator has set this frame's sprite and swaps in the same frame in the
	/// selected colour. The part of the name from its first '_' is joined to the colour prefix. For
	/// example, an animator sprite named "NinjaBlack_Run_3" with Pink selected becomes
	/// "NinjaPink_Run_3". If no loaded sprite has that name, Array.Find returns null and the
	/// renderer is left without a sprite.
	/// </summary>
	private void LateUpdate() {
		// Update the sprites
		var spriteSuffix = _spriteRenderer.sprite.name.Substring(_spriteRenderer.sprite.name.IndexOf('_'));
		var spriteName = this._spritePrefix + spriteSuffix;
		Sprite newSprite = Array.Find(this._skins, item => item.name == spriteName);
		_spriteRenderer.sprite = newSprite;
	}

    /// <summary>
    /// Previews a jump by stepping in 0.05 s increments with Physics2D.gravity, treating the jump
    /// vector directly as the starting velocity. Velocity is updated before position, so dot i sits
    /// at time (i+1)×0.05. For example, with vector (7, 12.94) and gravity -9.81, the first dot
    /// lies 0.35 right and about 0.62 up.
    /// </summary>
    private void DrawPredictionLine(float powerFactor, int direction) {
    	float interval = 0.05f;
    	Vector2 jumpPower = GetJumpPowerVector(powerFactor, direction);
    	float fakeX = transform.position.x;
    	float fakeY = transform.position.y;
    	float fakeYdir = jumpPower.y;
		for (int i = 0; i < PredictionLineDots.Count; i++) {
    		fakeYdir += Physics2D.gravity.y * interval;
    		fakeX += jumpPower.x * interval;
    		fakeY += fakeYdir * interval;
    		Vector3 position = new Vector3(fakeX, fakeY, transform.position.z);
    		PredictionLineDots[i].transform.position = position;
    		PredictionLineDots[i].gameObject.SetActive(true);
    	}
    }

    /// <summary>
    /// The second of three steps: Teleport, then this, then TeleportStep2Finished. It borrows a
    /// second Explosion at the stored target with teleportStep 2 and plays the smoke sound.
    /// </summary>
    public void TeleportStep1Finished()
    {
        // Change state
        _state = stateEnum.TELEPORTING;
        // Smoke bomb
        Hashtable hash = new Hashtable();        
        hash.Add("position", _teleportNewPosition);
        hash.Add("teleportStep", 2);
        PoolManager.Instance.Borrow(Explosion.name, hash);
        // Play FX Sound
        _audioSource.PlayOneShot(SmokeBombSound);
    }

    /// <summary>
    /// Ends a teleport only if the state is still TELEPORTING, so a death or level end in between
    /// is not undone. The ninja resumes the velocity saved by Teleport from the new point, and the
    /// smoke clock is forced to expire, so one pickup buys one teleport.
    /// </summary>
    public void TeleportStep2Finished()
    {
        if (_state == stateEnum.TELEPORTING)
        {
            // Change state again
            _state = stateEnum.MOVING;
            // Continue with old velocity
            _rigidBody.velocity = _teleportCurrentVelocity;
            _rigidBody.gravityScale = 1f;
            // Move ninja
            transform.position = _teleportNewPosition;
            // Restore sprite
            RestoreSprite();
            // Enable collider
            _collider.enabled = true;
            // Reset clock
            _smokeBombClock.ForceExpire();
            SmokeActiveIndicator.SetActive(false);
            // Stop FX sound
            _audioSource.Stop();
        }
    }

    /// <summary>
    /// Dispatches on the layer of the other collider: Wall grips, SpecialWall holds, Ground lands
    /// after a frame, and Obstacle kills. Contacts are ignored while dead, finished or teleporting.
    /// Wall hits then play the sound, raise dust and may squash.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Local Variable
        bool hitWall = false;
        bool playHitWallSound = true;
        
        if (_state != stateEnum.DEAD && _state != stateEnum.INACTIVE && _state != stateEnum.TELEPORTING) {
	        // Wall Grabbing
	        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Wall"))
	        {
	            _swordAttackInCooldown = false;
	            _state = stateEnum.WALLGRABBING;
	            // A contact at up to 10 upward speed grips: a fresh 0.4 s clock, a full stop and
	            // zero gravity. A faster upward hit keeps its vertical speed and only loses
	            // horizontal speed, so the ninja slides up the wall while the state already reads
	            // WALLGRABBING.
	            if (_rigidBody.velocity.y <= 10) {
		            _grabClock = new ClockManager(_timeToGrabWall);
	                _rigidBody.velocity = Vector2.zero;
		            _rigidBody.gravityScale = 0f;
	            } else {
            		_rigidBody.velocity = new Vector2(0f, _rigidBody.velocity.y);
	            }
				hitWall = true;
	        }
	        // Special Wall Grabbing
	        else if (collision.collider.gameObject.layer == LayerMask.NameToLayer("SpecialWall"))
	        {
	            _swordAttackInCooldown = false;
	            _state = stateEnum.STATIC;
	            _rigidBody.velocity = Vector2.zero;
	            _rigidBody.gravityScale = 0f;
				hitWall = true;
				// For a SpecialWall whose controller reports a non-zero Speed, the wall sound
				// still plays below, but the squash is skipped.
				if (collision.collider.gameObject.GetComponent<SpecialWallController>().Speed != 0) {
					playHitWallSound = false;
				}
	        }
	        // Ground Collision
	        else if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ground"))
	        {
	            _swordAttackInCooldown = false;
	            // SetGround waits a frame, and coroutines cannot start on an inactive object, so
	            // the activity check comes first.
	            if (gameObject.activeSelf) {
		            StartCoroutine(SetGround());
	            }
	        }
	        // Obstacle
	        else if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
	        {
	            Die();
	        }
	        
			// Play FX Sound
			if (hitWall) {
	            _audioSource.PlayOneShot(WallHitSound, 0.8f);
            
				// Hit dust
		        Vector2 contactPoint = collision.contacts[0].point;
		        wallEnum oldWallDirection = _currentWall;	        
		        if (collision.collider.transform.position.x > transform.position.x) {
		            this._currentWall = wallEnum.RIGHT;
		            // Smoke when hit
		            Hashtable hash = new Hashtable();
		            hash.Add("position", new Vector3(contactPoint.x, contactPoint.y, -0.5f));
		            hash.Add("rotation", Quaternion.Euler(new Vector3(0,270,0)));
		            PoolManager.Instance.Borrow(HitWallParticle.name, hash);
		        } else {
		            this._currentWall = wallEnum.LEFT;
		            // Smoke when hit
		            Hashtable hash = new Hashtable();
		            hash.Add("position", new Vector3(contactPoint.x, contactPoint.y, -0.5f));
		            hash.Add("rotation", Quaternion.Euler(new Vector3(0,90,0)));
		            PoolManager.Instance.Borrow(HitWallParticle.name, hash);
		        }
		        
				if (_predictionLineActivated) {
					ClearPredictionLine();
				}
		        
		        // The squash runs only when the wall side changes, so repeated contacts with the
		        // same wall do nothing. Because _currentWall starts as LEFT, the first contact
		        // with a left wall gives no squash.
		        if (playHitWallSound && oldWallDirection != _currentWall) {
			        Deformation(0.1f);
		        }
	        }
        }
    }
    
    /// <summary>
    /// The squash lasts twice the duration because it plays as a 2-loop yoyo. On the ground, y
    /// scales to 85% while the ninja drops by 0.85×scaleY/2, which is 0.425 at scale 1. On a wall,
    /// x scales to 85% and the ninja shifts the same amount toward _currentWall. Earlier transform
    /// tweens are killed first so squashes do not stack, and the other axis is eased back if an
    /// earlier squash left it changed. Other states do nothing.
    /// </summary>
    private void Deformation(float duration) {
		// Deformation
		float deformationExtent = 0.85f;
		if (_state == stateEnum.GROUND) {
			DOTween.Kill(transform);
			// Only animate if the deformation is active
			if (transform.localScale.x != _originalScale.x) {
				transform.DOScaleX(_originalScale.x, duration).SetEase(Ease.OutCubic);
			}
			transform.DOScaleY(deformationExtent * _originalScale.y, duration).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
			transform.DOMoveY(transform.position.y - deformationExtent * _originalScale.y / 2, duration).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
		} else if (_state.Equals(stateEnum.STATIC) || _state.Equals(stateEnum.WALLGRABBING)) {
			DOTween.Kill(transform);
			// Only animate if the deformation is active
			if (transform.localScale.y != _originalScale.y) {
				transform.DOScaleY(_originalScale.y, duration).SetEase(Ease.OutCubic);
			}		
			transform.DOScaleX(deformationExtent * _originalScale.x, duration).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
			if (_currentWall == wallEnum.RIGHT) {
				transform.DOMoveX(transform.position.x + deformationExtent * _originalScale.x / 2, duration).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
			} else {
				transform.DOMoveX(transform.position.x - deformationExtent * _originalScale.x / 2, duration).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
			}			
		}
    }
    
    /// <summary>
    /// Leaving the collider type that holds the ninja starts flight with gravity. Leaving a wall in
    /// any other state changes nothing.
    /// </summary>
    private void OnCollisionExit2D(Collision2D collision)
    {
        if (_state == stateEnum.WALLGRABBING && collision.collider.gameObject.layer == LayerMask.NameToLayer("Wall"))
        {
            _state = stateEnum.MOVING;
            _rigidBody.gravityScale = 1;
        }
        if (_state == stateEnum.STATIC && collision.collider.gameObject.layer == LayerMask.NameToLayer("SpecialWall"))
        {
            _state = stateEnum.MOVING;
            _rigidBody.gravityScale = 1;
        }
    }

    /// <summary>
    /// Fixes a ninja that stays touching a wall while marked as flying, so it grips again.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        if (_state == stateEnum.MOVING && collision.collider.gameObject.layer == LayerMask.NameToLayer("Wall"))
        {
            // The grab clock is not renewed here, so if it has already expired, Update sets
            // gravity back to 1 on the next frame and the ninja keeps sliding.
            _state = stateEnum.WALLGRABBING;
            _rigidBody.gravityScale = 0;
        }
    }
    
    /// <summary>
    /// The GROUND state is set one frame after the contact, so for that frame the previous state
    /// still applies. The landing squash and sound play only once the level has started.
    /// </summary>
    private IEnumerator SetGround() {
		yield return null;
		_state = stateEnum.GROUND;
		if (_startTime >= 0f) {
	    	Deformation(0.1f);
            _audioSource.PlayOneShot(GroundHitSound, 0.3f);
		}
    }

    /// <summary>
    /// Handles pickups by tag; other tags do nothing. A smoke bomb replaces the clock with a new 5
    /// s one instead of adding time. A picked-up object is hidden with SetActive(false). In
    /// watch-and-learn mode a copy is instantiated first and given DeactivateTemp.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
    	bool pickedUp = false;
		string tag = collider.tag;
		// Power ups
		if (tag.Equals("PowerUpShuriken")) {
			int shurikensPowerUp = _bonus ? _powerUpShurikenQuantityBonus : _powerUpShurikenQuantity;
			_shurikenQuantity += shurikensPowerUp;
            ShowWeaponQuantity(false, shurikensPowerUp);
            pickedUp = true;
		} else if (tag.Equals("PowerUpArrow")) {
			int arrowsPowerUp = _bonus ? _powerUpArrowQuantityBonus : _powerUpArrowQuantity;
			_arrowQuantity += arrowsPowerUp;
            ShowWeaponQuantity(true, arrowsPowerUp);        
            pickedUp = true;
		} else if (tag.Equals("PowerUpSmokeBomb")) {
	        _audioSource.PlayOneShot(PowerUpSmokeBombSound, 0.2f);
			_smokeBombClock = new ClockManager(_powerUpSmokeBombTime);
			SmokeActiveIndicator.SetActive(true);
            pickedUp = true;
		}
		if (pickedUp) {
			if (GameManager.Instance.WatchAndLearn) {
				GameObject newPowerUp = Instantiate(collider.gameObject);
				PowerUpController powerUpController = newPowerUp.GetComponent<PowerUpController>();
				powerUpController.DeactivateTemp();
			}
	        _audioSource.PlayOneShot(PowerUpSound, 0.5f);
			collider.gameObject.SetActive(false);
		}
    }

    /// <summary>
    /// Public and also called on Obstacle contacts. The panel and progression steps run first on
    /// regular stages. The death effects, the DEAD state, the scattering and the scheduled restart
    /// are skipped when the level is already finished (INACTIVE).
    /// </summary>
    public void Die()
    {    	
        ClearPredictionLine();
		_canvasController.PauseButton.gameObject.SetActive(false);
		_canvasController.TutorialPanel.gameObject.SetActive(true);
		if (!_dojo && !_secret && !_bonus) {
			// Progression
	        _percentageProgression = Mathf.RoundToInt(100f * GameManager.Instance.GetLevelProgression(transform.position, GetCurrentTime()));
	        // Save progression by level in PlayerPrefs
	        GameManager.Instance.SetProgressionInPlayerPrefs(GameManager.Instance.CurrentLevel, _percentageProgression);
	        // Normalize percentage
	        if (_percentageProgression > 99) {
	        	_percentageProgression = 99;
	        }
	        if (_percentageProgression < 1) {
	        	_percentageProgression = 1;
	        }
	        // Show progression at panel
	        _canvasController.LevelName.text = _percentageProgression + "%" + "    " + GameManager.Instance.GetLevelName();
	        _canvasController.MainPanel.gameObject.SetActive(true);
        }
        // Ninja dies once
        if (_state != stateEnum.INACTIVE) {
        	// Set time of death (to restart after)
        	_timeOfDeath = Time.time;
        	// Set no death camera again
        	FadeSpriteOutCamera[] fados = GameObject.FindObjectsOfType<FadeSpriteOutCamera>();
        	foreach (var fado in fados) {
        		if (fado.enabled) {
        			SpriteRenderer sr = fado.gameObject.GetComponent<SpriteRenderer>();
					fado.enabled = false;
					DOTween.To(() => sr.color, x => sr.color = x, new Color(sr.color.r, sr.color.g, sr.color.b, 1f), 2f);
				}
        	}
        	// Play FX Sound
            _audioSource.PlayOneShot(DeathFXSound, 0.7f);
            // Random.Range with ints excludes the upper bound, so this picks 0 or 1, one of the
            // two death cries with even odds.
            if (UnityEngine.Random.Range(0,2) == 0) {
	            _audioSource.PlayOneShot(DeathSound1, 0.15f);
            } else {
	            _audioSource.PlayOneShot(DeathSound2, 0.15f);
            }
            
            // Ninja out of level
            _state = stateEnum.DEAD;

            // Smoke is gone
            SmokeActiveIndicator.SetActive(false);
            
            // Kil ninja!
            FadeNinja(0.2f);

            // Deactivate collider
            _collider.enabled = false;

            // No gravity nor movement
            _rigidBody.gravityScale = 0;
            // The body becomes kinematic with gravity off, so it stays where Update puts it at the
            // fragments' centre.
            _rigidBody.isKinematic = true;

            // Force push to tear the body apart
            float pushForce = 25f;
            // Sword
            if (Sword.activeSelf) {
                // Release sword
                Sword.transform.SetParent(null);

                // Kil sword!
                DOTween.Kill(Sword.transform);

                _swordRigidBody.isKinematic = false;
                _swordRigidBody.gravityScale = 1;
                _swordCollider.enabled = true;

                _swordRigidBody.AddForce(UnityEngine.Random.Range(0.7f, 1.3f) * pushForce * new Vector3(UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1, 1, 0), ForceMode2D.Impulse);
                _swordRigidBody.AddTorque(UnityEngine.Random.Range(0.7f, 1.3f) * pushForce, ForceMode2D.Impulse);

                // Ghost sword begone
                GhostSprites swordGhost = Sword.GetComponent<GhostSprites>();
                swordGhost.ClearTrail();
                swordGhost.enabled = false;

                // Show pieces
                Sword.SetActive(true);
            }

            // Ninja pieces
            pushForce = 50f;
            this._ninjaFragmentsList = new List<Transform>();
            // Each fragment is detached and pushed by 50 × 0.7–1.3 along its offset from the
            // ninja's centre. A fragment exactly at the centre has a zero direction and gets no
            // push. The list feeds GetAverageFragmentPosition.
            foreach (Rigidbody2D fragment in this._ninjaFragments.GetComponentsInChildren<Rigidbody2D>())
            {
                fragment.gameObject.transform.SetParent(null);
                fragment.AddForce(UnityEngine.Random.Range(0.7f, 1.3f) * pushForce * (fragment.gameObject.transform.position - transform.position).normalized, ForceMode2D.Impulse);
                this._ninjaFragmentsList.Add(fragment.transform);
            }
            this._ninjaFragments.SetActive(true);

            // Blood when hit
            Hashtable hash = new Hashtable();
            hash.Add("position", new Vector3(transform.position.x, transform.position.y, -0.5f));
            hash.Add("rotation", Quaternion.Euler(new Vector3(0, 270, 0)));
            PoolManager.Instance.Borrow(HitWallParticle.name, hash);

            hash = new Hashtable();
            hash.Add("position", new Vector3(transform.position.x, transform.position.y, -0.5f));
            hash.Add("rotation", Quaternion.Euler(new Vector3(0, 90, 0)));
            PoolManager.Instance.Borrow(HitWallParticle.name, hash);

            hash = new Hashtable();
            hash.Add("position", new Vector3(transform.position.x, transform.position.y, -0.5f));
            hash.Add("rotation", Quaternion.Euler(new Vector3(0, 180, 0)));
            PoolManager.Instance.Borrow(HitWallParticle.name, hash);

            hash = new Hashtable();
            hash.Add("position", new Vector3(transform.position.x, transform.position.y, -0.5f));
            hash.Add("rotation", Quaternion.Euler(new Vector3(0, 0, 0)));
            PoolManager.Instance.Borrow(HitWallParticle.name, hash);

            // Restart level
            if (gameObject.activeSelf) {
				// The handle is kept so that a tap after 0.75 s can stop this delayed restart and
				// restart at once.
				_restartCoroutine = StartCoroutine(Restart());
            }
        }
    }
    
    /// <summary>
    /// Finishes the level and writes the result text, without showing the panel
    /// (ShowEndLevelMessage does that). It returns false for a dead ninja. Otherwise the ninja
    /// becomes INACTIVE with drag 2 and gravity, so it drifts instead of stopping dead. Then bonus,
    /// dojo and regular stages each compute their own message and gold.
    /// </summary>
    public bool EndLevelInactivate() {
		// Dates are stored in PlayerPrefs as "yyyyMMdd" strings and compared by calendar day.
		string timeFormat = "yyyyMMdd";
		// A dead ninja can not finish
		if (_state == stateEnum.DEAD) {
			return false;
		}
		_canvasController.PauseButton.gameObject.SetActive(false);
		if (_predictionLineActivated) {
			ClearPredictionLine();
		}
        // Ninja inactive
        _state = stateEnum.INACTIVE;
        _rigidBody.drag = 2.0f;
        _rigidBody.gravityScale = 1f;

        // Progression (force to 100)
		if (!_dojo && !_secret && !_bonus) {
	        GameManager.Instance.SetProgressionInPlayerPrefs(GameManager.Instance.CurrentLevel, 100);
		}
        
        _canvasController.EndLevelMsgText.text = I18N.Instance.Get("EndLevelMsg_WellDone") + Environment.NewLine;
        if (_secret) {
			_canvasController.EndLevelMsgText.alignment = TextAnchor.MiddleCenter;
		} else if (_bonus) {
			_canvasController.EndLevelMsgText.alignment = TextAnchor.UpperCenter;
			bool firstFinish = false;
			int bestScore = 100;
			// The bonus score is kills × 100/40, rounded. For example, 40 kills give 100 and 12
			// kills give 30.
			int score = Mathf.RoundToInt(_enemiesKilled * (bestScore / 40f));
			int currentGold = PlayerPrefs.GetInt("BonusLevelScore", 0);
			// A stored best of zero or less counts as a first finish, so a stored 0 is treated the
			// same as no record.
			if (currentGold <= 0) {
				currentGold = 0;
				firstFinish = true;
			}
			_canvasController.EndLevelMsgText.text += Environment.NewLine;
			if (firstFinish) {
				_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_FirstFinish") + " <color=#0000cd> " + bestScore + " </color>" + Environment.NewLine;
				// The penalty line shows bestScore - score, with a minus sign unless it is zero. A
				// score of 75 shows "-25".
				_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_EnemiesPenalty") + " <color=red>" + (bestScore - score == 0 ? string.Empty : "-") + (bestScore - score) + " </color>" + Environment.NewLine;
			} else {
				if (currentGold >= score) {
					if (currentGold == bestScore) {
						_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_AlreadyPerfect") + Environment.NewLine;
					} else if (currentGold == score) {
						_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_EqualledBest") + Environment.NewLine;
					} else {
				        _canvasController.EndLevelMsgText.text += string.Format(I18N.Instance.Get("EndLevelMsg_Behind"), currentGold - score) + Environment.NewLine;
					}
				} else {
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_NewRecord") + " <color=#0000cd> " + (bestScore - currentGold) + "</color>" + Environment.NewLine;
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_EnemiesPenalty") + " <color=red>" + (bestScore - score == 0 ? string.Empty : "-") + (bestScore - score) + " </color>" + Environment.NewLine;
				}
			}
			if (score == bestScore) {
				_canvasController.EndLevelMsgText.text += Environment.NewLine;
				_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_PerfectScore") + Environment.NewLine;
			}
			// Gold is only the gain over the stored best, and the best is updated with it. A best
			// of 60 and a score of 75 give 15 gold and a new best of 75. On a first finish the
			// whole score is paid.
			if (score - currentGold > 0) {
				_canvasController.EndLevelMsgText.text += Environment.NewLine;
				_canvasController.EndLevelMsgText.text += "<color=yellow>" + I18N.Instance.Get("EndLevelMsg_GoldAcquired") + " " + (score - currentGold) + "</color>" + Environment.NewLine;
				PlayerPrefs.SetInt("PlayerGold", PlayerPrefs.GetInt("PlayerGold", 0) + (score - currentGold));
				PlayerPrefs.SetInt("BonusLevelScore", score);
			}
		} else {
			int startTimeScore, runTimeScore, time;
			bool replayExtraGold = false;
			// GetScore splits the result into a start-time part and a run part and returns the
			// elapsed seconds. The messages below treat 70 and 30 as the full marks of those
			// parts.
			GameManager.Instance.GetScore(_startTime, _enemiesKilled, _maxGoldDueTime, _maxGoldDueKills, out startTimeScore, out runTimeScore, out time);
			// Inits tuto if needed
			int[] maxScores = GameManager.Instance.GetLevelsInPlayerPrefs();
			if (_dojo) { // No score system here
				_canvasController.EndLevelMsgText.alignment = TextAnchor.MiddleCenter;
				_canvasController.EndLevelMsgText.text += Environment.NewLine + string.Format(I18N.Instance.Get("EndLevelMsg_Time"), time) + Environment.NewLine;
				_canvasController.EndLevelMsgText.text += Environment.NewLine;
				// Finishing dojo level 4 for the first time gives 30 gold. The 0 written below
				// keeps it from being paid again.
				if (GameManager.Instance.CurrentLevel == 4 && maxScores[GameManager.Instance.CurrentLevel] < 0) { // First Tutorial
					PlayerPrefs.SetInt("PlayerGold", PlayerPrefs.GetInt("PlayerGold", 0) + _goldBasicTraining);
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_BasicTraining") + Environment.NewLine;
					_canvasController.EndLevelMsgText.text += Environment.NewLine;
					_canvasController.EndLevelMsgText.text += "<color=yellow>" + I18N.Instance.Get("EndLevelMsg_GoldAcquired") + " " + _goldBasicTraining + "</color>" + Environment.NewLine;
				}
				if (!string.IsNullOrEmpty(GameManager.Instance.ComplementaryTip)) {
					_canvasController.EndLevelMsgText.text += Environment.NewLine;
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get(GameManager.Instance.ComplementaryTip);
				}
				maxScores[GameManager.Instance.CurrentLevel] = 0; // Reset score in Tutorial
				PlayerPrefsX.SetIntArray("MaxScoreLevels", maxScores);
			} else { // Score system
				_canvasController.EndLevelMsgText.alignment = TextAnchor.UpperCenter;			
				int deviceAdjustmentPenalty = 0;
				if (_deviceFlatPenalty) { // Flat up-side down penalty
					// The flat-device penalty halves each part, rounding to even. For example, 55
					// and 21 lose 28 and 10, leaving 27 and 11, and the penalty shown is 38.
					int half_startTimeScore = Mathf.RoundToInt(startTimeScore / 2f);
					int half_runTimeScore = Mathf.RoundToInt(runTimeScore / 2f);
					startTimeScore -= half_startTimeScore;
					runTimeScore -= half_runTimeScore;
					deviceAdjustmentPenalty = half_startTimeScore + half_runTimeScore;
				}
				int levelScore = startTimeScore + runTimeScore;
				int maxLevelScore = maxScores[GameManager.Instance.CurrentLevel];
				bool firstFinish = false;
				if (maxLevelScore < 0) {
					maxLevelScore = 0;
					firstFinish = true;
				}
				// Gold is the gain over the previous best, never below 0. A first finish adds 50,
				// so a first score of 80 pays 130.
				int gold = levelScore - maxLevelScore;
				if (gold < 0) {
					gold = 0;
				}
				if (firstFinish) {
					gold += _goldFirstFinish;
				} else {
					string lastReplayDateKey = "LastReplayDateLevel" + GameManager.Instance.CurrentLevel;
					string lastReplayDateString = PlayerPrefs.GetString(lastReplayDateKey, string.Empty);
					// A replay bonus of 20 is paid at most once per local calendar day per level,
					// and the date is saved when it is paid.
					if (string.IsNullOrEmpty(lastReplayDateString) || DateTime.ParseExact(lastReplayDateString, timeFormat, null) < DateTime.Now.Date) {
						PlayerPrefs.SetString(lastReplayDateKey, DateTime.Now.Date.ToString(timeFormat));
						gold += _goldReplay;
						replayExtraGold = true;
					}
				}
				// The stored best is rewritten only when this run is equal or higher.
				if (levelScore >= maxLevelScore) {
					maxScores[GameManager.Instance.CurrentLevel] = levelScore;
					PlayerPrefsX.SetIntArray("MaxScoreLevels", maxScores);
				}
				_canvasController.EndLevelMsgText.text += Environment.NewLine;
        		PlayerPrefs.SetInt("PlayerGold", PlayerPrefs.GetInt("PlayerGold", 0) + gold);
				_canvasController.EndLevelMsgText.text += string.Format(I18N.Instance.Get("EndLevelMsg_Time"), time) + Environment.NewLine;
				_canvasController.EndLevelMsgText.text += Environment.NewLine;
				if (firstFinish) {
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_FirstFinish") + " <color=#0000cd> " + 150 + " </color>" + Environment.NewLine;
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_TimePenalty") + " <color=red>" + (_maxGoldDueTime - startTimeScore == 0 ? string.Empty : "-") + (_maxGoldDueTime - startTimeScore) + " </color>" + Environment.NewLine;
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_EnemiesPenalty") + " <color=red>" + (_maxGoldDueKills - runTimeScore == 0 ? string.Empty : "-") + (_maxGoldDueKills - runTimeScore) + " </color>" + Environment.NewLine;		
				} else {
					// Not a record: the message reports a best that was already 100, an equal
					// score, or how far behind this run is.
					if (maxLevelScore >= levelScore) {
						if (maxLevelScore == 100) {
							_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_AlreadyPerfect") + Environment.NewLine;
						} else if (maxLevelScore == levelScore) {
							_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_EqualledBest") + Environment.NewLine;
						} else {
					        _canvasController.EndLevelMsgText.text += string.Format(I18N.Instance.Get("EndLevelMsg_Behind"), maxLevelScore - levelScore) + Environment.NewLine;
						}
					} else {
						_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_NewRecord") + " <color=#0000cd> " + (100 - maxLevelScore) + "</color>" + Environment.NewLine;
						_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_TimePenalty") + " <color=red>" + (_maxGoldDueTime - startTimeScore == 0 ? string.Empty : "-") + (_maxGoldDueTime - startTimeScore) + " </color>" + Environment.NewLine;
						_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_EnemiesPenalty") + " <color=red>" + (_maxGoldDueKills - runTimeScore == 0 ? string.Empty : "-") + (_maxGoldDueKills - runTimeScore) + " </color>" + Environment.NewLine;	
					}
			        if (replayExtraGold) {
			        	_canvasController.EndLevelMsgText.text += Environment.NewLine;
			        	_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_ExtraFinish") + " <color=#0000cd> " + _goldReplay + " </color>" + Environment.NewLine;				    	
						_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_OncePerDay") + Environment.NewLine;	
			        }
				}
				if (levelScore == 100) {
					_canvasController.EndLevelMsgText.text += Environment.NewLine;					
					_canvasController.EndLevelMsgText.text += I18N.Instance.Get("EndLevelMsg_PerfectScore") + Environment.NewLine;	
				}
				_canvasController.EndLevelMsgText.text += Environment.NewLine;
				_canvasController.EndLevelMsgText.text += "<color=yellow>" + I18N.Instance.Get("EndLevelMsg_GoldAcquired") + " " + gold + "</color>" + Environment.NewLine;
				// The flat-device notice appears only when the halved score counted, that is, on a
				// first finish or a new record.
				if (_deviceFlatPenalty && deviceAdjustmentPenalty > 0) {
					if (firstFinish || levelScore > maxLevelScore) {
						_canvasController.EndLevelMsgText.text += "<color=orange>" + I18N.Instance.Get("EndLevelMsg_PenaltyMobileLyingFlat") + "</color>";
					}
				}
			}
		}
		return true;
    }
    
    /// <summary>
    /// Public finish effect, also used when the bonus timer ends. It fades the ninja over 1 s,
    /// shows the portal, and shows the message 2 s later. It does not change the state, so callers
    /// pair it with EndLevelInactivate.
    /// </summary>
    public void RoofHit() {
		// Fade Ninja
		FadeNinja(1f);

        // Portal
        SpiralParticle.SetActive(true);

        // Show message after
		if (gameObject.activeSelf) {
			StartCoroutine(ShowEndLevelMessage());
		}
		
        // Play FinishLevelSound
        _audioSource.PlayOneShot(FinishLevelSound, 0.2f);
    }

	private IEnumerator ShowEndLevelMessage() {
		yield return new WaitForSeconds(2f);
    	// Dojo levels 1 to 3 move on to the next level instead of showing the panel. Every other
    	// stage shows the end panel after 2 s.
    	if (_dojo) {
        	if (GameManager.Instance.CurrentLevel == 1 || GameManager.Instance.CurrentLevel == 2 || GameManager.Instance.CurrentLevel == 3) { // Auto go to 2nd, 3rt, and 4th steps
        		GameManager.Instance.AdvanceLevel();
        		yield break;
        	}
		}
        _canvasController.EndLevelMsgPanel.SetActive(true);
    }

    public bool ValidTarget()
    {
        // True only after the level has started and while the ninja is neither dead nor finished.
        return GameManager.Instance.LevelStarted && _state != stateEnum.DEAD && _state != stateEnum.INACTIVE;
    }

    /// <summary>
    /// Public launch used by arrow hits. The call is ignored when dead or finished. It adds an
    /// upward force in the default Force mode and keeps the horizontal speed.
    /// </summary>
    public void ArrowJump(float force)
    {
        if (_state != stateEnum.DEAD && _state != stateEnum.INACTIVE)
        {
            _swordAttackInCooldown = false;
            // Play FX Sound
            _audioSource.PlayOneShot(ArrowJumpSound, 0.5f);
            _audioSource.PlayOneShot(ArrowJumpFXSound, 0.2f);
            
            // Force zero go
            _rigidBody.velocity = new Vector2(_rigidBody.velocity.x, 0.00001f);
            _rigidBody.AddForce(new Vector2(0, force));
            
            // Draw sprite shadow fade
            _ghostSprites.enabled = true;
        }
    }

    public stateEnum GetState()
    {
        return _state;
    }

    /// <summary>
    /// Waits 8 s on a secret stage and 4 s elsewhere, unless a tap restarts earlier.
    /// </summary>
    private IEnumerator Restart()
    {
    	if (_secret) {
    		yield return new WaitForSeconds(8f);
    	} else {
    		yield return new WaitForSeconds(4f);
    	}
    	
    	RestartNow();
    }
    
    /// <summary>
    /// Chooses how to restart. A video ad is offered on regular stages after dying past 60%, only
    /// when the first run date is at least two days back, the last reward is more than three days
    /// old, and this level has had no ad check today. The check date is saved even when the ad is
    /// not ready. Otherwise a dojo shows its corrective tip panel if it has one, and everything
    /// else reloads the scene.
    /// </summary>
    private void RestartNow() {
		bool checkForVideoAd = false;
		string timeFormat = "yyyyMMdd";
		
		// Official video ads check
		if (_percentageProgression > 60f && !_dojo && !_secret && !_bonus) {
			string firstRunDateString = PlayerPrefs.GetString("FirstRunDate", string.Empty);
        	if (string.IsNullOrEmpty(firstRunDateString) || DateTime.ParseExact(firstRunDateString, timeFormat, null) < DateTime.Now.Date.AddDays(-1).Date) {
				string lastRewardDateString = PlayerPrefs.GetString("LastRewardDate", string.Empty);
	        	if (string.IsNullOrEmpty(lastRewardDateString) || DateTime.ParseExact(lastRewardDateString, timeFormat, null) < DateTime.Now.Date.AddDays(-3)) { // Each 3 days, there is reward
			    	string lastAdDateLevelKey = "LastAdDateLevel" + GameManager.Instance.CurrentLevel;
					string lastAdDateLevelString = PlayerPrefs.GetString(lastAdDateLevelKey, string.Empty);
		        	if (string.IsNullOrEmpty(lastAdDateLevelString) || DateTime.ParseExact(lastAdDateLevelString, timeFormat, null) < DateTime.Now.Date) {
		        		checkForVideoAd = true;
				        PlayerPrefs.SetString(lastAdDateLevelKey, DateTime.Now.Date.ToString(timeFormat));
		        	}
				}
	        }			
		}
		
		if (checkForVideoAd && Advertisement.IsReady()) {
			ShowOptions options = new ShowOptions();
			options.resultCallback = HandleShowResult;
			Advertisement.Show("video", options);
		} else {
			if (_dojo && !string.IsNullOrEmpty(GameManager.Instance.CorrectiveTip)) {
				_canvasController.CorrectiveTipText.text = I18N.Instance.Get(GameManager.Instance.CorrectiveTip);
				_canvasController.CorrectiveTipPanel.SetActive(true);
			} else {
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
			}
		}
    }
    
    /// <summary>
    /// Reloads the scene whatever the ad result, whether finished, skipped or failed.
    /// </summary>
    void HandleShowResult (ShowResult result)
	{
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}

    /// <summary>
    /// Fades the body and every active cosmetic child to alpha 0 over the duration. Inactive
    /// children keep their colour.
    /// </summary>
    private void FadeNinja(float duration)
    {
        // Fade sprites
        _spriteRenderer.DOFade(0, duration);
        if (EyesDefault.activeSelf) {
	        EyesDefault.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
        if (EyesSpecialTatics.activeSelf) {
	        EyesSpecialTatics.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
        if (EyesRage.activeSelf) {
	        EyesRage.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
        if (EyesHeartGlasses.activeSelf) {
	        EyesHeartGlasses.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
        if (Injuries.activeSelf) {
	        Injuries.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
        if (TatooYinYang.activeSelf) {
	        TatooYinYang.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
        if (RedBelt.activeSelf) {
	        RedBelt.GetComponent<SpriteRenderer>().DOFade(0, duration);
        }
    }

    /// <summary>
    /// Sets the body and the active cosmetic children back to white, which undoes FadeNinja's
    /// alpha.
    /// </summary>
    private void RestoreSprite()
    {
        // Restore sprites
        _spriteRenderer.color = Color.white;
        if (EyesDefault.activeSelf) {
	        EyesDefault.GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (EyesSpecialTatics.activeSelf) {
	        EyesSpecialTatics.GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (EyesRage.activeSelf) {
	        EyesRage.GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (EyesHeartGlasses.activeSelf) {
	        EyesHeartGlasses.GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (Injuries.activeSelf) {
	        Injuries.GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (TatooYinYang.activeSelf) {
	        TatooYinYang.GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (RedBelt.activeSelf) {
	        RedBelt.GetComponent<SpriteRenderer>().color = Color.white;
        }
    }
    
    /// <summary>
    /// Spins the sword by 405° relative to its start over 0.35 s. Starting from SwingSword's -45°,
    /// it ends upright. While the flag is set, new swings are refused and taps become stored
    /// auto-clicks.
    /// </summary>
    private void RotateSword() {
    	_rotatingSword = true;
    	Sword.transform.DORotate(new Vector3(0, 0, 360f + 45f), 0.35f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).OnComplete(SwordSpinCompleted);
    }    
    
    private void SwordSpinCompleted() {
    	_rotatingSword = false;
    	
    	Sword.SetActive(false);
    }

    /// <summary>
    /// Velocity is zeroed so the impulse alone defines the jump. Gravity 1 ends any grip. The
    /// sprite faces right (y rotation 180) when direction is 1. Squashes are cancelled and the
    /// scale eases back over 0.5 s.
    /// </summary>
    private void DoJump(float powerFactor, int direction)
    {
        // Clear prediction line
        ClearPredictionLine();
        
        // Clear gravity.
        _rigidBody.velocity = Vector2.zero;
        _rigidBody.gravityScale = 1;
        // Throw the ninjar
        _rigidBody.AddForce(GetJumpPowerVector(powerFactor, direction), ForceMode2D.Impulse);
        // Update status
        _state = stateEnum.MOVING;
        // Direction
        transform.rotation = Quaternion.Euler(new Vector3(0, direction == 1 ? 180 : 0, 0));
        // Back to normal
    	DOTween.Kill(transform);
		transform.DOScale(_originalScale, 0.5f);
    }
    
    private void ClearPredictionLine() {
		if (_predictionLineActivated) {
			for (int i = 0; i < PredictionLineDots.Count; i++) {
				PredictionLineDots[i].gameObject.SetActive(false);
			}
		}
    }
    
    /// <summary>
    /// The horizontal part is always 7 × direction. The vertical part is 4 + √powerFactor, from 4
    /// up to about 12.94 at the maximum factor of 80. A factor of 20 gives about 8.47.
    /// </summary>
    private Vector2 GetJumpPowerVector(float powerFactor, int direction) {
        float y = 4 + Mathf.Sqrt(powerFactor);
        return new Vector2(7.0f * direction, y);
    }
    
    /// <summary>
    /// A point counts as between walls only when a Wall lies within 50 units on both the left and
    /// the right, each at least 0.3 away.
    /// </summary>
    private bool CheckBetweenWalls(Vector2 position) {
		// Walls
		RaycastHit2D hit;
		hit = Physics2D.Raycast(position, Vector2.left, 50f, LayerMask.GetMask("Wall"));
		if (hit.collider == null) {
			return false;
		}
		if (hit.distance < 0.3f) {
			return false;
		}
		hit = Physics2D.Raycast(position, Vector2.right, 50f, LayerMask.GetMask("Wall"));
		if (hit.collider == null) {
			return false;
		}
		if (hit.distance < 0.3f) {
			return false;
		}
		return true;
    }
    
    /// <summary>
    /// Strict comparisons make the box open. With the ninja at (2, 3), a tap at (2.5, 3.8) is
    /// inside, while one at x 2.9 is not.
    /// </summary>
    private bool CheckNinjaClick(Vector3 position) {
		// Ninja as target
		if (position.x < transform.position.x + _ninjaSize / 2) {
			if (position.x > transform.position.x - _ninjaSize / 2) {
				if (position.y < transform.position.y + _ninjaSize / 2) {
					if (position.y > transform.position.y - _ninjaSize / 2) {
						// Valid
						return true;
					}
				}
			}
		}
		return false;
    }

    /// <summary>
    /// Reads a drag as a jump; only a standing ninja or a ninja on a wall can jump, and from a wall
    /// only away from it. With the camera upside down the drag is mirrored first so screen gestures
    /// still match the world. A purely vertical drag counts as a drag to the right.
    /// </summary>
    private bool CheckForJump(Vector2 dragVector, out int direction, out float powerFactor)
    {
    	if (_upsidedownCamera) {
			dragVector *= -1f;
    	}
        bool valid = false;
        direction = 0;
        powerFactor = 0.0f;
        // Jump
        if (_state == stateEnum.STATIC || _state == stateEnum.GROUND || _state == stateEnum.WALLGRABBING)
        {
            direction = (int)Mathf.Sign(dragVector.x);
            // Standing on Ground allows either direction. From a wall, only the direction away
            // from _currentWall is valid, so from a RIGHT wall the drag must point left. STATIC
            // uses the same wall test.
            if (_state == stateEnum.GROUND || (direction == -1 && _currentWall == wallEnum.RIGHT) || (direction == 1 && _currentWall == wallEnum.LEFT))
            {
                valid = true;
                if (dragVector.y > 0)
                {
                	// Mathf.Sign(0) is 1, so a purely vertical upward drag is a rightward jump
                	// with the maximum factor, 80.
                	if (Mathf.Approximately(dragVector.x, 0)) {
                		powerFactor = 20f * 4;
	                } else {
		                // The factor is the drag's rise over its run, limited to 0–2, times 40. A
		                // drag of (100, 50) gives 0.5 × 40 = 20. A drag that does not point up
		                // leaves the factor at 0, which is the lowest jump.
		                powerFactor = Mathf.Clamp(dragVector.y / Mathf.Abs(dragVector.x), 0, 2) * 20f * 2;
	                }
                }
            }
        }
        return valid;
    }

    /// <summary>
    /// Public scripted jump. CheckForJump's result is not checked, so DoJump runs anyway. In a
    /// state where no jump is allowed, direction and factor stay 0 and the ninja gets a straight-up
    /// jump of 4.
    /// </summary>
    public void SimulateJump(Vector2 dragVector)
    {
        int direction;
        float powerFactor;
        CheckForJump(dragVector, out direction, out powerFactor);
        DoJump(powerFactor, direction);
    }

    /// <summary>
    /// Empties both ammo counts and ends any smoke bomb, without updating the counter display.
    /// </summary>
    public void ResetPowerUps()
    {
        this._shurikenQuantity = 0;
        this._arrowQuantity = 0;
        this._smokeBombClock.ForceExpire();
    }

    /// <summary>
    /// Stops the ninja in place without changing its state and saves its velocity, which Teleport
    /// reuses in watch-and-learn mode.
    /// </summary>
    public void FreezeNinja()
    {
        _freezeVelocity = _rigidBody.velocity;
        _rigidBody.gravityScale = 0f;
        _rigidBody.velocity = Vector3.zero;
    }

    /// <summary>
    /// Borrows a shuriken at the ninja's position, aimed along the unit vector to the target in x
    /// and y. enemyProjectile false is passed with it. A target exactly at the ninja gives a zero
    /// direction.
    /// </summary>
    public void ThrowShuriken(Vector3 position) {
        // Get main vector from ninja to point
        Vector3 ninjaPosition = transform.position;
        Vector3 throwVector = new Vector2(position.x - ninjaPosition.x, position.y - ninjaPosition.y);

        // Shuriken is borrowed from pool
        Hashtable hash = new Hashtable();
        hash.Add("position", transform.position);
        hash.Add("direction", throwVector.normalized);
        hash.Add("enemyProjectile", false);
        PoolManager.Instance.Borrow(Shuriken.name, hash);

        // Play FX sound
        _audioSource.PlayOneShot(ArrowAndShurikenThrowSound);
    }

    /// <summary>
    /// Places and rotates the bow toward the target, shows it for 0.5 s, then borrows an arrow at
    /// the ninja aimed at the target.
    /// </summary>
    public void ThrowArrow(Vector2 position) {
        // Get main vector from ninja to point
        Vector3 ninjaPosition = transform.position;
        Vector3 throwVector = new Vector2(position.x - ninjaPosition.x, position.y - ninjaPosition.y);

        // Center the bow
        // Do not move it to low
        float adjY = 0f;
        float adjX = 0f;
		// The x equality test short-circuits before a division by zero. A target straight above or
		// below, or steeper than 1.2 rise per run, raises or lowers the bow by 0.2. For example,
		// dx 1 and dy 2 give a ratio of 2 and an offset of +0.2.
		if (position.x == ninjaPosition.x || (Mathf.Abs(position.y - ninjaPosition.y) / Mathf.Abs(position.x - ninjaPosition.x)) > 1.2f) {
			if (position.y > ninjaPosition.y) {
				adjY = 0.2f;
			} else {
				adjY = -0.2f;
			}
		}
		if (position.x > ninjaPosition.x) {
			adjX = 0.2f;
		} else {
			adjX = -0.2f;
		}
        Bow.transform.position = new Vector2(transform.position.x + adjX, transform.position.y + adjY);
        
        // Rotate bow
        Bow.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(throwVector.normalized.y, throwVector.normalized.x) * Mathf.Rad2Deg);
        
        // Show before collider checks
        Bow.SetActive(true);
        // Expiration clock
        _bowClock = new ClockManager(_timeToShowBow);

        // Arrow is borrowed from pool
        Hashtable hash = new Hashtable();
        hash.Add("position", transform.position);
        hash.Add("direction", throwVector.normalized);
        PoolManager.Instance.Borrow(Arrow.name, hash);

        // Play FX sound
        _audioSource.PlayOneShot(ArrowAndShurikenThrowSound);
    }

    /// <summary>
    /// First step of a teleport. It sets CameraController.ActivateDelay, borrows an Explosion at
    /// the current position with teleportStep 1, stores the velocity and target, then hides and
    /// freezes the ninja. The collider is switched off, so no contact can change state until
    /// TeleportStep2Finished turns it back on.
    /// </summary>
    public void Teleport(Vector2 position)
    {    	
		_cameraController.ActivateDelay = true;
    	
		// Smoke is gone
		SmokeActiveIndicator.SetActive(false);
		
        // Play smoke bomb animation
        Hashtable hash = new Hashtable();        
        hash.Add("position", transform.position);
        hash.Add("teleportStep", 1);
        PoolManager.Instance.Borrow(Explosion.name, hash);

        // Remember velocity, adjusting on watch and learn state
        if (GameManager.Instance.WatchAndLearn && _rigidBody.velocity == Vector2.zero) {
	        _teleportCurrentVelocity = _freezeVelocity;
        } else {
	        _teleportCurrentVelocity = _rigidBody.velocity;
        }

        // Target position
        _teleportNewPosition = new Vector3(position.x, position.y, transform.position.z);

        // Prepare to hide ninja
        _rigidBody.velocity = Vector2.zero;
        _rigidBody.gravityScale = 0;

        // Fade ninjar
        FadeNinja(0.8f);

        // Diseable collider to avoid all collisions
        _collider.enabled = false;

        // Change state
        _state = stateEnum.TELEPORTING;
        
        // Play FX Sound
        _audioSource.PlayOneShot(SmokeBombSound);        
    }

    /// <summary>
    /// Sets the sword to -45° and shows it. RotateSword then spins it and hides it when done.
    /// </summary>
    public void SwingSword()
    {        
        // Start position is down and to the left to simulate ninja movement
        Sword.transform.localEulerAngles = new Vector3(0, 0, -45f);

        // Show sword
        Sword.SetActive(true);

        // Swing
        RotateSword();
        
        // Play FX sound
        _audioSource.PlayOneShot(SwordSwingSound);
    }
    
    /// <summary>
    /// The mean x and y of the detached fragments. It is called only in DEAD, after Die has filled
    /// the list. An empty list would divide zero by zero.
    /// </summary>
    private Vector2 GetAverageFragmentPosition() {
		Vector2 averagePosition = new Vector2();
		int fragmentQuantity = 0;
		foreach (Transform fragment in _ninjaFragmentsList) {
		averagePosition += new Vector2(fragment.position.x, fragment.position.y);
		fragmentQuantity++;
		}
		return new Vector2(averagePosition.x / fragmentQuantity, averagePosition.y / fragmentQuantity);
    }
    
    /// <summary>
    /// Shows one weapon's count as "Nx" with its icon. The counter is reset to full alpha, then
    /// fades in four 0.2 s yoyo loops, which is two blinks that end fully visible. A non-zero
    /// change floats as "+3" or "-1" and fades over 2 s. The hide time is pushed 2 s ahead.
    /// </summary>
    private void ShowWeaponQuantity(bool arrow, int change) {
		// Update counter
		if (arrow) {
	        _canvasController.WeaponCounter.text = _arrowQuantity.ToString() + "x";
	    	_canvasController.ArrowImage.enabled = true;
			_canvasController.ShurikenImage.enabled = false;
		} else {
            _canvasController.WeaponCounter.text = _shurikenQuantity.ToString() + "x";
	    	_canvasController.ArrowImage.enabled = false;
			_canvasController.ShurikenImage.enabled = true;
		}
		_canvasController.WeaponCounter.enabled = true;
		DOTween.Kill(_canvasController.WeaponCounter);
		_canvasController.WeaponCounter.color = new Color(_canvasController.WeaponCounter.color.r, _canvasController.WeaponCounter.color.g, _canvasController.WeaponCounter.color.b, 1f);
		_canvasController.WeaponCounter.DOFade(0f, 0.2f).SetLoops(4, LoopType.Yoyo);
		// Floating change
		if (change != 0) {
			_canvasController.WeaponChange.text = String.Empty;
			if (change > 0) {
				_canvasController.WeaponChange.text = "+";
			}
			_canvasController.WeaponChange.text += change.ToString();
			DOTween.Kill(_canvasController.WeaponChange);
			_canvasController.WeaponChange.color = new Color(_canvasController.WeaponChange.color.r, _canvasController.WeaponChange.color.g, _canvasController.WeaponChange.color.b, 1f);
			_canvasController.WeaponChange.enabled = true;
			_canvasController.WeaponChange.DOFade(0f, _secondsToShowWeaponQuantity);
		}
		// Hide in x seconds
		_timeToHideWeaponQuantity = Time.time + _secondsToShowWeaponQuantity;
    }
    
    /// <summary>
    /// Hides both icons, the counter and the floating change. Update calls it once the 2 s display
    /// time has passed.
    /// </summary>
    private void HideWeaponQuantity() {
		// Hide counter
		_canvasController.ArrowImage.enabled = false;
		_canvasController.ShurikenImage.enabled = false;
		_canvasController.WeaponCounter.enabled = false;
		_canvasController.WeaponChange.enabled = false;
    }
    
    /// <summary>
    /// Public kill counter for scoring, not used in a dojo. A kill within 1 s of the previous one
    /// extends a combo: the second shows DOUBLE, the third TRIPLE and any later one MEGA. A gap of
    /// more than 1 s resets the combo. For example, kills at 10.0, 10.5 and 11.2 show DOUBLE and
    /// then TRIPLE.
    /// </summary>
    public void EnemyKilled() {
    	if (!_dojo) {
		    _enemiesKilled++;
		    if (_lastKill + 1f > Time.time) {
		    	if (_comboKill == 0) {
		    		_comboKill = 1;
		    	}
		    	_comboKill++;
		    	if (_comboKill == 2) {
			    	_canvasController.ComboKillText.text = "DOUBLE KILL !";
		    	} else if (_comboKill == 3) {
			    	_canvasController.ComboKillText.text = "TRIPLE KILL !";
		    	} else {
			    	_canvasController.ComboKillText.text = "MEGA KILL !";
		    	}
		    	_canvasController.ComboKillText.color = new Color(_canvasController.ComboKillText.color.r, _canvasController.ComboKillText.color.g, _canvasController.ComboKillText.color.b, 1f);
		    	DOTween.Kill(_canvasController.ComboKillText);
				_canvasController.ComboKillText.DOFade(0f, _secondsToShowWeaponQuantity);
		    } else {
		    	_comboKill = 0;
		    }
	        _lastKill = Time.time;
    	}
    }

	/// <summary>
	/// Whole seconds since the level started, rounded. Before the start, _startTime is -1, so this
	/// returns the time since the game began plus one.
	/// </summary>
	public int GetCurrentTime() {
		return Mathf.RoundToInt(Time.time - _startTime);
	}
}
