using System;
using System.Linq;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the game as the Player does, on fresh in-memory settings, and ends with no
/// script exception.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Engine.Reset(null);
        Engine.SceneBuilder = Scenes.Build;
        LoadingProgressScript.ActiveLoader = null;
        LoadingProgressScript.IsLoading = false;
        LevelStarter.ResetLevel = false;
        LevelStarter.RetryLevel = false;
        Game.currentLevel = -1000;
        Game.currentLevelType = Game.LevelType.Standard;
        Game.gameIsPaused = false;
    }

    public void Dispose()
    {
        Assert.Empty(Engine.Errors);
    }

    protected static Stage Stage => MovieClipOverlayCameraBehaviour.instance.stage;

    protected static void Boot() => Engine.LoadScene(Scenes.BOOT);

    protected static void Frames(int count) => Engine.Frames(count);

    protected static void Click(string path) => Assert.Null(Stage.Click(path));

    protected static string Text(string path) => ((TextField)Stage.Find(path)).text;

    protected static int Count(string line) => Engine.Log.Count(l => l == line);

    protected static bool Printed(string start) => Engine.Log.Any(l => l.StartsWith(start));

    /// <summary>A later run: the intro was played on an earlier one, which saved the free version.</summary>
    protected static void BootLater()
    {
        PlayerPrefs.SetInt("PlayedOnce", 1);
        PlayerPrefs.SetString(IAPManager.KEY_GAME_VERSION, "free");
        Boot();
        Frames(60);
    }

    /// <summary>Starts a level from a later run's boot, as the level selector loads it.</summary>
    protected static void StartLevel(int level, Game.LevelType type = Game.LevelType.Standard)
    {
        BootLater();
        Game.currentLevel = level;
        Game.currentLevelType = type;
        LoadingProgressScript.ActiveLoader = Application.LoadLevelAsync("LevelsForest");
        Frames(5);
    }

    protected static void CompleteLevel(bool orphans = false)
    {
        SwfCameraManager.InGame.BronzeOrphanPicked = orphans;
        SwfCameraManager.InGame.SilverOrphanPicked = orphans;
        SwfCameraManager.InGame.GoldOrphanPicked = orphans;
        InGameMenus.OpenLevelClearedMenu();
    }
}
