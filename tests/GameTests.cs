using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the scenes with the start's own builder, runs frames through the engine stand-in and
/// gives input as the host does.
/// </summary>
public class GameTests
{
    readonly StringWriter output = new StringWriter();
    static readonly PlayGamesPlatform playGames = PlayGamesPlatform.Instance;

    public GameTests()
    {
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "game-tests-playerprefs.txt");
        PlayerPrefs.DeleteAll();
        Engine.Reset();
        Console.SetOut(output);
        Scenes.Register();
    }

    /// <summary>
    /// Looked up anew on each read, so after a reload it gives the new scene's controller; the
    /// restart test compares two reads to see whether a reload happened.
    /// </summary>
    static GameController Controller => Object.FindObjectOfType<GameController>();
    static Transform Car => Scenes.Car.transform;
    static string Scene => SceneManager.GetActiveScene().name;
    static int Count(string tag) => GameObject.FindGameObjectsWithTag(tag).Length;
    /// <summary>
    /// An achievement never incremented reads as 0.
    /// </summary>
    static int Steps(string id) => playGames.steps.GetValueOrDefault(id);

    /// <summary>Opens a scene as a later run would: the tutorial already seen for the Game scene.</summary>
    static void Open(string scene)
    {
        // With the flag set, index 0 opens Game. The first test shows that index 0 without the
        // flag lands in Tutorial, so Tutorial is reached here through index 1 with the flag
        // cleared.
        PlayerPrefs.SetInt("tutorial", scene == "Game" ? 1 : 0);
        SceneManager.LoadScene(scene == "Game" ? 0 : 1);
        Engine.Frame();
    }

    /// <summary>Puts the car at a spot, still, and runs two frames: at least one physics step.</summary>
    static void DriveTo(Vector3 spot)
    {
        // Only x and y are taken from the spot and the car keeps its own z; the overlap check in
        // Physics2D drops z anyway.
        Car.position = new Vector3(spot.x, spot.y, Car.position.z);
        Scenes.Car.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Engine.Frames(2);
    }

    /// <summary>Reloads the Game scene until the spawner has placed a figure of the kind asked for.</summary>
    static T Figure<T>() where T : Component
    {
        // Each reopen gives the spawner another chance to place a figure of type T, and the loop
        // keeps going until one exists.
        Open("Game");
        while (Object.FindObjectOfType<T>() == null)
        {
            Open("Game");
        }
        return Object.FindObjectOfType<T>();
    }

    static Vector3 DonutPoint(TrafficConeDonut donut, float angle, bool inverse)
    {
        // Sine gives x and cosine gives y, so the angle is measured from +y towards +x after
        // adding angleToCar. With angleToCar 0, angle 0 points to (0, 1) and angle 90 to (1, 0).
        // With taskRadius 4, each point lies 2 units from the donut's centre.
        float a = (angle + donut.angleToCar) * Mathf.Deg2Rad;
        Vector3 direction = new Vector3(Mathf.Sin(a), Mathf.Cos(a)) * (inverse ? donut.inversed : 1);
        return donut.transform.position + direction * (donut.taskRadius / 2);
    }

    /// <summary>Enters the donut's circle from straight above it, then visits its points in the order given.</summary>
    static void DriveDonut(TrafficConeDonut donut, params float[] angles)
    {
        // The entry point lies 0.7 of taskRadius above the centre, farther out than the task
        // points at half of it, so the car comes into the circle before it visits them.
        DriveTo(donut.transform.position + new Vector3(0, donut.taskRadius * 0.7f));
        foreach (float angle in angles)
        {
            // Only the side points 90 and 270 are multiplied by inversed, which mirrors them
            // across the centre while 0 and 180 stay put. One angle list then serves either value
            // of inversed.
            DriveTo(DonutPoint(donut, angle, angle == 90 || angle == 270));
        }
    }

    [Fact]
    public void FirstStartOpensTheTutorialAndLeavingItReachesTheGame()
    {
        // Prefs are empty here, so loading index 0 ends in the Tutorial scene, unlike Open, which
        // sets the tutorial flag first.
        SceneManager.LoadScene(0);
        Engine.Frame();
        Assert.Equal("Tutorial", Scene);
        Assert.True(Controller.isTutorial);

        Host.Command("restart");
        Assert.Equal("Game", Scene);

        Host.Command("tutorial");
        Assert.Equal("Tutorial", Scene);
    }

    [Fact]
    public void StartingARoundHidesTheMenuFitsTheCameraAndSlidesTheIslandAway()
    {
        Open("Game");
        GameObject island = Object.FindObjectOfType<Boundary>().beginnersIsland.gameObject;
        // The games-played step count is read before the start, so the check below holds whatever
        // earlier tests added to the shared instance.
        int played = Steps(Controller.amountGamesPlayedAchievements[0]);
        float steering = Scenes.Car.steering;

        Host.Command("start");
        Assert.False(Scenes.UI.initButton.activeSelf);
        Assert.Equal(0, Scenes.Car.steering);
        Assert.Equal(played + 1, Steps(Controller.amountGamesPlayedAchievements[0]));
        Host.Command("wait 60");
        Assert.Equal(steering, Scenes.Car.steering);
        Assert.False(Scenes.UI.highscoreBox);
        // The expected size works out as 6.75 × 2340 / 1080 + 3.5 = 14.625 + 3.5 = 18.125,
        // compared to two decimal places.
        Assert.Equal(6.75f * 2340 / 1080 + 3.5f, Camera.main.orthographicSize, 2);
        Host.Command("wait 200");
        // The implicit bool of Object is false once the island is destroyed, so this checks that
        // it was removed within the 260 frames since the start.
        Assert.False(island);
        Assert.Contains("0", Object.FindObjectsOfType<TextMesh>().Select(t => t.text));
    }

    [Fact]
    public void TheTutorialRoundKeepsTheIslandAndCountsNoGame()
    {
        Open("Tutorial");
        GameObject island = Object.FindObjectOfType<Boundary>().beginnersIsland.gameObject;
        int played = Steps(Controller.amountGamesPlayedAchievements[0]);

        Host.Command("start");
        Host.Command("wait 300");
        // In the tutorial the same 300 frames leave the island in place, and no game is counted.
        Assert.True(island);
        Assert.Equal(played, Steps(Controller.amountGamesPlayedAchievements[0]));
    }

    [Fact]
    public void TheCarDrivesForwardAndSteersEachWayWithADriftPulse()
    {
        Open("Game");
        // realdriftForce is private, so it is read by reflection to see the drift pulse while
        // steering.
        FieldInfo drift = typeof(CarMovement).GetField("realdriftForce", BindingFlags.NonPublic | BindingFlags.Instance);
        Host.Command("start");
        Host.Command("wait 60");
        // After 60 frames of driving, the car must have moved up past y = -4.
        Assert.True(Car.position.y > -4);
        float heading = Car.eulerAngles.z;

        Host.Command("hold 30");
        Assert.Equal(1, Scenes.Car.h);
        Assert.True(drift.GetValue(Scenes.Car) is float pulse && pulse > Scenes.Car.driftForceCf);
        Host.Command("hold 30");
        // LerpAngle with t = 1 gives the heading plus the shortest signed turn, so crossing 0/360
        // does not flip the sign. With heading 350 and a new angle of 10: ((10 − 350) % 360 + 540)
        // % 360 − 180 = 20, so left is 20, not −340.
        float left = Mathf.LerpAngle(heading, Car.eulerAngles.z, 1) - heading;
        heading = Car.eulerAngles.z;
        Host.Command("wait 60");
        // After the next 60 frames, h must read −1, the opposite of the hold, and the heading must
        // have turned the other way.
        Assert.Equal(-1, Scenes.Car.h);
        float right = Mathf.LerpAngle(heading, Car.eulerAngles.z, 1) - heading;
        Assert.True(left > 0 && right < 0, left + " " + right);
    }

    [Fact]
    public void DrivingRoundADonutScoresFoldsItAndSpawnsAnother()
    {
        TrafficConeDonut donut = Figure<TrafficConeDonut>();
        // The score starts at 4 so that one completed donut reaches 5 and unlocks
        // achievement_score_5.
        Controller.currentScore = 4;
        // The route 270, 180, 90, 0, 270 goes once round and ends at the point where it began.
        DriveDonut(donut, 270, 180, 90, 0, 270);

        Assert.Equal(5, Controller.currentScore);
        Assert.Contains("achievement_score_5", playGames.unlocked);
        // Once done, the donut loses its Obstacle tag while a replacement keeps the count at 3,
        // and it is gone within 70 frames.
        Assert.Equal("Untagged", donut.gameObject.tag);
        Assert.Equal(3, Count("Obstacle"));
        Host.Command("wait 70");
        Assert.False(donut);
        Assert.Contains("5", Object.FindObjectsOfType<TextMesh>().Select(t => t.text));
    }

    [Fact]
    public void ADonutDrivenTheWrongWayOrAfterAHitScoresNothing()
    {
        TrafficConeDonut donut = Figure<TrafficConeDonut>();
        // This part of the loop goes in the wrong order, so every task point after the first must
        // stay unset. The next call runs a full loop the other way round and must not score
        // either.
        DriveDonut(donut, 90, 180, 270);
        Assert.All(donut.taskPoints.Skip(1), point => Assert.False(point));
        DriveDonut(donut, 90, 0, 270, 180, 90);
        Assert.Equal(0, Controller.currentScore);

        // A donut whose pole counts as hit scores nothing, even for the same route that scores in
        // the test above.
        donut.GetComponent<ObstaclePole>().isHit = true;
        DriveDonut(donut, 270, 180, 90, 0, 270);
        Assert.Equal(0, Controller.currentScore);
    }

    [Fact]
    public void TheHalfCircleNeedsItsMiddlePoint()
    {
        TrafficConeHalfCircle figure = Figure<TrafficConeHalfCircle>();
        Transform t = figure.transform;
        // The sideways offset is half of taskRadius along the figure's right, mirrored by
        // inversed. The start point sits 1.5 times that far on one side, the end point once that
        // far on the other, and the middle half of taskRadius below the centre.
        Vector3 right = t.right * (figure.taskRadius / 2) * figure.inversed;
        Vector3 start = t.position - right * 1.5f, middle = t.position - t.up * (figure.taskRadius / 2), end = t.position + right;

        DriveTo(start);
        DriveTo(end);
        Assert.Equal(0, Controller.currentScore);
        // The start visited first still counts after the failed pass, so visiting the middle and
        // then the end completes the half circle.
        DriveTo(middle);
        DriveTo(end);
        Assert.Equal(1, Controller.currentScore);
    }

    [Fact]
    public void TheGateScoresOnlyWhenPassedWithoutLeavingIt()
    {
        TrafficConeGate gate = Figure<TrafficConeGate>();
        Transform t = gate.transform;
        // Start and end lie half of travelDis behind and ahead of the gate along its up direction.
        Vector3 start = t.position - t.up * (gate.travelDis / 2), end = t.position + t.up * (gate.travelDis / 2);

        DriveTo(start);
        // A detour of travelDis to the right, between start and end, leaves the gate, and the pass
        // that follows must score nothing.
        DriveTo(t.position + t.right * gate.travelDis);
        DriveTo(end);
        Assert.Equal(0, Controller.currentScore);
        DriveTo(start);
        DriveTo(end);
        Assert.Equal(1, Controller.currentScore);
    }

    [Fact]
    public void HittingPolesCracksTheIceAndTheLastHitBreaksTheIsland()
    {
        Open("Game");
        BrokenIslandHandler handler = Object.FindObjectOfType<BrokenIslandHandler>();
        // Each pass hits one figure's pole. It must lose its tag, be replaced so 3 obstacles
        // remain, set the outline to that damage phase's sprite, and vanish within 20 frames.
        for (int hit = 0; hit < handler.damagePhases.Length; hit++)
        {
            GameObject figure = GameObject.FindGameObjectWithTag("Obstacle");
            DriveTo(figure.transform.Find("FlagPole").position);
            Assert.Equal("Untagged", figure.tag);
            Assert.Equal(3, Count("Obstacle"));
            Assert.Equal(handler.damagePhases[hit], handler.outlineRenderer.sprite);
            Host.Command("wait 20");
            Assert.False(figure);
        }
        // Every hit during the phases leaves one ShatteredIce clone behind.
        Assert.Equal(handler.damagePhases.Length, Object.FindObjectsOfType<Transform>().Count(t => t.name == "ShatteredIce(Clone)"));

        // One hit more than there are damage phases breaks the island. The pieces are shown, the
        // car is hidden and the end screen opens.
        DriveTo(GameObject.FindGameObjectWithTag("Obstacle").transform.Find("FlagPole").position);
        Assert.True(handler.iceIslands.activeSelf);
        Assert.False(Scenes.Car.gameObject.activeSelf);
        Assert.True(Scenes.EndScreen.activeSelf);
        Transform piece = handler.iceIslands.transform.Cast<Transform>().First();
        Vector3 before = piece.position;
        Host.Command("wait 30");
        // A growing distance from the world origin shows the first ice piece drifting outwards
        // over 30 frames.
        Assert.True(piece.position.magnitude > before.magnitude);
    }

    [Fact]
    public void LeavingTheIceSlowsTheCarAndLeavingItWhollyEndsTheRound()
    {
        Open("Game");
        Host.Command("start");
        float acceleration = Scenes.Car.acceleration;
        // The ice collider's radius plus 0.15 puts the car just outside the ice, and the later
        // spot at edge + 5 puts it wholly off.
        float edge = Scenes.Ice.GetComponent<CircleCollider2D>().radius + 0.15f;

        DriveTo(new Vector3(edge, 0));
        // Just over the edge, acceleration drops to a quarter and the round goes on; one frame
        // after returning to (−5, −5), it is back to full.
        Assert.Equal(acceleration / 4, Scenes.Car.acceleration);
        Assert.False(Scenes.EndScreen.activeSelf);
        DriveTo(new Vector3(-5, -5));
        Host.Command("wait 1");
        Assert.Equal(acceleration, Scenes.Car.acceleration);

        DriveTo(new Vector3(edge + 5, 0));
        Host.Command("wait 10");
        Assert.Equal("CarCrash", Scenes.Car.GetComponent<Animation>().clip);
        Assert.True(Scenes.EndScreen.activeSelf);
    }

    [Fact]
    public void SlidingOffTheIceInTheTutorialRespawnsTheCar()
    {
        Open("Tutorial");
        Host.Command("start");
        DriveTo(new Vector3(30, 0));
        Host.Command("wait 80");
        Assert.False(Scenes.EndScreen.activeSelf);
        Assert.Equal("RespawnCar", Scenes.Car.GetComponent<Animation>().clip);
        // The respawn point is checked to within 2 units, z included, since the magnitude is taken
        // of the full Vector3.
        Assert.True((Car.position - new Vector3(-5, -5, -1)).magnitude < 2);
    }

    [Fact]
    public void HolesOpenAtStartAndAnewEveryTenPointsAndFishJumpFromThem()
    {
        Open("Game");
        Host.Command("wait 130");
        // 130 frames after opening, two holes exist.
        Assert.Equal(2, Count("ExtraObstacle"));
        GameObject[] first = GameObject.FindGameObjectsWithTag("ExtraObstacle");

        // Reaching 10 points clears the holes at the next frame. Two new ones appear within 130
        // frames, and the first two are destroyed rather than reused.
        Controller.currentScore = 10;
        Host.Command("wait 1");
        Assert.Equal(0, Count("ExtraObstacle"));
        Host.Command("wait 130");
        Assert.Equal(2, Count("ExtraObstacle"));
        Assert.All(first, hole => Assert.False(hole));

        int caught = Steps(Controller.amountFishCaught[0]);
        GameObject fish = null;
        // The loop waits at most 3600 frames for a fish to jump, and stops as soon as one is
        // found.
        for (int i = 0; i < 3600 && fish == null; i++)
        {
            Engine.Frame();
            fish = GameObject.FindGameObjectWithTag("JumpFish");
        }
        Assert.NotNull(fish);
        // The fish must share its x position exactly with one of the holes.
        Assert.Contains(GameObject.FindGameObjectsWithTag("ExtraObstacle"), hole => hole.transform.position.x == fish.transform.position.x);
        DriveTo(fish.transform.position);
        Host.Command("wait 1");
        // Catching the fish adds one point to the 10 and one step to the fish-caught achievement.
        Assert.Equal(11, Controller.currentScore);
        Assert.Equal(caught + 1, Steps(Controller.amountFishCaught[0]));
        Assert.False(fish);
    }

    [Fact]
    public void ABeatenHighScoreIsSavedAndPostedWhenTheRoundEnds()
    {
        Open("Game");
        Host.Command("start");
        Controller.currentScore = 3;
        Controller.EndGame();

        Assert.Equal(3, PlayerPrefs.GetInt("highscore"));
        // best keeps the largest score ever posted to the shared instance, so only a lower bound
        // of 3 can be checked.
        Assert.True(playGames.best[Controller.leaderboardid] >= 3);
        Assert.Contains("Analytics: newHighscore highscore=3", output.ToString());
        Assert.Contains("Analytics: gameOver score=3", output.ToString());
        Assert.True(Scenes.EndScreen.activeSelf);
        Assert.Equal("3", Scenes.UI.endScoreBox.text);
    }

    [Fact]
    public void ALowerScoreLeavesTheHighScoreAlone()
    {
        PlayerPrefs.SetInt("highscore", 5);
        Open("Game");
        Controller.currentScore = 3;
        Controller.EndGame();
        // Going to the background also saves the high score when it is beaten (see the test
        // further down), so this also checks that a lower score survives the pause.
        Host.Command("pause");

        Assert.Equal(5, PlayerPrefs.GetInt("highscore"));
        Assert.DoesNotContain("newHighscore", output.ToString());
    }

    [Fact]
    public void EveryThirdRestartShowsTheAdFirstAndTheCountLastsAcrossRuns()
    {
        Open("Game");
        GameController before = Controller;
        Host.Command("restart");
        Assert.NotSame(before, Controller);
        // The first two restarts reload the scene without an ad.
        Host.Command("restart");
        Assert.DoesNotContain("interstitial shown", output.ToString());

        // The reset stands for a new run. The restart count kept in prefs carries over, so the
        // first restart here is the third one and shows the ad.
        Engine.Reset();
        Open("Game");
        before = Controller;
        Host.Command("restart");
        Assert.Contains("Ads: interstitial shown", output.ToString());
        // While the ad shows, the scene is not yet reloaded; it reloads within 20 frames, and
        // adIndex goes back to 0.
        Assert.Same(before, Controller);
        Host.Command("wait 20");
        Assert.NotSame(before, Controller);
        Assert.Equal(0, PlayerPrefs.GetInt("adIndex"));

        // An ad that never loads is skipped, and the game still reloads.
        before = Controller;
        before.addCounter = 1;
        // The private field gets an ad on which LoadAd was never called, so IsLoaded is false, and
        // with addCounter set to 1 the restart must still reload.
        typeof(GameController).GetField("interstitial", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(before, new GoogleMobileAds.Api.InterstitialAd("YOUR_AD_UNIT_ID"));
        Host.Command("restart");
        Host.Command("wait 20");
        Assert.NotSame(before, Controller);
    }

    [Fact]
    public void TheBackKeyTogglesTheExitPromptOrClosesSettingsAndDoesNothingInARound()
    {
        Open("Game");
        // In the menu, back opens the exit prompt and hides the start button; a second back closes
        // the prompt and shows the button again.
        Host.Command("back");
        Assert.True(Scenes.ExitPrompt.activeSelf);
        Assert.False(Scenes.UI.initButton.activeSelf);
        Host.Command("back");
        Assert.False(Scenes.ExitPrompt.activeSelf);
        Assert.True(Scenes.UI.initButton.activeSelf);

        Host.Command("settings");
        Assert.True(Scenes.SettingsScreen.activeSelf);
        // With settings open, back only closes them and does not open the exit prompt.
        Host.Command("back");
        Assert.False(Scenes.SettingsScreen.activeSelf);
        Assert.False(Scenes.ExitPrompt.activeSelf);

        Host.Command("exit");
        Host.Command("quit");
        Assert.True(Application.quitRequested);

        Open("Game");
        Host.Command("start");
        // During a round, back opens nothing.
        Host.Command("back");
        Assert.False(Scenes.ExitPrompt.activeSelf);
    }

    [Fact]
    public void MusicTurnsOffAndStaysOffInTheNextRun()
    {
        Open("Game");
        Assert.Equal(1, AudioListener.volume);
        Host.Command("music");
        Assert.Equal(0, AudioListener.volume);
        // While music is off, the button's sprite is the one named MusicOn.
        Assert.Equal("MusicOn", Scenes.MusicImage.sprite.name);

        // After a new run, the music stays off, read from prefs; turning it on stores 1 under
        // music.
        Engine.Reset();
        Open("Game");
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("MusicOn", Scenes.MusicImage.sprite.name);
        Host.Command("music");
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("music"));
    }

    [Fact]
    public void SignInAtStartTheLoginToggleAndTheScreens()
    {
        Open("Game");
        // Opening the scene signs the player in, and the button then shows the Logout sprite.
        Assert.True(Social.localUser.authenticated);
        Assert.Equal("Logout", Scenes.LoginImage.sprite.name);

        Host.Command("login");
        Assert.False(Social.localUser.authenticated);
        Assert.Equal("Login", Scenes.LoginImage.sprite.name);

        Host.Command("achievements");
        // While signed out, the achievements command signs in instead of showing the list; only
        // the second call prints it.
        Assert.DoesNotContain("Play Games achievements", output.ToString());
        Assert.True(Social.localUser.authenticated);
        Assert.Equal("Logout", Scenes.LoginImage.sprite.name);
        Host.Command("achievements");
        Host.Command("leaderboard");
        Assert.Contains("Play Games achievements", output.ToString());
        Assert.Contains("Play Games leaderboard " + Controller.leaderboardid, output.ToString());
    }

    [Fact]
    public void ReportsWhileSignedOutAreDropped()
    {
        Open("Game");
        // Signing out first means the start and the end of the round must report nothing.
        Host.Command("login");
        int played = Steps(Controller.amountGamesPlayedAchievements[0]);
        Host.Command("start");
        Controller.currentScore = 99;
        Controller.EndGame();

        Assert.Equal(played, Steps(Controller.amountGamesPlayedAchievements[0]));
        // Only the output after the first "signed out" line is searched, so scores posted by the
        // opening sign-in phase are not counted.
        Assert.DoesNotContain("posted", output.ToString().Split("signed out")[1]);
        // The Play Games instance is static, so this leaves it signed in again for the tests that
        // follow.
        Host.Command("login");
    }

    [Fact]
    public void GoingToTheBackgroundSavesABeatenHighScore()
    {
        Open("Game");
        Controller.currentScore = 4;
        Host.Command("pause");
        // A score of 4 beats the empty high score of 0, so going to the background saves it.
        Assert.Equal(4, PlayerPrefs.GetInt("highscore"));
    }

    [Fact]
    public void TheMenuShowsTheSavedHighScore()
    {
        PlayerPrefs.SetInt("highscore", 12);
        Open("Game");
        Assert.Equal("12", Scenes.UI.highscoreBox.text);
    }

    [Fact]
    public void SmallFishScatterSwimAndFormGroupsAndWhalesComeOneByOne()
    {
        Open("Game");
        FishHandler handler = Object.FindObjectOfType<FishHandler>();
        Assert.Equal(handler.numberSmallFish, handler.allSmallFish.Count);
        Vector3 start = handler.allSmallFish[0].transform.position;
        Assert.Equal(1, handler.transform.Cast<Transform>().Count(t => t.name == "Whale(Clone)"));

        // A leader that asks to follow its own follower is turned down.
        SmallFish leader = handler.allSmallFish[0], follower = handler.allSmallFish[1];
        leader.chanceToAcceptLeadership = follower.chanceToAcceptLeadership = 0;
        // With both acceptance chances at 0, the first request makes a pair. The reverse request,
        // from the follower back to its leader, must leave that pair as it was.
        leader.RequestFollow(follower, follower.AnswerCallback);
        follower.RequestFollow(leader, leader.AnswerCallback);
        Assert.True(leader.isLeader);
        Assert.Equal(new[] { follower }, leader.listOfFollowers);

        Host.Command("wait 2400");
        // After 2400 frames the first fish has moved, at least one leader has followers, and a
        // second whale has come.
        Assert.NotEqual(start, handler.allSmallFish[0].transform.position);
        Assert.Contains(handler.allSmallFish, fish => fish.isLeader && fish.listOfFollowers.Count > 0);
        Assert.Equal(2, handler.transform.Cast<Transform>().Count(t => t.name == "Whale(Clone)"));

        // Each fish is listed once by its own leader, and by no other; nobody leads itself.
        Host.Command("wait 1200");
        Assert.Contains("groups splitted", output.ToString());
        FieldInfo leaderField = typeof(SmallFish).GetField("myLeader", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (SmallFish fish in handler.allSmallFish)
        {
            SmallFish fishLeader = (SmallFish)leaderField.GetValue(fish);
            Assert.NotSame(fish, fishLeader);
            // A fish is listed by exactly one fish when it has a leader, and by none when it has
            // no leader.
            Assert.Equal(fishLeader == null ? 0 : 1, handler.allSmallFish.Sum(other => other.listOfFollowers.Count(f => f == fish)));
            Assert.All(fish.listOfFollowers, listed => Assert.Same(fish, leaderField.GetValue(listed)));
        }
    }

    [Fact]
    public void TheSlideSoundFollowsHowSidewaysTheCarMoves()
    {
        Open("Game");
        IceSlide slide = Scenes.Car.GetComponent<IceSlide>();
        Rigidbody2D rb = Scenes.Car.GetComponent<Rigidbody2D>();
        // Moving straight along the car's up direction makes no sideways motion, so the slide
        // volume stays at 0.
        rb.velocity = Car.up;
        Engine.Frame();
        Assert.Equal(0, slide.audioSource.volume, 1);
        // Moving along the car's right at speed 3 is wholly sideways and must bring the volume to
        // volumeRange, checked to one decimal place.
        rb.velocity = Car.right * 3;
        Engine.Frame();
        Assert.Equal(slide.volumeRange, slide.audioSource.volume, 1);
    }

    [Fact]
    public void AFreeSpotFoundOnTheLastTryIsUsed()
    {
        Open("Game");
        ObstacleSpawner spawner = Object.FindObjectOfType<ObstacleSpawner>();
        foreach (GameObject figure in GameObject.FindGameObjectsWithTag("Obstacle"))
        {
            // All figures are untagged so that existing obstacles do not bar any spot; with the
            // car at the origin, only the distance from (0, 0) matters.
            figure.tag = "Untagged";
        }
        Car.position = Vector3.zero;
        // A 2 by 2 box gives spots in [−1, 1), and a distance of 1.3 frees only the corners beyond
        // that radius, since the corners reach √2 ≈ 1.41. The seed search below therefore has to
        // try many seeds.
        spawner.boxSize = new Vector2(2, 2);
        spawner.obstacleDistance = 1.3f;

        // A seed whose first 99 spots all lie too close to the car and whose hundredth is free.
        int seed = 0;
        Vector2 last = Vector2.zero;
        for (bool found = false; !found; seed++)
        {
            UnityEngine.Random.InitState(seed);
            // The test draws each spot as two Range(−1f, 1f) calls, x then y, and stops at the
            // first spot at least 1.3 away. A seed counts only when that first free spot is the
            // hundredth.
            for (int i = 1; i <= 100; i++)
            {
                last = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
                // The squared length is compared with 1.3² = 1.69, which avoids a square root.
                if (last.sqrMagnitude >= 1.3f * 1.3f)
                {
                    found = i == 100;
                    break;
                }
            }
        }
        // The for loop adds 1 to seed once more after found turns true, so seed − 1 is the seed
        // that was found.
        UnityEngine.Random.InitState(seed - 1);
        MethodInfo getPosition = typeof(ObstacleSpawner).GetMethod("GetObstaclePosition", BindingFlags.NonPublic | BindingFlags.Instance);
        // With that seed restored, the private method must return the hundredth spot, the last
        // try.
        Assert.Equal(last, (Vector2)getPosition.Invoke(spawner, null));
    }
}
