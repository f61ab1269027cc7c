/*
 * Each test starts a level through the shared boot helpers, drives it by stepping frames, clicking
 * stage paths and opening the completion menu, then checks the saved PlayerPrefs, the engine log
 * lines and the display tree. A level's prefs keys use the number one below Game.currentLevel:
 * level 2 writes "Level1_" keys, the intro level 1 writes "Level0_", and bonus level 3 writes
 * "Level2B_".
 */
using pumpkin.display;
using UnityEngine;
using Xunit;

/// <summary>A level: its start, death and retries, completion, its buttons, the effects and the lucky cat.</summary>
public class LevelTests : GameTest
{
    [Fact]
    public void DeathRestartsTheLevelAfterOneSecondAndRetryAndGameOverRestartItCountingTries()
    {
        // Level 2 has two enemies, and the first start already counts one try in Level1_TT.
        StartLevel(2);
        Assert.True(Game.gameIsPlayable);
        Assert.Equal(2, HUD.nbEnemies);
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_TT"));
        Controller._Instance.Die();
        // After the death, 25 frames fall short of the restart and 35 frames pass it; the try
        // count only rises once the level has restarted.
        Frames(25);
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_TT"));
        Frames(10);
        Assert.Equal(2, PlayerPrefs.GetInt("Level1_TT"));
        Assert.True(Game.isAlive);
        Assert.Equal(-1, Controller._Instance.DeathTime);
        // The retry flag and the game-over menu each restart the level and each count a try,
        // taking Level1_TT from 2 to 4 and bringing both enemies back.
        LevelStarter.RetryLevel = true;
        Frames(1);
        InGameMenus.OpenGameOverMenu();
        Frames(1);
        Assert.Equal(4, PlayerPrefs.GetInt("Level1_TT"));
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Enemy").Length);
        Assert.True(Printed("[analytics] screen Level_1_Reset"));
    }

    [Fact]
    public void TheTutorialResetsItsStarsAtEachStart()
    {
        // The tutorial's star and orphan keys are preset to 1 so the test can show that starting
        // the tutorial clears them.
        PlayerPrefs.SetInt("Level0_S1", 1);
        PlayerPrefs.SetInt("Level0__Orphan1", 1);
        StartLevel(1, Game.LevelType.Intro);
        Assert.Equal(0, PlayerPrefs.GetInt("Level0_S1"));
        Assert.Equal(0, PlayerPrefs.GetInt("Level0__Orphan1"));
        Assert.True(Printed("[analytics] screen Level_Tutorial_Start"));
    }

    [Fact]
    public void CompletingALevelSavesStarsOrphansCoinsAndUnlocksAndFliesTheCoinsIntoTheCounter()
    {
        // With all three orphans picked, every star is earned. The level is saved as cleared (2),
        // the next level as unlocked (1), three people saved and three coins, matching Result=111
        // in the analytics line.
        StartLevel(2);
        CompleteLevel(orphans: true);
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_S1"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_S2"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_S3"));
        Assert.Equal(2, PlayerPrefs.GetInt("Level1_Status"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level2_Status"));
        Assert.Equal(3, PlayerPrefs.GetInt("PeopleSaved"));
        Assert.Equal(3, PlayerPrefs.GetInt("CoinRemaining"));
        Assert.True(Printed("[flurry] Gameplay_LevelWin LevelKey=Level1_, Result=111"));
        // The coins fly into the counter over the following frames, and each coin plays the
        // currency sound once.
        Frames(90);
        Assert.Equal("3", Text("CoinsCounter/CoinsTxt"));
        Assert.Equal(3, Count("[sound] Complete_CurrencyAdded"));
    }

    [Fact]
    public void StarsOnlyGoUpAndPayOutOnce()
    {
        // The second run has too many moves for gold and picks no orphans, yet the stars from the
        // first run stay set and no coins or people are paid again.
        StartLevel(2);
        CompleteLevel(orphans: true);
        Click("LevelCompleted/Buttons/Retry");
        Frames(2);
        Assert.False(SwfCameraManager.LevelCompleted.IsActive);
        // Retry from the completion menu counts as a new try.
        Assert.Equal(2, PlayerPrefs.GetInt("Level1_TT"));
        SwfCameraManager.InGame.Moves = SwfInGame.MOVES_GOLD + 1;
        CompleteLevel(orphans: false);
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_S1"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level1_S2"));
        Assert.Equal(3, PlayerPrefs.GetInt("CoinRemaining"));
        Assert.Equal(3, PlayerPrefs.GetInt("PeopleSaved"));
    }

