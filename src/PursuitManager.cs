/*
 * Runs one pursuit level. Awake loads the level prefab and places the thief, and Start spawns
 * civilian cars and the chosen police car. Start then runs a countdown coroutine that enables
 * driving and starts a once-per-second clock. The game ends through the clock reaching zero,
 * GameOver with a reason, CarReversed, or updateEnergy draining the thief's energy. All of these
 * go through EndGame, and its gameEnded flag makes later end paths return early. A win computes a
 * star score, saves progress, opens the end window and shows stars; buttons then lead to the
 * restart, next-level or home scenes.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class PursuitManager : MonoBehaviour {
    private TextMesh EnergyTXT;
    [System.NonSerialized]
    public static int Score;
    /// <summary>
    /// The thief's remaining energy. Start adds two per level, so level 5 begins at 110, and
    /// updateEnergy subtracts damage from it.
    /// </summary>
    public int enemyenergy = 100;
    //Windows
    public GameObject CountdownWindow;
    public GameObject EndGameWindow;
    public GameObject PauseWindow;
    public GameObject Buttons;
    private CarControl TheCar;
    private TextMesh CompteARebourTXT;
    private bool pauseWindowOpened = false;
    public LifeBar ThiefLifeBar;
    public TextMesh TXTTime;
    /// <summary>
    /// Start copies this into GameTime before adding 1.25 s per level. The clock therefore counts
    /// from the base value, while CalculateScore divides by the raised value.
    /// </summary>
    public float ThiefEscapeTime = 30;
    public bool gameWinned = false;
    public bool gameEnded = false;
    public Transform ExplosionPrefab;
    public GameObject[] brakeZone;
    public GameObject[] CivilesCars;
    public int NombrevoitureCivile = 3;
    public StarDisplayer StarDisplayer;
    public bool DebugMode;
    private GameObject PoliceLight;
    private GameObject PoliceCar;
    private GameObject ThiefCar;
    private AICar_Script ThiefScript;
    /// <summary>
    /// Seconds left. Clock counts it down, and it is also the numerator of the score percentage.
    /// </summary>
    private int GameTime;
    private bool winByReversingThief = false;
    private GameObject Level;
    private int score;
    public int CurrentLevel = 1;
    public int CurrentCopCar = 1;
    public GameObject FlashBlanc;
    public GameObject GetItOne;
    public GameObject pola;
    private bool RecordingStarted;

    /// <summary>
    /// Unless DebugMode is set, the level and car come from GameManager. The loaded level must
    /// contain objects named Thief and VStart. VStart is disabled after use, so a later Find for it
    /// would return null.
    /// </summary>
    public virtual void Awake() {
        if (!DebugMode) {
            CurrentLevel = GameManager.currentLevel;
            CurrentCopCar = GameManager.ChoosedCar;
        }
        // Loads a Resources prefab named "level" plus the number, for example level3.
        Level = (GameObject) Instantiate((Resources.Load(("level" + CurrentLevel), typeof(GameObject)) as GameObject));
        ThiefCar = GameObject.Find("Thief");
        ThiefScript = (AICar_Script) ThiefCar.transform.GetComponent("AICar_Script");
        ThiefScript.LaunchDrive();
        ThiefCar.transform.position = GameObject.Find("VStart").transform.position;
        ThiefCar.transform.rotation = GameObject.Find("VStart").transform.rotation;
        GameObject.Find("VStart").SetActive(false);
        GameManager.LogPage("Level" + CurrentLevel);
        GameManager.AdCache();
    }

    public virtual void Start() {
        GameManager.SmartBanner();
        GameTime = (int) ThiefEscapeTime;
        // Difficulty scales with the level: level 4 adds 8 energy and 5 escape seconds.
        enemyenergy += (CurrentLevel * 2);
        ThiefEscapeTime += (CurrentLevel * 1.25f);
        brakeZone = GameObject.FindGameObjectsWithTag("BrakeZone");
        for (var i = 0; i < brakeZone.Length; i++) {
            ((brakeZone[i].GetComponent(typeof(MeshRenderer))) as MeshRenderer).active = false;
        }
        CivilesCars = GameObject.FindGameObjectsWithTag("CivileCarStart");
        for (var i = 0; i < CivilesCars.Length; i++) {
            // Random.Range with ints excludes the upper bound, so with NombrevoitureCivile at 3
            // each spot gets Civile_1 or Civile_2.
            int civileNumber = Random.Range(1, NombrevoitureCivile);
            GameObject civileCar = (GameObject) Instantiate((Resources.Load(("Civile_" + civileNumber), typeof(GameObject)) as GameObject));
            civileCar.transform.position = CivilesCars[i].transform.position;
            civileCar.transform.rotation = CivilesCars[i].transform.rotation;
            CivilesCars[i].gameObject.SetActive(false);
        }
        GameObject[] Arrivee = GameObject.FindGameObjectsWithTag("Arrivee");
        for (var i = 0; i < Arrivee.Length; i++) {
            ((Arrivee[i].GetComponent(typeof(MeshRenderer)) as MeshRenderer)).active = false;
        }
        Debug.Log("CurrentCopCar" + CurrentCopCar);
        PoliceCar = (GameObject) Instantiate((Resources.Load(("Police_" + CurrentCopCar), typeof(GameObject)) as GameObject));
        PoliceCar.name = "Police";
        // Renaming the instance to Police lets this Find locate it. TheCar is only made drivable
        // when the countdown reaches GO.
        TheCar = ((CarControl) GameObject.Find("Police").GetComponent(typeof(CarControl)));
        PoliceLight = GameObject.Find("PoliceLight");
        PoliceLight.SetActive(false);
        PoliceCar.transform.position = GameObject.Find("PStart").transform.position;
        PoliceCar.transform.rotation = GameObject.Find("PStart").transform.rotation;
        GameObject.Find("PStart").SetActive(false);
        // These SendMessage calls need objects named Main Camera, Vp and Tp in the scene, each
        // with a receiver for the message.
        GameObject.Find("Main Camera").SendMessage("StartCam");
        GameObject.Find("Vp").SendMessage("MapStart");
        GameObject.Find("Tp").SendMessage("MapStart");
        TXTTime = ((TextMesh) GameObject.Find("TXTTime").GetComponent(typeof(TextMesh)));
        CompteARebourTXT = ((TextMesh) CountdownWindow.transform.FindChild("TXTCompteARebour").GetComponent(typeof(TextMesh)));
        StartCoroutine(CompteARebour());
    }

    /// <summary>
    /// Treats the call as the thief escaping, unless the game has already ended.
    /// </summary>
    public virtual void Ended() {
        if (!gameEnded) GameOver("Escaped");
    }

    /// <summary>
    /// Called once per second by InvokeRepeating from the countdown. It shows GameTime as
    /// zero-padded mm:ss, so 75 shows 01:15. When 00:00 is shown the game ends as a loss, and
    /// GameTime is still decremented afterwards.
    /// </summary>
    public virtual void Clock() {
        int minutes = GameTime / 60;
        int secondes = GameTime % 60;
        TXTTime.text = (minutes >= 10 ? "" : "0") + minutes + ":" + (secondes >= 10 ? "" : "0") + secondes;
        if (GameTime < 1) {
            StartCoroutine(OpenEndgameWindow(false, "Time's up !"));
            CancelInvoke("Clock");
            EndGame();
        }
        GameTime--;
    }

    /// <summary>
    /// Each step waits one second, so driving starts four seconds after the coroutine begins. The
    /// clock starts a second later, and its first tick runs at once because the delay is 0.
    /// </summary>
    public virtual IEnumerator CompteARebour() {
        CountdownWindow.gameObject.SetActive(true);
        CompteARebourTXT.gameObject.SetActive(true);
        yield return new WaitForSeconds(1);
        CompteARebourTXT.text = "3";
        yield return new WaitForSeconds(1);
        CompteARebourTXT.text = "2";
        yield return new WaitForSeconds(1);
        CompteARebourTXT.text = "1";
        yield return new WaitForSeconds(1);
        CompteARebourTXT.text = "GO !";
        TheCar.isDrivable = true;
        yield return new WaitForSeconds(1);
        CompteARebourTXT.gameObject.SetActive(false);
        InvokeRepeating("Clock", 0, 1);
        PoliceLight.SetActive(true);
        GameObject.Find("CountdownWindow").SetActive(false);
    }

    /// <summary>
    /// Only the first call acts: it sets gameEnded, stops the clock and hides the controls, life
    /// bar, arrow and pause button. Every other end path checks this flag.
    /// </summary>
    public virtual void EndGame() {
        if (gameEnded) return;
        gameEnded = true;
        CancelInvoke("Clock");
        GameObject.Find("Controles").SetActive(false);
        ThiefLifeBar.gameObject.SetActive(false);
        GameObject.Find("Arrow").SetActive(false);
        GameObject.Find("Pause").SetActive(false);
    }

    /// <summary>
    /// Coroutine started with damage d, and ignored once the game is won or ended. The result is
    /// truncated to int, so 100 minus 2.7 leaves 97.
    /// </summary>
    public virtual IEnumerator updateEnergy(float d) {
        if (!gameWinned && !gameEnded) {
            enemyenergy = ((int) (enemyenergy - d));
            ThiefLifeBar.SendMessage("UpdateBar", enemyenergy);
            if (enemyenergy <= 0) {
                // EndGame runs first, so gameEnded blocks further damage and other end paths
                // during the sequence below. It also cancels the clock, which freezes GameTime
                // before CalculateScore reads it.
                EndGame();
                CalculateScore();
                GameManager.SaveProgress(GameManager.currentLevel, score);
                gameWinned = true;
                Transform voleur = GameObject.Find("Thief").transform;
                voleur.SendMessage("KillMe");
                GameObject.Find("Main Camera").SendMessage("SwapCam");
                GameObject.Find("TimeLeft").gameObject.SetActive(false);
                GameObject.Find("MiniMap").gameObject.SetActive(false);
                GameObject.Find("Tp").gameObject.SetActive(false);
                GameObject.Find("Vp").gameObject.SetActive(false);
                GameObject.Find("ControlesBT").gameObject.SetActive(false);
                GameObject.Find("ScreenShotMaker").SendMessage("OnSaveScreenshotPress");
                GetItOne.gameObject.SetActive(true);
                // Four explosions go off at the thief's position over 1.25 s. The GetItOne overlay
                // shows for the first 0.25 s, then the white flash, then the win window, and 0.25
                // s after that the stars.
                Instantiate(ExplosionPrefab, voleur.position, Quaternion.identity);
                yield return new WaitForSeconds(0.25f);
                GetItOne.gameObject.SetActive(false);
                FlashBlanc.gameObject.SetActive(true);

                Instantiate(ExplosionPrefab, voleur.position, Quaternion.identity);
                yield return new WaitForSeconds(0.25f);
                Instantiate(ExplosionPrefab, voleur.position, Quaternion.identity);
                yield return new WaitForSeconds(0.5f);
                Instantiate(ExplosionPrefab, voleur.position, Quaternion.identity);
                yield return new WaitForSeconds(0.25f);
                StartCoroutine(OpenEndgameWindow(true, string.Empty));
                pola.gameObject.SetActive(true);
                yield return new WaitForSeconds(0.25f);
                StartCoroutine(DisplayStars());
            }
        }
    }

    public virtual void StopRecording() {
    }

    /// <summary>
    /// Called by DisplayStars on a win, or by OpenEndgameWindow on a loss. On a loss the NextLevel
    /// button is hidden.
    /// </summary>
    public virtual void ShowEndgameWindowButtons() {
        GameManager.HideBanner();
        Buttons.SetActive(true);
        if (!gameWinned) {
            Buttons.transform.FindChild("NextLevel").gameObject.SetActive(false);
            if (!winByReversingThief) Buttons.transform.FindChild("ViewReplay").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Logging and switching off the police light happen before the gameEnded check, so they run
    /// even on a repeated call. Any reason other than the four known ones leaves the message empty.
    /// </summary>
    public virtual void GameOver(string reason) {
        Debug.Log("End game " + reason);
        PoliceLight.SetActive(false);
        GameManager.LogPage("GameOver/" + reason + "/" + CurrentLevel);
        if (gameEnded) return;
        string endMessage = string.Empty;
        if ((reason == "water")) endMessage = "Car in the water";
        if ((reason == "Civile")) endMessage = "YOU KILLED A CIVILIAN";
        if ((reason == "Escaped")) endMessage = "Thief escaped";
        if ((reason == "CivileCar")) endMessage = "YOU SMASHED A\nCIVILIAN CAR";
        EndGame();
        StartCoroutine(OpenEndgameWindow(false, endMessage));
    }

    /// <summary>
    /// Receives the tag of the car that flipped. Player loses. AI wins with the same scoring and
    /// saving as an energy win, but without the explosion sequence. Any other tag ends the game
    /// with no window.
    /// </summary>
    public virtual void CarReversed(object reversedCarTag) {
        if (gameEnded) return;
        EndGame();
        if (object.Equals(reversedCarTag, "Player")) {
            // Lost
            StartCoroutine(OpenEndgameWindow(false, "Fail"));
        }
        else if (object.Equals(reversedCarTag, "AI")) {
            // Win by reversing the thief
            winByReversingThief = true;
            CalculateScore();
            GameManager.SaveProgress(GameManager.currentLevel, score);
            gameWinned = true;
            Transform voleur = GameObject.Find("Thief").transform;
            voleur.SendMessage("KillMe");
            StartCoroutine(OpenEndgameWindow(true, string.Empty));
            StartCoroutine(DisplayStars());
        }
    }

    public virtual void RateGame() {
        GameManager.RateGame();
    }

    public virtual void showAd(string st) {
        // Ads only show on Android, but the callers below still wait 1.5 s before changing scene.
        if ((Application.platform == RuntimePlatform.Android)) StartCoroutine_Auto(GameManager.ShowAd(st));
    }

    public virtual IEnumerator RestartGame() {
        showAd("agr");
        GameManager.HideBanner();
        yield return new WaitForSeconds(1.5f);
        Application.LoadLevel("ChooseCar");
    }

    /// <summary>
    /// Advances GameManager.currentLevel. Past level 30 the Loading scene is sent Home; otherwise
    /// it goes to ChooseCar.
    /// </summary>
    public virtual IEnumerator NextLevel() {
        GameManager.HideBanner();
        showAd("ok");
        yield return new WaitForSeconds(1.5f);
        GameManager.currentLevel++;
        if (GameManager.currentLevel > 30) GameManager.levelToLoad = "Home"; else GameManager.levelToLoad = "ChooseCar";
        Application.LoadLevel("Loading");
    }

    /// <summary>
    /// Restores normal time, matching the unpause branch of OpenPauseWindow.
    /// </summary>
    public virtual void ClosePauseWindow() {
        PauseWindow.SetActive(false);
        this.pauseWindowOpened = false;
        Time.timeScale = 1;
    }

    public virtual IEnumerator BackHome() {
        showAd("agr");
        yield return new WaitForSeconds(1.5f);
        Application.LoadLevel("Home");
    }

    public virtual void ViewReplay() {
    }

    /// <summary>
    /// Waits three seconds before showing the window. A win shows WellDone and Stars and leaves the
    /// buttons to DisplayStars. A loss shows GameOver with msg and its buttons straight away.
    /// </summary>
    public virtual IEnumerator OpenEndgameWindow(bool win, string msg) {
        GameObject.Find("PlusOne").SendMessage("LaunchOnDemand");
        Debug.Log("Windows END GAME");
        yield return new WaitForSeconds(3);
        EndGameWindow.SetActive(true);
        if (win) {
            EndGameWindow.transform.FindChild("WellDone").gameObject.SetActive(true);
            EndGameWindow.transform.FindChild("Stars").gameObject.SetActive(true);
        }
        else {
            EndGameWindow.transform.FindChild("GameOver").gameObject.SetActive(true);
            GameObject goText = EndGameWindow.transform.FindChild("GameOverText").gameObject;
            goText.SetActive(true);
            (goText.GetComponent(typeof(TextMesh)) as TextMesh).text = msg;
            ShowEndgameWindowButtons();
        }
    }

    /// <summary>
    /// Works as a toggle. A timeScale of 0 freezes physics, Invoke timers and WaitForSeconds while
    /// the window is open.
    /// </summary>
    public virtual void OpenPauseWindow() {
        this.pauseWindowOpened = !this.pauseWindowOpened;
        PauseWindow.SetActive(this.pauseWindowOpened);
        Time.timeScale = this.pauseWindowOpened ? 0 : 1;
    }

    /// <summary>
    /// Turns remaining time into 0 to 3 stars. For level 2, GameTime starts at 30 while
    /// ThiefEscapeTime becomes 32.5. Winning with 12 seconds left gives 36.9 percent, which is
    /// outside 15 to 30 and inside 30 to 45, so the score is 2. Under 15 percent scores 0.
    /// </summary>
    public virtual void CalculateScore() {
        // 1 Star: 15%-29%
        // 2 Stars: 30%-44%
        // 3 Stars: 45%-100%
        float percentageTimeRemaining = GameTime / ThiefEscapeTime * 100;
        score = ((15 > percentageTimeRemaining || percentageTimeRemaining >= 30 ? (30 > percentageTimeRemaining || percentageTimeRemaining >= 45 ? (45 > percentageTimeRemaining ? 0 : 3) : 2) : 1));
    }

    public virtual IEnumerator DisplayStars() {
        // Resets timeScale so timers run even if the game was paused. The buttons appear after
        // score plus 1.25 s (3.25 s for two stars), and StarDisplayer starts after 3 s.
        Time.timeScale = 1;
        Invoke("ShowEndgameWindowButtons", score + 1.25f);
        yield return new WaitForSeconds(3);
        this.StarDisplayer.SendMessage("DisplayStars", score);
    }
	
	public virtual void Main() { }
}
