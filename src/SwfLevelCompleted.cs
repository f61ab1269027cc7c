/*
 * Runs the level-completed screen. When a level is won, OnLevelSuccess writes the new objective
 * results, coin balance and unlock flags to PlayerPrefs, then Play starts the star animations on
 * two SWF clips. Frame scripts set in RegisterListeners chain the animation: new-star clips pop
 * coins, a coin reaching its "stop" frame raises a move flag, and Update flies flagged coins to
 * the top-right counter, adding one to its text per arrival. The owner must call SetStage before
 * UpdateVisibility(true), which runs Start on the first show, and must forward Update and
 * LateUpdate each frame. A button click either retries in place, or stores the clicked button's
 * name, may wait for an interstitial ad, and lets CompleteNavigation pick the next scene.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.text;
using pumpkin.events;
using System.Collections.Generic;

/// <summary>
/// Plain class, not a component: Update, LateUpdate and OnLevelSuccess run only when an owner calls
/// them.
/// </summary>
public class SwfLevelCompleted  
{
	/// <summary>
	/// Stage the two clips are added to. It stays null until SetStage, and while it is null
	/// UpdateVisibility returns false without showing anything.
	/// </summary>
	private Stage 		mStage=null;
	
	/// <summary>
	/// Whether the clips are on stage. Update and LateUpdate return at once while it is false, and
	/// UpdateVisibility uses it to skip repeated requests for the same state.
	/// </summary>
	private bool		IsVisible=false;

	/// <summary>
	/// Main panel holding the bg, Stars and Buttons children; built in Start.
	/// </summary>
	private MovieClip 	ClipLevelCompleted=null;	
	/// <summary>
	/// Coin balance display pinned to the top right. Its CoinsTxt text is parsed and incremented as
	/// each flying coin lands.
	/// </summary>
	private MovieClip 	ClipCoinsCounter=null;	

	/// <summary>
	/// Button clips. The handlers match clicks to them by reference, and CompleteNavigation matches
	/// them by name.
	/// </summary>
	private MovieClip _Btn_Levels=null;
	private MovieClip _Btn_Retry=null;
	private MovieClip _Btn_Next=null;
	private MovieClip _Btn_Meta=null;


	/// <summary>
	/// Inner "coins" clips of the three new-star coins. Each _CoinNMove flag is raised by
	/// StartCoinMovement when its clip reaches the "stop" frame and lowered when Update lands the
	/// coin.
	/// </summary>
	private MovieClip _Coin1=null;
	private bool _Coin1Move=false;
	private MovieClip _Coin2=null;
	private bool _Coin2Move=false;
	private MovieClip _Coin3=null;
	private bool _Coin3Move=false;	
	/// <summary>
	/// Six coins shown instead of _Coin2 on bonus levels, one per coin of the six-coin bonus
	/// reward. All six share _Coin2Move and Coin2MoveCounter.
	/// </summary>
	private MovieClip _Coin2B1=null;
	private MovieClip _Coin2B2=null;
	private MovieClip _Coin2B3=null;
	private MovieClip _Coin2B4=null;	
	private MovieClip _Coin2B5=null;
	private MovieClip _Coin2B6=null;

	/// <summary>
	/// Name of the clicked button. It is kept while an interstitial ad is pending so
	/// CompleteNavigation can act on it later, and set back to empty once navigation has run.
	/// </summary>
	private string LastButtonClicked=string.Empty;
	
	/// <summary>
	/// Set by Start. UpdateVisibility(true) calls Start only while this is false, so the clips and
	/// frame scripts are built once.
	/// </summary>
	public bool IsStarted=false;

	/// <summary>
	/// Per-objective rewards of the latest OnLevelSuccess: 1 when the objective turned gold for the
	/// first time, else 0. Play uses them to choose animations and ProcessAnalytics uses them to
	/// choose events.
	/// </summary>
	private int BonusScoreUpgrade=0;
	private int CollectableScoreUpgrade=0;
	private int MoveScoreUpgrade=0;
	private int TimeScoreUpgrade=0;

	/// <summary>
	/// Elapsed-time factors of the coin flights. Each grows by CoinMovingSpeed times deltaTime per
	/// frame and scales the step toward the counter, so the coins speed up as they fly.
	/// </summary>
	private float Coin1MoveCounter=0;
	private float Coin2MoveCounter=0;
	private float Coin3MoveCounter=0;

	/// <summary>
	/// At 1, the divisions by it in the flight formula leave the step unchanged; it only sets how
	/// fast the move counters grow.
	/// </summary>
	private const float CoinMovingSpeed=1f;

	public SwfLevelCompleted()
	{
	
	}			
	
	/// <summary>
	/// Must be called before the first UpdateVisibility(true).
	/// </summary>
	public void SetStage(Stage stage)
	{
		mStage=stage;
	}
	
	/// <summary>
	/// Builds both clips and wires every frame script. ClipCoinsCounter has to exist before
	/// UpdateCoins reads its text field, and RegisterListeners needs the finished panel.
	/// </summary>
	public void Start()
	{
		ClipLevelCompleted= new MovieClip("swf/Yuki_UI_LevelCompleted.swf:LevelCompleted");
		ClipLevelCompleted.stopAll();
		MovieClipUtils.SetPosition(ClipLevelCompleted,SpriteAlignment.Center);

        // The star group ignores the mouse so it cannot catch clicks meant for the buttons.
        MovieClipUtils.NoMouse(ClipLevelCompleted.getChildByName("Stars") as MovieClip);

		ClipCoinsCounter= new MovieClip("swf/Yuki_UI_Loading.swf:CoinsCounter");
        MovieClipUtils.NoMouse(ClipCoinsCounter);
		ClipCoinsCounter.stopAll();
		ClipCoinsCounter.gotoAndStop(1);
		// Halts the counter animation at its "stop" label and again one frame before
		// "Spended_coin", so playing from "new_coin" ends before the following segment.
		ClipCoinsCounter.addFrameScript(ClipCoinsCounter.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        ClipCoinsCounter.addFrameScript(ClipCoinsCounter.getFrameLabel("Spended_coin")-1, new EventDispatcher.EventCallback(Stop));
		// Shows the stored balance at once; OnLevelSuccess calls this again each time the screen
		// is reused.
		UpdateCoins();
		
		RegisterListeners();

	    IsStarted=true;
	}
	
	/// <summary>
	/// Writes the saved CoinRemaining balance (0 when absent) into the counter text. Update later
	/// parses this text as an integer.
	/// </summary>
	private void UpdateCoins()
	{
        int CurrentCoinRemaining = PlayerPrefs.GetInt("CoinRemaining", 0);
        TextField txt = ClipCoinsCounter.getChildByName("CoinsTxt") as TextField;
        
        txt.text = CurrentCoinRemaining.ToString();
	}
	
	
	/// <summary>
	/// Attaches frame scripts to the stars, coins and buttons, and mouse listeners to the four
	/// buttons. On most animated clips a "stop" or "Stop" label calls Stop, so the timeline halts
	/// there instead of looping.
	/// </summary>
	private void RegisterListeners()
	{
        (ClipLevelCompleted.getChildByName("bg") as MovieClip).gotoAndStop(1);

        MovieClip leftStar = ClipLevelCompleted.getChildByName("Stars").getChildByName("LeftStar") as MovieClip;
        leftStar.mouseEnabled = false;
        leftStar.mouseChildrenEnabled = false;
        MovieClip midStar = ClipLevelCompleted.getChildByName("Stars").getChildByName("MidStar") as MovieClip;
        midStar.mouseEnabled = false;
        midStar.mouseChildrenEnabled = false;
        MovieClip rightStar = ClipLevelCompleted.getChildByName("Stars").getChildByName("RightStar") as MovieClip;
        rightStar.mouseEnabled = false;
        rightStar.mouseChildrenEnabled = false;

        // Each result star has an Off and a Gold child. Their Failed and Success labels fire
        // sounds partway through the animation.
        MovieClip star = midStar.getChildByName("Off") as MovieClip;
        star.addFrameScript(star.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        star.addFrameScript(star.getFrameLabel("Failed"), new EventDispatcher.EventCallback(PlaySoundFailed));
        star = midStar.getChildByName("Gold") as MovieClip;
        star.addFrameScript(star.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        star.addFrameScript(star.getFrameLabel("Success"), new EventDispatcher.EventCallback(PlaySoundSuccess));

        star = leftStar.getChildByName("Off") as MovieClip;
        star.addFrameScript(star.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        star.addFrameScript(star.getFrameLabel("Failed"), new EventDispatcher.EventCallback(PlaySoundFailed));
        star = leftStar.getChildByName("Gold") as MovieClip;
        star.addFrameScript(star.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        star.addFrameScript(star.getFrameLabel("Success"), new EventDispatcher.EventCallback(PlaySoundSuccess));

        star = rightStar.getChildByName("Off") as MovieClip;
        star.addFrameScript(star.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        star.addFrameScript(star.getFrameLabel("Failed"), new EventDispatcher.EventCallback(PlaySoundFailed));
        star = rightStar.getChildByName("Gold") as MovieClip;
        star.addFrameScript(star.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
        star.addFrameScript(star.getFrameLabel("Success"), new EventDispatcher.EventCallback(PlaySoundSuccess));


        // New-star clips, one per objective. CoinPop pops the star's coin, PushTop raises the star
        // above its siblings, and the other two labels play the landing and currency sounds.
        star = (ClipLevelCompleted.getChildByName("Stars") as MovieClip).getChildByName("NewLeftStar") as MovieClip;
        star.mouseEnabled = false;
        star.mouseChildrenEnabled = false;
        star.addFrameScript(star.getFrameLabel("CoinPop"), new EventDispatcher.EventCallback(CoinPop));
        star.addFrameScript(star.getFrameLabel("PushTop"), new EventDispatcher.EventCallback(PushTop));
        star.addFrameScript(star.getFrameLabel("Sound_Contact"), new EventDispatcher.EventCallback(StarLandSound));
        star.addFrameScript(star.getFrameLabel("CurrencyPop"), new EventDispatcher.EventCallback(CurrencyPopSound));

        star.userData = _Coin1;
		star.addFrameScript(star.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        MovieClip coin = (star.getChildByName("coin") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
		// Keeps the star coin's inner clip; StartCoinMovement compares the event target against
		// this reference.
		_Coin1=(coin.getChildByName("coins") as MovieClip);
        _Coin1.gotoAndStop(1);
        // On this clip, reaching "stop" hands the coin over to Update's flight code instead of
        // only halting it.
        _Coin1.addFrameScript(_Coin1.getFrameLabel("stop"), new EventDispatcher.EventCallback(StartCoinMovement));

        star = (ClipLevelCompleted.getChildByName("Stars") as MovieClip).getChildByName("NewMidStar") as MovieClip;
        star.mouseEnabled = false;
        star.mouseChildrenEnabled = false;
        star.addFrameScript(star.getFrameLabel("CoinPop"), new EventDispatcher.EventCallback(CoinPop));
        star.addFrameScript(star.getFrameLabel("PushTop"), new EventDispatcher.EventCallback(PushTop));
        star.addFrameScript(star.getFrameLabel("Sound_Contact"), new EventDispatcher.EventCallback(StarLandSound));
        star.addFrameScript(star.getFrameLabel("CurrencyPop"), new EventDispatcher.EventCallback(CurrencyPopSound));

        star.userData = _Coin2;
		star.addFrameScript(star.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        coin = (star.getChildByName("coin") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2 = (coin.getChildByName("coins") as MovieClip);
        _Coin2.gotoAndStop(1);
        _Coin2.addFrameScript(_Coin2.getFrameLabel("stop"), new EventDispatcher.EventCallback(StartCoinMovement));

        // coins bonus levels
            //coin bonus 1
        coin = (star.getChildByName("coin2B1") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2B1 = (coin.getChildByName("coins") as MovieClip);
        _Coin2B1.gotoAndStop(1);
        // Only _Coin2B1 gets StartCoinMovement at its "stop" label; B2 to B6 only halt.
        // StartCoinMovement maps B1 to _Coin2Move, which flies all six together.
        _Coin2B1.addFrameScript(_Coin2B1.getFrameLabel("stop"), new EventDispatcher.EventCallback(StartCoinMovement));
            //coin bonus 2
        coin = (star.getChildByName("coin2B2") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2B2 = (coin.getChildByName("coins") as MovieClip);
        _Coin2B2.gotoAndStop(1);
        // B2 only halts here; its flight is started by the flag that B1 raises.
        _Coin2B2.addFrameScript(_Coin2B2.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
            //coin bonus 3
        coin = (star.getChildByName("coin2B3") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2B3 = (coin.getChildByName("coins") as MovieClip);
        _Coin2B3.gotoAndStop(1);
        _Coin2B3.addFrameScript(_Coin2B3.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
            //coin bonus 4
        coin = (star.getChildByName("coin2B4") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2B4 = (coin.getChildByName("coins") as MovieClip);
        _Coin2B4.gotoAndStop(1);
        _Coin2B4.addFrameScript(_Coin2B4.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
            //coin bonus 5
        coin = (star.getChildByName("coin2B5") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2B5 = (coin.getChildByName("coins") as MovieClip);
        _Coin2B5.gotoAndStop(1);
        _Coin2B5.addFrameScript(_Coin2B5.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));
            //coin bonus 6
        coin = (star.getChildByName("coin2B6") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin2B6 = (coin.getChildByName("coins") as MovieClip);
        _Coin2B6.gotoAndStop(1);
        _Coin2B6.addFrameScript(_Coin2B6.getFrameLabel("stop"), new EventDispatcher.EventCallback(Stop));

        star = (ClipLevelCompleted.getChildByName("Stars") as MovieClip).getChildByName("NewRightStar") as MovieClip;
        star.mouseEnabled = false;
        star.mouseChildrenEnabled = false;
        star.addFrameScript(star.getFrameLabel("CoinPop"), new EventDispatcher.EventCallback(CoinPop));
        star.addFrameScript(star.getFrameLabel("PushTop"), new EventDispatcher.EventCallback(PushTop));
        star.addFrameScript(star.getFrameLabel("Sound_Contact"), new EventDispatcher.EventCallback(StarLandSound));
        star.addFrameScript(star.getFrameLabel("CurrencyPop"), new EventDispatcher.EventCallback(CurrencyPopSound));

        star.userData = _Coin3;
		star.addFrameScript(star.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        coin = (star.getChildByName("coin") as MovieClip);
        coin.gotoAndStop(1);
        coin.addFrameScript(coin.getFrameLabel("Stop"), new EventDispatcher.EventCallback(Stop));
        _Coin3 = (coin.getChildByName("coins") as MovieClip);
        _Coin3.gotoAndStop(1);
        _Coin3.addFrameScript(_Coin3.getFrameLabel("stop"), new EventDispatcher.EventCallback(StartCoinMovement));

		// mouseChildrenEnabled is set false below, so the button clip itself is the event target,
		// which the handlers' reference checks rely on.
		_Btn_Meta=(ClipLevelCompleted.getChildByName("Buttons").getChildByName("Meta") as MovieClip);
		_Btn_Meta.addEventListener(MouseEvent.MOUSE_DOWN, new EventDispatcher.EventCallback(OnButtonDown));
		// Leaving the button also resets it to Up, so a press dragged off the button does not stay
		// drawn down.
		_Btn_Meta.addEventListener(MouseEvent.MOUSE_LEAVE, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Meta.addEventListener(MouseEvent.MOUSE_UP, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Meta.addEventListener(MouseEvent.CLICK, new EventDispatcher.EventCallback(OnButtonClicked));
        _Btn_Meta.mouseChildrenEnabled = false;

		// Moves to frame 2 so getChildAt(0) returns that frame's content, the notification intro
		// with the nested Meta button. MetaIntroEnded is attached to that content's "stop" label
		// before returning to frame 1, the plain state.
		_Btn_Meta.gotoAndStop(2);
        MovieClip meta = (_Btn_Meta.getChildAt(0) as MovieClip);
        meta.addFrameScript(meta.getFrameLabel("stop"), new EventDispatcher.EventCallback(MetaIntroEnded));
        _Btn_Meta.gotoAndStop(1);
        MovieClip metaButton = (meta.getChildByName("Meta") as MovieClip);
        metaButton.addFrameScript(metaButton.getFrameLabel("Up"), new EventDispatcher.EventCallback(Stop));

		_Btn_Levels=(ClipLevelCompleted.getChildByName("Buttons").getChildByName("Levels") as MovieClip);
		_Btn_Levels.addEventListener(MouseEvent.MOUSE_DOWN, new EventDispatcher.EventCallback(OnButtonDown));
		_Btn_Levels.addEventListener(MouseEvent.MOUSE_LEAVE, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Levels.addEventListener(MouseEvent.MOUSE_UP, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Levels.addEventListener(MouseEvent.CLICK, new EventDispatcher.EventCallback(OnButtonClicked));
        _Btn_Levels.mouseChildrenEnabled = false;
        _Btn_Levels.addFrameScript(_Btn_Levels.getFrameLabel("Up"), new EventDispatcher.EventCallback(Stop));
		
		_Btn_Retry=(ClipLevelCompleted.getChildByName("Buttons").getChildByName("Retry") as MovieClip);
		_Btn_Retry.addEventListener(MouseEvent.MOUSE_DOWN, new EventDispatcher.EventCallback(OnButtonDown));
		_Btn_Retry.addEventListener(MouseEvent.MOUSE_LEAVE, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Retry.addEventListener(MouseEvent.MOUSE_UP, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Retry.addEventListener(MouseEvent.CLICK, new EventDispatcher.EventCallback(OnButtonClicked));
        _Btn_Retry.mouseChildrenEnabled = false;
        _Btn_Retry.addFrameScript(_Btn_Retry.getFrameLabel("Up"), new EventDispatcher.EventCallback(Stop));
						
		_Btn_Next=(ClipLevelCompleted.getChildByName("Buttons").getChildByName("Next") as MovieClip);
		_Btn_Next.addEventListener(MouseEvent.MOUSE_DOWN, new EventDispatcher.EventCallback(OnButtonDown));
		_Btn_Next.addEventListener(MouseEvent.MOUSE_LEAVE, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Next.addEventListener(MouseEvent.MOUSE_UP, new EventDispatcher.EventCallback(OnButtonUp));
		_Btn_Next.addEventListener(MouseEvent.CLICK, new EventDispatcher.EventCallback(OnButtonClicked));
        _Btn_Next.mouseChildrenEnabled = false;
        _Btn_Next.addFrameScript(_Btn_Next.getFrameLabel("Up"), new EventDispatcher.EventCallback(Stop));
    }

	/// <summary>
	/// Ignored while a scene load is running. Plays the Selected animation, then Retry restarts in
	/// place, and any other button on level 1 navigates at once. On other levels those buttons
	/// store their name and request an interstitial ad first.
	/// </summary>
	private void OnButtonClicked (CEvent evt)
	{
		if (LoadingProgressScript.IsLoading)
		{
			return;
		}
        // The direct cast throws if the target is not a MovieClip; the null check only covers a
        // null target.
        MovieClip clip = (MovieClip)evt.target;
		if (clip==null)
		{
			return;
		}
		
		if (clip==_Btn_Meta)
		{
            // Meta's visual state lives on a nested clip, the same redirection used in
            // OnButtonDown and OnButtonUp.
            MovieClip metaButton = ((clip.getChildAt(0) as MovieClip).getChildByName("Meta") as MovieClip);
            metaButton.gotoAndPlay("Selected");
		}
		else
		{
			clip.gotoAndPlay("Selected");
		}
		// On level 1 there is never an interstitial ad: the other buttons navigate at once.
		if (Game.currentLevel==1 && clip!=_Btn_Retry)
		{
			// The name, not the reference, is kept because CompleteNavigation compares names.
			LastButtonClicked=clip.name;
			CompleteNavigation();
		}
		else
		if (clip==_Btn_Retry)
		{
			FlurryAnalyticsManager.Instance().LogEvent("LevelComplete_ButtonClick", "button", "Retry");

			// Restarts the same level without a scene change: unpause time, resume the game view,
			// reset the game state, tag the launch source and hide this screen.
			LevelStarter.RetryLevel=true;
			
			Time.timeScale=1;
			Game.gameIsPaused=false;
			SwfCameraManager.InGame.Resume();
			SwfCameraManager.Instance.PlaySound("ClickFront");
			Game.isAlive = true;
			Game.gameIsPaused=false;
				Game.Reset();
			LevelStarter.LaunchSource="Retry";
			UpdateVisibility(false);

		}
		else
		{
			LastButtonClicked=clip.name;
			RequestInterstitialAds();
		}
	}
	
	
	/// <summary>
	/// Players who bought the game skip ads and navigate at once. Otherwise the handlers are
	/// attached before the request so responses reach them, and each ending callback detaches them
	/// and calls CompleteNavigation.
	/// </summary>
	private void RequestInterstitialAds(){
		if (IAPManager.Instance().IsGameBuy)
		{
			CompleteNavigation();
			return;
		}
		RegisterFyberEvent();
		FyberManager.Instance().RequestInterstitialAds();
	}
	
	 #region SponsorPay
	 /// <summary>
	 /// On a request error the handlers are detached and navigation goes ahead, so the player is
	 /// not left waiting.
	 /// </summary>
	 private void OnInterstitialErrorReceived(string message) {
		Debug.Log("SwfLevelCompleted :: ErrorReceived message: " + message);
		UnregisterFyberEvent();
		CompleteNavigation();
    }
   
   private void OnInterstitialStatusErrorReceived(string message) {
		Debug.Log("SwfLevelCompleted :: StatusErrorReceived message: " + message);
		UnregisterFyberEvent();
		CompleteNavigation();
    }
   
    /// <summary>
    /// Ad closed: the normal path after an ad was shown.
    /// </summary>
    private void OnInterstitialStatusCloseReceived(string closeReason) {
		Debug.Log("SwfLevelCompleted :: StatusCloseReceived message: " + closeReason);
		UnregisterFyberEvent();
		CompleteNavigation();
    }
   
    /// <summary>
    /// A response with ads available does nothing here; navigation then waits for the close or
    /// status-error callback.
    /// </summary>
    private void OnInterstitialResponseReceived(bool aIsAdsAvailable) {
        if (!aIsAdsAvailable) {
            Debug.Log("SwfLevelCompleted :: OnInterstitialResponseReceived > No Interstitial Ads Available");
			UnregisterFyberEvent();
			CompleteNavigation();
        }
    }

	/// <summary>
	/// Each += must be matched in UnregisterFyberEvent. Every callback above calls it before
	/// navigating, so handlers do not pile up across repeated level completions.
	/// </summary>
	private void RegisterFyberEvent()
	{
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialRequestResponseReceived +=OnInterstitialResponseReceived;
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialRequestErrorReceived +=OnInterstitialErrorReceived;
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialStatusCloseReceived +=OnInterstitialStatusCloseReceived;
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialStatusErrorReceived +=OnInterstitialStatusErrorReceived;
	}
	
	private void UnregisterFyberEvent()
	{
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialRequestResponseReceived -=OnInterstitialResponseReceived;
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialRequestErrorReceived -=OnInterstitialErrorReceived;
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialStatusCloseReceived -=OnInterstitialStatusCloseReceived;
		SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialStatusErrorReceived -=OnInterstitialStatusErrorReceived;
	}
	
	#endregion
	
	/// <summary>
	/// Acts on the stored button name. If the name matches no button, as when it is empty, only the
	/// reset at the end runs, so a second callback has no effect.
	/// </summary>
	private void CompleteNavigation()
	{
		
		// Meta: restart the music from the beginning if it is enabled, make the level selector
		// open on the meta view, hide this screen and the main screen, then load the selector
		// scene.
		if (LastButtonClicked==_Btn_Meta.name)
		{
			FlurryAnalyticsManager.Instance().LogEvent("LevelComplete_ButtonClick", "button", "Meta");
            SwfCameraManager.Instance.PlaySound("ClickBack");

            Time.timeScale = 1;
            Game.gameIsPaused = false;
            if (Game.MusicEnabled)
            {
                SwfCameraManager.Instance.audio.time = 0;
                SwfCameraManager.Instance.audio.Stop();
                SwfCameraManager.Instance.audio.Play();
            }
            SwfCameraManager.LevelSelector.JumpToTiles = false;
            SwfCameraManager.LevelSelector.JumpToMeta = true;

            this.UpdateVisibility(false);
            SwfCameraManager.MainScreen.UpdateVisibility(false);
            BackToLevelSelector();

		}
		else
		if (LastButtonClicked==_Btn_Levels.name)
		{
			// Levels: the selector opens on the level tiles, and it shows the pay gate when the
			// current level is at or past the unlock limit.
			FlurryAnalyticsManager.Instance().LogEvent("LevelComplete_ButtonClick", "button", "LevelSelection");
            SwfCameraManager.Instance.PlaySound("ClickBack");
            Time.timeScale = 1;
            Game.gameIsPaused = false;
			if (Game.MusicEnabled)
			{
				SwfCameraManager.Instance.audio.time=0;
				SwfCameraManager.Instance.audio.Stop();
				SwfCameraManager.Instance.audio.Play();
			}
            SwfCameraManager.LevelSelector.JumpToTiles = true;
            SwfCameraManager.LevelSelector.JumpToMeta = false;
            if (Game.currentLevel >= Game.currentUnlockLevel)
            {
                SwfCameraManager.LevelSelector.IsShowPayGate = true;
            }

            BackToLevelSelector();
            this.UpdateVisibility(false);
		}
		else
		if (LastButtonClicked==_Btn_Next.name)
		{
			// Next: reset the game state, then choose between the outro, loading the next level
			// directly, or going back to the selector.
			FlurryAnalyticsManager.Instance().LogEvent("LevelComplete_ButtonClick", "button", "PlayNext");
            SwfCameraManager.Instance.PlaySound("ClickFront");
            Game.isAlive = true;
			 Time.timeScale=1;
            Game.gameIsPaused = false;
			 Game.Reset();

            // At level 60 the outro starts instead of a next level. The return skips the
            // launch-source tag and the hide at the end of this branch, so the hide is done here.
            if (Game.currentLevel == 60)
            {
                //outro
                this.BackToLevelSelector();
                SwfCameraManager.Instance.StartOutro();
                this.UpdateVisibility(false);
                return;
            }

			LevelStarter.LaunchSource="Next";
			
			// After a bonus level, play resumes at standard level bonus*4+1; for example, bonus 2
			// leads to level 9. The selector page is then (9-1)/LEVELS_PER_PAGE, and it is forced
			// only outside extension chapters.
			if (Game.currentLevelType == Game.LevelType.Bonus)
			{
				int LevelBackup=Game.currentLevel;
				
				Game.currentLevel*=4;
				Game.currentLevel++;
				Game.currentLevelType=Game.LevelType.Standard;
				int Page=(Game.currentLevel-1) / SwfLevelSelector.LEVELS_PER_PAGE;
                if (!SwfCameraManager.LevelSelector.IsExtensionChapter)
                {
                    SwfCameraManager.LevelSelector.ForcePage(Page);
                }
                SwfCameraManager.LevelSelector.JumpToTiles = true;
                SwfCameraManager.LevelSelector.JumpToMeta = false;

				// After bonus 15 or 18 the player returns to the selector instead of loading the
				// next level.
				if ((LevelBackup==15)|| (LevelBackup==18))
				{
                    BackToLevelSelector();
                }
				else
					if (Game.currentLevel >= Game.currentUnlockLevel)
				{
                    SwfCameraManager.LevelSelector.JumpToTiles = true;
                    SwfCameraManager.LevelSelector.JumpToMeta = false;
                    SwfCameraManager.LevelSelector.IsShowPayGate = true;
                    BackToLevelSelector();
                }
				else
				{
					// The scene name is "Level", the environment number, "_" and the level;
					// environment 2 and level 9 give "Level2_9".
					InGameMenus.OpenLoadingScreen("Level"+((int)Game.currentLevelEnvironment).ToString()+"_"+Game.currentLevel.ToString());
				}
			}
			else
			{
				Game.currentLevelType=Game.LevelType.Standard;
				// Standard branch: a level counter of 0 or below goes back to the selector with
				// neither jump flag set.
				if (Game.currentLevel<=0)
				{
					SwfCameraManager.LevelSelector.JumpToTiles=false;
					SwfCameraManager.LevelSelector.JumpToMeta=false;
					BackToLevelSelector();
				}
				else
				if (Game.currentLevel%4==0) //before bonus level
				{
					// On a multiple of four, such as 8, the counter moves to 9, but the player
					// goes to the selector tiles instead of straight into the level.
					Game.currentLevel++;
					SwfCameraManager.LevelSelector.JumpToTiles=true;
					SwfCameraManager.LevelSelector.JumpToMeta=false;
					BackToLevelSelector();
				}
				else
				{
                    // Other levels advance by one; for example, 6 becomes 7, which is then loaded
                    // if it is unlocked.
                    Game.currentLevel++;

					// Above level 72 there is nothing further to load, so the selector is shown.
					if (Game.currentLevel>72) 
					{
                        BackToLevelSelector();
					}
					else	
					if (Game.currentLevel>=Game.currentUnlockLevel) 
					{
						SwfCameraManager.LevelSelector.JumpToTiles=true;
						SwfCameraManager.LevelSelector.JumpToMeta=false;
						SwfCameraManager.LevelSelector.IsShowPayGate=true;
						BackToLevelSelector();
					}
					else
					{
						InGameMenus.OpenLoadingScreen("Level"+((int)Game.currentLevelEnvironment).ToString()+"_"+Game.currentLevel.ToString());
					}
				}
			}






			// Hides this screen after every Next branch except the level-60 outro, which hid it
			// already.
			this.UpdateVisibility(false);
		}
		
		// Cleared so that a late ad callback finds no button to act on.
		LastButtonClicked=string.Empty;
	}
	
	/// <summary>
	/// Flags the selector to count a pay-gate showing, stops play, and starts loading the selector
	/// scene asynchronously. The operation is stored in LoadingProgressScript.ActiveLoader.
	/// </summary>
	private void BackToLevelSelector()
	{
		SwfCameraManager.LevelSelector.IsIncreasePaygateCount=true;
		Game.gameIsPaused=false;
		Game.gameIsPlayable=false;
		LoadingProgressScript.ActiveLoader=Application.LoadLevelAsync("LevelSelector");
	}
	
	 /// <summary>
	 /// Saved objective values. OnLevelSuccess loads them before writing new results, Play reads
	 /// them to show the previous state, and ProcessAnalytics reloads them afterwards with the
	 /// updated values.
	 /// </summary>
	 private int _oldSaveS1=0;
	 private int _oldSaveS2=0;
	 private int _oldSaveS3=0;
	/// <summary>
	/// LevelKey here is the full prefix, such as "Level4_". For each objective it counts in T1..T3
	/// the completions made while that objective was still not gold, and it reports the level's
	/// total tries once. It then sends which objectives were newly gained, with those counts, and a
	/// win event with a result string and the elapsed seconds.
	/// </summary>
	private void ProcessAnalytics(string LevelKey)
    {
		_oldSaveS1 = PlayerPrefs.GetInt(LevelKey + "S1", 0);
		_oldSaveS2 = PlayerPrefs.GetInt(LevelKey + "S2", 0);
		_oldSaveS3 = PlayerPrefs.GetInt(LevelKey + "S3", 0);
		
		// S values were already updated by OnLevelSuccess, so an objective gained in this run is
		// not counted; T1 = 2 then means two earlier completions without it.
		if (_oldSaveS1 == 0)			
		{
			PlayerPrefs.SetInt(LevelKey+"T1", PlayerPrefs.GetInt(LevelKey+"T1", 0) + 1);
		}

		if (_oldSaveS2 == 0)
		{
			PlayerPrefs.SetInt(LevelKey+"T2", PlayerPrefs.GetInt(LevelKey+"T2", 0) + 1);
		}

		if (_oldSaveS3 == 0)
		{
			PlayerPrefs.SetInt(LevelKey + "T3", PlayerPrefs.GetInt(LevelKey + "T3", 0) + 1);
		}
		
        Dictionary<string, string> LevelCompleteParams = new Dictionary<string, string>();

		if (PlayerPrefs.GetInt(LevelKey+"TTSent", 0) == 0)//hanya mengirim ketika baru kali pertama selesai, atau GPS nya belum terkirim
		{
        	// TT is only read here, and it is sent once per key, guarded by the TTSent flag.
        	int TotalTry = PlayerPrefs.GetInt(LevelKey + "TT", 0);
			GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_LevelComplete", "TotalTry", LevelKey, TotalTry);
			LevelCompleteParams.Add("LevelKey", LevelKey);
			LevelCompleteParams.Add("TotalTry", TotalTry.ToString());
			PlayerPrefs.SetInt(LevelKey+"TTSent", 1);
		}
		PlayerPrefs.Save();

        int GPS = 0;

        // Bonus levels store their result in S1, so their count also comes from T1.
        if (BonusScoreUpgrade == 1)
        {
			GPS = PlayerPrefs.GetInt(LevelKey + "T1", 0);
			GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_LevelComplete", "Got_SB", LevelKey, GPS);
            LevelCompleteParams.Add("Got_SB", GPS.ToString());
        }
        
        if (CollectableScoreUpgrade == 1)
        {
			GPS = PlayerPrefs.GetInt(LevelKey + "T1", 0);
			GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_LevelComplete", "Got_S1", LevelKey, GPS);
            LevelCompleteParams.Add("Got_S1", GPS.ToString());
        }

        if (MoveScoreUpgrade == 1)
        {
			GPS = PlayerPrefs.GetInt(LevelKey + "T2", 0);
			GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_LevelComplete", "Got_S2", LevelKey, GPS);
            LevelCompleteParams.Add("Got_S2", GPS.ToString());
        }

        if (TimeScoreUpgrade == 1)
        {
			GPS = PlayerPrefs.GetInt(LevelKey + "T3", 0);
			GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_LevelComplete", "Got_S3", LevelKey, GPS);
            LevelCompleteParams.Add("Got_S3", GPS.ToString());
        }

         
        FlurryAnalyticsManager.Instance().LogEvent("Gameplay_LevelComplete", LevelCompleteParams);

        // One digit per objective, 1 for gold. Bonus levels give one digit and standard levels
        // give three, in people, move, time order; "101" means people and time are gold.
        string ResultParameter = string.Empty;

        if (Game.currentLevelType == Game.LevelType.Bonus)
        {
            if (SwfCameraManager.InGame.GetBonusResult() == Game.ObjectiveIconStatus.Gold)
                ResultParameter += "1";
            else
                ResultParameter += "0";
        }
        else
        {
            if (SwfCameraManager.InGame.GetPeopleResult() == Game.ObjectiveIconStatus.Gold)
                ResultParameter += "1";
            else
                ResultParameter += "0";

            if (SwfCameraManager.InGame.GetMoveResult() == Game.ObjectiveIconStatus.Gold)
                ResultParameter += "1";
            else
                ResultParameter += "0";

            if (SwfCameraManager.InGame.GetTimeResult() == Game.ObjectiveIconStatus.Gold)
                ResultParameter += "1";
            else
                ResultParameter += "0";
        }

        Dictionary<string, string> LevelWinParams = new Dictionary<string, string>();

        LevelWinParams.Add("LevelKey", LevelKey);
        LevelWinParams.Add("Result", ResultParameter);
        // The elapsed time is truncated to whole seconds.
        LevelWinParams.Add("Time", ((int)SwfCameraManager.InGame.TimeElapsed).ToString());
		
		FlurryAnalyticsManager.Instance().LogEvent("Gameplay_LevelWin", LevelWinParams);
		GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_LevelWin", LevelKey, ResultParameter, (int)SwfCameraManager.InGame.TimeElapsed);

    }
	
	/// <summary>
	/// Entry point when a level is won. Resets the buttons and coins, writes rewards and unlocks to
	/// PlayerPrefs, then calls Play and ProcessAnalytics. Play has to run first, because
	/// ProcessAnalytics overwrites _oldSaveS1..3 with the new values that Play must not see.
	/// </summary>
	public void OnLevelSuccess()
	{
        int PlayedOnce = PlayerPrefs.GetInt("PlayedOnce", 0);
        if (PlayedOnce == 0)
        {
            PlayerPrefs.SetInt("PlayedOnce", 1);
            PlayerPrefs.Save();
        }

        
        _Btn_Next.gotoAndStop("Up");
		_Btn_Meta.gotoAndStop("Up");
		_Btn_Retry.gotoAndStop("Up");
		_Btn_Levels.gotoAndStop("Up");
		
		// The counter shows the balance from before this level's reward. Each landing coin adds
		// one, so it ends at the new saved balance.
		UpdateCoins();
		// Hides all flying coins and zeroes the flight flags and counters, so coins from an
		// earlier showing do not keep moving.
		_Coin1.visible=false;
		_Coin2.visible=false;
		_Coin3.visible=false;
		_Coin1Move=false;
		_Coin2Move=false;
		_Coin3Move=false;
		Coin1MoveCounter=0;
		Coin2MoveCounter=0;
		Coin3MoveCounter=0;
		_Coin1.gotoAndStop(1);
		_Coin2.gotoAndStop(1);
		_Coin3.gotoAndStop(1); 
		_Coin2B1.gotoAndStop(1);
		_Coin2B2.gotoAndStop(1);
		_Coin2B3.gotoAndStop(1);
		_Coin2B4.gotoAndStop(1);
		_Coin2B5.gotoAndStop(1);
		_Coin2B6.gotoAndStop(1);
		_Coin2B1.visible=false;
		_Coin2B2.visible=false;
		_Coin2B3.visible=false;
		_Coin2B4.visible=false;
		_Coin2B5.visible=false;
		_Coin2B6.visible=false;
		
		if (Game.currentLevelType==Game.LevelType.Bonus)
		{
            (ClipLevelCompleted.getChildByName("bg") as MovieClip).gotoAndStop(2);
        }
        else
        {
            (ClipLevelCompleted.getChildByName("bg") as MovieClip).gotoAndStop(1);
        }
        

        // The completed level is keyed as currentLevel - 1 and the next one as currentLevel. With
        // currentLevel 5, the results go under "Level4_" and "Level5_Status" is unlocked; bonus
        // keys get a B, as in "Level4B_".
        string LevelKey = (Game.currentLevel - 1).ToString();
		
		if (Game.currentLevelType==Game.LevelType.Bonus)
		{
			LevelKey+="B";
		}

        string LevelVariable = "Level" + LevelKey + "_";
		
		GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_"+LevelKey+"_Completed");
		
		// Previous best per objective, 0 or 1, read before any write.
		_oldSaveS1 = PlayerPrefs.GetInt(LevelVariable + "S1", 0);
		_oldSaveS2 = PlayerPrefs.GetInt(LevelVariable + "S2", 0);
		_oldSaveS3 = PlayerPrefs.GetInt(LevelVariable + "S3", 0);
		
		//update orphan number
		int newPeopleSaved = 0;
		// The prefix already ends in an underscore, so these keys read like "Level4__Orphan1".
		// Only orphans picked for the first time on this level are counted, so replays do not
		// raise the global PeopleSaved total.
		int bronzeSaved = PlayerPrefs.GetInt(LevelVariable + "_Orphan1", 0);
		if (bronzeSaved == 0 && SwfCameraManager.InGame.BronzeOrphanPicked)
		{
			newPeopleSaved++;
		}
		
		int silverSaved = PlayerPrefs.GetInt(LevelVariable + "_Orphan2", 0);
		if (silverSaved == 0 && SwfCameraManager.InGame.SilverOrphanPicked)
		{
			newPeopleSaved++;
		}
		
		int goldSaved = PlayerPrefs.GetInt(LevelVariable + "_Orphan3", 0);
		if (goldSaved == 0 && SwfCameraManager.InGame.GoldOrphanPicked)
		{
			newPeopleSaved++;
		}
		
		//rebuild the people saved data for the first time only
        if (newPeopleSaved>0)
		{
			int oldPeopleSaved=PlayerPrefs.GetInt("PeopleSaved",0);
			oldPeopleSaved+=newPeopleSaved;
			PlayerPrefs.SetInt("PeopleSaved",oldPeopleSaved);
			PlayerPrefs.Save();
		}
		
		//udpate level data for the next object achieved
		if (SwfCameraManager.InGame.BronzeOrphanPicked)
		{
			PlayerPrefs.SetInt(LevelVariable + "_Orphan1", 1);
		}
		if (SwfCameraManager.InGame.SilverOrphanPicked)
		{
			PlayerPrefs.SetInt(LevelVariable + "_Orphan2", 1);
		}
		if (SwfCameraManager.InGame.GoldOrphanPicked)
		{
			PlayerPrefs.SetInt(LevelVariable + "_Orphan3", 1);
		}



        // Status 2 marks the completed level; the next level is raised to at least 1 below.
        PlayerPrefs.SetInt(LevelVariable + "Status", 2);
        PlayerPrefs.Save();

        // Reset so that values from an earlier level cannot leak into this level's animations and
        // analytics.
        CollectableScoreUpgrade = 0;
        MoveScoreUpgrade = 0;
        TimeScoreUpgrade = 0;
        BonusScoreUpgrade = 0;
        int CoinRemaining = 0;
        if (Game.currentLevelType != Game.LevelType.Bonus)
        {
            Game.ObjectiveIconStatus PeopleResult = SwfCameraManager.InGame.GetPeopleResult();
            Game.ObjectiveIconStatus MoveResult = SwfCameraManager.InGame.GetMoveResult();
            Game.ObjectiveIconStatus TimeResult = SwfCameraManager.InGame.GetTimeResult();

            int Score=0;
            // Off maps to 0 and Gold to 1. A reward is paid only when the score beats the saved
            // best, so each objective gives its coin at most once.
            switch (PeopleResult)
            {
                case Game.ObjectiveIconStatus.Off: Score = 0;
                    break;

                case Game.ObjectiveIconStatus.Gold: Score = 1;
                    break;
            } 
            if (Score > _oldSaveS1)
            {
                PlayerPrefs.SetInt(LevelVariable + "S1", Score);
                CollectableScoreUpgrade = Score - _oldSaveS1;
            }

            switch (MoveResult)
            {
                case Game.ObjectiveIconStatus.Off: Score = 0;
                    break;

                case Game.ObjectiveIconStatus.Gold: Score = 1;
                    break;
            } 
            if (Score > _oldSaveS2)
            {
                PlayerPrefs.SetInt(LevelVariable + "S2", Score);
                MoveScoreUpgrade = Score - _oldSaveS2;
            }
            switch (TimeResult)
            {
                case Game.ObjectiveIconStatus.Off: Score = 0;
                    break;

                case Game.ObjectiveIconStatus.Gold: Score = 1;
                    break;
            } 
            if (Score > _oldSaveS3)
            {
                TimeScoreUpgrade = Score - _oldSaveS3;
                PlayerPrefs.SetInt(LevelVariable + "S3", Score);
            }

            // Intro levels always reward all three objectives and show the second Buttons frame.
            // The forced values are not saved as scores.
            if (Game.currentLevelType == Game.LevelType.Intro)
            {
                CollectableScoreUpgrade = 1;
                MoveScoreUpgrade = 1;
                TimeScoreUpgrade = 1;
                (ClipLevelCompleted.getChildByName("Buttons") as MovieClip).gotoAndStop(2);
            }
            else
            {
                (ClipLevelCompleted.getChildByName("Buttons") as MovieClip).gotoAndStop(1);
            }
            

            // A standard level gives 0 to 3 coins.
            int new_coin = CollectableScoreUpgrade + MoveScoreUpgrade + TimeScoreUpgrade;

            CoinRemaining = PlayerPrefs.GetInt("CoinRemaining", 0);
            CoinRemaining += new_coin;
            PlayerPrefs.SetInt("CoinRemaining", CoinRemaining);

            if (new_coin > 0)
            {
                int CoinTotal = PlayerPrefs.GetInt("CoinTotal", 0);
                CoinTotal += new_coin;
                PlayerPrefs.SetInt("CoinTotal", CoinTotal);
                int CoinTracker = PlayerPrefs.GetInt("CoinTracker", 0);

                // Milestones every 18 coins: tracker 0 fires at once with "0" and becomes 1, and
                // the next one fires when CoinTotal reaches 18. At most one milestone fires per
                // call, even if the total passes several.
                if (CoinTracker * 18 <= CoinTotal)
                {
                    GoogleUniversalAnalytics.Instance.sendEventHit("Gameplay_StarCollected", (CoinTracker * 18).ToString(), null, -1);
                    FlurryAnalyticsManager.Instance().LogEvent("Gameplay_StarCollected", "TotalCoin", (CoinTracker * 18).ToString());
                    CoinTracker++;
                    PlayerPrefs.SetInt("CoinTracker", CoinTracker);
                }
            }
        }
        else
        {


            // Bonus levels have one objective. Gold writes 1 to all three S keys, and a first gold
            // pays six coins.
            Game.ObjectiveIconStatus BonusResult = SwfCameraManager.InGame.GetBonusResult();
            int BonusScore = 0;
            switch (BonusResult)
            {
                case Game.ObjectiveIconStatus.Off: BonusScore = 0;
                    break;

                case Game.ObjectiveIconStatus.Gold: BonusScore = 1;
					// The rating prompt is tried on every gold bonus result, not only the first.
					SwfCameraManager.LevelSelector.TryPromptRating(); //check for rating
                    break;
            }

            if (BonusScore > _oldSaveS1)
            {

                PlayerPrefs.SetInt(LevelVariable + "S1", BonusScore);
                PlayerPrefs.SetInt(LevelVariable + "S2", BonusScore);
                PlayerPrefs.SetInt(LevelVariable + "S3", BonusScore);
                BonusScoreUpgrade = BonusScore - _oldSaveS1;
            }


            CoinRemaining = PlayerPrefs.GetInt("CoinRemaining", 0);

            // An upgrade of 1 gives 6, matching the six bonus coins that fly to the counter.
            int new_coin = BonusScoreUpgrade * 6;
            if (new_coin != 0)
            {
                CoinRemaining += new_coin;
                PlayerPrefs.SetInt("CoinRemaining", CoinRemaining);
            }
        }

        string nextLevelKey = Game.currentLevel.ToString();
        string NextLevelVariable = "Level" + nextLevelKey + "_";

        int oldStatus = PlayerPrefs.GetInt(NextLevelVariable + "Status", 0);


		
		// Unlocks the next level without lowering a Status of 2 that is already stored.
		if (oldStatus < 1)
		{
			PlayerPrefs.SetInt(NextLevelVariable + "Status", 1);
		} 
		
        // Reaching a multiple of four unlocks a bonus level: currentLevel 8 gives key "1B", so
        // "Level1B_Status" becomes 1.
        if (Game.currentLevel % 4 == 0)
        {
            string bonusLevelKey = (Game.currentLevel / 4-1).ToString();
            bonusLevelKey += "B";
            string BonusLevelVariable = "Level" + bonusLevelKey + "_";
            PlayerPrefs.SetInt(BonusLevelVariable + "Status", 1);
        }

        // The first time this runs with currentLevel 60, the selector load and the outro start.
        // The playedLast flag stops later completions from repeating it.
        if (Game.currentLevel == 60)
        {
            //go back to selection and start outro

            int playedLast = PlayerPrefs.GetInt("playedLast", 0);
            if (playedLast == 0)
            {
                PlayerPrefs.SetInt("playedLast", 1);
                this.BackToLevelSelector();
				
                SwfCameraManager.Instance.StartOutro();
            }
        }

        PlayerPrefs.Save();


        // The meta button shows its notification when the new balance reaches the cheapest meta
        // cost; otherwise it shows the plain frame.
        if (CoinRemaining >= MetaBalance.GetLowestCost())
        {
            _Btn_Meta.gotoAndStop(2);
            (_Btn_Meta.getChildAt(0) as MovieClip).gotoAndPlay(1);
            (_Btn_Meta.getChildAt(0) as MovieClip).playAll();
            SwfCameraManager.Instance.PlaySound("Complete_MetaNotif");
        }
        else
        {
            _Btn_Meta.gotoAndStop(1);
        }

        PlayerPrefs.Save();
		// The counter clip goes back to its first frame so the new_coin animation starts clean.
		ClipCoinsCounter.gotoAndStop(1);

        Play();

        ProcessAnalytics(LevelVariable);
    }
    /// <summary>
    /// Shows the pressed frame; ignored while a scene is loading.
    /// </summary>
    private void OnButtonDown(CEvent evt)
	{
		if (LoadingProgressScript.IsLoading)
		{
			return;
		}
		MovieClip clip = (MovieClip)evt.target;
		if (clip==null)
		{
			return;
		}
        if (clip == _Btn_Meta)
        {
            clip = ((clip.getChildAt(0) as MovieClip).getChildByName("Meta") as MovieClip);
           
        }
        clip.gotoAndStop("Down");
	}
	
	private void OnButtonUp (CEvent evt)
	{
		MovieClip clip = (MovieClip)evt.target;
		if (clip==null)
		{
			return;
		}
        if (clip == _Btn_Meta)
        {
            clip = ((clip.getChildAt(0) as MovieClip).getChildByName("Meta") as MovieClip);
        }
        clip.gotoAndStop("Up");
	}
	
	/// <summary>
	/// Sets up the result stars from the previous best and the new rewards. A previous gold plays
	/// the Gold star. A previous miss shows Off, which plays its failed animation only when nothing
	/// was gained, because a gain is shown by the matching new star on top.
	/// </summary>
	private void Play()
	{
        MovieClip star1 = ClipLevelCompleted.getChildByName("Stars").getChildByName("LeftStar") as MovieClip;
        MovieClip star2 = ClipLevelCompleted.getChildByName("Stars").getChildByName("MidStar") as MovieClip;
        MovieClip star3 = ClipLevelCompleted.getChildByName("Stars").getChildByName("RightStar") as MovieClip;
        MovieClip band1 = ClipLevelCompleted.getChildByName("Stars").getChildByName("Bande1") as MovieClip;
        MovieClip band3 = ClipLevelCompleted.getChildByName("Stars").getChildByName("Bande3") as MovieClip;
        MovieClip iconMove = ClipLevelCompleted.getChildByName("Stars").getChildByName("IconMove") as MovieClip;

        // Bonus levels use only the middle star, with the bonus icon frame; the side stars and
        // bands are hidden.
        if (Game.currentLevelType == Game.LevelType.Bonus)
        {
            star1.visible = false;
            star1.gotoAndStop(1);
            star3.visible = false;
            star3.gotoAndStop(1);
            band1.visible = false;
            band3.visible = false;
            iconMove.gotoAndStop(2);
            switch (_oldSaveS1)
            {
                case 0:
                    if (BonusScoreUpgrade == 0)
                    {
                        (star2.getChildByName("Off") as MovieClip).gotoAndPlay(1);
                    }
                    else
                    {
                        (star2.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    }

                    star2.getChildByName("Off").visible = true;
                    (star2.getChildByName("Gold") as MovieClip).gotoAndStop(1);
                    star2.getChildByName("Gold").visible = false;
                    break;
                case 1:
                    (star2.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    star2.getChildByName("Off").visible = false;
                    (star2.getChildByName("Gold") as MovieClip).gotoAndPlay(1);
                    star2.getChildByName("Gold").visible = true;
                    break;
            }
            

            // The new star plays only when the objective was gained in this run; its frame scripts
            // pop the coin that then flies.
            MovieClip star = ClipLevelCompleted.getChildByName("Stars").getChildByName("NewMidStar") as MovieClip;
            if (BonusScoreUpgrade > 0)
            {
                star.visible = true;
                star.gotoAndPlay(1);
            }
            else
            {
                star.visible = false;
                star.gotoAndStop(1);
            }

            MovieClip starLeft = ClipLevelCompleted.getChildByName("Stars").getChildByName("NewLeftStar") as MovieClip;
            MovieClip starRight = ClipLevelCompleted.getChildByName("Stars").getChildByName("NewRightStar") as MovieClip;
            starLeft.visible = false;
            starRight.visible = false;
        
        }
        else
        {
            star1.visible = true;
            star3.visible = true;
            band1.visible = true;
            band3.visible = true;
            iconMove.gotoAndStop(1);

            switch (_oldSaveS1)
            {
                case 0:
                    if (CollectableScoreUpgrade == 0)
                    {
                        (star1.getChildByName("Off") as MovieClip).gotoAndPlay(1);
                    }
                    else
                    {
                        (star1.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    }

                    star1.getChildByName("Off").visible = true;
                    (star1.getChildByName("Gold") as MovieClip).gotoAndStop(1);
                    star1.getChildByName("Gold").visible = false;
                    break;
                case 1:
                    (star1.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    star1.getChildByName("Off").visible = false;
                    (star1.getChildByName("Gold") as MovieClip).gotoAndPlay(1);
                    star1.getChildByName("Gold").visible = true;
                    break;
            }
            
            switch (_oldSaveS2)
            {
                case 0:
                    if (MoveScoreUpgrade == 0)
                    {
                        (star2.getChildByName("Off") as MovieClip).gotoAndPlay(1);
                    }
                    else
                    {
                        (star2.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    }

                    star2.getChildByName("Off").visible = true;
                    (star2.getChildByName("Gold") as MovieClip).gotoAndStop(1);
                    star2.getChildByName("Gold").visible = false;
                    break;
                case 1:
                    (star2.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    star2.getChildByName("Off").visible = false;
                    (star2.getChildByName("Gold") as MovieClip).gotoAndPlay(1);
                    star2.getChildByName("Gold").visible = true;
                    break;
            }
            
            switch (_oldSaveS3)
            {
                case 0:
                    if (TimeScoreUpgrade == 0)
                    {
                        (star3.getChildByName("Off") as MovieClip).gotoAndPlay(1);
                    }
                    else
                    {
                        (star3.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    }

                    star3.getChildByName("Off").visible = true;
                    (star3.getChildByName("Gold") as MovieClip).gotoAndStop(1);
                    star3.getChildByName("Gold").visible = false;
                    break;
                case 1:
                    (star3.getChildByName("Off") as MovieClip).gotoAndStop(1);
                    star3.getChildByName("Off").visible = false;
                    (star3.getChildByName("Gold") as MovieClip).gotoAndPlay(1);
                    star3.getChildByName("Gold").visible = true;
                    break;
            }
            
            // Same rule for each objective: left for people, middle for moves, right for time.
            MovieClip starLeft = ClipLevelCompleted.getChildByName("Stars").getChildByName("NewLeftStar") as MovieClip;
            if (CollectableScoreUpgrade > 0)
            {
                starLeft.visible = true;
                starLeft.gotoAndPlay(1);
            }
            else
            {
                starLeft.visible = false;
                starLeft.gotoAndStop(1);
            }

            MovieClip starMid = ClipLevelCompleted.getChildByName("Stars").getChildByName("NewMidStar") as MovieClip;
            if (MoveScoreUpgrade > 0)
            {
                starMid.visible = true;
                starMid.gotoAndPlay(1);
            }
            else
            {
                starMid.visible = false;
                starMid.gotoAndStop(1);
            }

            MovieClip starRight = ClipLevelCompleted.getChildByName("Stars").getChildByName("NewRightStar") as MovieClip;
            if (TimeScoreUpgrade > 0)
            {
                starRight.visible = true;
                starRight.gotoAndPlay(1);
            }
            else
            {
                starRight.visible = false;
                starRight.gotoAndStop(1);
            }
        }
	}
    
    /// <summary>
    /// Called at an Off star's Failed label. Moves the star to the top of the Stars group's display
    /// list so the failed animation draws above its neighbours.
    /// </summary>
    private void PlaySoundFailed(CEvent evt)
    {
        SwfCameraManager.Instance.PlaySound("Complete_NotDone");
    
        MovieClip movie = (MovieClip)evt.target;
        if (movie == null)
            return;

        // movie.parent is the result star, such as LeftStar, and its parent is the Stars group.
        MovieClip parent = movie.parent.parent as MovieClip;
        parent.setChildIndex(movie.parent, parent.numChildren - 1);
    }
    private void PlaySoundSuccess(CEvent evt)
    {
        SwfCameraManager.Instance.PlaySound("Complete_PreviousSuccess");
    }

    private void StarLandSound(CEvent evt)
    {
        SwfCameraManager.Instance.PlaySound("Complete_StarLand");
    }

    private void CurrencyPopSound(CEvent evt)
    {
        SwfCameraManager.Instance.PlaySound("Complete_CurrencyPop");
    }


    /// <summary>
    /// Called at a new star's PushTop label; raises that star above its siblings.
    /// </summary>
    private void PushTop(CEvent evt)
    {
        if(evt==null)
            return;
        MovieClip movie = (MovieClip)evt.target;
        if (movie == null)
            return;

        MovieClip parent = movie.parent as MovieClip;
        parent.setChildIndex(movie, parent.numChildren - 1);
    }
    
    /// <summary>
    /// At CoinPop, a middle star on a bonus level hides its single coin and pops the six bonus
    /// coins; any other star pops its own coin.
    /// </summary>
    private void CoinPop(CEvent evt)
    {
        MovieClip movie = (MovieClip)evt.target;
        MovieClip coin = movie.getChildByName("coin") as MovieClip;

        if (coin == _Coin2.parent && Game.currentLevelType == Game.LevelType.Bonus)
        {
            coin.gotoAndStop(1);
            coin.visible = false;

            StartCoinPop(_Coin2B1.parent as MovieClip);
            StartCoinPop(_Coin2B2.parent as MovieClip);
            StartCoinPop(_Coin2B3.parent as MovieClip);
            StartCoinPop(_Coin2B4.parent as MovieClip);
            StartCoinPop(_Coin2B5.parent as MovieClip);
            StartCoinPop(_Coin2B6.parent as MovieClip);
            return;
        }
        else
            StartCoinPop(coin);
    }
    /// <summary>
    /// Shows the coin wrapper, plays it from frame 2, and restarts its inner coins clip and that
    /// clip's first child from frame 1. Skipped for a null clip or one with no parent.
    /// </summary>
    private void StartCoinPop(MovieClip coin)
    {
        if (coin != null)
        {
            if (coin.parent != null)
            {
                coin.visible = true;
                coin.gotoAndPlay(2);

                (coin.getChildByName("coins") as MovieClip).gotoAndPlay(1);
                ((coin.getChildByName("coins") as MovieClip).getChildAt(0) as MovieClip).gotoAndPlay(1);
            }
        }
    }

    /// <summary>
    /// Stops the coin at its "stop" frame and raises its flight flag. _Coin2B1 raises _Coin2Move,
    /// which drives all six bonus coins.
    /// </summary>
    private void StartCoinMovement(CEvent evt)
    {
        MovieClip movie = (MovieClip)evt.target;
		movie.stop();
        if (movie == _Coin1)
            _Coin1Move = true;
        if (movie == _Coin2)
            _Coin2Move = true;
        if (movie == _Coin3)
            _Coin3Move = true;
        if (movie == _Coin2B1)
            _Coin2Move = true;
    }

    /// <summary>
    /// Shared target of most frame scripts: halts the clip that reached the label.
    /// </summary>
    private void Stop(CEvent evt)
    {
        
        MovieClip movie = (MovieClip)evt.target;
        movie.stop();
    }

    /// <summary>
    /// End of the meta notification intro. The content's parent is set to frame 3, playAll is
    /// called, and the parent is set to frame 3 again so it stays there; the nested Meta button is
    /// then reset to Up.
    /// </summary>
    private void MetaIntroEnded(CEvent evt)
    {
        MovieClip movie = (MovieClip)evt.target;
        MovieClip parent = movie.parent as MovieClip;
        parent.gotoAndStop(3);
        parent.playAll();
        parent.gotoAndStop(3);
        MovieClip meta = (_Btn_Meta.getChildAt(0) as MovieClip);
        MovieClip metaButton = (meta.getChildByName("Meta") as MovieClip);
        metaButton.gotoAndStop("Up");
    }

    /// <summary>
    /// Returns true only when the screen is already in the requested state; a real change, or a
    /// missing stage, returns false. Hiding kills both clips and frees the panel texture, and
    /// showing recovers that texture and adds both clips to the stage.
    /// </summary>
    public bool UpdateVisibility(bool display)
	{
        if (IsVisible == display)
        {
            return true;
        }
		
		
		
		if (mStage==null)
			return false;
		
		if (!display)
		{
			MovieClipUtils.Kill(ClipLevelCompleted);
			MovieClipUtils.Kill(ClipCoinsCounter);
			IsVisible=false;
            MovieClipUtils.FreeTexture("swf/Yuki_UI_LevelCompleted.swf/Yuki_UI_LevelCompleted.swf_Tex0", true);

		}
		else
		{
			
			// The first show builds the clips and their frame scripts.
			if (!IsStarted)
			{
				Start();
			}
            MovieClipUtils.RecoverTexture("swf/Yuki_UI_LevelCompleted.swf/Yuki_UI_LevelCompleted.swf_Tex0", true);
            mStage.addChild(ClipLevelCompleted);
            ClipLevelCompleted.visible = true;
			
			mStage.addChild(ClipCoinsCounter);
            ClipCoinsCounter.visible = true;

            IsVisible = true;
			FlurryAnalyticsManager.Instance().LogEvent("LevelCompleted");
		}
		
		return false;
	
	}
	
	public bool IsActive
	{									 
		get{return IsVisible; }
	}
	
	/// <summary>
	/// The Next button shows its VIDEO child at level 60 and its NEXT child otherwise, rechecked
	/// every frame. Skipped when the clip has no VIDEO child.
	/// </summary>
	public void LateUpdate()
	{
        if (!IsVisible)
            return;
        
		if (_Btn_Next.getChildByName("VIDEO") != null)
		{
            if (Game.currentLevel == 60)
            {
                _Btn_Next.getChildByName("VIDEO").visible = true;
                _Btn_Next.getChildByName("NEXT").visible = false;
            }
            else
            {
                _Btn_Next.getChildByName("VIDEO").visible = false;
                _Btn_Next.getChildByName("NEXT").visible = true;
            }
		}
	}
    
    /// <summary>
    /// Keeps the counter at the top right and moves each flying coin toward HidePortal, 50 scaled
    /// units left of the right edge and 30 down.
    /// </summary>
    public void Update()
    {
       
	    if (!IsVisible)
		    return;
		
	   MovieClipUtils.SetPosition(ClipCoinsCounter,SpriteAlignment.TopRight);
	   Vector2 HidePortal=new Vector2(MovieClipUtils.ScreenWidthScaled-50, 30);
	   
	   // Each step adds the distance times the counter. With the counter at 0 on the first frame
	   // the coin stays put; at 0.5 a step covers half the remaining distance, and at 1 it covers
	   // all of it. Arrival is tested on the x distance measured before the step, under 3 units.
	   if ((_Coin1!=null)&&( _Coin1Move))
	   {
		   Vector2 pos = _Coin1.localToGlobal(Vector2.zero);
                // The global position is divided by SCALE_Y on both axes so it can be compared
                // with HidePortal's scaled units.
                pos.x /= MovieClipUtils.SCALE_Y;
                pos.y /= MovieClipUtils.SCALE_Y;
			_Coin1.x+=(HidePortal.x-pos.x)*Coin1MoveCounter/CoinMovingSpeed;
			_Coin1.y+=(HidePortal.y-pos.y)*Coin1MoveCounter/CoinMovingSpeed;
			Coin1MoveCounter+=CoinMovingSpeed*Time.deltaTime;
			if (Mathf.Abs(HidePortal.x-pos.x)<3)			
			{
				// On arrival: hide the coin, add one to the shown balance, play the counter's
				// new_coin animation, and update the meta button.
				_Coin1.stopAll();
				_Coin1.gotoAndStop(1);
				_Coin1.visible=false;
				TextField txt = ClipCoinsCounter.getChildByName("CoinsTxt") as TextField;
				// The text is written only by UpdateCoins and by the landing code, so it holds an
				// integer.
				int current = int.Parse(txt.text);
				current++;
				
				txt.text = current.ToString();
                SwfCameraManager.Instance.PlaySound("Complete_CurrencyAdded");
                _Coin1Move = false;
				
				ClipCoinsCounter.gotoAndPlay("new_coin");
				
				if (current>=MetaBalance.GetLowestCost())
				{
                    // The notification starts only while the button is still on its plain frame,
                    // so it does not restart on every landing coin.
                    if (_Btn_Meta.currentFrame == 1)
                    {
                        _Btn_Meta.gotoAndStop(2);
                        (_Btn_Meta.getChildAt(0) as MovieClip).gotoAndPlay(1);
                        (_Btn_Meta.getChildAt(0) as MovieClip).playAll();
                        SwfCameraManager.Instance.PlaySound("Complete_MetaNotif");
                    }
				}
				else
				{
					_Btn_Meta.gotoAndStop(1);
				}
			}
	   }
	   // The shared counter advances once per frame before the coins move. On bonus levels the
	   // single coin is hidden and parked off screen while the six bonus coins fly, and the flag
	   // clears once none of them is visible and moving.
	   if ((_Coin2!=null)&&( _Coin2Move))
	   {
            bool result = false;
            Coin2MoveCounter += CoinMovingSpeed * Time.deltaTime;

            if (Game.currentLevelType == Game.LevelType.Bonus)
            {
                (_Coin2.parent as MovieClip).visible = false;
                (_Coin2.parent as MovieClip).gotoAndStop(1);
                _Coin2.gotoAndStop(1);
                _Coin2.visible = false;
                result |= AnimateCoin(_Coin2B1, HidePortal);
                result |= AnimateCoin(_Coin2B2, HidePortal);
                result |= AnimateCoin(_Coin2B3, HidePortal);
                result |= AnimateCoin(_Coin2B4, HidePortal);
                result |= AnimateCoin(_Coin2B5, HidePortal);
                result |= AnimateCoin(_Coin2B6, HidePortal);
                _Coin2.x=-500;
                _Coin2.y=-500;
            }
            else
                result |= AnimateCoin(_Coin2, HidePortal);

            if (!result)
                _Coin2Move = false;

	   }

	   // Same flight as _Coin1, with its own counter.
	   if ((_Coin3!=null)&&( _Coin3Move))
	   {
		   Vector2 pos = _Coin3.localToGlobal(Vector2.zero);
            pos.x /= MovieClipUtils.SCALE_Y;
            pos.y /= MovieClipUtils.SCALE_Y;
			_Coin3.x+=(HidePortal.x-pos.x)*Coin3MoveCounter/CoinMovingSpeed;
			_Coin3.y+=(HidePortal.y-pos.y)*Coin3MoveCounter/CoinMovingSpeed;
			Coin3MoveCounter+=CoinMovingSpeed*Time.deltaTime;
			if (Mathf.Abs(HidePortal.x-pos.x)<3)			
			{
				_Coin3.visible=false;
				_Coin3.stopAll();
				_Coin3.gotoAndStop(1);
				TextField txt = ClipCoinsCounter.getChildByName("CoinsTxt") as TextField;
				int current = int.Parse(txt.text);
				current++;
				txt.text = current.ToString();
                 SwfCameraManager.Instance.PlaySound("Complete_CurrencyAdded");
                _Coin3Move = false;
				
				ClipCoinsCounter.gotoAndPlay("new_coin");
				
				if (current>=MetaBalance.GetLowestCost())
				{
                    if (_Btn_Meta.currentFrame == 1)
                    {
                        _Btn_Meta.gotoAndStop(2);
                        (_Btn_Meta.getChildAt(0) as MovieClip).gotoAndPlay(1);
                        (_Btn_Meta.getChildAt(0) as MovieClip).playAll();
                        SwfCameraManager.Instance.PlaySound("Complete_MetaNotif");
                    }
				}
				else
				{
					_Btn_Meta.gotoAndStop(1);
				}
			}
	   }

    }

    /// <summary>
    /// Moves one coin a step toward dest using Coin2MoveCounter. Returns false for a hidden coin or
    /// for one that just landed, after adding one to the counter text, and true while the coin is
    /// still in flight.
    /// </summary>
    private bool AnimateCoin(MovieClip coin, Vector2 dest)
    {
        if (!coin.visible)
            return false; //didn't move

        Vector2 pos = coin.localToGlobal(Vector2.zero);
        pos.x /= MovieClipUtils.SCALE_Y;
        pos.y /= MovieClipUtils.SCALE_Y;
        coin.x += (dest.x - pos.x) * Coin2MoveCounter / CoinMovingSpeed;
        coin.y += (dest.y - pos.y) * Coin2MoveCounter / CoinMovingSpeed;
        if (Mathf.Abs(dest.x - pos.x) < 3)
        {
            coin.stopAll();
            coin.gotoAndStop(1);
            coin.visible = false;
            TextField txt = ClipCoinsCounter.getChildByName("CoinsTxt") as TextField;
            int current = int.Parse(txt.text);
            current++;
            SwfCameraManager.Instance.PlaySound("Complete_CurrencyAdded");
            txt.text = current.ToString();

            ClipCoinsCounter.gotoAndPlay("new_coin");

            if (current >= MetaBalance.GetLowestCost())
            {
                if (_Btn_Meta.currentFrame == 1)
                {
                    _Btn_Meta.gotoAndStop(2);
                    (_Btn_Meta.getChildAt(0) as MovieClip).gotoAndPlay(1);
                    (_Btn_Meta.getChildAt(0) as MovieClip).playAll();
                    SwfCameraManager.Instance.PlaySound("Complete_MetaNotif");
                }
            }
            else
            {
                _Btn_Meta.gotoAndStop(1);
            }

            return false; //move end
        }
        return true; //still moving
    }
}
