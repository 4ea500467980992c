/*
 * Plays a whole game scene through a Game host: each test gets a fresh scene, drives it with
 * clicks, drags, hits, falls and frame steps, then reads state back from the MainController, the
 * spinner's child sections, the ball and the Engine's lists of played sounds and live objects.
 * Saved data goes to a temporary PlayerPrefs file that is wiped first, and the static store and
 * interstitial flags are reset, so tests share nothing. These are process-wide statics, which is
 * why the assembly attribute turns off parallel runs.
 */
using System;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene that example/ builds, played by the same host calls: one test for each part of
/// play, then the rules that they rest on. Each starts from empty saved data.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new GameTests instance for every test, so each test owns its own scene here.
    /// </summary>
    private readonly Game game;
    private MainController Main => game.Controller;
    private GameObject Ball => Main.ball;
    private Transform Spinner => Main.spinnerController.transform;
    private float CameraY => Main.transform.position.y;

    /// <summary>
    /// Own is the platform tag that matches the ball, Other the first of Red, Green and Blue that
    /// does not; a red ball gives Other as GreenPlatform.
    /// </summary>
    private string BallColor => Game.colorNames[Ball.GetComponent<MeshRenderer>().material.color];
    private string Own => BallColor + "Platform";
    private string Other => new[] { "Red", "Green", "Blue" }.First(c => c != BallColor) + "Platform";

    public GameTests()
    {
        // The file path must be set before DeleteAll so the wipe and all later saves hit the same
        // temporary file.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "game-tests-playerprefs.txt"));
        PlayerPrefs.DeleteAll();
        AudioListener.volume = 1;
        AppStore.paid = false;
        InterstitialAd.noFill = false;
        // The scene starts only after every reset, so its load sees empty saved data and full
        // volume.
        game = Game.Start();
    }

    /// <summary>
    /// The level is written to saved settings before restarting, because a restart reloads the
    /// level from saved data rather than from the field.
    /// </summary>
    private void StartAt(int level)
    {
        Main.level = level;
        Main.SaveSettings();
        game.Click("RestartLevel");
    }

    /// <summary>
    /// activeInHierarchy is false when any parent is inactive, so this checks real visibility, not
    /// just the object's own flag.
    /// </summary>
    private bool Shows(GameObject obj) => obj.activeInHierarchy;

    [Fact]
    public void LevelStartBuildsTheTowerWithTheBallOnTop()
    {
        Assert.Equal("1", Main.UILevel.text);
        Assert.Equal("0", Main.UIScore.text);
        Assert.Equal(0, Main.UIProgress.fillAmount);
        // Level 1 has 12 base sections plus a finish section at child 0 and a start section at
        // child 13, giving 14 children spaced 2 units apart, so child 12 sits at y 24.
        Assert.Equal(12, Main.totalSectionBase);
        Assert.Equal(14, Spinner.childCount);
        Assert.Equal("FinishSection", Spinner.GetChild(0).name);
        Assert.Equal(24, Spinner.GetChild(12).position.y);
        Assert.Equal("StartSection", Spinner.GetChild(13).name);
        Assert.Equal(26.5f, Ball.transform.position.y);
        Assert.Single(Enumerable.Range(0, 14).Select(i => Spinner.GetChild(i).Find("Cylinder").GetComponent<MeshRenderer>().material.color).Distinct());
        Assert.Same(Ball.transform, Main.GetComponent<CameraController>().target);
        Assert.True(Main.GetComponent<CameraController>().enabled);
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
    }

    [Theory]
    [InlineData(2, 12, new int[0])]
    [InlineData(5, 13, new[] { 7 })]
    [InlineData(10, 14, new[] { 7 })]
    public void SectionCountAndTrapsFollowTheLevel(int level, int sections, int[] traps)
    {
        // Levels 2, 5 and 10 give 12, 13 and 14 base sections; traps are located by dividing their
        // y by the 2-unit spacing, so a trap at y 14 is section 7.
        StartAt(level);
        Assert.Equal(sections + 2, Spinner.childCount);
        var found = Enumerable.Range(0, Spinner.childCount).Select(Spinner.GetChild)
            .Where(s => s.Find("PlatformTrigger")?.tag == "TrapTrigger").ToArray();
        Assert.Equal(traps, found.Select(s => (int)s.position.y / 2));
        Assert.All(found, s => Assert.Equal(1, Math.Abs(s.GetComponent<SectionController>().rotateAngle)));
    }

    [Fact]
    public void DraggingTurnsTheTowerUnlessPaused()
    {
        // Expected angles come from the controller's speed, so they follow any change to it; the
        // paused drag starts from 0, so any turn would show.
        game.Drag(200);
        Assert.Equal(-4 * Main.GetComponent<TouchController>().speed, Spinner.eulerAngles.y);
        game.Drag(-100);
        Assert.Equal(0, Spinner.eulerAngles.y);
        Main.GetComponent<TouchController>().pause = true;
        game.Drag(200);
        Assert.Equal(0, Spinner.eulerAngles.y);
    }

    [Fact]
    public void EachLandingJumpsOnceAndRerollsTheColour()
    {
        // Twenty landings on the start section must add up to 20 impulses and exactly 20 jump
        // sounds, one each; the colour is random, so more than one distinct colour is only very
        // likely, not certain.
        var colors = Enumerable.Range(0, 20).Select(i =>
        {
            game.Hit(13, "NeutralPlatform");
            return BallColor;
        }).ToArray();
        Assert.Equal(20 * Ball.GetComponent<BallController>().impuls, Ball.GetComponent<Rigidbody>().velocity.y);
        Assert.Equal(Enumerable.Repeat("jump", 20), Engine.played);
        Assert.True(colors.Distinct().Count() > 1);
    }

    [Fact]
    public void LandingOnItsColourBreaksTheSection()
    {
        // The section is fetched before the hit, since breaking it is what the test inspects
        // afterwards.
        Transform section = game.Section(12, Own);
        game.Hit(12, Own);
        Assert.Equal(1, Main.score);
        Assert.Equal("1", Main.UIHighScore.text);
        Assert.Equal(1, PlayerPrefs.GetInt("HighScore"));
        Assert.Contains("break", Engine.played);
        // One broken section out of 12 base sections moves the bar to 1/12.
        Assert.Equal(1 / 12f, Main.UIProgress.fillAmount);
        Assert.True(section.Find("RedPlatform").GetComponent<Rigidbody>().useGravity);
        TextMesh text = Engine.objects.Select(o => o.GetComponent<TextMesh>()).Single(t => t != null);
        Assert.Equal("+1", text.text);
        float y = text.transform.position.y;
        // After 10 frames the +1 text has risen and faded; after 150 more the broken section and
        // the text are gone, leaving 13 children.
        game.Frames(10);
        Assert.True(text.transform.position.y > y);
        Assert.True(text.color.a < 1);
        game.Frames(150);
        Assert.Equal(13, Spinner.childCount);
        Assert.DoesNotContain(text.gameObject, Engine.objects);
    }

    [Fact]
    public void ComboRaisesTheScoreAndNeutralResetsIt()
    {
        StartAt(2);
        game.Hit(12, Own);
        game.Hit(11, Own);
        // At level 2 a break scores 2, and a second break in a row scores 4, for 6; the neutral
        // landing resets the combo, so the next break adds 2 again.
        Assert.Equal(2 + 4, Main.score);
        game.Hit(10, "NeutralPlatform");
        game.Hit(9, Own);
        Assert.Equal(6 + 2, Main.score);
    }

    [Fact]
    public void FallingRemovesTheSectionAndOnlyATrapStepsTheBar()
    {
        StartAt(3);
        // Falling through an ordinary section leaves the bar at 0, while falling through the trap
        // at section 7 steps it to 1/12 and lowers the base count from 12 to 11.
        game.Fall(12);
        Assert.Equal(0, Main.UIProgress.fillAmount);
        game.Fall(7);
        Assert.Equal(1 / 12f, Main.UIProgress.fillAmount);
        Assert.Equal(11, Main.totalSectionBase);
        game.Frames(150);
        // After 150 frames both fallen sections are removed, taking 14 children down to 12.
        Assert.Equal(12, Spinner.childCount);
    }

    [Fact]
    public void WrongColourEndsTheGameAndSavesScoreZero()
    {
        game.Hit(12, Own);
        string color = BallColor;
        game.Hit(11, Other);
        // Only the last sound is checked, since the earlier break also played sounds.
        Assert.Equal(new[] { "error" }, Engine.played.Skip(Engine.played.Count - 1));
        Assert.False(Ball.GetComponent<BallController>().enabled);
        Assert.True(Ball.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Main.GetComponent<TouchController>().pause);
        Assert.True(Shows(Main.panelGameOver));
        Assert.True(Shows(Main.UIAdsButton));
        Assert.Equal(color, BallColor);
        game.Click("RestartLevel");
        // Restart saves score 0 but keeps the high score of 1 set by the first break.
        Assert.Equal((0, 1), (Main.score, Main.highScore));
    }

    [Fact]
    public void ContinueRaisesBallAndCameraOnceAScene()
    {
        game.Hit(12, Own);
        game.Hit(11, Other);
        float ballY = Ball.transform.position.y, cameraY = CameraY;
        game.Click("ShowRewardVideo");
        Assert.True(Ball.GetComponent<BallController>().enabled);
        Assert.False(Ball.GetComponent<Rigidbody>().isKinematic);
        Assert.False(Main.GetComponent<TouchController>().pause);
        // The continue adds a section, making 15 children; the broken section is still there,
        // since no frames have run.
        Assert.Equal(15, Spinner.childCount);
        Assert.Equal(ballY + 2.5f, Ball.transform.position.y);
        Assert.Equal(cameraY + 2, CameraY);
        Assert.Equal(1, Main.score);
        Assert.False(Shows(Main.panelGameOver));
        game.Hit(12, "NeutralPlatform");
        game.Hit(11, "NeutralPlatform");
        // Two neutral landings bring the camera back to the original ball height plus its offset.
        Assert.Equal(ballY + Main.GetComponent<CameraController>().offset, CameraY);
        game.Hit(10, Other);
        Assert.True(Shows(Main.panelGameOver));
        // The second game over shows no continue button, since the continue was used once in this
        // scene.
        Assert.False(Shows(Main.UIAdsButton));
    }

    [Fact]
    public void ContinueButtonHidesWhenItsScaleEmpties()
    {
        game.Hit(12, Other);
        // The continue button is still shown after 900 frames and hidden by 1100.
        game.Frames(900);
        Assert.True(Shows(Main.UIAdsButton));
        game.Frames(200);
        Assert.False(Shows(Main.UIAdsButton));
    }

    [Fact]
    public void FinishFillsTheBarAndAddsOneLevel()
    {
        game.Hit(0, "FinishPlatform");
        Assert.Equal(1, Main.UIProgress.fillAmount);
        Assert.True(Shows(Main.panelNextLevel));
        Assert.Contains("finish", Engine.played);
        // Calling LevelFinished directly raises the level to 2 without playing the finish sound a
        // second time.
        Main.LevelFinished();
        Assert.Equal(2, Main.level);
        Assert.Single(Engine.played, "finish");
    }

    [Fact]
    public void ProgressStopsAtFull()
    {
        // Thirteen steps against 12 base sections would give 13/12; the bar must stay at 1.
        for (int i = 0; i < 13; i++) Main.ShowProgress(false);
        Assert.Equal(1, Main.UIProgress.fillAmount);
    }

    [Fact]
    public void NextLevelShowsTheInterstitialThenLoadsTheNewLevel()
    {
        game.Hit(0, "FinishPlatform");
        game.Click("NextLevel");
        Assert.Equal(9, PlayerPrefs.GetInt("icd"));
        Assert.Equal("2", Main.UILevel.text);
        // With no interstitial loaded, the next level starts at once.
        InterstitialAd.noFill = true;
        // The restart brings back a fresh level, so the finish can be hit again with no
        // interstitial available.
        game.Click("RestartLevel");
        game.Hit(0, "FinishPlatform");
        game.Click("NextLevel");
        Assert.Equal("3", Main.UILevel.text);
    }

    [Fact]
    public void RestartLoadsTheSavedProgress()
    {
        StartAt(4);
        game.Hit(12, Own);
        game.Click("RestartLevel");
        // The unsaved break is dropped: the level reloads as 4 with score 0 and all 14 children.
        Assert.Equal(("4", 0, 14), (Main.UILevel.text, Main.score, Spinner.childCount));
    }

    [Fact]
    public void SoundSwitchIsStoredAndAppliedOnLoad()
    {
        game.Click("SoundSwitch");
        Assert.Equal(0, AudioListener.volume);
        Assert.False(Shows(Main.UISoundOn.gameObject));
        Assert.True(Shows(Main.UISoundOff.gameObject));
        // Volume is set back to 1 by hand, so a 0 after the restart shows the load applied the
        // saved switch.
        AudioListener.volume = 1;
        game.Click("RestartLevel");
        Assert.Equal(0, AudioListener.volume);
        Assert.True(Shows(Main.UISoundOff.gameObject));
    }

    [Fact]
    public void SavedProgressIsKeptAndATamperedSaveIgnored()
    {
        (Main.level, Main.score, Main.highScore) = (4, 7, 9);
        Main.SaveSettings();
        game.Click("RestartLevel");
        Assert.Equal((4, 7, 9), (Main.level, Main.score, Main.highScore));
        // Overwriting this key makes the load reject the save and fall back to level 1 and zero
        // scores.
        PlayerPrefs.SetString("dh", "0");
        game.Click("RestartLevel");
        Assert.Equal((1, 0, 0), (Main.level, Main.score, Main.highScore));
    }

    [Fact]
    public void CameraFollowsTheBallDownButNeverUp()
    {
        game.Hit(11, "NeutralPlatform");
        float cameraY = CameraY;
        // Landing on section 11 puts the ball at y 22.5, and the camera sits at that height plus
        // its offset.
        Assert.Equal(22.5f + Main.GetComponent<CameraController>().offset, cameraY);
        game.Hit(13, "NeutralPlatform");
        Assert.Equal(cameraY, CameraY);
    }

    [Fact]
    public void BubblesStartOffCentreWithTheOpacityAndGoBelowTheFloor()
    {
        BublleGenerator generator = GameObject.Find("BubbleGenerator").GetComponent<BublleGenerator>();
        // After 200 frames at least one bubble exists, and every bubble must start at least 0.2
        // from the centre on x with the generator's opacity.
        game.Frames(200);
        var bubbles = Engine.objects.Where(o => o.GetComponent<BublleController>() != null).ToArray();
        Assert.NotEmpty(bubbles);
        Assert.All(bubbles, b => Assert.True(Math.Abs(b.transform.position.x) >= 0.2f));
        Assert.All(bubbles, b => Assert.Equal(generator.opacity, b.GetComponent<MeshRenderer>().material.color.a));
        game.Frames(500);
        // By 500 frames later every bubble seen earlier has been removed.
        Assert.Empty(bubbles.Intersect(Engine.objects));
    }

    [Fact]
    public void NoAdsUnpaidChangesNothing()
    {
        // Without payment the button stays and nothing is saved under this key.
        game.Click("NoAds");
        Assert.True(Shows(Main.UINoAdsButton));
        Assert.False(PlayerPrefs.HasKey("gd"));
    }

    [Fact]
    public void NoAdsPaidHidesTheButtonAndSkipsTheInterstitial()
    {
        AppStore.paid = true;
        game.Click("NoAds");
        Assert.False(Shows(Main.UINoAdsButton));
        game.Hit(0, "FinishPlatform");
        // With ads paid for, the next level loads at once and the interstitial counter key is
        // never written.
        game.Click("NextLevel");
        Assert.Equal("2", Main.UILevel.text);
        Assert.False(Shows(Main.UINoAdsButton));
        Assert.False(PlayerPrefs.HasKey("icd"));
    }
}
