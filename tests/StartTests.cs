/*
 * Checks the start-up paths (Boot for a first run, BootLater for a later one), the intro, splash,
 * outro and credits, the loading indicator, the music and sound toggles, and pausing. Frame counts
 * act as timing bounds, and the results are read from the Printed and Count log lines, the Stage
 * tree, the TextureManager material keys and PlayerPrefs. Several tests free a clip and then check
 * that no material key with its swf path prefix is left.
 */
using System.Linq;
using pumpkin.swf;
using UnityEngine;
using Xunit;

/// <summary>The boot, the intro and outro, loading, music and pause.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void FirstRunPlaysTheIntroWhoseSkipLoadsLevelOneAsTheTutorial()
    {
        Boot();
        // The intro audio has started by frame 10, but SkipBtn only shows up by frame 25.
        Frames(10);
        Assert.True(Printed("[sound] Intro_Audio"));
        Assert.Null(Stage.Find("SkipBtn"));
        Frames(15);
        Click("SkipBtn");
        Frames(5);
        Assert.Equal("LevelsForest", Application.loadedLevelName);
        // A skip loads level 1 as an Intro-type level. After 95 more frames only one LevelsForest
        // load is logged, so the intro ending after a skip does not load the level a second time.
        Assert.Equal(1, Game.currentLevel);
        Assert.Equal(Game.LevelType.Intro, Game.currentLevelType);
        Assert.True(Printed("[analytics] screen Intro_Skip"));
        Frames(95);
        Assert.Equal(1, Count("[scene] LevelsForest"));
    }

    [Fact]
    public void IntroEndWithoutASkipLoadsLevelOne()
    {
        Boot();
        // Without a skip, the intro has loaded level 1 by frame 95.
        Frames(95);
        Assert.Equal("LevelsForest", Application.loadedLevelName);
        Assert.Equal(Game.LevelType.Intro, Game.currentLevelType);
    }

    [Fact]
    public void LaterRunShowsTheMainScreenAndSplashWithTheSavedFlagsAndCrossPromoAfterTheSplash()
    {
        // A saved MusicEnabled of 1 leaves Game.MusicEnabled false and the camera audio muted, so
        // the saved 1 stands for music off.
        PlayerPrefs.SetInt("MusicEnabled", 1);
        BootLater();
        Assert.NotNull(Stage.Find("MainScreen"));
        Assert.Null(Stage.Find("LevelSelector"));
        Assert.True(Game.AudioEnabled);
        Assert.False(Game.MusicEnabled);
        Assert.True(SwfCameraManager.Instance.audio.mute);
        // The log shows the cross-promo camera was switched off, and with no splash on a later run
        // it is already back on.
        Assert.Contains("[camera] CrossPromoCamera off", Engine.Log);
        Assert.True(SwfCameraManager.Instance.CrossPromoCam.enabled);
        Assert.Null(Stage.Find("SplashAllalor"));
    }

    [Fact]
    public void SplashKeepsTheCrossPromoCameraOffForOneAndAHalfSeconds()
    {
        PlayerPrefs.SetInt("PlayedOnce", 1);
        Boot();
        // Forty frames in, the splash is still showing and the cross-promo camera stays off.
        Frames(40);
        Assert.NotNull(Stage.Find("SplashAllalor"));
        Assert.False(SwfCameraManager.Instance.CrossPromoCam.enabled);
    }

    [Fact]
    public void LevelSixtyPlaysTheOutroThenTheCreditsWhoseCloseTearsTheOutroDown()
    {
        StartLevel(60);
        CompleteLevel();
        Assert.NotNull(Stage.Find("Outro"));
        Frames(115);
        Assert.True(Printed("[sound] Outro_Audio"));
        Assert.True(SwfCameraManager.MainScreen.IsInCredits);
        Assert.False(SwfCameraManager.LevelCompleted.IsActive);
        // The outro sits directly below the credits clip in the stage order.
        Assert.Equal(Stage.getChildIndex(SwfCameraManager.MainScreen.ClipCredits) - 1, Stage.getChildIndex(Stage.Find("Outro")));
        // Closing the credits removes the outro within one frame, frees its textures and saves
        // playedLast as 1.
        Click("Credits/Roll");
        Frames(1);
        Assert.Null(Stage.Find("Outro"));
        Assert.DoesNotContain(TextureManager.instance.materials.Keys, k => k.StartsWith("swf/Yuki_UI_Outro.swf/"));
        Assert.Equal(1, PlayerPrefs.GetInt("playedLast"));
    }

    [Fact]
    public void IntroReplayLoadsLevelOneAsStandardAndTheLevelTearsTheIntroDown()
    {
        BootLater();
        // A replay from the main screen loads level 1 as Standard rather than Intro and logs the
        // replay skip screen.
        Click("MainScreen/Intro");
        Frames(25);
        Click("SkipBtn");
        Frames(5);
        Assert.Equal(Game.LevelType.Standard, Game.currentLevelType);
        Assert.True(Printed("[analytics] screen Intro_Replay_Skip"));
        Assert.Null(Stage.Find("Intro"));
        Assert.Null(Stage.Find("SkipBtn"));
        Assert.DoesNotContain(TextureManager.instance.materials.Keys, k => k.StartsWith("swf/Yuki_UI_Intro.swf/"));
    }

    [Fact]
    public void ANarrowScreenPlaysTheLowResolutionIntroAndFreesItsTextures()
    {
        // A width of 1024 selects the ".low" intro, whose textures are gone six frames after the
        // skip.
        Screen.width = 1024;
        Boot();
        Frames(25);
        Assert.Contains(TextureManager.instance.materials.Keys, k => k.StartsWith("swf/Yuki_UI_Intro.swf.low/"));
        Click("SkipBtn");
        Frames(6);
        Assert.DoesNotContain(TextureManager.instance.materials.Keys, k => k.StartsWith("swf/Yuki_UI_Intro.swf.low/"));
    }

    [Fact]
    public void CreditsRollToTheirEndAndCloseAndAClickClosesThemEarlier()
    {
        BootLater();
        Click("MainScreen/Credits");
        // The credits are still rolling at frame 1000 and have closed by frame 1800 on their own;
        // no outro was involved, so KillOutro stays false.
        Frames(1000);
        Assert.True(SwfCameraManager.MainScreen.IsInCredits);
        Frames(800);
        Assert.False(SwfCameraManager.MainScreen.IsInCredits);
        Assert.False(SwfCameraManager.Instance.KillOutro);
        Click("MainScreen/Credits");
        Click("Credits");
        Assert.Null(Stage.Find("Credits"));
    }

    [Fact]
    public void LoadingShowsTheIndicatorAndIgnoresInputUntilTheSceneIsThere()
    {
        BootLater();
        Click("MainScreen/Play");
        Click("LevelSelector/Tiles/Level1");
        Frames(1);
        Assert.True(LoadingProgressScript.IsLoading);
        Assert.NotNull(Stage.Find("Loading"));
        Assert.False(SwfCameraManager.Instance.CrossPromoCam.enabled);
        // A second click during loading is ignored, so LevelsForest is loaded only once.
        Click("LevelSelector/Tiles/Level1");
        Frames(4);
        Assert.Equal(1, Count("[scene] LevelsForest"));
        Assert.False(LoadingProgressScript.IsLoading);
        Assert.Null(Stage.Find("Loading"));
    }

    [Fact]
    public void LevelCompletedButtonsAreIgnoredWhileLoading()
    {
        StartLevel(60);
        CompleteLevel();
        // One frame after completing level 60 the game is loading, and a Next click logs no button
        // event.
        Frames(1);
        Click("LevelCompleted/Buttons/Next");
        Assert.False(Printed("[flurry] LevelComplete_ButtonClick"));
    }

    [Fact]
    public void TogglesSaveMuteAndSilenceAndMusicComesBackFromTheStart()
    {
        BootLater();
        // Muting music saves MusicEnabled as 1. Turning it back on unmutes the audio with its time
        // at 0, so the music restarts from the beginning. Three clicks log only two click sounds,
        // and the music start is logged twice.
        Click("MainScreen/Music");
        Assert.True(SwfCameraManager.Instance.audio.mute);
        Assert.Equal(1, PlayerPrefs.GetInt("MusicEnabled"));
        Click("MainScreen/Sound");
        Assert.Equal(1, PlayerPrefs.GetInt("AudioEnabled"));
        Click("MainScreen/Music");
        Assert.False(SwfCameraManager.Instance.audio.mute);
        Assert.Equal(0f, SwfCameraManager.Instance.audio.time);
        Assert.Equal(2, Count("[sound] ClickFront"));
        Assert.Equal(2, Count("[sound] Music"));
    }

    [Fact]
    public void MusicFadesOutInALevelAndBackInTheSelector()
    {
        StartLevel(2);
        Frames(60);
        // In a level the volume falls below 0.48 (0.8 × 0.6) within 60 frames. Back in the
        // selector it rises above 0.56 (0.8 × 0.7) within 150 frames.
        Assert.True(SwfCameraManager.Instance.audio.volume < 0.8f * 0.6f);
        CompleteLevel();
        Click("LevelCompleted/Buttons/Levels");
        Frames(150);
        Assert.True(SwfCameraManager.Instance.audio.volume > 0.8f * 0.7f);
    }

    [Fact]
    public void AppPauseAndSnapViewPauseTheLevelAndResumeResumesIt()
    {
        StartLevel(2);
        // Sent as a message to the camera object, just as the engine would deliver it: the level
        // pauses, timeScale drops to 0 and the pause menu shows.
        GameObject.Find("SwfCamera").SendMessage("OnApplicationPause", true);
        Assert.True(Game.gameIsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Stage.Find("InGame/PauseMenu").visible);
        Click("InGame/PauseMenu/Resume");
        Assert.False(Game.gameIsPaused);
        Assert.Equal(1f, Time.timeScale);
        // Snap view pauses the level and adds the "icone" clip; leaving snap view removes that
        // clip.
        SwfCameraManager.Instance.OnWindowsSnapView(true);
        Assert.True(Game.gameIsPaused);
        Assert.NotNull(Stage.Find("icone"));
        SwfCameraManager.Instance.OnWindowsSnapView(false);
        Assert.Null(Stage.Find("icone"));
    }

    [Fact]
    public void LevelStartHidesTheLevelCompletedScreenAndTheLoadingIndicator()
    {
        StartLevel(2);
        CompleteLevel();
        // The loading screen is opened directly while the level completed screen is still up. Once
        // the second LevelsForest load is logged, the level completed screen and the indicator are
        // both gone and InGame is active.
        InGameMenus.OpenLoadingScreen("Level0_3");
        Frames(1);
        Assert.NotNull(Stage.Find("Loading"));
        Frames(4);
        Assert.Equal(2, Count("[scene] LevelsForest"));
        Assert.False(SwfCameraManager.LevelCompleted.IsActive);
        Assert.Null(Stage.Find("Loading"));
        Assert.True(SwfCameraManager.InGame.IsActive);
    }
}
