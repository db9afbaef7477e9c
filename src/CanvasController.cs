using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

/// <summary>
/// This class controls the main panel, menusm texts and display messages.
/// </summary>
public class CanvasController : MonoBehaviour
{
    //UI Panel objects
    /// <summary>
    /// The end level MSG panel
    /// </summary>
    public GameObject EndLevelMsgPanel;
    /// <summary>
    /// The end level MSG title
    /// </summary>
    public Text EndLevelMsgText;
    /// <summary>
    /// The level name
    /// </summary>
    public Text LevelName;
    /// <summary>
    /// The welcome text
    /// </summary>
    public Text WelcomeText;
    /// <summary>
    /// The main panel
    /// </summary>
    public Image MainPanel;
    /// <summary>
    /// The hud panel
    /// </summary>
    public Image HUDPanel;
    /// <summary>
    /// The arrow image
    /// </summary>
    public Image ArrowImage;
    /// <summary>
    /// The shuriken image
    /// </summary>
    public Image ShurikenImage;
    /// <summary>
    /// The weapon counter
    /// </summary>
    public Text WeaponCounter;
    /// <summary>
    /// The weapon change
    /// </summary>
    public Text WeaponChange;
    /// <summary>
    /// The combo kill text
    /// </summary>
    public Text ComboKillText;
    /// <summary>
    /// The log
    /// </summary>
    public Text Log;
    /// <summary>
    /// The corrective tip panel
    /// </summary>
    public GameObject CorrectiveTipPanel;
    /// <summary>
    /// The corrective tip text
    /// </summary>
    public Text CorrectiveTipText;
    /// <summary>
    /// The pause panel
    /// </summary>
    public Image PausePanel;
    /// <summary>
    /// The pause text
    /// </summary>
    public Text PauseText;
    /// <summary>
    /// The pause button
    /// </summary>
    public Button PauseButton;
    /// <summary>
    /// The tutorial panel
    /// </summary>
    public Image TutorialPanel;

    /// <summary>
    /// The ninja controller
    /// </summary>
    private NinjaController _ninjaController;

    /// <summary>
    /// Called when the object is first instatiated
    /// </summary>
    private void Awake()
    {
        _ninjaController = FindObjectOfType<NinjaController>();
    }

    /// <summary>
    /// Advances to next level.
    /// </summary>
    public void AdvanceNextLevel()
    {
        // Finishing a level returns to the level selector; no next scene is loaded directly.
        SceneManager.LoadScene("LevelSelector");
    }

    /// <summary>
    /// Replays the level.
    /// </summary>
    public void ReplayLevel()
    {
        // Reloads the current scene by its build index, which restarts the level from scratch.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Backs to menu.
    /// </summary>
    public void BackToMenu()
    {
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Closes the corrective tip panel.
    /// </summary>
    public void CloseCorrectiveTipPanel()
    {
        CorrectiveTipPanel.SetActive(false);
        // Closing the tip always restarts the level.
        ReplayLevel();
    }

    /// <summary>
    /// Pauses the game.
    /// </summary>
    public void PauseGame()
    {
        // A music object is optional and is looked up by tag on every pause.
        GameObject musicObject = GameObject.FindGameObjectWithTag("Music");
        if(musicObject != null)
        {
            musicObject.GetComponent<AudioSource>().Stop();
        }

        // timeScale 0 freezes time-scaled updates, tweens and WaitForSeconds. The value carries
        // over into the next loaded scene.
        Time.timeScale = 0;
        PauseButton.gameObject.SetActive(false);

        // The PauseText format receives {0} current time, {1} a newline and {2} progression as a
        // whole percent. For example, 0.4237 becomes 42.
        PauseText.text = String.Format(I18N.Instance.Get("PauseText"), _ninjaController.GetCurrentTime(), System.Environment.NewLine, Mathf.RoundToInt(100f * GameManager.Instance.GetLevelProgression(_ninjaController.gameObject.transform.position, _ninjaController.GetCurrentTime())));
        PausePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Uns the pause game.
    /// </summary>
    public void UnPauseGame()
    {
        // Because the music was stopped rather than paused, Play restarts it from the beginning.
        PausePanel.gameObject.SetActive(false);
        Time.timeScale = 1;
        PauseButton.gameObject.SetActive(true);

        GameObject musicObject = GameObject.FindGameObjectWithTag("Music");
        if (musicObject != null)
        {
            musicObject.GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Quits the mission.
    /// </summary>
    public void QuitMission()
    {
        // timeScale is restored before loading, because it would otherwise stay 0 in the level
        // selector.
        Time.timeScale = 1;
        SceneManager.LoadScene("LevelSelector");
    }
}
