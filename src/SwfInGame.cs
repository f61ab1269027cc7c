using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

/// <summary>
/// The in-game HUD: the top bar with its pause button and the level time, the bonus level's
/// countdown and the pause menu. It holds the level's objective state, which the gameplay sets and
/// Game.Reset clears, and from which the level-completed screen reads the results.
/// </summary>
public class SwfInGame
{
    // The gold limits of the move and time objectives, and the length of a bonus level in seconds.
    public const int MOVES_GOLD = 10;
    public const float TIME_GOLD = 60f;
    public const float BONUS_TIME = 30f;

    private Stage mStage = null;

    private bool IsVisible = false;

    private MovieClip ClipInGame = null;
    private MovieClip ClipTop = null;
    private MovieClip ClipBonusTimer = null;
    private MovieClip ClipPauseMenu = null;

    public bool IsStarted = false;

    public bool BronzeOrphanPicked = false;
    public bool SilverOrphanPicked = false;
    public bool GoldOrphanPicked = false;
    public int Moves = 0;
    public float TimeElapsed = 0;
    public float BonusTimeLeft = 0;

    public void SetStage(Stage stage)
    {
        mStage = stage;
    }

    public void Start()
    {
        ClipInGame = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_InGame.swf", "InGame"));
        ClipInGame.stopAll();
        ClipTop = ClipInGame.getChildByName("Top") as MovieClip;
        ClipBonusTimer = ClipInGame.getChildByName("BonusTimer") as MovieClip;
        ClipPauseMenu = ClipInGame.getChildByName("PauseMenu") as MovieClip;
        ClipPauseMenu.visible = false;

        RegisterButton(ClipTop.getChildByName("Pause") as MovieClip);
        RegisterButton(ClipPauseMenu.getChildByName("Resume") as MovieClip);

        IsStarted = true;
    }

    private void RegisterButton(MovieClip aButton)
    {
        aButton.gotoAndStop("Up");
        aButton.mouseChildrenEnabled = false;
        aButton.addEventListener(MouseEvent.CLICK, OnButtonClicked);
    }

    private void OnButtonClicked(CEvent evt)
    {
        if (LoadingProgressScript.IsLoading)
        {
            return;
        }
        SwfCameraManager.Instance.PlaySound("ClickFront");
        if ((evt.target as MovieClip).name == "Resume")
        {
            Resume();
        }
        else if (!Game.gameIsPaused)
        {
            PauseGame();
        }
    }

    /// <summary>
    /// Returns true only when nothing changed, as the other screens do.
    /// </summary>
    public bool UpdateVisibility(bool display)
    {
        if (IsVisible == display)
        {
            return true;
        }
        if (mStage == null)
        {
            return false;
        }

        if (!display)
        {
            MovieClipUtils.Detatch(ClipInGame);
            IsVisible = false;
        }
        else
        {
            if (!IsStarted)
            {
                Start();
            }
            ClipTop.visible = true;
            mStage.addChild(ClipInGame);
            IsVisible = true;
        }
        return false;
    }

    public bool IsActive
    {
        get { return IsVisible; }
    }

    /// <summary>
    /// The level time counts while the level is playable and not paused; a bonus level's countdown
    /// runs down with it and ends the level when it reaches 0.
    /// </summary>
    public void Update()
    {
        if (!IsVisible)
        {
            return;
        }

        if (Game.gameIsPlayable && !Game.gameIsPaused)
        {
            TimeElapsed += Time.deltaTime;
            if (BonusTimeLeft > 0)
            {
                BonusTimeLeft -= Time.deltaTime;
                if (BonusTimeLeft <= 0)
                {
                    BonusTimeLeft = 0;
                    InGameMenus.OpenLevelClearedMenu();
                }
            }
        }

        ClipBonusTimer.visible = Game.currentLevelType == Game.LevelType.Bonus;
        ClipTop.getChildByName<TextField>("TimeTxt").text = ((int)TimeElapsed).ToString();
        ClipBonusTimer.getChildByName<TextField>("TimerTxt").text = ((int)Mathf.Max(0, BonusTimeLeft + 0.99f)).ToString();
    }

    public void PauseGame()
    {
        Game.gameIsPaused = true;
        Time.timeScale = 0;
        if (ClipPauseMenu != null)
        {
            ClipPauseMenu.visible = true;
        }
    }

    public void Resume()
    {
        Game.gameIsPaused = false;
        Time.timeScale = 1;
        if (ClipPauseMenu != null)
        {
            ClipPauseMenu.visible = false;
            ClipTop.visible = true;
        }
    }

    public void HideTop()
    {
        if (ClipTop != null)
        {
            ClipTop.visible = false;
        }
    }

    public void StartTimer()
    {
        BonusTimeLeft = BONUS_TIME;
    }

    /// <summary>
    /// A smoke clip at that point and scale, taken away once it has played.
    /// </summary>
    public void DieSmokeFX(Vector3 aPosition, float aScale)
    {
        MovieClip lSmoke = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_InGame.swf", "Smoke"));
        MovieClipUtils.NoMouse(lSmoke);
        lSmoke.x = aPosition.x;
        lSmoke.y = aPosition.y;
        lSmoke.scaleX = aScale;
        lSmoke.scaleY = aScale;
        lSmoke.addFrameScript(lSmoke.getFrameLabel("end"), OnSmokeEnd);
        lSmoke.gotoAndPlay(1);
        mStage.addChild(lSmoke);
    }

    private void OnSmokeEnd(CEvent evt)
    {
        MovieClipUtils.Kill(evt.target as MovieClip);
    }

    public Game.ObjectiveIconStatus GetPeopleResult()
    {
        return BronzeOrphanPicked && SilverOrphanPicked && GoldOrphanPicked ? Game.ObjectiveIconStatus.Gold : Game.ObjectiveIconStatus.Off;
    }

    public Game.ObjectiveIconStatus GetMoveResult()
    {
        return Moves <= MOVES_GOLD ? Game.ObjectiveIconStatus.Gold : Game.ObjectiveIconStatus.Off;
    }

    public Game.ObjectiveIconStatus GetTimeResult()
    {
        return TimeElapsed <= TIME_GOLD ? Game.ObjectiveIconStatus.Gold : Game.ObjectiveIconStatus.Off;
    }

    /// <summary>
    /// Gold when every enemy of the bonus level was taken.
    /// </summary>
    public Game.ObjectiveIconStatus GetBonusResult()
    {
        return Game.enemy_count <= 0 ? Game.ObjectiveIconStatus.Gold : Game.ObjectiveIconStatus.Off;
    }
}
