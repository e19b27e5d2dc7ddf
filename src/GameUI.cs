/*
 * Runs the on-screen interface: the floating score text, the high-score label, the extra-button
 * animation, and the settings, exit and music toggles. On GameController's start event it hides
 * initButton, fades out the high score and plays the button clip backwards. Each score
 * GameController passes to UpdateScore cross-fades into a new text, and EndGame shows the end
 * panel. The gameEnded flag decides whether the back key acts and whether closing a menu restores
 * initButton. Music state lives in PlayerPrefs under "music" and drives AudioListener.volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
{
    bool gameEnded;

    public float scoreShowerAnimationSpeed;

    /// <summary>
    /// The score text on display; UpdateScore clones it, and ScoreShowerAnimation swaps in the
    /// clone when the fade ends.
    /// </summary>
    GameObject currentScoreShower;

    public GameObject initButton;

    public Text endScoreBox;

    public Animation ExtraButtonAnim;

    public TextMesh highscoreBox;

    public GameObject exitConfirmationScreen;

    public GameObject settingsScreen;

    GameController gameController;

    public Image loginButtonImage;
    public Sprite imageLogin;
    public Sprite imageLogout;

    public Image musicImage;
    public Sprite musicOn;
    public Sprite musicOff;
    bool isMusicOn;

    private void Awake()
    {
        gameController = FindObjectOfType<GameController>();
    }

    void Start()
    {
        // A child named ScoreShower must exist, or Find returns null and this throws.
        currentScoreShower = transform.Find("ScoreShower").gameObject;

        gameController.OnGameStart += StartGame;

        // A stored 0 mutes all audio and shows the musicOn sprite, as UpdateMusic does when
        // switching off; the on state keeps the inspector's sprite.
        if (PlayerPrefs.HasKey("music"))
        {
            isMusicOn = PlayerPrefs.GetInt("music") == 1;

            if (!isMusicOn)
            {
                musicImage.sprite = musicOn;

                AudioListener.volume = 0;
            }
            else
            {
                AudioListener.volume = 1;
            }
        }
        else
        {
            // A first run defaults to music on and saves that choice.
            isMusicOn = true;

            PlayerPrefs.SetInt("music", 1);
            AudioListener.volume = 1;
        }
    }

    void Update()
    {
        // Resetting the world rotation every frame keeps the score upright even when its parent
        // rotates.
        ReadjustScoreShower(currentScoreShower.transform);

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackKeyEvent();
        }
    }

    public void StartGame()
    {
        StartCoroutine(ScoreShowerAnimation(currentScoreShower, scoreShowerAnimationSpeed));

        initButton.SetActive(false);

        StartCoroutine("HighscoreAnimation");

        // Starting at the clip's end with speed -1 plays ExtraButtons in reverse; EndGame plays it
        // forward from 0.
        ExtraButtonAnim["ExtraButtons"].speed = -1;
        ExtraButtonAnim["ExtraButtons"].time = ExtraButtonAnim["ExtraButtons"].length;
        ExtraButtonAnim.Play("ExtraButtons");
    }

    void ReadjustScoreShower(Transform scoreShower)
    {
        scoreShower.eulerAngles = Vector3.zero;
    }

    public void UpdateScore(int newScore)
    {
        // The clone is a child of this object and starts at zero scale; the animation sets it
        // transparent and then fades it in.
        GameObject newScoreShower = Instantiate(currentScoreShower, this.transform);

        ReadjustScoreShower(newScoreShower.transform);

        newScoreShower.GetComponent<TextMesh>().text = newScore.ToString();
        newScoreShower.transform.localScale = new Vector3(0, 0, 1);

        StartCoroutine(ScoreShowerAnimation(newScoreShower, scoreShowerAnimationSpeed));
    }

    /// <summary>
    /// Over speed steps 0.01 s apart, the given text grows 0.5 in x and y and gains 0.35 alpha,
    /// while a different current text grows alike and loses 0.35 alpha; e.g. speed 10 adds 0.05
    /// scale and 0.035 alpha per step. The old text is then destroyed and replaced. Given the
    /// current text itself, as StartGame does, it only fades in from transparent.
    /// </summary>
    IEnumerator ScoreShowerAnimation(GameObject newScoreShower, float speed)
    {
        newScoreShower.GetComponent<MeshRenderer>().material.color = new Color(0, 0, 0, 0);

        int i = 0;

        while (i < speed)
        {
            if (newScoreShower != currentScoreShower)
            {
                currentScoreShower.transform.localScale += new Vector3(0.5f / speed, 0.5f / speed, 0);
                currentScoreShower.GetComponent<MeshRenderer>().material.color -= new Color(0, 0, 0, 0.35f / speed);
            }

            newScoreShower.transform.localScale += new Vector3(0.5f / speed, 0.5f / speed, 0);
            newScoreShower.GetComponent<MeshRenderer>().material.color += new Color(0, 0, 0, 0.35f / speed);

            yield return new WaitForSeconds(0.01f);

            i++;
        }

        if (newScoreShower != currentScoreShower)
        {
            Destroy(currentScoreShower);

            currentScoreShower = newScoreShower;
        }
    }

    public void UpdateHighScore(int highScore)
    {
        highscoreBox.text = highScore.ToString();
    }

    IEnumerator HighscoreAnimation()
    {
        // The HighScore label is found as a sibling of highscoreBox; both fade together, and then
        // their shared parent is destroyed for the rest of the scene.
        GameObject highscoreText = highscoreBox.transform.parent.Find("HighScore").gameObject;

        int i = 0;
        while (i < scoreShowerAnimationSpeed)
        {
            highscoreText.transform.localScale += new Vector3(0.5f / scoreShowerAnimationSpeed, 0.5f / scoreShowerAnimationSpeed, 0);
            highscoreText.GetComponent<MeshRenderer>().material.color -= new Color(0, 0, 0, 0.35f / scoreShowerAnimationSpeed);

            highscoreBox.transform.localScale += new Vector3(0.5f / scoreShowerAnimationSpeed, 0.5f / scoreShowerAnimationSpeed, 0);
            highscoreBox.GetComponent<MeshRenderer>().material.color -= new Color(0, 0, 0, 0.35f / scoreShowerAnimationSpeed);

            yield return new WaitForSeconds(0.01f);

            i++;
        }

        Destroy(highscoreText.transform.parent.gameObject);
    }

    public void EndGame(int score)
    {
        // gameEnded stays set until the scene reloads, enabling the back key and stopping the
        // menus from restoring initButton.
        gameEnded = true;

        currentScoreShower.SetActive(false);

        endScoreBox.text = score.ToString();

        endScoreBox.transform.parent.gameObject.SetActive(true);

        foreach (Transform tr in ExtraButtonAnim.transform)
        {
            // Each extra button moves down 100 UI units before the forward clip plays.
            tr.GetComponent<RectTransform>().anchoredPosition -= new Vector2(0, 100);
        }

        ExtraButtonAnim["ExtraButtons"].speed = 1;
        ExtraButtonAnim["ExtraButtons"].time = 0;
        ExtraButtonAnim.Play("ExtraButtons");
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    void BackKeyEvent()
    {
        // The back key does nothing while a round is running; otherwise (also once it has ended) it
        // closes settings first, else toggles the exit prompt.
        if (!gameController.gameStarted || gameEnded)
        {
            if (!settingsScreen.activeSelf)
            {
                ToggleExitConfirmation();
            }
            else
            {
                ToggleSettingsScreen();
            }
        }
    }

    public void ToggleExitConfirmation()
    {
        // Opening hides initButton; closing restores it only before the game has ended.
        if (exitConfirmationScreen.activeSelf)
        {
            exitConfirmationScreen.SetActive(false);

            if (!gameEnded)
            {
                initButton.SetActive(true);
            }
        }
        else
        {
            exitConfirmationScreen.SetActive(true);

            initButton.SetActive(false);
        }
    }

    /// <summary>
    /// Follows the same show and hide rule as ToggleExitConfirmation, for the settings panel.
    /// </summary>
    public void ToggleSettingsScreen()
    {
        if (settingsScreen.activeSelf)
        {
            settingsScreen.SetActive(false);

            if (!gameEnded)
            {
                initButton.SetActive(true);
            }
        }
        else
        {
            settingsScreen.SetActive(true);

            initButton.SetActive(false);
        }
    }

    public void UpdateLoginImage(bool loggedIn)
    {
        if (loggedIn)
        {
            loginButtonImage.sprite = imageLogout;
        }
        else
        {
            loginButtonImage.sprite = imageLogin;
        }
    }

    /// <summary>
    /// Flips music, stores 1 or 0 under "music" for the next Start, and sets the global listener
    /// volume to 1 or 0.
    /// </summary>
    public void UpdateMusic()
    {
        if (isMusicOn)
        {
            isMusicOn = false;

            musicImage.sprite = musicOn;

            PlayerPrefs.SetInt("music", 0);

            AudioListener.volume = 0;
        }
        else
        {
            isMusicOn = true;

            musicImage.sprite = musicOff;

            PlayerPrefs.SetInt("music", 1);

            AudioListener.volume = 1;
        }
    }
}
