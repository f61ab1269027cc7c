using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

/// <summary>
/// The level selector: pages of 12 level tiles with the page's 3 bonus tiles (a bonus level after
/// every fourth level), and the meta view of the coins. It opens the pay gate, and the error popup
/// when the pay gate fails. A return from a level shows it once that scene has loaded.
/// </summary>
public class SwfLevelSelector
{
    public const int LEVELS_PER_PAGE = 12;
    public const int BONUS_PER_PAGE = 3;

    private Stage mStage = null;

    private bool IsVisible = false;

    private MovieClip ClipLevelSelector = null;
    private MovieClip ClipTiles = null;
    private MovieClip ClipMeta = null;

    private PayGatePopup mPayGatePopup = null;
    private ErrorPopup mErrorPopup = null;

    private int mPage = 0;
    // Returns from a level since the pay gate was last shown.
    private int mPayGateCount = 0;

    public bool IsStarted = false;

    public bool JumpToTiles = true;
    public bool JumpToMeta = false;
    public bool IsShowPayGate = false;
    public bool IsIncreasePaygateCount = false;

    public void SetStage(Stage stage)
    {
        mStage = stage;
        SwfCameraManager.Instance.OnLoadingComplete += OnLoadingComplete;
    }

    public void Start()
    {
        ClipLevelSelector = new MovieClip(MovieClipUtils.GetResolutionPath("NG_UI_LevelSelector.swf", "LevelSelector"));
        ClipLevelSelector.stopAll();
        ClipTiles = ClipLevelSelector.getChildByName("Tiles") as MovieClip;
        ClipMeta = ClipLevelSelector.getChildByName("Meta") as MovieClip;

        for (int i = 1; i <= LEVELS_PER_PAGE; i++)
        {
            RegisterButton(ClipTiles.getChildByName("Level" + i) as MovieClip);
        }
        for (int i = 1; i <= BONUS_PER_PAGE; i++)
        {
            RegisterButton(ClipTiles.getChildByName("Bonus" + i) as MovieClip);
        }
        RegisterButton(ClipTiles.getChildByName("PrevPage") as MovieClip);
        RegisterButton(ClipTiles.getChildByName("NextPage") as MovieClip);
        RegisterButton(ClipTiles.getChildByName("MetaBtn") as MovieClip);
        RegisterButton(ClipMeta.getChildByName("Back") as MovieClip);

        IsStarted = true;
    }

    private void RegisterButton(MovieClip aButton)
    {
        aButton.mouseChildrenEnabled = false;
        aButton.addEventListener(MouseEvent.CLICK, OnButtonClicked);
    }

    /// <summary>
    /// Input is ignored while a scene loads and while a popup is open over the selector.
    /// </summary>
    private void OnButtonClicked(CEvent evt)
    {
        if (LoadingProgressScript.IsLoading || WindowOpened)
        {
            return;
        }
        MovieClip lClip = evt.target as MovieClip;
        SwfCameraManager.Instance.PlaySound("ClickFront");
        switch (lClip.name)
        {
            case "PrevPage":
                ForcePage(mPage - 1);
                break;
            case "NextPage":
                ForcePage(mPage + 1);
                break;
            case "MetaBtn":
                ShowView(true);
                break;
            case "Back":
                ShowView(false);
                break;
            default:
                OnTileClicked(lClip);
                break;
        }
    }

    /// <summary>
    /// An open level below the pay-gate frontier starts as SwfCameraManager.LoadIntroLevel starts
    /// the first one; a level at or past the frontier opens the pay gate.
    /// </summary>
    private void OnTileClicked(MovieClip aTile)
    {
        bool lIsBonus = IsBonusTile(aTile);
        int lLevel = GetTileLevel(aTile);
        if (IsPayGated(lLevel, lIsBonus))
        {
            OpenPayGate();
            return;
        }
        if (!IsLevelOpen(lLevel, lIsBonus))
        {
            return;
        }

        Game.currentLevel = lLevel;
        Game.currentLevelType = lIsBonus ? Game.LevelType.Bonus : Game.LevelType.Standard;
        LevelStarter.LaunchSource = "LevelSelector";

        MovieClipUtils.FreeTexture("NG_UI_LevelSelector.swf", true);
        LoadingProgressScript.ActiveLoader = Application.LoadLevelAsync("LevelsForest");
    }

