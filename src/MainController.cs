/*
 * Runs one level per scene load: Start loads saved progress, sizes and builds the level through
 * SpinnerController, and sets up AdMob interstitial and rewarded ads. Its public methods serve
 * gameplay scripts and UI buttons for progress, game over, level finish, sound, purchases and ads.
 * Each level change reloads the active scene, so per-level fields such as levelUp and
 * adsVideoWatched start fresh. Progress is saved in PlayerPrefs as one Base64 string checked by a
 * salted MD5 hash.
 */
using System;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;
using System.IO;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

public class MainController : MonoBehaviour
{
    public GameObject ball;
    public SpinnerController spinnerController;
    public GameObject flyingText;

    [Header("UI")]
    public GameObject panelStart;
    public GameObject panelNextLevel;
    public GameObject panelGameOver;    
    public Text UIScore;
    public Text UIHighScore;
    public Text UILevel;
    public Image UIProgress;
    public GameObject UIAdsButton;
    public Image UIAdsScale;
    public Image UISoundOn;
    public Image UISoundOff;
    public GameObject UINoAdsButton;

    [Header("Sounds")]
    public AudioClip jumpSound;
    public AudioClip destroySectionSound;
    public AudioClip errorSound;
    public AudioClip finishSound;

    public int level = 1;
    public int score;
    public int highScore;
    [HideInInspector]
    public int totalSectionBase;    
    /// <summary>
    /// Fraction of the progress bar added for each trap section passed.
    /// </summary>
    private float progressStep;
    private bool levelUp;
    /// <summary>
    /// Holds the score during the game-over panel so a rewarded continue can restore it after score
    /// is reset to 0.
    /// </summary>
    private int scoreToContinue;
    private int sound = 1;
    /// <summary>
    /// Set to 1 after a successful no-ads purchase or from a matching save; it hides the no-ads
    /// button and skips interstitials.
    /// </summary>
    private int noAds;


    // *****ADMOBSTUFF*****
    private const string appId = "YOUR_ADMOB_APP_ID";
    // INTERSTITIALS
    private const string interstitialId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
    private InterstitialAd interstitial;
    /// <summary>
    /// Read from PlayerPrefs in LoadSettings and written as 9 when an interstitial closes.
    /// </summary>
    private int interstitialCountDown;
    // REWARDVIDEO
    private const string rewardVideoId = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";
    private RewardBasedVideoAd rewardBasedVideo;
    /// <summary>
    /// Limits the rewarded continue to one per scene load.
    /// </summary>
    private bool adsVideoWatched;
    // NOADS
    private const string noAdsProductId = "YOUR_NO_ADS_PRODUCT_ID";
    // *****ADMOBSTUFF*****

    private void Start()
    {
        // ADMOB
        MobileAds.Initialize(appId);
        // INTERSTITIALS
        interstitial = new InterstitialAd(interstitialId);
        // The interstitial is created before it is loaded and subscribed; each scene load makes a
        // new one.
        RequestInterstitial();
        interstitial.OnAdClosed += HandleOnInterstitialClosed;
        // REWARDVIDEO
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        RequestRewardBasedVideo();
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;

        // LOAD LEVEL START

        LoadSettings();
        if (noAds == 1)
        {
            UINoAdsButton.SetActive(false);
        }
        ShowScore();
        UILevel.text = level.ToString();
        // Adds one section per five levels: level 7 gives 12 + 1 = 13 sections and a progressStep
        // of 1/13, about 0.077.
        totalSectionBase = 12 + (level/5);
        progressStep = 1 / (float) totalSectionBase;
        UIProgress.fillAmount = 0;
        // The sound choice from LoadSettings sets the volume and which toggle icon shows.
        if (sound == 0)
        {
            AudioListener.volume = 0;
            UISoundOn.gameObject.SetActive(false);
            UISoundOff.gameObject.SetActive(true);
        }
        else
        {
            AudioListener.volume = 1;
            UISoundOn.gameObject.SetActive(true);
            UISoundOff.gameObject.SetActive(false);
        }
        // Runs last, once totalSectionBase is known; it also hands the ball to this controller and
        // the camera.
        spinnerController.CreateLevel(totalSectionBase, level);
    }