    [Fact]
    public void RetryOnLevelOneRestartsIt()
    {
        StartLevel(1);
        CompleteLevel();
        Click("LevelCompleted/Buttons/Retry");
        Frames(2);
        Assert.False(SwfCameraManager.LevelCompleted.IsActive);
        Assert.False(Game.gameIsPaused);
    }

    [Fact]
    public void EachEighteenthCoinIsAMilestoneReportedOnce()
    {
        // The running total starts at 16 and the tracker at 1; completing level 2 without orphans
        // adds two coins, reaching 18. That is reported as a milestone, and the tracker moves to
        // 2.
        PlayerPrefs.SetInt("CoinTracker", 1);
        PlayerPrefs.SetInt("CoinTotal", 16);
        StartLevel(2);
        CompleteLevel();
        Assert.True(Printed("[analytics] event Gameplay_StarCollected 18"));
        Assert.Equal(2, PlayerPrefs.GetInt("CoinTracker"));
        Assert.Equal(18, PlayerPrefs.GetInt("CoinTotal"));
    }

    [Fact]
    public void ReachingAFourthLevelUnlocksItsBonusAndNoStatusIsLowered()
    {
        // Level8_Status is preset to 2, so completing level 8 would show it if unlocking the next
        // level wrote 1 over a cleared status.
        PlayerPrefs.SetInt("Level8_Status", 2);
        StartLevel(8);
        CompleteLevel();
        Assert.Equal(2, PlayerPrefs.GetInt("Level7_Status"));
        Assert.Equal(2, PlayerPrefs.GetInt("Level8_Status"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level1B_Status"));
    }

    [Fact]
    public void ABonusGoldPaysSixCoinsThatAllFlyIn()
    {
        // Setting the enemy count to zero earns the bonus level's gold star, which pays six coins.
        // The Meta button then shows its third frame.
        StartLevel(3, Game.LevelType.Bonus);
        Game.enemy_count = 0;
        CompleteLevel();
        Assert.Equal(1, PlayerPrefs.GetInt("Level2B_S3"));
        Assert.Equal(6, PlayerPrefs.GetInt("CoinRemaining"));
        Frames(90);
        Assert.Equal("6", Text("CoinsCounter/CoinsTxt"));
        Assert.Equal(3, ((MovieClip)Stage.Find("LevelCompleted/Buttons/Meta")).currentFrame);
    }

    [Fact]
    public void TheBonusCountdownEndsTheLevelWithEnemiesLeftAndNoGold()
    {
        StartLevel(3, Game.LevelType.Bonus);
        // The bonus countdown has not ended after 30 × 29 frames but has after 40 more; ending it
        // leaves enemies alive, so no star is saved and no rating is asked.
        Frames(30 * 29);
        Assert.False(SwfCameraManager.LevelCompleted.IsActive);
        Frames(40);
        Assert.True(SwfCameraManager.LevelCompleted.IsActive);
        Assert.Equal(0, PlayerPrefs.GetInt("Level2B_S1"));
        Assert.False(Printed("[review]"));
    }

    [Fact]
    public void TheLevelTimeCountsOnlyWhilePlayingAndDecidesTheTimeStar()
    {
        // The elapsed time must not change over 90 paused frames. After resuming, 30 × 61 frames
        // show "61" on the timer, and the time star is off.
        StartLevel(2);
        float before = SwfCameraManager.InGame.TimeElapsed;
        SwfCameraManager.InGame.PauseGame();
        Frames(90);
        Assert.Equal(before, SwfCameraManager.InGame.TimeElapsed);
        SwfCameraManager.InGame.Resume();
        Frames(30 * 61);
        Assert.Equal(Game.ObjectiveIconStatus.Off, SwfCameraManager.InGame.GetTimeResult());
        Assert.Equal("61", Text("InGame/Top/TimeTxt"));
    }

    [Fact]
    public void NextShowsTheInterstitialThenStartsTheNextLevel()
    {
        // The interstitial is logged as soon as Next is clicked, before any frame runs. The forest
        // scene is then logged twice, once for the start and once for level 3.
        StartLevel(2);
        CompleteLevel();
        Click("LevelCompleted/Buttons/Next");
        Assert.True(Printed("[ads] interstitial shown and closed"));
        Frames(5);
        Assert.Equal(3, Game.currentLevel);
        Assert.Equal(2, Count("[scene] LevelsForest"));
        Assert.False(SwfCameraManager.LevelCompleted.IsActive);
    }

    [Fact]
    public void ABoughtGameSkipsTheInterstitial()
    {
        // A purchased unlock item means no ad line is logged at all, while Next still moves on to
        // level 3.
        IAP.AddPurchasedItemForTest("unlock_game_t5");
        StartLevel(2);
        CompleteLevel();
        Click("LevelCompleted/Buttons/Next");
        Assert.False(Printed("[ads]"));
        Frames(5);
        Assert.Equal(3, Game.currentLevel);
    }

    [Theory]
    [InlineData("Levels", false)]
    [InlineData("Meta", true)]
    public void LevelsAndMetaReturnToTheSelectorOnTheTilesOrTheMetaView(string button, bool meta)
    {
        // Levels shows the tile view and Meta shows the meta view; in both cases the in-game
        // screen is left inactive.
        StartLevel(2);
        CompleteLevel();
        Click("LevelCompleted/Buttons/" + button);
        Frames(5);
        Assert.Equal("LevelSelector", Application.loadedLevelName);
        Assert.Equal(meta, Stage.Find("LevelSelector/Meta").visible);
        Assert.Equal(!meta, Stage.Find("LevelSelector/Tiles").visible);
        Assert.False(SwfCameraManager.InGame.IsActive);
    }

    [Theory]
    [InlineData(1, Game.LevelType.Intro, "LevelsForest", 2)]
    [InlineData(3, Game.LevelType.Bonus, "LevelsForest", 13)]
    [InlineData(15, Game.LevelType.Bonus, "LevelSelector", 61)]
    [InlineData(8, Game.LevelType.Standard, "LevelSelector", 9)]
    [InlineData(72, Game.LevelType.Standard, "LevelSelector", 73)]
    public void NextGoesWhereTheLevelLeads(int level, Game.LevelType type, string scene, int next)
    {
        // Raising the unlocked count to 100 keeps the pay gate out of every row. The rows then
        // show where Next leads: the intro and bonus level 3 stay in the forest scene, the other
        // rows go to the selector, and the level type always returns to Standard.
        PlayerPrefs.SetInt(PayGatePopup.KEY_CURRENTLY_UNLOCKED, 100);
        StartLevel(level, type);
        CompleteLevel();
        Click("LevelCompleted/Buttons/Next");
        Frames(5);
        Assert.Equal(scene, Application.loadedLevelName);
        Assert.Equal(next, Game.currentLevel);
        Assert.Equal(Game.LevelType.Standard, Game.currentLevelType);
        Assert.Null(Stage.Find("PayGatePopup"));
    }

    [Fact]
    public void NextAtThePayGateFrontierOpensThePayGateInTheSelector()
    {
        // Without raising the unlocked count, Next after level 11 reaches the pay gate, which
        // opens in the selector.
        StartLevel(11);
        CompleteLevel();
        Click("LevelCompleted/Buttons/Next");
        Frames(5);
        Assert.Equal("LevelSelector", Application.loadedLevelName);
        Assert.NotNull(Stage.Find("PayGatePopup"));
    }

    [Fact]
    public void BonusGoldAsksForARatingInTheSystemLanguage()
    {
        StartLevel(3, Game.LevelType.Bonus);
        Game.enemy_count = 0;
        // The system language is switched to French before completion, so the rating prompt after
        // bonus gold is logged in French.
        Application.systemLanguage = SystemLanguage.French;
        CompleteLevel();
        Assert.True(Printed("[review] Notez cette app: "));
    }

    [Fact]
    public void LandingEffectsAppearBesideTheNinjaAndGoWhenTheirAnimationEnds()
    {
        StartLevel(2);
        // Effect positions are measured from the ninja's Yuki child: left −0.3 and right +0.43 on
        // x, top +0.25 and bottom −1 on y. After 20 frames the list is empty and the clones are
        // destroyed.
        PlayerSPFXManager fx = GameObject.Find("Ninja").GetComponent<PlayerSPFXManager>();
        Vector3 pivot = GameObject.Find("Ninja").transform.FindChild("Yuki").position;
        fx.Land("Left");
        fx.Land("Right");
        fx.Land("Top");
        fx.Land("Bottom");
        Assert.Equal(4, fx.spfx_list.Count);
        Assert.Equal(pivot.x - 0.3f, fx.spfx_list[0].transform.position.x, 3);
        Assert.Equal(pivot.x + 0.43f, fx.spfx_list[1].transform.position.x, 3);
        Assert.Equal(pivot.y + 0.25f, fx.spfx_list[2].transform.position.y, 3);
        Assert.Equal(pivot.y - 1f, fx.spfx_list[3].transform.position.y, 3);
        Frames(20);
        Assert.Empty(fx.spfx_list);
        Assert.Null(GameObject.Find("FX_LandLeft(Clone)"));
    }

    [Fact]
    public void EffectsFollowTheirConditionsAndGoWithTheNinja()
    {
        StartLevel(2);
        GameObject ninja = GameObject.Find("Ninja");
        PlayerSPFXManager fx = ninja.GetComponent<PlayerSPFXManager>();
        // Neither the static smoke nor a first-stage jump adds to the list. A second-stage jump
        // adds one effect scaled to 0.8 / 3.
        fx.StaticLightSmoke(Vector3.zero);
        fx.JumpStart(1);
        Assert.Empty(fx.spfx_list);
        fx.JumpStart(2);
        Assert.Equal(0.8f / 3f, fx.spfx_list[0].transform.localScale.x, 4);
        // With one enemy set, a slash from the origin toward (3, 1, 0) puts its effect at (2.7,
        // 1.9, 0).
        ninja.GetComponent<Controller>().nb_Enemy = 1;
        fx.Slash(Vector3.zero, new Vector3(3f, 1f, 0f));
        Assert.Equal(new Vector3(2.7f, 1.9f, 0f).ToString(), fx.spfx_list[1].transform.position.ToString());
        // With the ninja turned to 270°, an alert at x = 3 is placed at x = 2.5.
        ninja.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
        fx.EnemyAlert(new Vector3(3f, 1f, 0f));
        Assert.Equal(2.5f, fx.spfx_list[2].transform.position.x, 3);
        fx.SmokeBomb();
        Assert.NotNull(Stage.Find("Smoke"));
        Frames(16);
        Assert.Null(Stage.Find("Smoke"));
        // Destroying the ninja must also remove its smoke trail clone within one frame.
        Object.DestroyImmediate(ninja);
        Frames(1);
        Assert.Null(GameObject.Find("SmokeTrailP(Clone)"));
    }

    [Fact]
    public void TheLuckyCatMovesAwayAndIsDestroyedAtItsDestination()
    {
        StartLevel(2);
        GameObject cat = GameObject.Find("LuckyCat");
        // Ten frames after the move message, the cat is past x = 5. After 300 more it is
        // destroyed, which Unity's bool conversion reports as false.
        cat.SendMessage("MoveAwayNow");
        Frames(10);
        Assert.True(cat.transform.position.x > 5f);
        Frames(300);
        Assert.False(cat);
    }
}
