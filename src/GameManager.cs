/*
 * Holds game-wide state and rules for every scene. On Awake it picks the UI language, sets frame
 * rate and sleep settings, and builds fixed tables that map level numbers to scene names, enemy
 * counts, speed factors and camera effects. Scene scripts reach it through Instance to load
 * levels, skin player objects, compute gold and read or write save data in PlayerPrefs.
 * CurrentLevel is shared across scenes: Update sets it to -1 when loading the level selector, and
 * on Escape it uses its sign to choose between quitting, leaving a level and returning to the
 * menu. Two saved int arrays, ProgressionLevels and MaxScoreLevels, are indexed by level number
 * and together feed the ninja grade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : SingletonMonoBehaviour<GameManager>
{
	public Sprite RegularBow;
	public Sprite RegularArrow;
	public Sprite RegularKatana;
	public Sprite RegularShuriken;
	
	public Sprite GoldenBow;
	public Sprite GoldenArrow;
	public Sprite GoldenKatana;
	public Sprite GoldenShuriken;
	
	public Sprite SwordfishArrow;
	public Sprite WoodKatana;
	public Sprite StarfishShuriken;
	public Sprite MagicArrow;
	public Sprite MagicBow;
	public Sprite MagicShuriken;
		
	public Sprite Flail;
	
	/// <summary>
	/// These are stored in the MaxScoreLevels array, where a value of 0 or more is read as a
	/// finished level's score, so both states are negative.
	/// </summary>
	public enum LevelState
	{
		BLOCKED = -2, NOTFINISHED = -1
	}
	
	public enum ArrowSkin
	{
		REGULAR, GOLDEN, SWORDFISH, MAGIC
	}
	
	public enum BowSkin
	{
		REGULAR, GOLDEN
	}
	
	public enum KatanaSkin
	{	
		REGULAR, GOLDEN, WOOD, FLAIL
	}
	
	public enum ShurikenSkin
	{
		REGULAR, GOLDEN, STARFISH, MAGIC
	}
	
	/// <summary>
	/// Skin indexes 0 to 3 follow the order of ArrowSkin, KatanaSkin and ShurikenSkin. LoadSkin's
	/// switches map them to sprites, and any other value leaves the sprite unchanged.
	/// </summary>
	public int SelectedArrow;	
	public int SelectedSword;
	public int SelectedShuriken;
	
	public enum Moves
	{
		SWORD, SHURIKEN, ARROW, TELEPORT
	}

	/// <summary>
	/// Maps a level number to the count of enemies that can be killed there; GetScore divides the
	/// kills by this count.
	/// </summary>
	private Dictionary<int, int> KillableEnemies;

	/// <summary>
	/// This is the upper bound, in world units per second, of the climb speed that earns time gold
	/// in GetScore, where speed is height divided by seconds.
	/// </summary>
	private const float _fastVelocity = 5.5f; // DEFINED FOR 16:10 (could be wrong)
	private const float _slowVelocityFactor = 0.4f; // 60% slower     
	
	/// <summary>
	/// A per-level factor applied to both the slow and the fast bound in GetScore; a level without
	/// an entry uses the bounds unscaled.
	/// </summary>
	private Dictionary<int, float> VelocityModifier;
	
	/// <summary>
	/// Maps a level number to its scene name. Keys 1 to 16 form the main sequence, which
	/// AdvanceLevel walks by adding one, while 1000 and 1001 sit apart from it.
	/// </summary>
	public Dictionary<int, string> Levels;
	
	public int CurrentLevel;
	
	[HideInInspector]
	public bool IntroFinished;
	[HideInInspector]
	public bool WatchAndLearn;
	[HideInInspector]
	public bool LevelStarted;
	[HideInInspector]
	public bool CameraUpsideDown;
	[HideInInspector]
	public int AppliedReward;
	
	/// <summary>
	/// These list the level numbers that keep FadeSpriteOutCamera active and the ones that turn the
	/// camera upside down; see CheckForInvisibility and CheckForUpsidedown.
	/// </summary>
	private List<int> _invisibleLevelList;
	private List<int> _upsideDownLevelList;
	
	/// <summary>
	/// Keeps the most recent text first, capped at 500 characters by AddLog.
	/// </summary>
	public string Log;
		
	[HideInInspector]
	public bool ArrowSpecialEffects;
	[HideInInspector]
	public bool ShurikenSpecialEffects;
	[HideInInspector]
	public List<int> AllowSkipWatchAndLearn;
	[HideInInspector]
	public float TimeToRefillDojo;
	[HideInInspector]
	public string CorrectiveTip;
	[HideInInspector]
	public string ComplementaryTip;
	[HideInInspector]
	public int Attempt;
	[HideInInspector]
	public bool HighlightGainGold;
		
	[HideInInspector]
	public const int BonusLevelDuration = 79;
			
	void Awake()
	{
		// A saved UILang choice wins. Otherwise the device language picks Portuguese or Spanish,
		// and every other language falls back to English.
		string savedLanguage = PlayerPrefs.GetString("UILang");
		
		if (string.IsNullOrEmpty(savedLanguage))
		{
			if (Application.systemLanguage.Equals(SystemLanguage.Portuguese))
			{
				I18N.Instance.LoadLanguage("pt-BR");
			}
			else if (Application.systemLanguage.Equals(SystemLanguage.Spanish))
			{
				I18N.Instance.LoadLanguage("es-ES");
			}
			else
			{
				I18N.Instance.LoadLanguage("en-US");				
			}
		}
		else
		{
			I18N.Instance.LoadLanguage(savedLanguage);
		}
		
		// Keeps the localisation object alive across scene loads so later scenes can keep reading
		// text through it.
		DontDestroyOnLoad(I18N.Instance);
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// On most platforms Unity ignores targetFrameRate while vSyncCount is above zero, so vSync
		// is turned off first.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
		
		AppliedReward = 0;
		
		const string DateFormat = "yyyyMMdd";
		
		// The date is written only when no value is stored, so later runs keep the first date.
		string firstRunDate = PlayerPrefs.GetString("FirstRunDate", String.Empty);
			
		if(string.IsNullOrEmpty(firstRunDate))
		{			
			PlayerPrefs.SetString("FirstRunDate", DateTime.Now.Date.ToString(DateFormat));
		} 
		
		ArrowSpecialEffects = false;
		ShurikenSpecialEffects = false;

		// Dojo scenes are interleaved with regular levels. GetLevelsInPlayerPrefs starts any key
		// whose scene name contains Dojo as playable.
		Levels = new Dictionary<int, string>();
		Levels.Add(1, "Dojo001");
		Levels.Add(2, "Dojo002");			
		Levels.Add(3, "Dojo003");
		Levels.Add(4, "Dojo004");
		Levels.Add(5, "Level001");
		Levels.Add(6, "Dojo005");
		Levels.Add(7, "Level002");
		Levels.Add(8, "Dojo006");
		Levels.Add(9, "Level003");
		Levels.Add(10, "Level004");
		Levels.Add(11, "Level005");
		Levels.Add(12, "Level006");
		Levels.Add(13, "Level007");
		Levels.Add(14, "Level008");
		Levels.Add(15, "Level009");
		Levels.Add(16, "Level010");
		Levels.Add(1000, "SecretLevel");
		Levels.Add(1001, "Bonus001");

		KillableEnemies = new Dictionary<int, int>();
		KillableEnemies.Add(5, 9);	// All
		KillableEnemies.Add(7, 11);	// All
		KillableEnemies.Add(9, 12);	// All
		KillableEnemies.Add(10, 14);// All
		KillableEnemies.Add(11, 3);	// All
		KillableEnemies.Add(12, 17);// All
		KillableEnemies.Add(13, 7);	// All
		KillableEnemies.Add(14, 6);	// All
		KillableEnemies.Add(15, 5);	// All
		KillableEnemies.Add(16, 20);// All

		// For level 5 the bounds become 2.2 * 0.91 = 2.002 and 5.5 * 0.91 = 5.005 units per
		// second.
		VelocityModifier = new Dictionary<int, float>();
		VelocityModifier.Add(5, 0.91f);		
		VelocityModifier.Add(7, 1.0f);		
		VelocityModifier.Add(9, 0.81f);		
		VelocityModifier.Add(10, 0.91f);
		VelocityModifier.Add(11, 0.42f);
		VelocityModifier.Add(12, 0.96f);
		VelocityModifier.Add(13, 0.55f);
		VelocityModifier.Add(14, 0.64f);
		VelocityModifier.Add(15, 0.75f);
		VelocityModifier.Add(16, 0.6f);
		
		// Level 10 is the only level with fading sprites, and level 15 is the only upside-down
		// level.
		_invisibleLevelList = new List<int>();
		_invisibleLevelList.Add(10);
		_upsideDownLevelList = new List<int>();
		_upsideDownLevelList.Add(15);
		
		CurrentLevel = 0;
		IntroFinished = false;
		LevelStarted = false;		

		AllowSkipWatchAndLearn = new List<int>();

		TimeToRefillDojo = float.MaxValue;
		HighlightGainGold = false;
	}
		
	/// <summary>
	/// On Escape, a CurrentLevel of 0 quits. A positive level either pauses through the scene's
	/// CanvasController or, when no visible pause button is found, leaves for the level selector
	/// with CurrentLevel set to -1. A negative value returns to the menu.
	/// </summary>
	void Update()
	{	
	// This is for computer only, mobile doesn't have escape key
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (CurrentLevel == 0)
			{
				Application.Quit();
			}
			// if true, in game level
			else if (CurrentLevel > 0)
			{
				// While time is stopped, as during a pause, Escape does nothing here.
				if (Time.timeScale > 0)
				{
					var canvas = (CanvasController) FindObjectOfType(typeof(CanvasController));

					// verify if the object was found and pause button is visible (a dead player won't have the pause button on anymore)  
					if (canvas != null && canvas.PauseButton.gameObject.activeSelf)
					{
						canvas.PauseGame();
					}
					else
					{
						CurrentLevel = -1;					
						SceneManager.LoadScene("LevelSelector");
					}
				}		
			}
			// back to memnu
			else
			{
				CurrentLevel = 0;
				SceneManager.LoadScene("Menu");					
			}
		}	
	}
	
	/// <summary>
	/// Moves to the next key in Levels and resets the attempt counter. A missing key, such as 17
	/// after level 16, sends the player to the menu with CurrentLevel back at 0.
	/// </summary>
	public void AdvanceLevel()
	{
		CurrentLevel++;
		Attempt = 0;
		if (Levels.ContainsKey(CurrentLevel))
		{			
			SceneManager.LoadScene(Levels[CurrentLevel]);			
			
		}
		else
		{
			CurrentLevel = 0;
			SceneManager.LoadScene("Menu");
		}	
	}
	
	/// <summary>
	/// Returns the localised title only when the active scene is one of the registered levels;
	/// menus and other scenes give an empty string.
	/// </summary>
	public string GetLevelName()
	{
		string name = SceneManager.GetActiveScene().name;
		
		if (Levels.ContainsValue(name))
		{			
			return I18N.Instance.Get(name);
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Loads the saved skin choices, defaulting to 0 (regular). LoadSkin reads these fields, so
	/// this must run first for saved choices to show.
	/// </summary>
	public void ConfigSkins()
	{
		SelectedArrow = PlayerPrefs.GetInt("SelectedArrow", 0);
		SelectedSword = PlayerPrefs.GetInt("SelectedSword", 0);
		SelectedShuriken = PlayerPrefs.GetInt("SelectedShuriken", 0);
	}

	/// <summary>
	/// Uses the object's own name to choose the case and discards the special-effects flag.
	/// </summary>
	public void LoadSkin(GameObject go)
	{
		bool specialEffects;
		
		LoadSkin(go, go.name, out specialEffects);
	}
		
	/// <summary>
	/// Chooses the sprite by objectName, and any name outside the four cases leaves the object
	/// untouched. specialEffects comes back true only for the magic arrow and the magic shuriken,
	/// not for the magic bow.
	/// </summary>
	public void LoadSkin(GameObject go, string objectName, out bool specialEffects)
	{
		specialEffects = false;
		
		switch (objectName)
		{
			// Arrow player (nao o disparado do bow)
			case "ArrowPlayer":																			
				
				switch (SelectedArrow)
				{
					case 0:
						go.GetComponent<SpriteRenderer>().sprite = RegularArrow;										
					break;
						
					case 1:					
						go.GetComponent<SpriteRenderer>().sprite = GoldenArrow;			
					break;
						
					case 2:											
						go.GetComponent<SpriteRenderer>().sprite = SwordfishArrow;										
					break;
						
					case 3:											
						go.GetComponent<SpriteRenderer>().sprite = MagicArrow;
						specialEffects = true;
					break;
				}																				
			
			break;
						
			case "Bow": 
									
				// The bow follows the arrow choice, so the swordfish arrow (2) is paired with the
				// regular bow.
				switch (SelectedArrow)
				{
					case 0:
						go.GetComponent<SpriteRenderer>().sprite = RegularBow;					
					break;
						
					case 1:											
						go.GetComponent<SpriteRenderer>().sprite = GoldenBow;					
					break;
						
					case 2:											
						go.GetComponent<SpriteRenderer>().sprite = RegularBow;					
					break;
						
					case 3:											
						go.GetComponent<SpriteRenderer>().sprite = MagicBow;					
					break;
				}			
			
			break;
						
			case "sword":						
				
				switch (SelectedSword)
				{
					case 0:
						go.GetComponent<SpriteRenderer>().sprite = RegularKatana;
					break;
						
					case 1:
						go.GetComponent<SpriteRenderer>().sprite = GoldenKatana;							
					break;
						
					case 2:							
						go.GetComponent<SpriteRenderer>().sprite = WoodKatana;																
					break;
						
					case 3:
						go.GetComponent<SpriteRenderer>().sprite = Flail;								
					break;
				}							
				
			break;
			
			case "ShurikenPlayer":				
				
				switch (SelectedShuriken)
				{
					case 0:
						go.GetComponent<SpriteRenderer>().sprite = RegularShuriken;
					break;
					
					case 1:
						go.GetComponent<SpriteRenderer>().sprite = GoldenShuriken;
					break;
						
					case 2:
						go.GetComponent<SpriteRenderer>().sprite = StarfishShuriken;
					break;
						
					case 3:
						go.GetComponent<SpriteRenderer>().sprite = MagicShuriken;
						specialEffects = true;
					break;
				}
							
			break;
		}
	}
		
	/// <summary>
	/// Returns how far up the level the player is, as a fraction of the Ground-to-Roof height; for
	/// example, ground at 0, roof at 40 and y = 10 give 0.25. Scenes without both tags use elapsed
	/// time over BonusLevelDuration instead. The result is not clamped.
	/// </summary>
	public float GetLevelProgression(Vector2 currentPosition, float currentTime)
	{				
		GameObject Roof = GameObject.FindGameObjectWithTag("Roof");
		GameObject Ground = GameObject.FindGameObjectWithTag("Ground");
		
		if (Roof != null && Ground != null)
		{
		 	return (currentPosition.y - Ground.transform.position.y) 
				/ (Roof.transform.position.y - Ground.transform.position.y);
		}
		
		return currentTime / BonusLevelDuration;
	}
	
	
	
	// Must use new progression method, since there
	// might be differences in the level layouts of the
	// same level
	private int[] GetProgressionInPlayerPrefs()
	{
		// Returns the saved per-level progress, creating and saving 50 zeros the first time so
		// that later reads and writes find an array.
		int[] arrayProgression = PlayerPrefsX.GetIntArray("ProgressionLevels");
			
		// se o array tiver vazio na primeira vez
		if (arrayProgression == null || arrayProgression.Length == 0)
		{								
			arrayProgression = new int[50];
			
			for(int i = 0; i < 50; i++)
			{
				arrayProgression[i] = 0;
			}	
			
			PlayerPrefsX.SetIntArray("ProgressionLevels", arrayProgression);
		}
		
		return arrayProgression;
	}
	
	public int GetProgressionInPlayerPrefs(int level)
	{		
		// level indexes the array directly, so it must be below the stored length, which is 50 for
		// a fresh save.
		return GetProgressionInPlayerPrefs()[level];
	}
		
	public void SetProgressionInPlayerPrefs(int level, int progression)
	{	
		int [] arrayProgression = GetProgressionInPlayerPrefs();
		 
		// Only a higher value is saved, so the stored figure is the best progress reached.
		if (progression > arrayProgression[level])
		{
			arrayProgression[level] = progression;
			
			PlayerPrefsX.SetIntArray("ProgressionLevels", arrayProgression);	
		}		
	}
	
	// get score
	public void GetScore(float startTime, 
		int enemiesKilled, 
		int maxGoldDueTime, int maxGoldDueKills, 
		out int goldDueTime, out int goldDueKills, out int seconds)
	{
		// Requires objects tagged Roof and Ground; the climb from one to the other is the distance
		// used for the speed.
		GameObject Roof = GameObject.FindGameObjectWithTag("Roof");
		GameObject Ground = GameObject.FindGameObjectWithTag("Ground");
		
		float height = Roof.transform.position.y - Ground.transform.position.y; 
		
		// slow velocity default
		float SlowVelocity = _slowVelocityFactor * _fastVelocity; 
		
		// fast velocity default
		float fastVelocity = _fastVelocity; 
		
		int Level = GetLevelNumber();
		
		if (VelocityModifier.ContainsKey(Level))
		{
			SlowVelocity *= VelocityModifier[Level];			
			fastVelocity *= VelocityModifier[Level];						
		}		
		
		// Counts whole seconds since startTime. With a positive height, a count that rounds to 0
		// makes height / 0 infinite, and the clamp below turns that into the fast bound.
		seconds = Mathf.RoundToInt(Time.time - startTime);
				
		float velocity = height / seconds;
		
		//clamp
		if (velocity < SlowVelocity)
		{
			velocity = SlowVelocity;
		}
		else if (velocity > fastVelocity)
		{
			velocity = fastVelocity;
		}
		
		// The gold scales linearly between the bounds. On level 5 (2.002 to 5.005), a 20-unit
		// climb in 5 s is 4 units/s, so (4 - 2.002) / 3.003 ≈ 0.665 of maxGoldDueTime, which is 20
		// gold for a maximum of 30.
		goldDueTime = Mathf.RoundToInt(((velocity - SlowVelocity) / (fastVelocity - SlowVelocity)) * maxGoldDueTime);
		
		
		
		
		
		int totalEnemies = 0;
		
		// The lookup is keyed by CurrentLevel. Levels without an entry, such as the dojos, award
		// the full kill gold.
		if (KillableEnemies.ContainsKey(CurrentLevel))
		{
			totalEnemies = KillableEnemies[CurrentLevel];
		}
		
		if (totalEnemies > 0)
		{
			// For example, 6 of 9 enemies with a maximum of 10 gives 6.67, which rounds to 7.
			goldDueKills = Mathf.RoundToInt(((float)enemiesKilled / totalEnemies) * maxGoldDueKills);
		}
		else
		{
			goldDueKills = maxGoldDueKills;
		}
	}
	
	
	
	/// <summary>
	/// Returns the saved per-level max scores, creating 50 entries on first use. Dojo levels start
	/// as NOTFINISHED (playable), and every other index, including 0 and indexes with no level,
	/// starts as BLOCKED.
	/// </summary>
	public int[] GetLevelsInPlayerPrefs()
	{		
		int[] arrayMaxScore = PlayerPrefsX.GetIntArray("MaxScoreLevels");
			
		// se o array tiver vazio na primeira vez
		if (arrayMaxScore == null || arrayMaxScore.Length == 0)
		{								
			arrayMaxScore = new int[50];
			
			for(int i = 0; i < 50; i++)
			{
				if (Levels.ContainsKey(i) && Levels[i].Contains("Dojo"))
				{
					arrayMaxScore[i] = (int)LevelState.NOTFINISHED;
				}
				else
				{
					arrayMaxScore[i] = (int)LevelState.BLOCKED;
				}
			}	
			
			PlayerPrefsX.SetIntArray("MaxScoreLevels", arrayMaxScore);
		}
		
		return arrayMaxScore;
	}
	
	
	/// <summary>
	/// Switches off every FadeSpriteOutCamera in the scene unless the current level is listed as
	/// invisible, so only those levels keep the fading effect.
	/// </summary>
	public void CheckForInvisibility()
	{			
		if (!_invisibleLevelList.Contains(GetLevelNumber())) 
		{
			var components = FindObjectsOfType<FadeSpriteOutCamera>();
			
			foreach (FadeSpriteOutCamera comp in components)
			{
				comp.enabled = false;
			}
		}
	}
	
	public bool CheckForUpsidedown()
	{
		if (_upsideDownLevelList.Contains(GetLevelNumber()))
		{
			return true;
		}
		
		return false;
	}
		
	/// <summary>
	/// New text is prepended so the newest comes first, and trimming to 500 characters then drops
	/// the oldest text from the end. For example, adding 20 characters to a full 500-character log
	/// keeps the 20 new ones and the first 480 old ones.
	/// </summary>
	public void AddLog(string text)
	{				
		int limit = 500;
		
		Log = text + Log; // acumula (mantendo o inicio ao inves do final); 
		
		if (Log.Length > limit)
		{
			Log = Log.Substring(0, limit); // corta a substring até o limite		
		}
	}
		
	/// <summary>
	/// A non-zero CurrentLevel, including -1, is returned as is. Only at 0 is the active scene name
	/// matched against Levels, so a level scene loaded while CurrentLevel is 0 still gets its
	/// number.
	/// </summary>
	private int GetLevelNumber()
	{		
		string name = SceneManager.GetActiveScene().name;
		int result = CurrentLevel;
		
		if (result == 0 && Levels.ContainsValue(name))
		{
			foreach (var pair in Levels)
			{
				if (pair.Value.Equals(name))
				{
					result = pair.Key;
					break;
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// For each level index with a score, this adds the index plus a tenth of the score; for
	/// example, index 5 with 42 gives 5 + 4 = 9. An unfinished level with partial progress adds the
	/// index times the progress percent, so index 10 at 50% adds 5. Each arsenal category then adds
	/// a weight for every item beyond the first one unlocked.
	/// </summary>
	public int GetNinjaGrade()
	{
		int grade = 0;
				
		int[] arrayProgression = GetProgressionInPlayerPrefs();
		
		int[] MaxScoreLevels = GetLevelsInPlayerPrefs();
		// Both arrays are indexed by the same i, so the progression array must be at least as long
		// as the score array.
		for (int i = 0; i < MaxScoreLevels.Length; i++)
		{
			if (MaxScoreLevels[i] >= 0) 
			{
				grade += i;
				
				grade += Mathf.RoundToInt(MaxScoreLevels[i] / 10.0f);
			}
			else if (arrayProgression[i] > 0 && arrayProgression[i] < 100)
			{
				grade += Mathf.RoundToInt((i * arrayProgression[i]) / 100.0f); 
			}
		}
		
		grade += (GetArsenalItemUnlockedCount("ArsenalSkins") - 1) * 5;
		grade += (GetArsenalItemUnlockedCount("ArsenalEyes") - 1) * 15;	
		grade += (GetArsenalItemUnlockedCount("ArsenalSwords") - 1) * 15;	
		grade += (GetArsenalItemUnlockedCount("ArsenalShurikens") - 1) * 15;	
		grade += (GetArsenalItemUnlockedCount("ArsenalArrows") - 1) * 10;				
		grade += (GetArsenalItemUnlockedCount("ArsenalTatoos") - 1) * 8;				
		
		return grade;
	}
	
	/// <summary>
	/// Counts the true entries in the saved bool array. With no saved array only the default item
	/// is assumed, giving 1, so the grade formula adds nothing for that category.
	/// </summary>
	private int GetArsenalItemUnlockedCount(string type)
	{
		int count = 0;
		
		bool[] equipped = PlayerPrefsX.GetBoolArray(type);

		if (equipped != null && equipped.Length > 0)
		{
			foreach (bool e in equipped)
			{
				if (e)
				{
					count += 1;
				}
			}
		}
		else
		{
			// no caso da arma default
			count = 1;
		}
		
		return count;
	}
}