    private void OnDestroy()
    {
        // ADMOB
        interstitial.OnAdClosed -= HandleOnInterstitialClosed;
        interstitial.Destroy();
        // RewardBasedVideoAd.Instance is shared and outlives this scene, so the handler is removed
        // to keep rewards from reaching a destroyed controller after a reload.
        rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
    }

    public void ShowScore()
    {
        // highScore only rises; it is also written under HighScore, while LoadSettings restores it
        // from the saved game data.
        if (score > highScore)
        {
            highScore = score;
            PlayerPrefs.SetInt("HighScore", highScore);
        }        
        UIScore.text = score.ToString();
        UIHighScore.text = highScore.ToString();
    }

    public void ShowProgress(bool full)
    {
        // Each partial step adds progressStep, capped at 1; full fills the bar at once.
        if (!full) {
            float fillAmount= UIProgress.fillAmount + progressStep;
            if (fillAmount <= 1)
            {
                UIProgress.fillAmount = fillAmount;
            }
            else
            {
                UIProgress.fillAmount = 1;
            }
        } else {
            UIProgress.fillAmount = 1;
        }        
    }

    public void SoundSwitch()
    {
        // Flips between muted and full volume and stores the choice under ss for LoadSettings.
        if (sound == 0)
        {
            sound = 1;
            AudioListener.volume = 1;
            UISoundOn.gameObject.SetActive(true);
            UISoundOff.gameObject.SetActive(false);
            PlayerPrefs.SetInt("ss", 1);
        }
        else
        {
            sound = 0;
            AudioListener.volume = 0;
            UISoundOn.gameObject.SetActive(false);
            UISoundOff.gameObject.SetActive(true);
            PlayerPrefs.SetInt("ss", 0);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only a paid no-ads purchase turns the interstitials off; it is kept with the saved progress.
    /// </summary>
    public void NoAds()
    {
        // Nothing changes unless AppStore.Buy reports success; then the flag is saved along with
        // the rest of the game data.
        if (AppStore.Buy(noAdsProductId))
        {
            noAds = 1;
            UINoAdsButton.SetActive(false);
            SaveSettings();
        }
    }

    private void LoadSettings()
    {
        if (PlayerPrefs.HasKey("ss"))
        {
            sound = PlayerPrefs.GetInt("ss");
        }
        if (PlayerPrefs.HasKey("icd"))
        {
            interstitialCountDown = PlayerPrefs.GetInt("icd");
        }
        // Saved data is used only when both keys exist and the stored hash matches GetHash of the
        // data; otherwise the field defaults stay.
        if (PlayerPrefs.HasKey("gd") & PlayerPrefs.HasKey("dh"))
        {
            string gameData = PlayerPrefs.GetString("gd");
            string hash = PlayerPrefs.GetString("dh");
            if (GetHash(gameData) == hash)
            {
                string[] gd = B64Decode(gameData).Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                level = Int32.Parse(gd[0]);
                score = Int32.Parse(gd[1]);
                highScore = Int32.Parse(gd[2]);
                noAds = Int32.Parse(gd[3]);
            }
        }        
    }

    public void SaveSettings()
    {
        // Packs level, score, highScore and noAds as dot-separated text, Base64-encodes it, and
        // stores the hash beside it so that an edit to gd alone fails the check in LoadSettings.
        string gameData = B64Encode(
            level.ToString() + "." +
            score.ToString() + "." +
            highScore.ToString() + "." +
            noAds.ToString()
        );
        string dataHash = GetHash(gameData);
        PlayerPrefs.SetString("gd", gameData);
        PlayerPrefs.SetString("dh", dataHash);
        PlayerPrefs.Save();
    }

    public static string B64Encode(string plainText)
    {
        byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }

    public static string B64Decode(string base64EncodedData)
    {
        byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }

    private string GetHash(string gdata)
    {
        // Combines MD5 hashes of the data, the salt, and salt plus data, each as dash-free hex
        // from BitConverter, with fixed text pieces, then returns the MD5 of that string as 32 hex
        // characters.
        MD5 hash = MD5.Create();
        string salt = "YOUR_SAVE_DATA_SALT";
        byte[] hashBytes = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(gdata));
        byte[] saltHashBytes = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salt));
        byte[] gdataHashBytes = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salt + gdata));
        string hashedData = System.BitConverter.ToString(hashBytes).Replace("-", String.Empty);
        string saltHash = System.BitConverter.ToString(saltHashBytes).Replace("-", String.Empty);
        string gdataHash = System.BitConverter.ToString(gdataHashBytes).Replace("-", String.Empty);
        byte[] fHashBytes = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes("751433" + gdataHash + "635D37A" + saltHash + "75F6" + hashedData + "5F635D37AB"));
        return System.BitConverter.ToString(fHashBytes).Replace("-", String.Empty);
    }

    public void GameOver()
    {
        PlaySound(errorSound);
        // Freezes the ball and stops touch input before showing the game-over panel.
        ball.GetComponent<BallController>().enabled = false;
        ball.GetComponent<Rigidbody>().isKinematic = true;
        gameObject.GetComponent<TouchController>().pause = true;
        scoreToContinue = score;
        // A continue is offered only if none was used in this scene and a rewarded video is
        // loaded.
        if (!adsVideoWatched & rewardBasedVideo.IsLoaded())
        {
            UIAdsButton.SetActive(true);
            UIAdsScale.fillAmount = 1;
        }
        else
        {
            UIAdsButton.SetActive(false);
        }
        panelGameOver.SetActive(true);
        // Score is zeroed and saved, so leaving now keeps a score of 0; scoreToContinue lets a
        // continue bring it back.
        score = 0;
        SaveSettings();
    }

    private void ContinueAfterVideo()
    {
        // Called from the reward handler; it undoes the GameOver freezes and adds a new start
        // section above the remaining stack.
        adsVideoWatched = true;
        ball.GetComponent<BallController>().enabled = true;
        ball.GetComponent<Rigidbody>().isKinematic = false;
        gameObject.GetComponent<TouchController>().pause = false;
        spinnerController.CreateContinueSection(totalSectionBase);
        // The restored score is not saved here; it is written by the next SaveSettings.
        score = scoreToContinue;
        panelGameOver.SetActive(false);
    }

    public void RestartLevel()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LevelFinished()
    {
        panelNextLevel.SetActive(true);
        // levelUp stops repeated calls in the same scene from advancing the level more than once.
        if (!levelUp)
        {            
            PlaySound(finishSound);
            levelUp = true;
            level = level + 1;
            SaveSettings();
        }
    }

    public void NextLevel()
    {
        // With no ads, or no interstitial loaded, the scene reloads at once; otherwise the next
        // level starts from HandleOnInterstitialClosed, which reloads the scene.
        if (noAds == 1 || !interstitial.IsLoaded())
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        else
        {
            ShowInterstitial();
        }
    }

    private void PlaySound(AudioClip sound)
    {
        // One AudioSource is shared, so a new clip cuts off the one already playing.
        AudioSource audio = gameObject.GetComponent<AudioSource>();
        audio.clip = sound;
        audio.Play();
    }

    public void PlayDestroySound()
    {
        PlaySound(destroySectionSound);
    }

    private void RequestInterstitial()
    {
        AdRequest request = new AdRequest.Builder().Build();
        interstitial.LoadAd(request);
    }

    private void ShowInterstitial()
    {
        interstitial.Show();
    }

    private void HandleOnInterstitialClosed(object sender, EventArgs e)
    {
        // Stores 9 under icd, which LoadSettings reads into interstitialCountDown, then reloads
        // the scene to start the next level.
        PlayerPrefs.SetInt("icd", 9);
        PlayerPrefs.Save();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void RequestRewardBasedVideo()
    {
        AdRequest request = new AdRequest.Builder().Build();
        rewardBasedVideo.LoadAd(request, rewardVideoId);
    }

    public void ShowRewardVideo()
    {
        // The button is hidden first so it can't be pressed again while the video plays.
        UIAdsButton.SetActive(false);
        rewardBasedVideo.Show();
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward e)
    {
        // Only a granted reward continues the game; closing the video without one leaves the
        // game-over panel up.
        ContinueAfterVideo();
    }
}
