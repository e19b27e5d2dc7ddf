// Stand-ins for the outside services the game talks to: the Play Games sign-in, achievements and
// leaderboards (GooglePlayGames, with UnityEngine's Social routed to it), analytics
// (UnityEngine.Analytics) and interstitial ads (GoogleMobileAds.Api). Each keeps what it is sent and
// says on standard output what it did; nothing leaves this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        /// <summary>Until a platform is activated, one that nobody has signed in to.</summary>
        public static ISocialPlatform Active = new GooglePlayGames.PlayGamesPlatform();

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
            => Active.ReportProgress(achievementID, progress, callback);

        public static void ReportScore(long score, string board, Action<bool> callback)
            => Active.ReportScore(score, board, callback);

        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
    }
}

namespace GooglePlayGames
{
    /// <summary>Signs in a local player; keeps achievement steps, unlocks and each board's best score.</summary>
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public Dictionary<string, int> steps = new Dictionary<string, int>();
        public HashSet<string> unlocked = new HashSet<string>();
        public Dictionary<string, long> best = new Dictionary<string, long>();

        public static void Activate()
        {
            Social.Active = Instance;
        }

        public ILocalUser localUser => this;

        public bool authenticated { get; private set; }

        /// <summary>
        /// The real sign-in can fail and answers later; here it always succeeds and the callback
        /// runs before Authenticate returns.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            if (!authenticated)
            {
                Console.WriteLine("Play Games: signed in as local player");
            }
            authenticated = true;
            callback(true);
        }

        public void SignOut()
        {
            authenticated = false;
            Console.WriteLine("Play Games: signed out");
        }

        public void IncrementAchievement(string achievementID, int stepsToIncrement, Action<bool> callback)
        {
            steps[achievementID] = steps.GetValueOrDefault(achievementID) + stepsToIncrement;
            Console.WriteLine($"Play Games: achievement {achievementID} at {steps[achievementID]} steps");
            callback(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (progress >= 100 && unlocked.Add(achievementID))
            {
                Console.WriteLine($"Play Games: achievement {achievementID} unlocked");
            }
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            best[board] = Math.Max(best.GetValueOrDefault(board), score);
            Console.WriteLine($"Play Games: score {score} posted to {board}, best {best[board]}");
            callback(true);
        }

        public void ShowAchievementsUI()
        {
            Console.WriteLine("Play Games achievements: steps " + string.Join(", ", steps.Select(s => s.Key + " " + s.Value))
                + "; unlocked " + string.Join(", ", unlocked));
        }

        public void ShowLeaderboardUI(string board)
        {
            Console.WriteLine($"Play Games leaderboard {board}: best {best.GetValueOrDefault(board)}");
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("Analytics: " + customEventName + " " + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value)));
        }
    }
}

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            /// <summary>
            /// The device id is ignored; the real builder records it so that device is served test
            /// ads.
            /// </summary>
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    /// <summary>An interstitial that loads when asked and says when it is shown.</summary>
    public class InterstitialAd
    {
        bool loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            // Loading finishes at once and never fails; a real interstitial loads over the
            // network, so IsLoaded can stay false after LoadAd.
            loaded = true;
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            Console.WriteLine("Ads: interstitial shown");
        }
    }
}
