/*
 * Drives one level button in the selector. Awake sets its localised name, an optional progress
 * percentage and a locked default, then Refresh reads the saved MaxScoreLevels to hide the button
 * or show it as purchasable, playable or finished. Refresh also runs each time the object is
 * enabled, so the button follows changes to the saved scores.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectorController : MonoBehaviour {

	public int Level;
	public string Name;	
	public int Cost;
	
    public Image CheckMark;
    public Image PadLock;
		
	public Text TextCost;
	public Text TextName;
	
	[HideInInspector]
	public bool Blocked;
	
	public bool Bonus;
	
	void Awake()
	{
		if (Cost > 0)
		{
			TextCost.text = Cost.ToString();
		}		
		else
		{
			TextCost.text = string.Empty;
		}
		
		TextCost.enabled = false;
		
		TextName.text = I18N.Instance.Get(Name);
		
		// Partial progress from 1 to 99 percent is appended to the name, for example "( 40% )".
		if (!Bonus)
		{			
			int current = GameManager.Instance.GetProgressionInPlayerPrefs(Level);
			
			if (current > 0 && current < 100)
			{
				TextName.text = TextName.text + " ( " + current + "% )";
			}
			
			CheckMark.enabled = false;
			PadLock.enabled = true;
			Blocked = true;

		}
		else
		{
			CheckMark.enabled = false;
			PadLock.enabled = false;
			Blocked = false;	
		}
		
		Refresh();
	}

	void OnEnable()
	{
		Refresh();
	}
	
	void Refresh()
	{
		// Logica para esconder levels que estavam no beta 
		int[] MaxScoreLevels = GameManager.Instance.GetLevelsInPlayerPrefs();
		
		if (MaxScoreLevels != null && MaxScoreLevels.Length > 0 && MaxScoreLevels.Length > Level)
		{						
			int numOpenLevels;
			
			// The number of unfinished levels shown grows from one to three as indexes 4 and then
			// 5 get a score. The scan from index 1 stops where that many unfinished entries have
			// been counted, and buttons past that index are hidden. On a fresh save index 1 is
			// already unfinished, so every button above level 1 is hidden.
			if (MaxScoreLevels[5] >= 0)
			{
				numOpenLevels = 3;
			}
			else if (MaxScoreLevels[4] >= 0)
			{
				numOpenLevels = 2;
			}
			else
			{
				numOpenLevels = 1;
			}
			
			int countOpenLevels = 0;
			int lastOpenLevels = 1;
					
			for (int i = 1; i < MaxScoreLevels.Length; i++)  // 1 por que não afeta os dojos
			{							
				if (MaxScoreLevels[i] < 0)
				{
					countOpenLevels++;					
				}
				
				if (countOpenLevels >= numOpenLevels)
				{					
					lastOpenLevels = i;
					break;
				}
			}					
		
			if (countOpenLevels >= numOpenLevels && Level > lastOpenLevels)
			{
				gameObject.SetActive(false); // disable this gameobject 
			}
			
			if (!Bonus)
			{
				// Levels Blocked
				if (MaxScoreLevels[Level] == (int) GameManager.LevelState.BLOCKED && Cost > 0)
				{					
					CheckMark.enabled = false;
					PadLock.enabled = true;
					Blocked = true;
					TextCost.enabled = true;
				}
				// Levels Not Finished
				else if (MaxScoreLevels[Level] == (int) GameManager.LevelState.NOTFINISHED || (MaxScoreLevels[Level] == (int) GameManager.LevelState.BLOCKED && Cost == 0))
				{
					CheckMark.enabled = false;
					PadLock.enabled = false;
					Blocked = false;				
				}
				// Levels Finished
				else
				{
					CheckMark.enabled = true;
					PadLock.enabled = false;
					Blocked = false;	
				}
			}
			else
			{
				int time = PlayerPrefs.GetInt("BonusLevelScore", 0);
				if(time > 0)
				{
					CheckMark.enabled = true;					
				}
			}
				
		}
	}			
}
