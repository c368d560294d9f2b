/*
 * xUnit tests play the example scene through Example.Do lines, as the host would, and check which
 * objects are shown, what text is printed and which stars are saved. Start points the console at
 * the test's own StringWriter before Build, and Build restores that writer after muting its
 * set-up, so every line printed during play, TextMesh texts included, can be searched afterwards.
 * Engine, Time, Example.Manager and PlayerPrefs are static: Build resets the first three, but
 * PlayerPrefs carries over between tests, so tests that read saved stars set them first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, since the engine is static: the tests run one after another through the example's scene.
public class GameTests {
    readonly StringWriter output = new StringWriter();

    void Start(int level = 1) {
        Console.SetOut(output);
        Example.Build(level, 1);
    }

    static void Do(params string[] lines) => Array.ForEach(lines, Example.Do);
    /// <summary>
    /// True only for an object that is active along with all its ancestors; hidden and missing
    /// objects both give false.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;
    /// <summary>
    /// Throws when the object is missing or hidden, since Find then returns null.
    /// </summary>
    static T Get<T>(string name) where T : Component => (T) GameObject.Find(name).GetComponent(typeof(T));
    static int StarsShown() => new[] { "Star1", "Star2", "Star3" }.Count(Shown);

    [Fact]
    public void LevelStartPlacesTheCarsAndReplacesTheMarkers() {
        Start();
        Assert.Equal(new Vector3(0, 0, 20), GameObject.Find("Thief").transform.position);
        Assert.False(Shown("VStart"));
        // One 0.02 s frame runs every script's Start and one Update, so by now the thief has moved
        // past its marker.
        Do("wait 0.02");
        Assert.True(GameObject.Find("Thief").transform.position.z > 20);
        Transform police = GameObject.Find("Police").transform;
        Assert.Equal(new Vector3(0, 0, 5), police.position);
        Assert.False(Shown("PoliceLight") || Shown("PStart") || Shown("CivileCarStart"));
        // The civilian copies keep the default tag and stand at the two CivileCarStart markers, z
        // 50 and 100.
        Assert.Equal(new[] { 50f, 100f }, GameObject.FindGameObjectsWithTag("Untagged")
            .Where(g => g.name.StartsWith("Civile_")).Select(g => g.transform.position.z));
        Assert.False(Get<MeshRenderer>("BrakeZone").active || Get<MeshRenderer>("Arrivee").active);
        Assert.Equal(police.position + Get<CarCamera>("Main Camera").offset, GameObject.Find("Main Camera").transform.position);
        Assert.Equal(5, GameObject.Find("Vp").transform.position.z);
    }

    [Fact]
    public void CountdownMakesTheCarDrivableOnGoAndStartsTheClockASecondLater() {
        Start();
        Do("wait 4");
        // TextMesh prints each new text as "name: value", so the countdown can be read from the
        // captured output.
        Assert.Contains("TXTCompteARebour: 3\nTXTCompteARebour: 2\nTXTCompteARebour: 1\n", output.ToString());
        Assert.False(Get<CarControl>("Police").isDrivable);
        // 4.04 s in all: GO and drivability arrive within these last two frames.
        Do("wait 0.04");
        Assert.Equal("GO !", Get<TextMesh>("TXTCompteARebour").text);
        Assert.True(Get<CarControl>("Police").isDrivable);
        Assert.False(Shown("PoliceLight") || output.ToString().Contains("TXTTime"));
        Do("wait 1");
        Assert.True(Shown("PoliceLight"));
        Assert.False(Shown("CountdownWindow"));
        Assert.Equal("00:30", Get<TextMesh>("TXTTime").text);
    }

    [Fact]
    public void ClockCountsDownThenTimeIsUp() {
        Start(4);
        Do("wait 6.1");
        Assert.Equal("00:29", Get<TextMesh>("TXTTime").text);
        Do("wait 29");
        Assert.Equal("00:00", Get<TextMesh>("TXTTime").text);
        // With the clock at zero the controls and arrow are hidden, and the end text follows
        // within three more seconds.
        Assert.False(Shown("Controles") || Shown("Arrow"));
        Do("wait 3");
        Assert.Equal("Time's up !", Get<TextMesh>("GameOverText").text);
        Assert.True(Shown("Buttons"));
        Assert.False(Shown("NextLevel") || Shown("ViewReplay"));
    }

    [Fact]
    public void EnergyFallsWithEachHitAndCaptureWinsWithStars() {
        Start();
        PlayerPrefs.SetInt("Level1", 0);
        Do("wait 6", "updateEnergy 40");
        // LifeBar scales by energy / 100, so 0.62 means 62 energy left; the next hit of 62 brings
        // it to zero, which is the capture, worth 3 stars this early.
        Assert.Equal(0.62f, GameObject.Find("LifeBar").transform.localScale.x, 0.001f);
        Do("updateEnergy 62");
        Assert.Equal(3, PlayerPrefs.GetInt("Level1"));
        Vector3 thief = GameObject.Find("Thief").transform.position;
        Assert.True(Shown("GetItOne") && Shown("Explosion(Clone)"));
        Assert.False(Shown("Vp") || Shown("MiniMap"));
        Do("wait 8");
        // After the capture the thief stays still, and the camera now follows it rather than the
        // police car.
        Assert.Equal(thief, GameObject.Find("Thief").transform.position);
        Assert.Equal(thief + Get<CarCamera>("Main Camera").offset, GameObject.Find("Main Camera").transform.position);
        Assert.True(Shown("FlashBlanc") && Shown("pola") && Shown("WellDone") && Shown("NextLevel"));
        Assert.Equal(3, StarsShown());
        Do("updateEnergy 10");
        Assert.Equal(0, Example.Manager.enemyenergy);
    }

    [Theory]
    [InlineData("GameOver water", "Car in the water")]
    [InlineData("GameOver Civile", "YOU KILLED A CIVILIAN")]
    [InlineData("GameOver CivileCar", "YOU SMASHED A\nCIVILIAN CAR")]
    [InlineData("Ended", "Thief escaped")]
    [InlineData("GameOver lava", "")]
    public void GameOverShowsItsReasonOnce(string line, string message) {
        Start();
        // The second GameOver, sent after the first has ended, must leave the first message in
        // place; an unknown reason such as lava gives an empty text.
        Do("wait 6", line, "wait 3.1", "GameOver Civile", "wait 3.1");
        Assert.Equal(message, Get<TextMesh>("GameOverText").text);
        Assert.True(Shown("Buttons"));
        Assert.False(Shown("NextLevel") || Shown("ViewReplay"));
    }

    [Fact]
    public void ReversedPlayerLosesAndReversedThiefWins() {
        Start();
        // The first reversal decides: once the player's car has reversed, the thief reversing
        // afterwards does not turn the loss into a win.
        Do("wait 6", "CarReversed Player", "CarReversed AI", "wait 3.1");
        Assert.Equal("Fail", Get<TextMesh>("GameOverText").text);
        Assert.False(Shown("WellDone") || Shown("ViewReplay"));
        Start();
        Do("wait 6", "CarReversed AI", "wait 7");
        Assert.True(Shown("WellDone") && Shown("NextLevel") && Shown("ViewReplay"));
        Assert.Equal(3, StarsShown());
    }

    // Stars from the time left against the escape time raised by the level (31.25 s at level 1): from 15% 1,
    // from 30% 2, from 45% 3; the best stars of the level are kept.
    [Theory]
    [InlineData(4, 0)]
    [InlineData(5, 1)]
    [InlineData(10, 2)]
    [InlineData(15, 3)]
    public void ScoreFollowsTheTimeLeftAndKeepsTheBest(int secondsLeft, int stars) {
        Start();
        PlayerPrefs.SetInt("Level1", 2);
        // The wait leaves secondsLeft on the clock. Against 31.25 s the thresholds are 4.69, 9.38
        // and 14.06 s, so 4 s gives 0 stars, 5 gives 1, 10 gives 2 and 15 gives 3.
        Do("wait " + (34.1 - secondsLeft), "CarReversed AI", "wait 7");
        Assert.Equal(stars, StarsShown());
        // The saved best is 2, so a result of 0 or 1 stars leaves it at 2.
        Assert.Equal(Math.Max(2, stars), PlayerPrefs.GetInt("Level1"));
    }

    [Fact]
    public void PauseTogglesTheWindowAndFreezesTime() {
        Start();
        // The clock stays at 00:30 through the 3 s wait while the game is paused.
        Do("wait 5.5", "OpenPauseWindow", "wait 3");
        Assert.True(Shown("PauseWindow"));
        Assert.Equal("00:30", Get<TextMesh>("TXTTime").text);
        // A second OpenPauseWindow closes the window, and the clock runs on.
        Do("OpenPauseWindow", "wait 1");
        Assert.False(Shown("PauseWindow"));
        Assert.Equal("00:29", Get<TextMesh>("TXTTime").text);
        Do("OpenPauseWindow", "ClosePauseWindow");
        Assert.False(Shown("PauseWindow"));
        // ClosePauseWindow after opening returns to normal time, timeScale 1.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void LeavingTheLevelLoadsTheNextSceneAndShowsAdsOnlyOnAndroid() {
        Start();
        // The scene change comes between 1.4 and 1.6 s after the request.
        Do("RestartGame", "wait 1.4");
        Assert.Null(Application.loadedLevelName);
        Do("wait 0.2");
        Assert.Equal("ChooseCar", Application.loadedLevelName);
        Assert.DoesNotContain("ShowAd", output.ToString());
        // Set after Build, because Engine.Clear resets the platform to LinuxPlayer; ads are shown
        // only on Android.
        Application.platform = RuntimePlatform.Android;
        Do("BackHome", "wait 1.6");
        Assert.Equal("Home", Application.loadedLevelName);
        Assert.Contains("ShowAd agr", output.ToString());
        Do("NextLevel", "wait 1.6");
        // NextLevel advances the level, loads Loading and names ChooseCar as the scene to load
        // next.
        Assert.Equal(("Loading", 2, "ChooseCar"), (Application.loadedLevelName, GameManager.currentLevel, GameManager.levelToLoad));
        GameManager.currentLevel = 30;
        Do("NextLevel", "wait 1.6");
        // Past level 30 the next scene is Home instead.
        Assert.Equal((31, "Home"), (GameManager.currentLevel, GameManager.levelToLoad));
    }

    [Fact]
    public void RateGameRequestsTheStoreRating() {
        Start();
        Do("RateGame");
        Assert.Contains("RateGame: the store's rating page is requested", output.ToString());
    }

    [Theory]
    [InlineData(0)]
    [InlineData(2)]
    public void StarDisplayerShowsOneMoreStarASecond(int stars) {
        Start();
        // Example.Do sends only to the PursuitManager, so this message goes to the StarDisplayer
        // directly; the int reaches its method unchanged.
        GameObject.Find("StarDisplayer").SendMessage("DisplayStars", stars);
        Do("wait 1.02");
        // After 1.02 s at most one star is shown, and each following second adds one until the
        // count is reached.
        Assert.Equal(Math.Min(stars, 1), StarsShown());
        Do("wait 3");
        Assert.Equal(stars, StarsShown());
    }

    [Fact]
    public void AntiRollBarPushesTheMoreCompressedSideUpAndSkipsAnAirborneWheel() {
        Start();
        // Two frames in, force and torque hold the sums from the latest FixedUpdate.
        Do("wait 0.04");
        Rigidbody body = Get<Rigidbody>("Police");
        Assert.Equal(0, body.force.y, 0.01f);
        // The left wheel sits lower, so with equal and opposite vertical forces at x = -1 and +1,
        // force.y cancels while the torques add: torque.z = -2F, so F is about 1666.67.
        Assert.Equal(-3333.33f, body.torque.z, 0.1f);
        GameObject.Find("WheelR").transform.position += new Vector3(0, 1, 0);
        Do("wait 0.02");
        // WheelR at y 1.6 is above its 0.7 reach, so it counts as airborne, and an upward push of
        // 3333.33 is what remains.
        Assert.Equal(3333.33f, body.force.y, 0.1f);
    }

    [Fact]
    public void RightButtonLightsAndCountsWhileTouched() {
        Start();
        RightBT button = Get<RightBT>("RightBT");
        Do("touch 750 50", "wait 0.02");
        // (750, 50) lies inside the button's area of x 700 to 800 and y 0 to 100, so the button
        // lights at alpha 0.75.
        Assert.Equal(0.75f, button.guiTexture.color.a);
        Assert.Equal(0.06f, button.right, 0.001f);
        Do("touch 10 10", "wait 0.02");
        // Outside the area the button dims to 0.2 and right falls back to 0.
        Assert.Equal((0.2f, 0), (button.guiTexture.color.a, button.right));
    }
}