    private static bool IsBonusTile(MovieClip aTile)
    {
        return aTile.name.StartsWith("Bonus");
    }

    /// <summary>
    /// The Game.currentLevel of a tile "LevelN" or "BonusN" of the current page.
    /// </summary>
    private int GetTileLevel(MovieClip aTile)
    {
        int lIndex = int.Parse(aTile.name.Substring(5));
        return mPage * (IsBonusTile(aTile) ? BONUS_PER_PAGE : LEVELS_PER_PAGE) + lIndex;
    }

    /// <summary>
    /// Status 1 (unlocked) or 2 (completed) under the level's key, currentLevel - 1 with a "B" for a
    /// bonus level; the first level is always open.
    /// </summary>
    private static int GetLevelStatus(int aLevel, bool aIsBonus)
    {
        int lStatus = PlayerPrefs.GetInt("Level" + (aLevel - 1) + (aIsBonus ? "B" : "") + "_Status", 0);
        return aLevel == 1 && !aIsBonus ? Mathf.Max(1, lStatus) : lStatus;
    }

    private static bool IsLevelOpen(int aLevel, bool aIsBonus)
    {
        return GetLevelStatus(aLevel, aIsBonus) > 0;
    }

    /// <summary>
    /// Bonus level n sits after standard level 4n, and is held back with it.
    /// </summary>
    private static bool IsPayGated(int aLevel, bool aIsBonus)
    {
        return (aIsBonus ? aLevel * 4 : aLevel) >= Game.currentUnlockLevel;
    }

    public void ForcePage(int aPage)
    {
        mPage = Mathf.Clamp(aPage, 0, SwfCameraManager.MAX_PAGES - 1);
        if (IsVisible)
        {
            RefreshTiles();
        }
    }

    public bool IsExtensionChapter
    {
        get { return mPage == SwfCameraManager.MAX_PAGES - 1; }
    }

    public bool WindowOpened
    {
        get { return mPayGatePopup != null || mErrorPopup != null; }
    }

    private void ShowView(bool aIsMeta)
    {
        ClipTiles.visible = !aIsMeta;
        ClipMeta.visible = aIsMeta;
        if (aIsMeta)
        {
            ClipMeta.getChildByName<TextField>("CoinsTxt").text = PlayerPrefs.GetInt("CoinRemaining", 0).ToString();
            ClipMeta.getChildByName<TextField>("CostTxt").text = MetaBalance.GetLowestCost().ToString();
        }
        else
        {
            RefreshTiles();
        }
    }

    /// <summary>
    /// Each tile shows its level number and whether it is locked, open, completed or held back by
    /// the pay gate.
    /// </summary>
    private void RefreshTiles()
    {
        for (int i = 0; i < ClipTiles.numChildren; i++)
        {
            MovieClip lTile = ClipTiles.getChildAt(i) as MovieClip;
            if (lTile == null || (!lTile.name.StartsWith("Level") && !IsBonusTile(lTile)))
            {
                continue;
            }
            bool lIsBonus = IsBonusTile(lTile);
            int lLevel = GetTileLevel(lTile);
            int lStatus = GetLevelStatus(lLevel, lIsBonus);
            lTile.gotoAndStop(IsPayGated(lLevel, lIsBonus) ? "PayGate" : lStatus == 2 ? "Done" : lStatus == 1 ? "Open" : "Locked");
            lTile.getChildByName<TextField>("Number").text = (lIsBonus ? "B" : "") + lLevel;
        }
        ClipTiles.getChildByName<TextField>("PageTxt").text = (mPage + 1) + "/" + SwfCameraManager.MAX_PAGES;
    }

