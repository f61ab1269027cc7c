using UnityEngine;
using pumpkin.display;
using pumpkin.events;

/// <summary>
/// The main screen: Play (to the level selector), the credits roll, the intro replay and the sound
/// and music toggles, saved as SwfCameraManager reads them (0 on, 1 off).
/// </summary>
public class SwfMainScreen
{
    // The height of the credits roll in stage units: the roll ends once it has scrolled past it.
    private const float CREDITS_HEIGHT = 1000f;

    private Stage mStage = null;

    private bool IsVisible = false;

    private MovieClip ClipMainScreen = null;
    private bool mCreditsAfterOutro = false;

    public bool IsStarted = false;

    public MovieClip ClipCredits { get; private set; }

    public bool IsInCredits
    {
        get { return ClipCredits != null; }
    }

    public void SetStage(Stage stage)
    {
        mStage = stage;
    }

    /// <summary>
    /// The toggles show the saved flags, and music that was turned off stays muted.
    /// </summary>
    public void Start()
    {
        ClipMainScreen = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_MainScreen.swf", "MainScreen"));
        ClipMainScreen.stopAll();
        foreach (string lButton in new string[] { "Play", "Credits", "Intro", "Sound", "Music" })
        {
            MovieClip lClip = ClipMainScreen.getChildByName(lButton) as MovieClip;
            lClip.mouseChildrenEnabled = false;
            lClip.addEventListener(MouseEvent.CLICK, OnButtonClicked);
        }
        UpdateToggles();
        if (!Game.MusicEnabled)
        {
            SwfCameraManager.Instance.SetMusicEnabled(false);
        }
        IsStarted = true;
    }

    private void UpdateToggles()
    {
        (ClipMainScreen.getChildByName("Sound") as MovieClip).gotoAndStop(Game.AudioEnabled ? "On" : "Off");
        (ClipMainScreen.getChildByName("Music") as MovieClip).gotoAndStop(Game.MusicEnabled ? "On" : "Off");
    }

    private void OnButtonClicked(CEvent evt)
    {
        if (LoadingProgressScript.IsLoading || IsInCredits)
        {
            return;
        }
        SwfCameraManager.Instance.PlaySound("ClickFront");
        switch ((evt.target as MovieClip).name)
        {
            case "Play":
                UpdateVisibility(false);
                SwfCameraManager.LevelSelector.UpdateVisibility(true);
                break;

            case "Credits":
                OpenCredits();
                break;

            case "Intro":
                SwfCameraManager.Instance.StartIntro();
                break;

            case "Sound":
                Game.AudioEnabled = !Game.AudioEnabled;
                PlayerPrefs.SetInt("AudioEnabled", Game.AudioEnabled ? 0 : 1);
                PlayerPrefs.Save();
                UpdateToggles();
                break;

            case "Music":
                Game.MusicEnabled = !Game.MusicEnabled;
                PlayerPrefs.SetInt("MusicEnabled", Game.MusicEnabled ? 0 : 1);
                PlayerPrefs.Save();
                SwfCameraManager.Instance.SetMusicEnabled(Game.MusicEnabled);
                UpdateToggles();
                break;
        }
    }

    /// <summary>
    /// The credits roll up from the bottom of the screen; a click or their end closes them. Credits
    /// opened at the end of the outro have the outro torn down when they close.
    /// </summary>
    public void OpenCredits()
    {
        if (IsInCredits)
        {
            return;
        }
        mCreditsAfterOutro = SwfCameraManager.Instance.IsInOutro;
        ClipCredits = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_MainScreen.swf", "Credits"));
        ClipCredits.stopAll();
        ClipCredits.getChildByName("Roll").y = MovieClipUtils.ScreenHeightScaled;
        ClipCredits.addEventListener(MouseEvent.CLICK, OnCreditsClicked);
        mStage.addChild(ClipCredits);
    }

    private void OnCreditsClicked(CEvent evt)
    {
        CloseCredits();
    }

    private void CloseCredits()
    {
        MovieClipUtils.Kill(ClipCredits);
        ClipCredits = null;
        if (mCreditsAfterOutro)
        {
            mCreditsAfterOutro = false;
            SwfCameraManager.Instance.KillOutro = true;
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
            MovieClipUtils.Detatch(ClipMainScreen);
            IsVisible = false;
        }
        else
        {
            if (!IsStarted)
            {
                Start();
            }
            mStage.addChild(ClipMainScreen);
            IsVisible = true;
        }
        return false;
    }

    public void Update()
    {
        if (IsInCredits)
        {
            DisplayObject lRoll = ClipCredits.getChildByName("Roll");
            lRoll.y -= SwfCameraManager.Instance.CreditsScrollSpeed;
            if (lRoll.y < -CREDITS_HEIGHT)
            {
                CloseCredits();
            }
        }
    }

    /// <summary>
    /// The credits stay on top of the stage.
    /// </summary>
    public void LateUpdate()
    {
        if (IsVisible)
        {
            MovieClipUtils.SetPosition(ClipMainScreen, SpriteAlignment.Center);
        }
        if (IsInCredits)
        {
            mStage.setChildIndex(ClipCredits, mStage.numChildren - 1);
        }
    }
}
