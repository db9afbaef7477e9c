/*
 * Drives the main menu: on load it pushes weapon sprites into the shared GameManager, animates the
 * player's grade counter, dresses the ninja character from saved choices, and shows whichever
 * reward message is pending. Rewarded ads run as a chain of coroutines: one waits for the ad
 * service to initialize, another polls until an ad is ready and then reveals the gold button.
 * Gold, reward dates, share dates and the last shown grade are all kept in PlayerPrefs, with dates
 * stored as yyyyMMdd strings and compared against today's date. Sharing opens a loading panel that
 * is closed when the app regains focus, and that close step is where the daily share reward is
 * paid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using System;

public class MenuManager : MonoBehaviour {

    public bool AdvertisementTestMode;
    public Text Title;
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
    public Sprite Flail;
    public Sprite MagicShuriken;
    public Button GainGoldButton;
    public GameObject RewardResultPanel;
    public Text RewardStatusText;
    public Text ResetRewardTimerText;
    public Text GradeText;
    public Text GradeValue;
    public GameObject GiftPanel;
    public GameObject SharableArea;
    public GameObject SharableIcon;
    public GameObject ShareLoadingPanel;
    public GameObject ShareWaitingText;
    public GameObject CloseSharePanelButton;
    public GameObject MiniTitle;
    public GameObject NinjaCharacter;
    public List<Sprite> SkinSprites;
    public List<GameObject> Swords;
    public List<GameObject> Shurikens;
    public List<GameObject> Arrows;
    public List<GameObject> Eyes;
    public List<GameObject> Tatoos;

    private bool _allowAds;
    private int _reward;
    /// <summary>
    /// Rewarded ads pay 40, 36, 32, 28, 24, 20 gold on one day; a seventh ad would drop below 20
    /// and pays nothing until the date changes.
    /// </summary>
    private const int _maxReward = 40;
    private const int _minReward = 20;
    private const int _rewardReduction = 4; //How much will decrease reward until get _minReward
    /// <summary>
    /// Grade currently shown on screen; it starts at the last saved grade and counts up one step at
    /// a time toward _currentNinjaGrade.
    /// </summary>
    private int _ninjaGradeControl;
    private int _currentNinjaGrade;
    private const int _greenBeltLimit = 100; //MAGIC NUMBER
    /// <summary>
    /// Grade values where GradeValue turns green and then black with an outline.
    /// </summary>
    private const int _blackBeltLimit = 314; //MAGIC NUMBER
    private int _checkForAdsAttempt; // If is higher than _checkForAdsAttemptsToAlert alert the player
    private const int _checkForAdsAttemptsToAlert = 4;
    /// <summary>
    /// Handle to the running ReturnFromShare timer, kept so a new share can stop the old one.
    /// </summary>
    private Coroutine _returnFromShare;

	private void Awake () {
        //Set GameManager sprites
        DontDestroyOnLoad(GameManager.Instance);
        GameManager.Instance.RegularBow = RegularBow;
        GameManager.Instance.RegularArrow = RegularArrow;
        GameManager.Instance.RegularKatana = RegularKatana;
        GameManager.Instance.RegularShuriken = RegularShuriken;
        GameManager.Instance.GoldenBow = GoldenBow;
        GameManager.Instance.GoldenArrow = GoldenArrow;
        GameManager.Instance.GoldenKatana = GoldenKatana;
        GameManager.Instance.GoldenShuriken = GoldenShuriken;
        GameManager.Instance.SwordfishArrow = SwordfishArrow;
        GameManager.Instance.WoodKatana = WoodKatana;
        GameManager.Instance.StarfishShuriken = StarfishShuriken;
        // Magic arrow and bow reuse the regular sprites; only the shuriken has its own magic
        // sprite.
        GameManager.Instance.MagicArrow = RegularArrow;
        GameManager.Instance.MagicBow = RegularBow;
        GameManager.Instance.MagicShuriken = MagicShuriken;
        GameManager.Instance.Flail = Flail;
        _checkForAdsAttempt = 0;

        // Defaults to 0, so on first run the grade counts up from zero.
        _ninjaGradeControl = PlayerPrefs.GetInt("LastNinjaGrade",0);
        _currentNinjaGrade = GameManager.Instance.GetNinjaGrade();
        GradeValue.text = _ninjaGradeControl.ToString();
        SetBeltColor();
        if(_currentNinjaGrade > _ninjaGradeControl)
        {
            // The delay is split by the number of steps so the whole count-up lasts about two
            // seconds: a jump from 10 to 14 ticks every 0.5 s.
            StartCoroutine(NinjaGradeUp(2f/(_currentNinjaGrade - _ninjaGradeControl)));
        }
        GradeText.text = I18N.Instance.Get("Grade");
        ConfigCharacter();
        //Only enable include in share image
        SharableIcon.SetActive(GetComponent<NativeShare>().ShareEnabled() && _currentNinjaGrade > 10);
        
        GameManager.Instance.ConfigSkins();

        _allowAds = false;
        GainGoldButton.gameObject.SetActive(false);
        RewardStatusText.gameObject.SetActive(false);
        ResetRewardTimerText.gameObject.SetActive(false);
        int levelToAds = 4;
        int[] levels = GameManager.Instance.GetLevelsInPlayerPrefs();
        // A level counts as reached when its saved score is 0 or more, so ads need the entry at
        // index 4 and the gift needs index 5; both checks guard against a null or short array.
        if(levels != null && levels.Length > levelToAds && levels[levelToAds] >= 0)
        {
            _allowAds = true;
        }
        // Started even when ads are not allowed; it still initializes the service, but the status
        // text and gold button stay hidden.
        StartCoroutine(CheckForConnectionToStartAds());


        int levelToGift = 5;
        if(levels != null && levels.Length > levelToGift && levels[levelToGift] >= 0 && !PlayerPrefsX.GetBool("Gift"))
        {
            GiftPanel.SetActive(true);
        }

        //Reward Result Panel
        if(GameManager.Instance.AppliedReward > 0){
            RewardResultPanel.GetComponentInChildren<Text>().text = string.Format(I18N.Instance.Get("RewardCredits"),GameManager.Instance.AppliedReward);
            GameManager.Instance.AppliedReward = 0;
            RewardResultPanel.SetActive(true);
        } else {
            CheckShareReward();
        }

        // Loops forever between the title's color and light grey, three seconds each way.
        Title.DOColor(new Color(.8f,.8f,.8f), 3f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        
	}

    public void GoToArsenal(){
        // Each menu exit except LoadScene sets CurrentLevel to -1 before loading the scene.
        GameManager.Instance.CurrentLevel = -1;
        SceneManager.LoadScene("Arsenal");
    }

    public void GoToCredits(){
        GameManager.Instance.CurrentLevel = -1;
        SceneManager.LoadScene("Credits");
    }

    public void LoadScene(string scene){
        SceneManager.LoadScene(scene);
    }

    public void GoToLevelSelector(){
        GameManager.Instance.CurrentLevel = -1;
        SceneManager.LoadScene("LevelSelector");    
    }

    public void GoToOptions(){
        GameManager.Instance.CurrentLevel = -1;
        SceneManager.LoadScene("Options");  
    }

    /// <summary>
    /// Falls back to an error message in the result panel when the service is not initialized or
    /// the placement has no ad ready.
    /// </summary>
    public void ShowRewardedAd(){
        if (Advertisement.isInitialized && Advertisement.IsReady("rewardedVideo"))
        {
            ShowOptions options = new ShowOptions ();
            options.resultCallback = HandleShowResult;
            Advertisement.Show("rewardedVideo", options);
        } 
        else {
            string text = I18N.Instance.Get("RewardedAd_Error1");            
            RewardResultPanel.GetComponentInChildren<Text>().text = text;
            RewardResultPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Called by the ad service when playback ends; a failed show keeps the default error text set
    /// before the switch.
    /// </summary>
    void HandleShowResult (ShowResult result)
    {
        string format = "yyyyMMdd";
        string text = I18N.Instance.Get("RewardedAd_Error2");
        switch (result) {
        case ShowResult.Finished:
            int reward = GetNextReward();
            if(reward > 0){
                // The date and value are saved before the gold so GetNextReward can derive the
                // next, smaller reward from them.
                PlayerPrefs.SetString("LastRewardDate",DateTime.Now.Date.ToString(format));
                PlayerPrefs.SetInt("LastRewardValue",reward);
                PlayerPrefs.SetInt("PlayerGold",PlayerPrefs.GetInt("PlayerGold") + reward);
                // Refreshes the button at once, so after a 40-gold ad it already offers 36.
                RefreshRewardText();
                text = string.Format(I18N.Instance.Get("RewardedAd_Success"),reward);
            } else {
                text = I18N.Instance.Get("RewardedAd_RewardsDepleted");
            }
            break;
        case ShowResult.Skipped:
            text = I18N.Instance.Get("RewardedAd_Canceled");
            break;
        case ShowResult.Failed:
            break;
        }
        RewardResultPanel.GetComponentInChildren<Text>().text = text;
        RewardResultPanel.SetActive(true);
    }

    public void CloseRewardResultPanel(){
        RewardResultPanel.SetActive(false);
    }
    
    /// <summary>
    /// A missing or earlier saved date means the first ad of the day and returns 40; otherwise it
    /// returns the last paid value minus 4, or 0 once that would fall below 20. The result is also
    /// cached in _reward, which Update and CheckForAds read.
    /// </summary>
    int GetNextReward()
    {
         string format = "yyyyMMdd";

         int reward = 0;
         string lastRewardDateText = PlayerPrefs.GetString("LastRewardDate",string.Empty);
         if (string.IsNullOrEmpty(lastRewardDateText) || (DateTime.ParseExact(lastRewardDateText,format,null) < DateTime.Now.Date) ) {
             reward = _maxReward;
         } else {
            reward = PlayerPrefs.GetInt("LastRewardValue",_maxReward);
            reward -= _rewardReduction; 
            if(reward < _minReward)
            {
                reward = 0;
            }
         }
         _reward = reward;
         return reward;
    }

    /// <summary>
    /// Recomputes the next reward and either offers it on the button or disables the button and
    /// fades it to 0.8 alpha.
    /// </summary>
    void RefreshRewardText()
    {
        int reward = GetNextReward();
        Text text = GainGoldButton.GetComponentInChildren<Text>();
        Image image = GainGoldButton.GetComponent<Image>();
        if (reward > 0){
                GainGoldButton.interactable = true;
                text.text = string.Format(I18N.Instance.Get("GainGold"),reward);
                image.color = new Color (image.color.r, image.color.g, image.color.b, 1);
            } else {
                text.text = I18N.Instance.Get("WaitTomorrow");
                GainGoldButton.interactable = false;
                image.color = new Color (image.color.r, image.color.g, image.color.b, .8f);
            }
    }


    /// <summary>
    /// Raises the shown grade by one per call and starts itself again after the same delay; once it
    /// reaches the real grade it saves that value so the next menu load does not replay the
    /// count-up.
    /// </summary>
    IEnumerator NinjaGradeUp(float delay){
        yield return new WaitForSeconds(delay);
        if(_ninjaGradeControl < _currentNinjaGrade)
        {
            _ninjaGradeControl ++;
            ChangeBeltColor();
            GradeValue.text = _ninjaGradeControl.ToString();
            StartCoroutine(NinjaGradeUp(delay));
        } else {
            GradeValue.text = _currentNinjaGrade.ToString();
            PlayerPrefs.SetInt("LastNinjaGrade", _currentNinjaGrade);
        }

    }

    /// <summary>
    /// Exact equality is enough because the count-up passes through every value; a 99 to 101 climb
    /// turns green at 100.
    /// </summary>
    void ChangeBeltColor()
    {
        if(_ninjaGradeControl == _blackBeltLimit)
        {
            GradeValue.GetComponent<Outline>().enabled = true;
            GradeValue.color = Color.black;
        } else if(_ninjaGradeControl == _greenBeltLimit) {
            GradeValue.color = Color.green;
        }
    }

    /// <summary>
    /// Used once for the starting value, which may already be past a limit, so it compares with
    /// &gt;= and also resets the color to white.
    /// </summary>
    void SetBeltColor()
    {
        if(_ninjaGradeControl >= _blackBeltLimit)
        {
            GradeValue.GetComponent<Outline>().enabled = true;
            GradeValue.color = Color.black;
        } else if(_ninjaGradeControl >= _greenBeltLimit) {
            GradeValue.color = Color.green;
        } else {
            GradeValue.color = Color.white;
        }
    }

	/// <summary>
	/// The countdown shows only while the button is visible and less than the full 40 is on offer,
	/// since that is the only time waiting for midnight changes anything.
	/// </summary>
	private void Update () {
        //Reset reward timer
        if( GainGoldButton.IsActive() && _reward < _maxReward)
        {
            // Time left until midnight: at 14:30:15 this gives 10, 30, 45, and after the
            // decrements 09:29:45. A zero seconds field yields 60, which is carried back into
            // minutes, and likewise minutes into hours, so 14:00:00 shows 10:00:00.
            int hour = 24 - DateTime.Now.Hour;
            int minute = 60 - DateTime.Now.Minute;
            int second = 60 - DateTime.Now.Second;
            hour--;
            minute--;
            if(second == 60)
            {
                second = 0;
                minute ++;
            }
            if(minute == 60)
            {
                minute = 0;
                hour ++;
            }
            string time = hour.ToString("D2")+":"+minute.ToString("D2")+":"+second.ToString("D2");
            ResetRewardTimerText.text = string.Format( I18N.Instance.Get("ResetToMaxReward"),time);
            ResetRewardTimerText.gameObject.SetActive(true);

        } else {
            ResetRewardTimerText.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// Returning from the native share sheet resumes or refocuses the app, and both events close
    /// the share panel; CloseSharePanel does nothing when the panel is not open.
    /// </summary>
    void OnApplicationPause(bool paused) {

        if(!paused){
            CloseSharePanel();
        }
    }

    void OnApplicationFocus(bool focus) {

        if(focus){
            CloseSharePanel();
        }

    }

    public void CloseSharePanelByButton(){
        CloseSharePanel();
    }

    /// <summary>
    /// Restores the icon, hides the capture panels, then pays the share reward if the share was
    /// started today.
    /// </summary>
    private void CloseSharePanel()
    {
        if(ShareLoadingPanel.activeSelf){
            SharableIcon.SetActive(_currentNinjaGrade > 10);
            ShareLoadingPanel.SetActive(false);
            MiniTitle.SetActive(false);
            CheckShareReward();     
        }
    }

    public void Share()
    {
        // The share icon is hidden before capture and MiniTitle is shown, so the screenshot
        // contains the title but not the icon.
        var shareScript = GetComponent<NativeShare>();
        if(shareScript.ShareEnabled() && _currentNinjaGrade > 10)
        {
            //disable included image in photo
            SharableIcon.SetActive(false);

            // Stops the ReturnFromShare still running from an earlier share.
            if (_returnFromShare != null) StopCoroutine(_returnFromShare);
            ShareWaitingText.SetActive(true);
            this.CloseSharePanelButton.SetActive(false);
            ShareLoadingPanel.SetActive(true);
            MiniTitle.SetActive(true);

            string format = "yyyyMMdd";
            // Only the start of a share is recorded; CheckShareReward pays on the next close or
            // menu load that same day.
            PlayerPrefs.SetString("ShareDate",DateTime.Now.Date.ToString(format));

            RectTransform captureArea = SharableArea.GetComponent<RectTransform>();
            // The canvas scale factor is passed along with the capture area.
            float scale = FindObjectOfType<Canvas>().scaleFactor;
            shareScript.ShareScreenshot(I18N.Instance.Get("ShareMessage"), I18N.Instance.Get("ShareSubject"),captureArea,scale);

            _returnFromShare = StartCoroutine(ReturnFromShare());
        }

    }

    /// <summary>
    /// After five seconds the close button appears, so the user can dismiss the panel even if no
    /// focus event arrives.
    /// </summary>
    private IEnumerator ReturnFromShare(){

        yield return new WaitForSeconds(5f);
        ShareWaitingText.SetActive(false);
        this.CloseSharePanelButton.SetActive(true);

    }

    /// <summary>
    /// Pays 20 gold at most once per day: ShareDate must be today and LastShareDate must be missing
    /// or earlier, and LastShareDate is then set to today.
    /// </summary>
    private void CheckShareReward()
    {
        string format = "yyyyMMdd";
        string lastShareDateText = PlayerPrefs.GetString("ShareDate",string.Empty);
        if (!string.IsNullOrEmpty(lastShareDateText)) {
            DateTime lastShareDate = DateTime.ParseExact(lastShareDateText,format,null);
            if( lastShareDate.Equals(DateTime.Now.Date) ){
                
                string lastRewardDateText = PlayerPrefs.GetString("LastShareDate",string.Empty);
                if (string.IsNullOrEmpty(lastRewardDateText) || (DateTime.ParseExact(lastRewardDateText,format,null) < DateTime.Now.Date)) {
                    int reward = _minReward;
                    PlayerPrefs.SetInt("PlayerGold",PlayerPrefs.GetInt("PlayerGold",0) + reward);
                    PlayerPrefs.SetString("LastShareDate",DateTime.Now.Date.ToString(format));
                    RewardResultPanel.GetComponentInChildren<Text>().text = string.Format(I18N.Instance.Get("RewardShare"),reward);
                    GameManager.Instance.AppliedReward = 0;
                    RewardResultPanel.SetActive(true);

                }
            }
        }
    }

    /// <summary>
    /// Clears every saved key and reloads the menu so Awake reads the defaults.
    /// </summary>
    public void ResetPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Reloading the menu makes every panel reread the new gold total.
    /// </summary>
    public void Gain1000Gold(){
        PlayerPrefs.SetInt("PlayerGold",PlayerPrefs.GetInt("PlayerGold",0) + 1000);
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Marks levels 1 to 16 as reached by raising negative scores to 0; it indexes the array up to
    /// 16 without a length check, so the saved array needs at least 17 entries.
    /// </summary>
    public void UnlockAllLevels(){
        
        int[] levelsMaxScore = GameManager.Instance.GetLevelsInPlayerPrefs();
        for(int i = 1; i <= 16; i++){
            if(levelsMaxScore[i] < 0)
            {
                levelsMaxScore[i] = 0;
            }
        }
        PlayerPrefsX.SetIntArray("MaxScoreLevels",levelsMaxScore);
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Disables every behaviour on Title except Text, writes the file path into it, and saves a
    /// screenshot to that path.
    /// </summary>
    public void PrintScreenTest()
    {
        var path = Application.persistentDataPath + "/test.png";
        foreach(MonoBehaviour behaviour in Title.GetComponents<MonoBehaviour>() )
        {
            if(behaviour.GetType() != typeof(Text))
            {
                behaviour.enabled = false;
            }
        }
        Title.text =  path;
        Title.fontSize = 50;
        StartCoroutine(PrintScreenTestCoroutine(path));
        
    }

    IEnumerator PrintScreenTestCoroutine(string path) {
        // Waiting for the end of the frame lets the changed title render before capture.
        yield return new WaitForEndOfFrame();
        Application.CaptureScreenshot(path);
    }


    /// <summary>
    /// If ads are unsupported it waits one second and checks once more, then ends for good.
    /// Otherwise it initializes only when the device is online and rechecks every three seconds
    /// until the service is initialized, then hands over to CheckForAds.
    /// </summary>
    IEnumerator CheckForConnectionToStartAds()
    {
        if (!Advertisement.isSupported ) {
            yield return new WaitForSeconds(1);
        }
        if(Advertisement.isSupported)
        {

            if(_allowAds){
                RewardStatusText.gameObject.SetActive(true);
            }
            if (!Advertisement.isInitialized && Application.internetReachability != NetworkReachability.NotReachable) {
                Advertisement.Initialize(GetGameID(), AdvertisementTestMode);
            }

            if (Application.internetReachability != NetworkReachability.NotReachable) {
                RewardStatusText.text = I18N.Instance.Get("RewardAds_Connecting");
            } else {
                RewardStatusText.text = I18N.Instance.Get("RewardAds_Error");
            }

            yield return new WaitForSeconds(3);

            if(!Advertisement.isInitialized){
                StartCoroutine(CheckForConnectionToStartAds());
            } else {
                RewardStatusText.text = I18N.Instance.Get("RewardAds_Loading");
                StartCoroutine(CheckForAds());
                yield break;
            }
        }
    }

    /// <summary>
    /// Polls every three seconds until an ad is ready, then shows the gold button; the fourth
    /// failed poll adds a connection hint once. When ads are not allowed it ends at once and the
    /// button stays hidden.
    /// </summary>
    IEnumerator CheckForAds()
    {
        if(_allowAds && Advertisement.isSupported){
            if (Advertisement.isInitialized && Advertisement.IsReady()) {
                RewardStatusText.gameObject.SetActive(false);
                RefreshRewardText();
                // The bounce-in plays only when the full 40 is on offer, and GameManager's flag
                // limits it to once per run.
                if(_reward == _maxReward && !GameManager.Instance.HighlightGainGold){
                    GainGoldButton.gameObject.transform.DOKill(false);
                    GainGoldButton.gameObject.transform.localScale = new Vector3(.1f,.1f,1);
                    GainGoldButton.gameObject.transform.DOScale(new Vector3(1,1,1),2f).SetEase(Ease.OutBounce);
                    GameManager.Instance.HighlightGainGold = true;
                }
                GainGoldButton.gameObject.SetActive(true);
                yield break;
            } else {
                yield return new WaitForSeconds(3);
                _checkForAdsAttempt ++ ;
                if(_checkForAdsAttempt == _checkForAdsAttemptsToAlert){
                    RewardStatusText.text += System.Environment.NewLine + I18N.Instance.Get("RewardAds_ConnectionRequired");
                }
                StartCoroutine(CheckForAds());

            }
        }
    }

    string GetGameID()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            return "YOUR_ANDROID_GAME_ID";
        } else if(Application.platform == RuntimePlatform.IPhonePlayer) {
            return "YOUR_IOS_GAME_ID";
        }
        
        return null;
    }


    /// <summary>
    /// Every index comes from PlayerPrefs and defaults to 0, the first entry of each list. A tattoo
    /// id of 0 means none, and id n selects Tatoos[n-1].
    /// </summary>
    private void ConfigCharacter()
    {
        NinjaCharacter.GetComponent<Image>().sprite = SkinSprites[PlayerPrefs.GetInt("SelectedSkin")];

        Swords[PlayerPrefs.GetInt("SelectedSword")].SetActive(true);
        Shurikens[PlayerPrefs.GetInt("SelectedShuriken")].SetActive(true);
        Arrows[PlayerPrefs.GetInt("SelectedArrow")].SetActive(true);
        Eyes[PlayerPrefs.GetInt("SelectedEye")].SetActive(true);

        int tatooId = PlayerPrefs.GetInt("SelectedTatoo");
        if(tatooId > 0){
            Tatoos[tatooId-1].SetActive(true);
        }
    }

}
