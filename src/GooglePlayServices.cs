/*
 * Connects a Unity scene to Google Play Games for sign-in, achievements and leaderboards, and
 * keeps a GameUI's login image in step with the sign-in state. Awake finds the GameUI before Start
 * activates the platform and signs in, so the sign-in callback can update it. Reporting calls do
 * nothing unless the local user is authenticated, while the UI calls try to sign in instead.
 * loggedIn becomes true on successful sign-in and false on sign-out.
 */
using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

public class GooglePlayServices : MonoBehaviour
{
    public bool loggedIn = false;
    public string leaderboardid;
    GameUI gameUI;

	/*---------------------- Awake -------------------------*/
	void Awake ()
    {
        gameUI = FindObjectOfType<GameUI>();
    }

	/*---------------------- Start -------------------------*/
    void Start()
    {
        // Activation has to come first so that the Social calls in Login and elsewhere go through
        // Play Games.
        PlayGamesPlatform.Activate();
        Login();
    }

	/*---------------------- IncrementAchievement -------------------------*/
	public void IncrementAchievement(string achievement, int value)
	{
		if (Social.localUser.authenticated) {
			PlayGamesPlatform.Instance.IncrementAchievement(achievement, value, success => {
			});
		}
	}

	/*---------------------- UnlockAchievement -------------------------*/
	public void UnlockAchievement(string achievement)
	{
		if (Social.localUser.authenticated) {
			// Reporting 100 percent progress unlocks the achievement outright.
			Social.ReportProgress(achievement, 100.0f, success => {
			});
		}
	}

    /*---------------------- UpdateLeaderboard -------------------------*/
    public void UpdateLeaderboard(string leaderboardid, int value)
    {
        if (Social.localUser.authenticated) {
            // The parameter hides the field, so scores go to the id the caller passes, while
            // ShowLeaderboardUI uses the field.
            Social.ReportScore(value, leaderboardid, success => {
            });
        }
    }

    /*---------------------- ShowAchievementUI -------------------------*/
    public void ShowAchievementUI()
    {
        if (Social.localUser.authenticated) {
            Social.ShowAchievementsUI ();
        } else {
            Login ();
        }
    }

    /*---------------------- ShowLeaderboardUI -------------------------*/
    public void ShowLeaderboardUI()
    {
        if (Social.localUser.authenticated)
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardid);
        }
        else
        {
            Login ();
        }
    }
    
	/*---------------------- Login -------------------------*/
	void Login()
    {
        Social.localUser.Authenticate((bool success) => {
            
            // A failed sign-in changes nothing, so loggedIn and the login image keep their
            // previous state.
            if (success)
            {
                loggedIn = true;
                gameUI.UpdateLoginImage(true);
            }
        });
    }
    
	/*---------------------- ToggleLogin -------------------------*/
	public void ToggleLogin()
    {
        if (Social.localUser.authenticated)
        {
			PlayGamesPlatform.Instance.SignOut();
            gameUI.UpdateLoginImage(false);
            loggedIn = false;
        }
        else
		{
			Login ();
		}
    }
}
