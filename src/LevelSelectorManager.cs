/*
 * Runs the level selector screen. Awake shows hints and the gold panel based on saved scores,
 * tunes drag sensitivity and scrolls toward the furthest scored level. The StartLevel overloads
 * check the ninja grade, charge gold to unlock a blocked level and load its scene from
 * GameManager.Levels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class LevelSelectorManager : MonoBehaviour
{
	public GameObject LoadingPanel;	
	
	public GameObject ErrorLevelSelectorPanel;
	public Text ErrorLevelSelectorText;
	
	public GameObject DojoMessagePanel;
	
	public Text GoldText;

	public GameObject GoldPanel;
		
	public ScrollRect Scroll;
	
	private int _ninjaGrade;
		
	void Awake()
	{		
		int[] currentMaxScore = GameManager.Instance.GetLevelsInPlayerPrefs();		
		
		// The dojo message shows until index 3 has a score.
		if (currentMaxScore == null || currentMaxScore.Length < 5 || currentMaxScore[3] < 0)
		{
			DojoMessagePanel.SetActive(true);
		}
		
		GoldText.text = string.Format(I18N.Instance.Get("YourGold"), PlayerPrefs.GetInt("PlayerGold", 0));
		
		// The gold panel stays hidden until index 5 or index 6 holds a score.
		if (currentMaxScore == null || currentMaxScore.Length < 5 || currentMaxScore[5] < 0 && (currentMaxScore.Length < 6 || currentMaxScore[6] < 0)) 
		{
			GoldPanel.SetActive(false);
		}
						
		// default é 20. Em geral os devices tem densidade de 160 dpi.
		// tela de 5 polegadas tem maior densidade (aprox 320) 
		// entao o scroll ficaria duas vezes mais lerdo para um device de 5 polegadas
		FindObjectOfType<EventSystem>().pixelDragThreshold = Mathf.Clamp( Mathf.RoundToInt(Screen.dpi * 0.5F), 20, 100);
		
		_ninjaGrade = GameManager.Instance.GetNinjaGrade();
		
		// find the last open level
		int min = 0;
		// min ends as the highest index with a score, and the scroll then sits at 1 - min / 16;
		// for example, min 8 gives 0.5, halfway down.
		for (int i = 1; i < currentMaxScore.Length; i++)  // 0 (dojo 0) by design not open
		{							
			if (currentMaxScore[i] >= 0)
			{				
				min = i;
			}		
		}
		
		// Forcing a canvas update first brings the scroll content's layout up to date before the
		// position is set.
		Canvas.ForceUpdateCanvases();

		Scroll.verticalNormalizedPosition = 1.0f - ((float)min/16.0f);

		Canvas.ForceUpdateCanvases();
	}


	public void StartLevel(int level)
	{	
		// fully blocks first screen
		LoadingPanel.SetActive(true);
				
		GameManager.Instance.CurrentLevel = level;
		GameManager.Instance.Attempt = 0;
		
		SceneManager.LoadSceneAsync(GameManager.Instance.Levels[level]);
	}
		
	public void StartLevel(GameObject levelObj)
	{		
		LevelSelectorController controller = levelObj.GetComponent<LevelSelectorController>();
		
		// Levels 16 and above need a grade of 314, and levels 11 to 15 need 100; the message names
		// the threshold that applies.
		if ((controller.Level >= 16 && _ninjaGrade < 314) || (controller.Level >= 11 && _ninjaGrade < 100))
		{
			
				ErrorLevelSelectorText.text = string.Format(I18N.Instance.Get("LevelSelectorErrorNinjaGradeText"), (controller.Level >= 16) ? 314 : 100, _ninjaGrade);
				
			ErrorLevelSelectorPanel.SetActive(true); 
			return;
		}
		
		// A blocked level with a cost is bought here: the gold is taken, its entry becomes
		// NOTFINISHED and is saved, and the level starts at once. A blocked level with no cost
		// starts without any charge.
		if (controller.Blocked && controller.Cost > 0)
		{
			int playerGold = PlayerPrefs.GetInt("PlayerGold", 0);
			
			if (playerGold < controller.Cost)
			{
				ErrorLevelSelectorText.text = I18N.Instance.Get("LevelSelectorErrorText");
				
				ErrorLevelSelectorPanel.SetActive(true); 
				return;
			}
			else 
			{
				// gasta o gold
				PlayerPrefs.SetInt("PlayerGold", playerGold - controller.Cost);
				
				// desbloqueia o level
				int[] currentMaxScore = GameManager.Instance.GetLevelsInPlayerPrefs();
				
				if (currentMaxScore.Length > controller.Level)
				{
					currentMaxScore[controller.Level] = (int)GameManager.LevelState.NOTFINISHED;
					
					PlayerPrefsX.SetIntArray("MaxScoreLevels", currentMaxScore);
				}				
			}
		}
		
		StartLevel(controller.Level);
	}
	
	public void StartBonusLevel()
	{
		StartLevel(1001);
	}
	
	public void CloseErrorLevelSelectorPanel()
	{		
		ErrorLevelSelectorPanel.SetActive(false);
	}
	
	public void BackToMenu()
	{				
		GameManager.Instance.CurrentLevel = 0;
		SceneManager.LoadScene("Menu");
	}	
}
