/*
 * Runs the SWF user interface on the overlay camera from one object that persists across scenes.
 * It owns the main screen, level selector, in-game and level-completed controllers, passes Update
 * and LateUpdate on to them, and shows the intro, outro, splash, loading and snap-view clips on
 * one shared stage. Awake keeps only the first instance, loads the sound prefabs and, on a first
 * run (PlayedOnce is 0), builds the intro. Start then fetches the stage, which every later
 * addChild needs. Skip clicks and intro or outro frame labels lead into LoadIntroLevel or the
 * credits. The KillIntro and KillOutro flags put off freeing those assets until Update sees that
 * no level is loading.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.display;
using pumpkin.swf;

public class SwfCameraManager : MonoBehaviour
{
	public delegate void LoadingComplete();

	public const int MAX_PAGES = 6;

	/// <summary>
	/// Set by the first Awake. Later copies destroy themselves, so the static accessors below
	/// always read this object.
	/// </summary>
	private static SwfCameraManager _Instance;

	/// <summary>
	/// Raised only from SetLoading(false), after the loading clip has been detached and stopped.
	/// </summary>
	public event LoadingComplete OnLoadingComplete;

	/// <summary>
	/// Assigned in Start from the overlay camera and null before that. Methods that add children
	/// therefore need Start to have run.
	/// </summary>
	private Stage mStage;

	private MovieClip ClipLoading;
	private MovieClip ClipProgress;

	private MovieClip ClipBoutte;
	private MovieClip ClipMeta;

	private MovieClip ClipInGame;
	private MovieClip ClipInGameBonus;
	private MovieClip ClipLevelCleared;

	private MovieClip ClipIntro;
	private MovieClip ClipSplash;
	private MovieClip ClipSkip;
	private MovieClip ClipOutro;

	private SwfLevelSelector _LevelSelector;
	private SwfLevelCompleted _LevelCompleted;
	private SwfInGame _InGame;
	private SwfMainScreen _MainScreen;

	/// <summary>
	/// Stops the end frame script and a skip click from both starting the scene load. StartIntro
	/// clears it so a replay can load again.
	/// </summary>
	private bool LoadingIntro = false;

	public Camera CrossPromoCam;


	[Serializable]
	public class UISounds {
		public AudioClip CoinReward;
	}

	[Serializable]
	public class CloudsSpeed {
		public float Cloud_1_Speed;
		public float Cloud_2_Speed;
		public float Cloud_3_Speed;
		public float Cloud_4_Speed;
	}

	public CloudsSpeed CloudSpeed;

	public List<GameObject> sounds = new List<GameObject>();
	/// <summary>
	/// Maps each instantiated sound's name, with the clone suffix removed, to its object. Each
	/// surviving Awake clears and rebuilds it.
	/// </summary>
	public static Dictionary<string, GameObject> soundList = new Dictionary<string, GameObject>();

	/// <summary>
	/// Returns the source it played, or null when audio is off or the mapped object is null.
	/// </summary>
	public AudioSource PlaySound(string clipName) {

		if (!Game.AudioEnabled)
			return null;

		GameObject Sound = soundList[clipName];
		if (Sound!=null) {
			Sound.audio.Play();
			return Sound.audio;
		}
		return null;
	}

	private MovieClip ClipSnapView; 
	public void AskForReview()
	{
		if (Application.systemLanguage == SystemLanguage.French)
			EtceteraAndroid.askForReview(2, 24, 24, "Notez cette app", "Voulez-vous prendre une minute pour noter cette app?", false);
		else 
			EtceteraAndroid.askForReview(2, 24, 24, "Rate this app", "Rate our game or get Nun-jutsued!", false);
	}

	private void OnApplicationPause(bool paused) {
		// Pauses the game only when it is active and not already paused. Coming back from the
		// background does nothing here.
		if(paused && InGame != null && InGame.IsActive && !Game.gameIsPaused) {
			InGame.PauseGame();
		}
	}
	

	/// <summary>
	/// On true, pauses play and shows the snap-view clip, which is built only once. On false, kills
	/// the clip, unloads its swf (and the low variant on narrow screens) and clears the field so
	/// the next true builds it again.
	/// </summary>
	public void OnWindowsSnapView(bool paused) {
		if (paused) {
			if(InGame != null && InGame.IsActive && !Game.gameIsPaused) {
				InGame.PauseGame();
			}
			if (ClipSnapView == null) {
				ClipSnapView = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_SnapView.swf", "icone"));
				ClipSnapView.stopAll();
				mStage.addChild(ClipSnapView);
			}
		} else {
			MovieClipUtils.Kill(ClipSnapView);
			MovieClipPlayer.unloadSwf("swf/Yuki_UI_SnapView.swf");
			if (Screen.width < MovieClipUtils.LOW_RESOLUTION_WIDTH) {
				MovieClipPlayer.unloadSwf("swf/Yuki_UI_SnapView.swf.low");
			}
			ClipSnapView = null;
		}
	}

	MovieClipOverlayCameraBehaviour MCOverlayCam;

	void Awake() {
		// These settings run before the duplicate check, so they apply even when this copy is
		// about to destroy itself.
		Application.targetFrameRate = 30;		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		MCOverlayCam = camera.GetComponent<MovieClipOverlayCameraBehaviour>();
		
		float ratio = Screen.height/ MovieClipUtils.REFERENCE_HEIGHT;
		
		camera.GetComponent<MovieClipOverlayCameraBehaviour>().stageScale = new Vector2(
			ratio,
			ratio
			);
		// A later instance is destroyed at once and returns here. The first one, kept alive by
		// DontDestroyOnLoad below, keeps all the state.
		if (SwfCameraManager._Instance != null) {
			GameObject.DestroyImmediate(gameObject);
			return ;
		}
		// A stored 0 means enabled, so a missing key (default 0) leaves both audio and music on.
		Game.AudioEnabled = PlayerPrefs.GetInt("AudioEnabled", 0) == 0;
		Game.MusicEnabled = PlayerPrefs.GetInt("MusicEnabled", 0) == 0;
		// Update fades the music back toward this volume whenever no gameplay, intro or outro is
		// running.
		InitialMusicVolume = audio.volume;
		SwfCameraManager._Instance = this;
		DontDestroyOnLoad(gameObject);
		
		MovieClipOverlayCameraBehaviour.overlayCameraName = "SwfCamera";
		_LevelSelector = new SwfLevelSelector();
		_LevelCompleted = new SwfLevelCompleted();
		_InGame = new SwfInGame();
		_MainScreen = new SwfMainScreen();

		//Prepare sound system
		soundList.Clear();
		for (int i = 0; i < sounds.Count; i++) {
			sounds[i] = Instantiate(sounds[i]) as GameObject;
			if(sounds[i] != null) {
				// Instantiate names each copy "name(Clone)". Cutting that suffix off turns a copy
				// named "Coin(Clone)" back into the key "Coin". Two prefabs with the same name
				// would make Add throw.
				soundList.Add(sounds[i].name.Substring(0, sounds[i].name.Length - "(Clone)".Length), sounds[i]);
			}
			sounds[i].transform.parent = gameObject.transform;
		}
		
		int PlayedOnce = PlayerPrefs.GetInt("PlayedOnce", 0);
		
		// First run: hide the menus and build the intro, held at frame 1. Start moves it to frame
		// 2 and adds it to the stage once mStage exists.
		if (PlayedOnce == 0) {
			
			MainScreen.UpdateVisibility(false);
			LevelSelector.UpdateVisibility(false);
			
			// play the intro swf if it's the first time the player runs the game
			ClipIntro = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_Intro.swf","Intro"));
			ClipIntro.stopAll();
			// These labels hook the timeline. "end" starts the level load, "ShowSkip" adds the
			// skip button and "StartAudio" plays the intro sound.
			ClipIntro.addFrameScript(ClipIntro.getFrameLabel("end"), OnIntroEnd);
			ClipIntro.addFrameScript(ClipIntro.getFrameLabel("ShowSkip"), OnIntroShowSkip);
			ClipIntro.addFrameScript(ClipIntro.getFrameLabel("StartAudio"), OnIntroStartAudio);
			ClipIntro.gotoAndPlay(1);
			
			// The skip button shows its "Down" frame on press and "Up" on release or leave, and a
			// click skips the intro. It joins the stage only when the intro reaches "ShowSkip".
			ClipSkip = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_Intro.swf","SkipBtn"));
			ClipSkip.stopAll();
			ClipSkip.addEventListener(MouseEvent.MOUSE_DOWN, OnButtonDown);
			ClipSkip.addEventListener(MouseEvent.MOUSE_LEAVE, OnButtonUp);
			ClipSkip.addEventListener(MouseEvent.MOUSE_UP, OnButtonUp);
			ClipSkip.addEventListener(MouseEvent.CLICK, OnSkipClicked);
			// Stops the button when its timeline reaches "Up", so it rests on that frame.
			ClipSkip.addFrameScript(ClipSkip.getFrameLabel("Up"), Stop);

			ClipSkip.mouseChildrenEnabled=false;
			
			ClipSkip.alpha=0.5f;
			MovieClipUtils.SetPosition(ClipSkip, SpriteAlignment.BottomLeft);
			ClipSkip.gotoAndStop(1);
		} else {
          // With DisableAutoStart set, a returning player gets no menus started here. Start
          // likewise skips showing them and the splash.
          if (DisableAutoStart == false)
          {
			_LevelSelector.Start();
			_MainScreen.Start();
          }
		}

	}


	/// <summary>
	/// Ignored while a level loads, so no button shows as pressed. OnButtonUp still resets the
	/// frame to "Up".
	/// </summary>
	private void OnButtonDown(CEvent evt){
		// blocks buttons from being pressed while loading
		if(LoadingProgressScript.IsLoading) {
			return;
		}
		
		MovieClip ClipDown = (MovieClip)evt.target;
		if (ClipDown == null) {
			return;
		}
		ClipDown.gotoAndStop("Down");
	}
	
	private void OnButtonUp(CEvent evt){
		MovieClip ClipUp = (MovieClip)evt.target;
		if (ClipUp == null) {
			return;
		}
		ClipUp.gotoAndStop("Up");
	}

	private void OnSkipClicked(CEvent evt) {
		MovieClip ClipClicked = (MovieClip)evt.target;
		if (ClipClicked == null) {
			return;
		}
		if(!LoadingIntro)
		{
			LoadIntroLevel();
		}
		
		//Log different event if user is replaying the intro
		int PlayedOnce = PlayerPrefs.GetInt("PlayedOnce", 0);
		if(PlayedOnce > 0) {
			GoogleUniversalAnalytics.Instance.sendAppScreenHit("Intro_Replay_Skip");
			FlurryAnalyticsManager.Instance().LogEvent("Intro_Replay_Skip");
		} else {
			GoogleUniversalAnalytics.Instance.sendAppScreenHit("Intro_Skip");
			FlurryAnalyticsManager.Instance().LogEvent("Intro_Skip");
		}

		// The button is hidden and disabled, not removed. StartIntro turns both back on for a
		// replay.
		ClipSkip.mouseEnabled=false;
		ClipSkip.visible = false;
	}

	public float CreditsScrollSpeed = 1f;

	private void Stop(CEvent evt) {
		MovieClip ClipStop = evt.target as MovieClip;
		ClipStop.stop();
	}

	/// <summary>
	/// Ignores clicks in the first second after startTime. Once a click is accepted, ending stays
	/// true, so the "out" section plays only once.
	/// </summary>
	private void OnIntroClick(CEvent evt) {
		if (ending) {
			return;
		}
		if(Time.time - startTime < 1) {
			return;
		}
		ClipIntro.gotoAndPlay("out");
		ending = true;
        IsInIntro = false;
	}
    
    private void OnOutroStartAudio(CEvent evt) {
        
        Instance.PlaySound("Outro_Audio");
    }
    
    private void OnIntroStartAudio(CEvent evt) {
        
        Instance.PlaySound("Intro_Audio");
    }
    
	private void OnIntroShowSkip(CEvent evt) {
		mStage.addChild(ClipSkip);
	}

	private void LoadIntroLevel() {

		// A first run loads the scene as the Intro level type and a replay loads it as Standard.
		// Both start at level 1.
		int PlayedOnce = PlayerPrefs.GetInt("PlayedOnce", 0);
		if (PlayedOnce == 0) {
			Game.currentLevelType = Game.LevelType.Intro;
		} else {
			Game.currentLevelType = Game.LevelType.Standard;
		}
		LoadingIntro = true;
		Game.currentLevel = 1;
		LevelStarter.LaunchSource = "Direct";

		// Frees the level selector's texture before the async scene load begins.
		MovieClipUtils.FreeTexture("NG_UI_LevelSelector.swf", true);

		// Stored so that loading code and LateUpdate can check isDone on the same operation.
		LoadingProgressScript.ActiveLoader = Application.LoadLevelAsync("LevelsForest");

		GoogleUniversalAnalytics.Instance.sendAppScreenHit("Intro_End");
		FlurryAnalyticsManager.Instance().LogEvent("Intro_End");
	}

	private void OnIntroEnd(CEvent evt) {

		// Reached at the "end" label. It starts the load unless a skip already did, then stops
		// every clip except the speedlines child.
		Stop(evt);

		if(!LoadingIntro)
		{
			LoadIntroLevel();
		}

		ClipSkip.visible = false;
		ClipIntro.stopAll();
		(ClipIntro.getChildByName("speedlines") as MovieClip).playAll();

        IsInIntro = false;
	}

	private void OnOutroEnd(CEvent evt) {
		Stop(evt);
		// The outro ends by resetting to level 1 Standard and opening the credits. ClipOutro stays
		// on the stage, where LateUpdate keeps it just under the credits, until KillOutro frees
		// it.
		Game.currentLevel = 1;
		Game.currentLevelType = Game.LevelType.Standard;

		LevelStarter.LaunchSource = "Direct";

		ClipOutro.stopAll();
		MainScreen.OpenCredits();
		
		GoogleUniversalAnalytics.Instance.sendAppScreenHit("Outro_End");
		FlurryAnalyticsManager.Instance().LogEvent("Outro_End");

        IsInOutro = false;
	}

	/// <summary>
	/// Set elsewhere to request teardown. Update acts on the flag only once no load is running,
	/// then clears it.
	/// </summary>
	public bool KillIntro = false;

	public bool KillOutro = false;


	public static SwfCameraManager Instance {
		get { return _Instance; }
	}

	public static SwfInGame InGame {
		get {
			// Each static accessor returns null until the first Awake has stored an instance.
			if (_Instance == null) {
				return null;
			}
			return _Instance._InGame;
		}
	}


	public static SwfLevelCompleted LevelCompleted {
		get {
			if (_Instance == null) {
				return null;
			}
			return _Instance._LevelCompleted;
		}
	}
	
	public static SwfLevelSelector LevelSelector {
		get {
			if (_Instance == null) {
				return null;
			}
			return _Instance._LevelSelector;
		}
	}

	public static SwfMainScreen MainScreen {
		get {
			if (_Instance == null) {
				return null;
			}
			return _Instance._MainScreen;
		}
	}
	public bool DisableAutoStart = false;

	private float InitialMusicVolume;

	// Use this for initialization
	void Start () {
		// Runs after Awake, so on a first run ClipIntro already exists and can be placed on the
		// stage fetched here.
		mStage = MovieClipOverlayCameraBehaviour.instance.stage;

		ClipLoading = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_Loading.swf","Loading"));
		ClipLoading.mouseEnabled = false;
		ClipLoading.mouseChildrenEnabled = false;
		ClipLoading.stopAll();

		_LevelSelector.SetStage(mStage);
		_LevelCompleted.SetStage(mStage);
		_LevelCompleted.UpdateVisibility(false);
		_InGame.SetStage(mStage);
		_InGame.UpdateVisibility(false);
		_MainScreen.SetStage(mStage);
		_MainScreen.UpdateVisibility(false);

		int PlayedOnce = PlayerPrefs.GetInt("PlayedOnce", 0);
		if (PlayedOnce == 0) {
			GoogleUniversalAnalytics.Instance.sendAppScreenHit("Intro_Start");
			FlurryAnalyticsManager.Instance().LogEvent("Intro_Start");
			// Awake left the intro stopped at frame 1, so playback starts from frame 2.
			ClipIntro.gotoAndPlay(2);
			CrossPromoCam.enabled = false;
			mStage.addChild(ClipIntro);
			startTime = Time.time;
		} else {
           
			int AudioEnabled = PlayerPrefs.GetInt("AudioEnabled");

			if ( AudioEnabled == 0) {
				Game.AudioEnabled =  true;
			} else {
				Game.AudioEnabled =  false;
			}

			int MusicEnabled = PlayerPrefs.GetInt("MusicEnabled");

			if ( MusicEnabled == 0) {
				Game.MusicEnabled =  true;
			} else {
				Game.MusicEnabled =  false;
			}
           if (DisableAutoStart == false)
           {
               _LevelSelector.UpdateVisibility(true);
                _MainScreen.UpdateVisibility(true);

                // The splash draws on top for TimeSplash seconds, after which Update removes it.
                ClipSplash = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_MainScreen.swf", "SplashAllalor"));
                ClipSplash.stopAll();
                MovieClipUtils.SetPosition(ClipSplash, SpriteAlignment.Center);
                mStage.addChild(ClipSplash);
           }
		}
		FlurryAnalyticsManager.Instance().LogEvent("Main");

	}

	public void LateUpdate() {
		if (_MainScreen != null) {
			_MainScreen.LateUpdate();
		}
		if (_LevelSelector != null) {
			_LevelSelector.LateUpdate();
		}
		if (_LevelCompleted != null) {
			_LevelCompleted.LateUpdate();
		}
		// The cross-promotion camera is off while any full-screen content shows: credits, a
		// playing intro or outro, an unfinished load, an open selector window or the splash.
		if (MainScreen != null && MainScreen.IsInCredits 
		    || ClipOutro != null && ClipOutro.isPlaying
		    || ClipIntro != null && ClipIntro.isPlaying
		    || LoadingProgressScript.ActiveLoader != null && !LoadingProgressScript.ActiveLoader.isDone
		    || LevelSelector != null && LevelSelector.WindowOpened
		    || ClipSplash != null) {
			CrossPromoCam.enabled = false;	
		} else {
			CrossPromoCam.enabled = true;
		}

		// Each block below moves its clip to the top in turn, so later blocks win: the snap view
		// ends above the splash, which ends above loading, skip, intro and outro.
		if (ClipOutro != null && ClipOutro.parent == mStage) {
			// During credits the outro sits one index below the credits clip, so the credits draw
			// over it.
			if (MainScreen.IsInCredits) { 
				int i = mStage.getChildIndex(MainScreen.ClipCredits);
				mStage.setChildIndex(ClipOutro, i - 1);
			} else if (mStage.numChildren > 1){
				mStage.setChildIndex(ClipOutro, mStage.numChildren - 1);
			}
			
			// The outro scales by height against 720. A scaled height of 1080 gives 1.5.
			float scale = MovieClipUtils.ScreenHeightScaled / 720f;
			ClipOutro.scaleY = scale;		
			ClipOutro.scaleX = scale;
			MovieClipUtils.SetPosition(ClipOutro, SpriteAlignment.Center);
		}

		if (ClipIntro != null && ClipIntro.parent == mStage) {
			if (mStage.numChildren > 1){
				mStage.setChildIndex(ClipIntro, mStage.numChildren - 1);
			}
			// The skip button is raised above the intro that was just moved to the top.
			if (ClipSkip.parent == mStage) {
				mStage.setChildIndex(ClipSkip, mStage.numChildren - 1);
				MovieClipUtils.SetPosition(ClipSkip, SpriteAlignment.BottomRight);
			}
			
			// The intro scales by width against 1280. A scaled width of 640 gives 0.5.
			float scale = MovieClipUtils.ScreenWidthScaled / 1280f;
			ClipIntro.scaleY = scale;		
			ClipIntro.scaleX = scale;
      MovieClipUtils.SetPosition(ClipIntro, SpriteAlignment.Center);
		}
        if (ClipLoading != null && ClipLoading.parent == mStage)
        {
            if (mStage.numChildren > 1)
            {
                mStage.setChildIndex(ClipLoading, mStage.numChildren-1);
            }
            MovieClipUtils.SetPosition(ClipLoading, SpriteAlignment.BottomRight);
        }

        if (ClipSplash != null && ClipSplash.parent == mStage)
        {
            if (mStage.numChildren > 1)
            {
                mStage.setChildIndex(ClipSplash, mStage.numChildren - 1);
            }
        }

		if (ClipSnapView != null && ClipSnapView.parent == mStage) {
			if (mStage.numChildren > 1){
				mStage.setChildIndex(ClipSnapView, mStage.numChildren - 1);
			}
			// Centres the clip in stage units by dividing half the screen size by the stage scale.
			// A 1280-wide screen at scale 0.5 gives x = 640 / 0.5 = 1280.
			ClipSnapView.x = mStage.screenWidth / 2f * (1f / MCOverlayCam.stageScale.x);
			ClipSnapView.y = mStage.screenHeight / 2f * (1f / MCOverlayCam.stageScale.y);
		}
        
    }

	public void SetLoading(bool isLoading) {
		// Does nothing until Start has created ClipLoading. A true call adds the clip once and
		// plays it.
		if (ClipLoading == null) {
			return;
		}
		if (isLoading) {
			if (ClipLoading.parent != mStage) {
				mStage.addChild(ClipLoading);
			}
			ClipLoading.playAll();
		} else {
			MovieClipUtils.Detatch(ClipLoading);
			ClipLoading.stopAll();
			if (OnLoadingComplete != null) {
				OnLoadingComplete();
			}
		}
	}

    /// <summary>
    /// Disabling only mutes the music. Enabling unmutes it and restarts the track from time zero.
    /// </summary>
    public void SetMusicEnabled(bool isEnabled)
    {
        if (!isEnabled) {
            Instance.audio.mute = true;
        } else {
            Instance.audio.mute = false;
            Instance.audio.time = 0f;
            Instance.audio.Stop();
            Instance.audio.Play();
        }
    }

	/// <summary>
	/// Replays the intro from the menus. It rebuilds the intro and skip clips if KillIntro freed
	/// them and re-enables the skip button. It clears LoadingIntro so the end frame or a skip can
	/// load the level again, and adds the clips only if they have no parent.
	/// </summary>
	public void StartIntro() {

		MainScreen.UpdateVisibility(false);
		LevelSelector.UpdateVisibility(false);

        if (ClipIntro == null) {
			ClipIntro = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_Intro.swf","Intro"));
			
			ClipIntro.stopAll();
			ClipIntro.addFrameScript(ClipIntro.getFrameLabel("end"), OnIntroEnd);
			ClipIntro.addFrameScript(ClipIntro.getFrameLabel("ShowSkip"), OnIntroShowSkip);
			ClipIntro.addFrameScript(ClipIntro.getFrameLabel("StartAudio"), OnIntroStartAudio);

			ClipSkip = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_Intro.swf","SkipBtn"));
			ClipSkip.stopAll();
			ClipSkip.addEventListener(MouseEvent.MOUSE_DOWN, OnButtonDown);
			ClipSkip.addEventListener(MouseEvent.MOUSE_LEAVE, OnButtonUp);
			ClipSkip.addEventListener(MouseEvent.MOUSE_UP, OnButtonUp);
			ClipSkip.addEventListener(MouseEvent.CLICK, OnSkipClicked);
			ClipSkip.addFrameScript(ClipSkip.getFrameLabel("Up"), Stop);

			ClipSkip.mouseChildrenEnabled=false;
			ClipSkip.alpha=0.5f;
			MovieClipUtils.SetPosition(ClipSkip, SpriteAlignment.BottomLeft);
			ClipSkip.gotoAndStop(1);
		}

		GoogleUniversalAnalytics.Instance.sendAppScreenHit("Intro_Replay_Start");
		FlurryAnalyticsManager.Instance().LogEvent("Intro_Replay_Start");
		ClipSkip.visible = true;
		ClipSkip.mouseEnabled = true;
		LoadingIntro = false;
		ClipIntro.gotoAndPlay(2);
		CrossPromoCam.enabled = false;

		if(ClipIntro.parent == null) {
			mStage.addChild(ClipIntro);
		}
		if(ClipSkip.parent == null) {
			mStage.addChild(ClipSkip);
		}
		startTime = Time.time;
        IsInIntro = true;
	}


	public bool IsInIntro = false;
	public bool IsInOutro = false;

	/// <summary>
	/// Set when the intro or outro starts. OnIntroClick measures its one-second lockout from this
	/// time.
	/// </summary>
	private float startTime;
	private bool ending;
	public void StartOutro() {

		// The clip is built once and kept until KillOutro frees it. Later calls reuse it and
		// restart it at frame 2.
		if (ClipOutro == null) {
			ClipOutro = new MovieClip(MovieClipUtils.GetResolutionPath("Yuki_UI_Outro.swf","Outro"));
			ClipOutro.stopAll();
			ClipOutro.addFrameScript(ClipOutro.getFrameLabel("End"), OnOutroEnd);
            ClipOutro.addFrameScript(ClipOutro.getFrameLabel("StartAudio"), OnOutroStartAudio);
			ClipOutro.gotoAndPlay(1);
		}
        
        IsInOutro = true;
		
		GoogleUniversalAnalytics.Instance.sendAppScreenHit("Outro_Start");
		FlurryAnalyticsManager.Instance().LogEvent("Outro_Start");
		ClipOutro.gotoAndPlay(2);
		CrossPromoCam.enabled = false;
		mStage.addChild(ClipOutro);
		

		startTime = Time.time;
	}


    void Update() {

		if (_LevelSelector != null) {
			_LevelSelector.Update();
		}
		if (_LevelCompleted != null) {
			_LevelCompleted.Update();
		}
		if (_InGame != null) {
			_InGame.Update();
		}
		if (_MainScreen != null) {
			_MainScreen.Update();
		}

		if(ClipSplash != null)
		{

			// TimeSplash counts down from 1.5 seconds and is never reset, so the splash goes away
			// only once. At 30 fps that takes about 45 frames.
			if(TimeSplash > 0)
			{
				TimeSplash -= Time.deltaTime;
			}
			else
			{
				mStage.removeChild(ClipSplash);
				ClipSplash = null;
			}

		}

		if(KillOutro)
		{
			// Teardown waits for the load to finish. It kills the clip, destroys the materials for
			// texture pages 0 and 1 and unloads the swf (plus the low variant on narrow screens).
			// It then unloads unused assets and runs garbage collection.
			if(!LoadingProgressScript.IsLoading) {
				MovieClipUtils.Kill(ClipOutro);
				KillOutro = false;
				ClipOutro = null;
				
				
				string key = MovieClipUtils.GetTextureResolutionPath("Yuki_UI_Outro.swf", 0);
				if(TextureManager.instance.materials.ContainsKey(key)) {
					Destroy(TextureManager.instance.materials[key]);
				}
				key = MovieClipUtils.GetTextureResolutionPath("Yuki_UI_Outro.swf", 1);
				if(TextureManager.instance.materials.ContainsKey(key)) {
					Destroy(TextureManager.instance.materials[key]);
				}
				
				MovieClipPlayer.unloadSwf("swf/Yuki_UI_Outro.swf");
				if (Screen.width < MovieClipUtils.LOW_RESOLUTION_WIDTH) {
					MovieClipPlayer.unloadSwf("swf/Yuki_UI_Outro.swf.low");
				}
				
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
			}
		}


		if(KillIntro)
		{
			// Same teardown for the intro, with texture pages 0 to 2. The skip button's listeners
			// are removed before the button itself is killed.
			if(!LoadingProgressScript.IsLoading) {
				
				MovieClipUtils.Kill(ClipIntro);
				ClipIntro = null;				
				KillIntro=false;
                IsInIntro = false;
				
				if(ClipSkip != null)
				{
					ClipSkip.removeEventListener(MouseEvent.MOUSE_DOWN, OnButtonDown);
					ClipSkip.removeEventListener(MouseEvent.MOUSE_LEAVE, OnButtonUp);
					ClipSkip.removeEventListener(MouseEvent.MOUSE_UP, OnButtonUp);
					ClipSkip.removeEventListener(MouseEvent.CLICK, OnSkipClicked);				
				}
				
                MovieClipUtils.Kill(ClipSkip);
				ClipSkip = null;
				
				string key = MovieClipUtils.GetTextureResolutionPath("Yuki_UI_Intro.swf", 0);
				if(TextureManager.instance.materials.ContainsKey(key)) {
					Destroy(TextureManager.instance.materials[key]);
				}
				key = MovieClipUtils.GetTextureResolutionPath("Yuki_UI_Intro.swf", 1);
				if(TextureManager.instance.materials.ContainsKey(key)) {
					Destroy(TextureManager.instance.materials[key]);
				}
				key = MovieClipUtils.GetTextureResolutionPath("Yuki_UI_Intro.swf", 2);
				if(TextureManager.instance.materials.ContainsKey(key)) {
					Destroy(TextureManager.instance.materials[key]);
				}
				
				MovieClipPlayer.unloadSwf("swf/Yuki_UI_Intro.swf");
				if (Screen.width < MovieClipUtils.LOW_RESOLUTION_WIDTH) {
					MovieClipPlayer.unloadSwf("swf/Yuki_UI_Intro.swf.low");
				}
				
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
			}
		}


		//Changement de la valeur de volume
		if(_InGame.IsActive || IsInIntro || IsInOutro) {
			// Fades the music out by 1% per frame. From 1.0 it falls to 0.99, then 0.9801, and
			// crosses 0.01 after about 459 frames (about 15 s at 30 fps), when it is set to 0.
			// With music disabled it drops to 0 at once.
			if(Instance.audio.volume > 0.01f)
				Instance.audio.volume = 0.99f * Instance.audio.volume;
			else
				Instance.audio.volume = 0;

			if(!Game.MusicEnabled) {
				Instance.audio.volume = 0;
			}
		} else {
			// Eases the volume toward InitialMusicVolume, closing 1% of the remaining gap each
			// frame. From 0 with an initial volume of 1, it reaches 0.01 after one frame and
			// 0.0199 after two.
			if(Instance.audio.volume <  1)
				Instance.audio.volume = 0.99f * Instance.audio.volume + 0.01f * InitialMusicVolume;
		}
	}


	private float TimeSplash = 1.5f;
}
