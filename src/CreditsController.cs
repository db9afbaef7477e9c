using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// This class controls the credits scene
/// </summary>
public class CreditsController : MonoBehaviour
{
    /// <summary>
    /// The reward value
    /// </summary>
    private const int _rewardValue = 20;
    /// <summary>
    /// The clicked stars
    /// </summary>
    private int _clickedStars;

    /// <summary>
    /// Called when the object is first instantiated
    /// </summary>
    private void Awake()
    {
        // The reward is granted once per saved profile. The flag is set before the gold is added,
        // and AppliedReward is only set when the reward is actually granted.
        if (PlayerPrefsX.GetBool("CreditsReward", false) == false)
        {
            PlayerPrefsX.SetBool("CreditsReward", true);
            // Adds 20 to the stored gold; with no saved gold the total starts from 0.
            PlayerPrefs.SetInt("PlayerGold", PlayerPrefs.GetInt("PlayerGold", 0) + _rewardValue);
            GameManager.Instance.AppliedReward = _rewardValue;
        }

        _clickedStars = 0;
    }

    /// <summary>
    /// Put stuff here that gets done in-game
    /// </summary>
    private void Update()
    {

    }

    /// <summary>
    /// Opens the URL.
    /// </summary>
    /// <param name="url">The URL.</param>
    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Backs to menu.
    /// </summary>
    public void BackToMenu()
    {
        // CurrentLevel is reset to 0 before returning to the menu.
        GameManager.Instance.CurrentLevel = 0;

        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// This is the reaction of stars clicked.
    /// If all 3 stars where clicked, open the secret level.
    /// </summary>
    /// <param name="star">The star.</param>
    public void StarClicked(GameObject star)
    {
        CreditsObjectController starController = star.GetComponent<CreditsObjectController>();
        // Each star counts once: clearing Move both stops it and keeps repeat clicks from counting
        // again.
        if(starController.Move == true)
        {
            _clickedStars++;
            starController.Move = false;
        }

        // Reaching three distinct stars loads the secret level.
        if(_clickedStars == 3)
        {
            StartCoroutine(LoadSecretLevel());
        }
    }

    /// <summary>
    /// Loads the secret level.
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadSecretLevel()
    {
        // Waits 2 s, then resets Attempt to 0 before loading the secret level.
        yield return new WaitForSeconds(2.0f);
        GameManager.Instance.Attempt = 0;
        SceneManager.LoadScene("SecretLevel");
    }
}
