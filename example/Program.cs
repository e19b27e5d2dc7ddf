/*
 * Builds the game's two scenes in code and drives them from a text console. Scenes.Register ties
 * build indexes 0 and 1 to one Build method. Build creates the camera, controller, UI, ice, car,
 * obstacle templates, island-breaking handler and fish, sets each component's public fields, and
 * keeps a few objects in static fields. Host.Command turns one input line into a call on a found
 * component, a key press or a held button, and then runs one or more engine frames. Host.Screen
 * reads the static fields and tag queries into a one-line summary. Main registers the scenes,
 * loads scene 0, runs a first frame, then alternates commands and summaries until input ends or a
 * quit is requested.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds both scenes from code with the game's own components, as the scene files would hold them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each Build overwrites these references, so after a scene load they point at the new scene's
    /// objects. Host.Screen reads them from here instead of searching.
    /// </summary>
    public static CarMovement Car;
    public static GameController Controller;
    public static GameUI UI;
    public static GameObject EndScreen;
    public static GameObject SettingsScreen;
    public static GameObject ExitPrompt;
    public static Image MusicImage;
    public static Image LoginImage;
    public static GameObject Ice;

    public static void Register()
    {
        // Both indexes use the same builder, so the Tutorial scene holds the same objects as Game
        // and differs only in the scene name that Host.Screen prints.
        SceneManager.Register(0, "Game", Build);
        SceneManager.Register(1, "Tutorial", Build);
    }

    /// <summary>
    /// SceneManager.LoadPending calls this after clearing the previous scene, with Engine.building
    /// set, so no Awake runs until the whole scene exists. That lets every field below be assigned
    /// before the components first read them.
    /// </summary>
    public static void Build()
    {
        // The MainCamera tag is what Camera.main looks for. The size of 12 is the same value given
        // to Boundary.screenSize below.
        GameObject cam = Make("Main Camera", null, 0, 0, "MainCamera");
        cam.AddComponent<Camera>().orthographicSize = 12;

        GameObject control = Make("GameController", null, 0, 0);
        control.AddComponent<AudioSource>();
        Controller = control.AddComponent<GameController>();
        Controller.amountGamesPlayedAchievements = new[] { "achievement_played_1", "achievement_played_10" };
        Controller.amountFishCaught = new[] { "achievement_fish_5" };
        Controller.getScoreAchievements = new[]
        {
            new GameController.GetScoreAchievements(5, "achievement_score_5"),
            new GameController.GetScoreAchievements(10, "achievement_score_10")
        };
        Controller.leaderboardid = "leaderboard_highscore";
        Controller.addCounter = 3;
        // The services object gets the controller's leaderboard id, so both use the same string.
        Make("GooglePlayServices", null, 0, 0).AddComponent<GooglePlayServices>().leaderboardid = Controller.leaderboardid;

        BuildUI();

        // The ice, its outline, the pieces it breaks into and the island the car starts on.
        GameObject beginners = Make("BeginnersIsland", null, -5, -6);
        Sprite(beginners, "BeginnersIsland");
        // The Ice tag matters because Wheel compares the tag of each trigger it enters or leaves
        // with "Ice". This circle of radius 12.5 is the area whose crossings the wheels report to
        // CarMovement.
        Ice = Make("Ice", null, 0, 0, "Ice");
        Sprite(Ice, "Ice");
        CircleCollider2D iceCollider = Ice.AddComponent<CircleCollider2D>();
        iceCollider.radius = 12.5f;
        iceCollider.isTrigger = true;
        GameObject outline = Make("IceOutline", null, 0, 0);
        SpriteRenderer outlineRenderer = Sprite(outline, "IceOutline");
        GameObject islands = Make("IceIslands", null, 0, 0);
        // Pieces are placed by index: even i at x -3 and odd i at x 3, i 0 and 1 at y -5 and i 2
        // and 3 at y 5. For example, i = 3 gives (3, 5).
        for (int i = 0; i < 4; i++)
        {
            GameObject piece = Make("IcePiece " + i, islands, i % 2 == 0 ? -3 : 3, i < 2 ? -5 : 5);
            Sprite(piece, "IcePiece " + i);
            piece.AddComponent<BrokenIslandPiece>();
        }
        // The group is switched off after its pieces are added, so all four start inactive in
        // hierarchy. The handler receives the group as iceIslands.
        islands.SetActive(false);
        GameObject tracks = Make("WheelTracks", null, 0, 0);

        BuildCar();

        GameObject obstacles = Make("Obstacles", null, 0, 0);
        Boundary boundary = obstacles.AddComponent<Boundary>();
        boundary.screenSize = 12;
        boundary.cameraAcc = 30;
        boundary.beginnersIsland = beginners.transform;
        ObstacleSpawner spawner = obstacles.AddComponent<ObstacleSpawner>();
        // Each figure builder returns a template already taken out of the scene, so the spawner
        // holds templates rather than live obstacles.
        spawner.trafficConeDonut = Donut();
        spawner.trafficConeHalfCircle = HalfCircle();
        spawner.trafficConeGate = Gate();
        // ExtraObstacle is the tag Host.Screen counts as holes; Figure tags the figure roots
        // Obstacle instead.
        GameObject hole = Make("HoleInIce", null, 0, 0, "ExtraObstacle");
        Sprite(hole, "HoleInIce");
        Anim(hole, 1, "HoleInIceInit");
        spawner.HoleInIce = Prefab(hole);
        GameObject shattered = Make("ShatteredIce", null, 0, 0);
        Sprite(shattered, "ShatteredIce");
        spawner.shatteredIce = Prefab(shattered);
        GameObject jumpFish = Make("JumpFish", null, 0, 0);
        // The JumpFish tag and the trigger sit on the child, not on the root that the spawner
        // receives as its template.
        GameObject fish = Make("Fish", jumpFish, 0, 0, "JumpFish");
        Sprite(fish, "JumpFish");
        CircleCollider2D fishCollider = fish.AddComponent<CircleCollider2D>();
        fishCollider.radius = 0.5f;
        fishCollider.isTrigger = true;
        spawner.jumpFish = Prefab(jumpFish);
        spawner.chanceForJumpFish = 600;
        spawner.distanceToBorder = 5;
        spawner.obstacleDistance = 5;
        spawner.maxNumberOfObstacles = 3;
        spawner.maxNumberOfExtraObstacles = 2;

        GameObject handler = Make("BrokenIslandHandler", null, 0, 0);
        handler.AddComponent<AudioSource>();
        BrokenIslandHandler broken = handler.AddComponent<BrokenIslandHandler>();
        broken.damagePhases = new[] { new Sprite("IceDamage1"), new Sprite("IceDamage2"), new Sprite("IceDamage3") };
        broken.outlineRenderer = outlineRenderer;
        broken.iceIslands = islands;
        broken.backgroundIce = Ice;
        broken.obstacles = obstacles;
        broken.leftOverWheelTracks = tracks;
        broken.startSpeed = 1;
        broken.endSpeed = 0.05f;
        broken.time = 1;
        broken.deceleration = 1;

        BuildFish();
    }

    /// <summary>
    /// The UI children are built first, and GameUI is added last and handed every object and sprite
    /// it uses. The end, exit and settings screens are switched off here, so they start hidden.
    /// </summary>
    static void BuildUI()
    {
        GameObject ui = Make("GameUI", null, 0, 0);
        Label(ui, "ScoreShower", "0", 0, 8);
        GameObject play = Make("PlayButton", ui, 0, 0);
        play.AddComponent<Text>().text = "PLAY";
        GameObject group = Make("HighScoreGroup", ui, 0, 4);
        // Label adds the parent's position. The group sits at (0, 4), so the box lands at (0, 7)
        // and the HIGHSCORE label at (0, 8).
        TextMesh highscoreBox = Label(group, "HighScoreBox", "0", 0, 3);
        Label(group, "HighScore", "HIGHSCORE", 0, 4);
        EndScreen = Make("EndScreen", ui, 0, 0);
        Text endScore = Make("EndScore", EndScreen, 0, 2).AddComponent<Text>();
        EndScreen.SetActive(false);
        GameObject extra = Make("ExtraButtons", ui, 0, -8);
        Anim(extra, 0.5f, "ExtraButtons");
        // LoginButton must stay among these names, because it is looked up by name right after to
        // get its Image.
        foreach (string name in new[] { "SettingsButton", "LoginButton", "AchievementsButton", "LeaderboardButton" })
        {
            Make(name, extra, 0, 0).AddComponent<RectTransform>();
        }
        LoginImage = extra.transform.Find("LoginButton").gameObject.AddComponent<Image>();
        ExitPrompt = Make("ExitConfirmation", ui, 0, 0);
        ExitPrompt.SetActive(false);
        SettingsScreen = Make("Settings", ui, 0, 0);
        MusicImage = Make("MusicButton", SettingsScreen, 0, 0).AddComponent<Image>();
        SettingsScreen.SetActive(false);

        UI = ui.AddComponent<GameUI>();
        UI.scoreShowerAnimationSpeed = 10;
        UI.initButton = play;
        UI.highscoreBox = highscoreBox;
        UI.endScoreBox = endScore;
        // GetComponent finds the Animation that Anim added to the buttons holder above.
        UI.ExtraButtonAnim = extra.GetComponent<Animation>();
        UI.exitConfirmationScreen = ExitPrompt;
        UI.settingsScreen = SettingsScreen;
        UI.imageLogin = new Sprite("Login");
        UI.imageLogout = new Sprite("Logout");
        UI.musicOn = new Sprite("MusicOn");
        UI.musicOff = new Sprite("MusicOff");
        UI.loginButtonImage = LoginImage;
        UI.musicImage = MusicImage;
        // The buttons start with the login sprite and the music-off sprite. Host.Screen prints
        // these sprite names after login: and music:.
        LoginImage.sprite = UI.imageLogin;
        MusicImage.sprite = UI.musicOff;
    }

    /// <summary>
    /// The car carries its body, outline collider, sound, crash and respawn clips and its scripts,
    /// with four wheel triggers as children. The shadow is a separate top-level object whose
    /// transform CarMovement is given.
    /// </summary>
    static void BuildCar()
    {
        GameObject car = Make("Car", null, -5, -5, "Player");
        // The car moves to z -1 before its wheels are made, so wheels built with Make under it
        // take that depth. For example, Wheel 0 ends at (-0.3, -0.45, 0) + (-5, -5, -1) = (-5.3,
        // -5.45, -1).
        car.transform.position = new Vector3(-5, -5, -1);
        Rigidbody2D rb = car.AddComponent<Rigidbody2D>();
        rb.mass = 1;
        rb.drag = 2.5f;
        rb.angularDrag = 6;
        // A six-point outline 0.7 wide and 1.2 long that narrows to 0.4 across at the end with
        // positive y.
        car.AddComponent<PolygonCollider2D>().points = new[]
        {
            new Vector2(-0.35f, -0.6f), new Vector2(0.35f, -0.6f), new Vector2(0.35f, 0.4f),
            new Vector2(0.2f, 0.6f), new Vector2(-0.2f, 0.6f), new Vector2(-0.35f, 0.4f)
        };
        car.AddComponent<AudioSource>();
        Anim(car, 1, "CarCrash", "RespawnCar");
        Sprite(car, "Car");
        GameObject shadow = Make("CarShadow", null, -5, -5);
        Sprite(shadow, "CarShadow");
        // This child gets its own AudioSource, which is given to IceSlide below, so the slide
        // sound is kept apart from the car's own AudioSource.
        GameObject slide = Make("SlideSound", car, 0, 0);
        Car = car.AddComponent<CarMovement>();
        Car.acceleration = 15;
        Car.steering = 720;
        Car.steeringAcceleration = 15;
        Car.driftForceCf = 1;
        Car.driftForceAcceleration = 10;
        Car.shadow = shadow.transform;
        Car.shadowDist = 0.3f;
        IceSlide iceSlide = car.AddComponent<IceSlide>();
        iceSlide.audioSource = slide.AddComponent<AudioSource>();
        iceSlide.volumeRange = 1;
        // Wheel i sits at x -0.3 for even i and 0.3 for odd i, and at y -0.45 for i below 2 and
        // 0.45 otherwise. Once awake, each wheel finds CarMovement on its parent and reports Ice
        // entries and exits to it.
        for (int i = 0; i < 4; i++)
        {
            GameObject wheel = Make("Wheel " + i, car, i % 2 == 0 ? -0.3f : 0.3f, i < 2 ? -0.45f : 0.45f);
            CircleCollider2D collider = wheel.AddComponent<CircleCollider2D>();
            collider.radius = 0.15f;
            collider.isTrigger = true;
            wheel.AddComponent<Wheel>();
        }
    }

    /// <summary>
    /// The small fish (sprite, swim clip and tail) and the whale become templates for FishHandler.
    /// The handler is given counts and a border size, and its list of small fish starts empty.
    /// </summary>
    static void BuildFish()
    {
        GameObject small = Make("SmallFish", null, 0, 0);
        GameObject sprite = Make("SmallFishSprite", small, 0, 0);
        Sprite(sprite, "SmallFish");
        Anim(sprite, 1, "SmallFishSwim");
        // The tail is placed under the sprite, not under the root, at 0.3 below it.
        Sprite(Make("Tail", sprite, 0, -0.3f), "SmallFishTail");
        SmallFish smallFish = small.AddComponent<SmallFish>();
        smallFish.speedRange = new Vector2(0.5f, 2);
        smallFish.chanceToGetNewLeader = 300;
        smallFish.chanceToAcceptLeadership = 3;
        smallFish.sizeRange = new Vector2(0.2f, 0.4f);
        smallFish.possibleColors = new[] { new Color(0.2f, 0.4f, 0.6f, 1), new Color(0.3f, 0.5f, 0.5f, 1), new Color(0.1f, 0.2f, 0.4f, 1) };
        smallFish.maxNumberOfFollowers = 12;
        GameObject whale = Make("Whale", null, 0, 0);
        Sprite(whale, "Whale");

        FishHandler fishHandler = Make("FishHandler", null, 0, 0).AddComponent<FishHandler>();
        fishHandler.borderSize = new Vector2(9, 15);
        fishHandler.smallFish = Prefab(small);
        fishHandler.whale = Prefab(whale);
        fishHandler.numberSmallFish = 12;
        fishHandler.numberOfWhales = 3;
        fishHandler.allSmallFish = new List<SmallFish>();
    }

    // Figures: the car scores by circling the donut's pole, by sweeping round the half circle below
    // its pole, and by passing between the gate's poles along transform.up.
    static GameObject Donut()
    {
        // The donut and the half circle each get one pole at the root's centre; the gate gets two
        // poles 3 apart on the x axis.
        GameObject root = Figure("TrafficConeDonut", "DonutArrow", Vector2.zero);
        TrafficConeDonut donut = root.AddComponent<TrafficConeDonut>();
        donut.taskRadius = 5;
        donut.disToTaskpoint = 1.5f;
        return Prefab(root);
    }

    static GameObject HalfCircle()
    {
        GameObject root = Figure("TrafficConeHalfCircle", "HalfCircleArrow", Vector2.zero);
        TrafficConeHalfCircle halfCircle = root.AddComponent<TrafficConeHalfCircle>();
        halfCircle.taskRadius = 5;
        halfCircle.disToTaskpoint = 1.5f;
        return Prefab(root);
    }

    static GameObject Gate()
    {
        GameObject root = Figure("TrafficConeGate", "GateArrow", new Vector2(-1.5f, 0), new Vector2(1.5f, 0));
        TrafficConeGate gate = root.AddComponent<TrafficConeGate>();
        gate.travelDis = 4;
        gate.disToTaskpoint = 1.2f;
        return Prefab(root);
    }

    /// <summary>
    /// Every figure root is tagged Obstacle and holds an ObstaclePole plus the FlagPoleInit clip
    /// and its arrow clip, both of length 1. The poles are named FlagPole, then FlagPole (1) and so
    /// on. Each pole has a circle collider of radius 0.3 and a breaking clip of length 0.25.
    /// </summary>
    static GameObject Figure(string name, string arrowClip, params Vector2[] poles)
    {
        GameObject root = Make(name, null, 0, 0, "Obstacle");
        Anim(root, 1, "FlagPoleInit", arrowClip);
        root.AddComponent<ObstaclePole>();
        for (int i = 0; i < poles.Length; i++)
        {
            GameObject pole = Make(i == 0 ? "FlagPole" : "FlagPole (" + i + ")", root, poles[i].x, poles[i].y);
            Sprite(pole, "FlagPole");
            pole.AddComponent<CircleCollider2D>().radius = 0.3f;
            Anim(pole, 0.25f, "FlagPoleBreaking");
        }
        // The arrow's sprite has the same name as the figure's arrow clip.
        Sprite(Make("Arrow", root, 0, 0), arrowClip);
        return root;
    }

    /// <summary>
    /// A new object at (x, y) under parent; parents are still unrotated and unscaled while building.
    /// </summary>
    static GameObject Make(string name, GameObject parent, float x, float y, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (tag != null)
        {
            go.tag = tag;
        }
        // Position is set before parenting, as the parent's position plus (x, y, 0), so z comes
        // only from the parent.
        go.transform.position = new Vector3(x, y, 0) + (parent != null ? parent.transform.position : Vector3.zero);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        return go;
    }

    /// <summary>
    /// Engine.Prefab marks the whole hierarchy as a prefab and drops it from the scene's object
    /// list, so AwakeAll skips it. Only copies made from it take part in the scene.
    /// </summary>
    static GameObject Prefab(GameObject root)
    {
        Engine.Prefab(root);
        return root;
    }

    /// <summary>
    /// Each call makes a new Sprite named by the string; that name is what Host.Screen later prints
    /// for the buttons.
    /// </summary>
    static SpriteRenderer Sprite(GameObject go, string name)
    {
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = new Sprite(name);
        return renderer;
    }

    static TextMesh Label(GameObject parent, string name, string text, float x, float y)
    {
        GameObject go = Make(name, parent, x, y);
        go.AddComponent<MeshRenderer>();
        TextMesh textMesh = go.AddComponent<TextMesh>();
        textMesh.text = text;
        return textMesh;
    }

    /// <summary>
    /// All clips added in one call get the same length.
    /// </summary>
    static Animation Anim(GameObject go, float length, params string[] clips)
    {
        Animation anim = go.AddComponent<Animation>();
        foreach (string clip in clips)
        {
            anim.AddClip(clip, length);
        }
        return anim;
    }
}

/// <summary>
/// The engine's host part: turns one command line into input, button presses and frames, and tells
/// what the screen shows.
/// </summary>
public static class Host
{
    public const string Usage = "commands: start, hold N, wait N, back, restart, tutorial, settings, exit, quit, music, login, achievements, leaderboard, pause, resume";

    public static void Command(string line)
    {
        // Splitting on spaces with empty entries dropped makes extra spaces harmless. At most two
        // words are accepted, and the second must parse as an int: "wait 30" gives n = 30, while
        // "wait x" prints the usage.
        string[] words = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // n stays 1 when no count is given. A count after any other command is accepted and
        // ignored, so "start 5" starts once.
        int n = 1;
        if (words.Length == 0 || words.Length > 2 || (words.Length == 2 && !int.TryParse(words[1], out n)))
        {
            System.Console.WriteLine(Usage);
            return;
        }
        switch (words[0])
        {
            case "start": Object.FindObjectOfType<GameController>().StartGame(); break;
            case "restart": Object.FindObjectOfType<GameController>().Restart(); break;
            case "tutorial": Object.FindObjectOfType<GameController>().StartTutorial(); break;
            case "settings": Object.FindObjectOfType<GameUI>().ToggleSettingsScreen(); break;
            case "exit": Object.FindObjectOfType<GameUI>().ToggleExitConfirmation(); break;
            case "quit": Object.FindObjectOfType<GameUI>().ExitGame(); break;
            case "music": Object.FindObjectOfType<GameUI>().UpdateMusic(); break;
            case "login": Object.FindObjectOfType<GooglePlayServices>().ToggleLogin(); break;
            case "achievements": Object.FindObjectOfType<GooglePlayServices>().ShowAchievementUI(); break;
            case "leaderboard": Object.FindObjectOfType<GooglePlayServices>().ShowLeaderboardUI(); break;
            // Frame clears keysDown at its end, so GetKeyDown sees this Escape press during the
            // one frame that follows.
            case "back": Input.keysDown.Add(KeyCode.Escape); break;
            case "pause": Engine.SendMessageToAll("OnApplicationPause", true); break;
            case "resume": Engine.SendMessageToAll("OnApplicationPause", false); break;
            // hold and wait run n frames and return without the extra frame below; with n 0 or
            // negative, no frame runs. Jump goes into a set each frame, so it is never duplicated,
            // and it is removed afterwards so it is never left held. At 1/60 s a frame, "hold 60"
            // is one second.
            case "hold":
            case "wait":
                for (int i = 0; i < n; i++)
                {
                    if (words[0] == "hold")
                    {
                        Input.buttons.Add("Jump");
                    }
                    Engine.Frame();
                }
                Input.buttons.Remove("Jump");
                return;
            default:
                System.Console.WriteLine(Usage);
                return;
        }
        // Every other accepted command runs exactly one frame, so its effects reach Update,
        // coroutines and delayed destroys before the screen is printed.
        Engine.Frame();
    }

    /// <summary>
    /// The summary lists the active scene, the text of every TextMesh and UI Text, which of the
    /// three screens is on, the music and login sprite names, the car's rounded position and angle,
    /// and the counts of objects tagged Obstacle and ExtraObstacle.
    /// </summary>
    public static string Screen()
    {
        IEnumerable<string> texts = Object.FindObjectsOfType<TextMesh>().Select(t => t.text)
            .Concat(Object.FindObjectsOfType<Text>().Select(t => t.text));
        Transform car = Scenes.Car.transform;
        return SceneManager.GetActiveScene().name
            + " | texts: " + string.Join(" ", texts)
            + " | end:" + YesNo(Scenes.EndScreen) + " settings:" + YesNo(Scenes.SettingsScreen) + " exit:" + YesNo(Scenes.ExitPrompt)
            + " | music:" + Scenes.MusicImage.sprite.name + " login:" + Scenes.LoginImage.sprite.name
            + " | car (" + Round(car.position.x) + ", " + Round(car.position.y) + ") " + Mathf.RoundToInt(car.eulerAngles.z) % 360 + "°"
            + " | figures " + GameObject.FindGameObjectsWithTag("Obstacle").Length
            + " holes " + GameObject.FindGameObjectsWithTag("ExtraObstacle").Length;
    }

    /// <summary>
    /// activeSelf gives the screen's own switch, regardless of whether its parents are active.
    /// </summary>
    static string YesNo(GameObject screen)
    {
        return screen.activeSelf ? "yes" : "no";
    }

    static string Round(float value)
    {
        // Adding zero turns a rounded -0 into 0.
        return (Mathf.Round(value * 10) / 10 + 0f).ToString("0.0", CultureInfo.InvariantCulture);
    }
}

public static class Program
{
    /// <summary>
    /// LoadScene is called outside a frame, so the Game scene is built and awakened at once. The
    /// first Frame then runs Start and the first Update before the opening screen is printed.
    /// </summary>
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene(0);
        Engine.Frame();
        System.Console.WriteLine(Host.Screen());
        string line;
        // The loop stops once Application.Quit has been called during a command, or when ReadLine
        // gives null at the end of input.
        while (!Application.quitRequested && (line = System.Console.ReadLine()) != null)
        {
            // Blank lines are skipped without running a frame or printing.
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Host.Command(line);
            System.Console.WriteLine(Host.Screen());
        }
    }
}