    /// <summary>
    /// Returns true only when nothing changed. Showing builds the clips on first use, recovers the
    /// texture and opens on the meta view or the tiles as JumpToMeta says.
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
            MovieClipUtils.Detatch(ClipLevelSelector);
            IsVisible = false;
        }
        else
        {
            if (!IsStarted)
            {
                Start();
            }
            MovieClipUtils.RecoverTexture("NG_UI_LevelSelector.swf", true);
            mStage.addChild(ClipLevelSelector);
            IsVisible = true;
            ShowView(JumpToMeta);
        }
        return false;
    }

    /// <summary>
    /// A return from a level (IsIncreasePaygateCount) shows the selector and counts toward the pay
    /// gate, which opens when asked for or, while the game is not bought, every PayGateDisplayCounter
    /// returns.
    /// </summary>
    private void OnLoadingComplete()
    {
        if (!IsIncreasePaygateCount)
        {
            return;
        }
        IsIncreasePaygateCount = false;
        SwfCameraManager.InGame.UpdateVisibility(false);
        SwfCameraManager.LevelCompleted.UpdateVisibility(false);
        UpdateVisibility(true);

        mPayGateCount++;
        if (IsShowPayGate || (mPayGateCount >= PlayerPrefs.GetInt(PayGatePopup.KEY_PAYGATE_COUNT, PayGatePopup.DEFAULT_PAYGATE_COUNT) && !IAPManager.Instance().IsGameBuy))
        {
            OpenPayGate();
        }
    }

    private void OpenPayGate()
    {
        IsShowPayGate = false;
        mPayGateCount = 0;
        IpopManager.Intance.RecordEvent(PayGatePopup.AB_EVENT_TRIGGER);

        mPayGatePopup = new PayGatePopup();
        mPayGatePopup.Init();
        mPayGatePopup.UpdatePage(mPage);
        mPayGatePopup.SetCallback(OnPayGateClosed);
        MovieClipUtils.SetPosition(mPayGatePopup, SpriteAlignment.Center);
        mStage.addChild(mPayGatePopup);
    }

    /// <summary>
    /// A watched video unlocks PayGateInterval more levels; a bought game has no frontier left; a
    /// failure shows its message in the error popup.
    /// </summary>
    private void OnPayGateClosed(string aPopupResult, string aErrorMessage)
    {
        MovieClipUtils.Kill(mPayGatePopup);
        mPayGatePopup = null;

        switch (aPopupResult)
        {
            case PayGatePopup.RESULT_VIDEO_SUCCESS:
                PlayerPrefs.SetInt(PayGatePopup.KEY_CURRENTLY_UNLOCKED, Game.currentUnlockLevel + PlayerPrefs.GetInt(PayGatePopup.KEY_INTERVAL, PayGatePopup.DEFAULT_INTERVAL));
                PlayerPrefs.Save();
                break;

            case PayGatePopup.RESULT_BUY_FAIL:
            case PayGatePopup.RESULT_VIDEO_ERROR:
            case PayGatePopup.RESULT_VIDEO_UNAVAILABLE:
                OpenErrorPopup(aErrorMessage);
                break;
        }
        if (IsVisible)
        {
            RefreshTiles();
        }
    }

    private void OpenErrorPopup(string aMessage)
    {
        mErrorPopup = new ErrorPopup();
        mErrorPopup.Type = ErrorPopup.TYPE_ERROR;
        mErrorPopup.Init();
        mErrorPopup.UpdateMessage(aMessage);
        mErrorPopup.SetCallback(OnErrorPopupClosed);
        MovieClipUtils.SetPosition(mErrorPopup, SpriteAlignment.Center);
        mStage.addChild(mErrorPopup);
    }

    private void OnErrorPopupClosed(string aResult)
    {
        MovieClipUtils.Kill(mErrorPopup);
        mErrorPopup = null;
    }

    public void TryPromptRating()
    {
        SwfCameraManager.Instance.AskForReview();
    }

    public void Update()
    {
        if (!IsVisible)
        {
            return;
        }
        MovieClipUtils.SetPosition(ClipLevelSelector, SpriteAlignment.Center);
    }

    /// <summary>
    /// The open popups stay on top of the stage.
    /// </summary>
    public void LateUpdate()
    {
        if (mPayGatePopup != null && mPayGatePopup.parent == mStage)
        {
            mStage.setChildIndex(mPayGatePopup, mStage.numChildren - 1);
        }
        if (mErrorPopup != null && mErrorPopup.parent == mStage)
        {
            mStage.setChildIndex(mErrorPopup, mStage.numChildren - 1);
        }
    }
}
