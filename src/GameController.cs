/*
 * Holds the central game state. Awake detects the tutorial scene and sends players who have not
 * seen it there. Start loads the stored high score and ad counter, and StartGame raises
 * OnGameStart to the other components. Points arrive through FishCaught and AddScore, which update
 * GameUI and unlock score achievements. EndGame saves a new high score, sends analytics and shows
 * the end screen. Restart reloads scene 0 and puts an interstitial before every addCounter-th
 * reload.
 */
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Pairs a score threshold with an achievement id for AddScore to unlock.
    /// </summary>
    [System.Serializable]
    public struct GetScoreAchievements
    {
        public int scoreToUnlock;
        public string achievementString;

        public GetScoreAchievements(int score, string achievement)
        {
            scoreToUnlock = score;
            achievementString = achievement;
        }
    }

    public int currentScore;

    GameUI gameUI;

    public bool gameStarted;
    public bool isTutorial;

    int highScore;

    GooglePlayServices googlePlayServices;

    public string[] amountGamesPlayedAchievements;
    public string[] amountFishCaught;
    public GetScoreAchievements[] getScoreAchievements;

    public string leaderboardid;

    InterstitialAd interstitial;
    AdRequest request;

    int adIndex;

    public int addCounter;

    private void Awake()
    {
        googlePlayServices = FindObjectOfType<GooglePlayServices>();
        gameUI = FindObjectOfType<GameUI>();

        Scene scene = SceneManager.GetActiveScene();

        print(scene.name);

        // Entering the tutorial scene sets the flag before the check below, so the tutorial counts
        // as seen on entry, not on completion.
        if(scene.name == "Tutorial")
        {
            isTutorial = true;
            PlayerPrefs.SetInt("tutorial", 1);
        }

        // A missing or zero flag in any other scene loads build index 1, the same index
        // StartTutorial loads.
        if (!PlayerPrefs.HasKey("tutorial") || PlayerPrefs.GetInt("tutorial") == 0)
        {
            if (!isTutorial)
            {
                SceneManager.LoadScene(1);
            }
        }
    }

    void Start()
    {
        // This runs on every scene load, so each reload builds and requests a new interstitial.
        RequestInterstitial();

        if (PlayerPrefs.HasKey("highscore"))
        {
            highScore = PlayerPrefs.GetInt("highscore");
        }

        if (PlayerPrefs.HasKey("adIndex"))
        {
            adIndex = PlayerPrefs.GetInt("adIndex");
        }

        if (!isTutorial)
        {
            gameUI.UpdateHighScore(highScore);

            // The stored high score is posted on every non-tutorial start, not only when it
            // changes.
            googlePlayServices.UpdateLeaderboard(leaderboardid, highScore);
        }
    }

    public void AddScore()
    {
        currentScore++;

        gameUI.UpdateScore(currentScore);

        // Every threshold at or below the score is unlocked again on each point; e.g. thresholds 5
        // and 10 at score 12 both call UnlockAchievement.
        foreach (GetScoreAchievements gsa in getScoreAchievements)
        {
            if (currentScore >= gsa.scoreToUnlock)
            {
                googlePlayServices.UnlockAchievement(gsa.achievementString);
            }
        }

        GetComponent<AudioSource>().Play();
    }

    public event System.Action OnGameStart;
    public void StartGame()
    {
        // Listeners run before gameStarted becomes true.
        if(OnGameStart != null)
        {
            OnGameStart();
        }
        gameStarted = true;

        if (!isTutorial)
        {
            foreach (string a in amountGamesPlayedAchievements)
            {
                googlePlayServices.IncrementAchievement(a, 1);
            }
        }
    }

    public void EndGame()
    {
        // Only a strictly higher score is saved and posted; gameOver is sent on every end,
        // preceded by newHighscore when the record changed.
        if (currentScore > highScore)
        {
            PlayerPrefs.SetInt("highscore", currentScore);
            googlePlayServices.UpdateLeaderboard(leaderboardid, currentScore);

            highScore = currentScore;

            string eventName1 = "newHighscore";
            Dictionary<string, object> eventParamaters1 = new Dictionary<string, object>() { {"highscore", currentScore } };

            Analytics.CustomEvent(eventName1, eventParamaters1);
        }

        string eventName = "gameOver";
        Dictionary<string, object> eventParamaters = new Dictionary<string, object>() { {"score", currentScore} };

        Analytics.CustomEvent(eventName, eventParamaters);

        gameUI.EndGame(currentScore);
    }

    public void Restart()
    {
        // With addCounter 3, restarts 1 and 2 reload at once and restart 3 resets to 0 and shows
        // the ad; an addCounter of 0 or less is never matched, so no ad appears.
        adIndex++;

        if (adIndex == addCounter)
        {
            adIndex = 0;
            StartCoroutine(ShowInterstitial());
        }
        else
        {
            SceneManager.LoadScene(0);
        }

        // LoadScene takes effect on a later frame, so this save runs in both branches.
        PlayerPrefs.SetInt("adIndex", adIndex);
    }

    public void FishCaught()
    {
        foreach (string a in amountFishCaught)
        {
            googlePlayServices.IncrementAchievement(a, 1);
        }
        
        AddScore();
    }

    /// <summary>
    /// Pausing stores a higher score locally without the leaderboard or analytics; EndGame posts
    /// only if the score grows further afterwards.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if(pauseStatus)
        { 
            if(currentScore > highScore)
            {
                PlayerPrefs.SetInt("highscore", currentScore);

                highScore = currentScore;
            }
        }
    }

    public void StartTutorial()
    {
        SceneManager.LoadScene(1);
    }

    IEnumerator ShowInterstitial()
    {
        // An ad that hasn't loaded is skipped, so the scene always reloads.
        if(interstitial.IsLoaded())
        {
            interstitial.Show();

            yield return new WaitForSeconds(.3f);
        }

        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Loading finishes asynchronously, which is why ShowInterstitial checks IsLoaded before
    /// showing.
    /// </summary>
    void RequestInterstitial()
    {
        string adUnitId = "YOUR_AD_UNIT_ID";

        interstitial = new InterstitialAd(adUnitId);
        request = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();

        interstitial.LoadAd(request);
    }
}
