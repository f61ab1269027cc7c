/*
 * Static entry points that switch the game between play, level-cleared and loading states through
 * shared Game and HUD flags and the SWF camera manager's screens. Start hides the level-completed
 * screen and the loading indicator.
 */
using UnityEngine;

public class InGameMenus : MonoBehaviour
{
    void Awake()
    {
    }

    void Start()
    {
        SwfCameraManager.LevelCompleted.UpdateVisibility(false);
        SwfCameraManager.Instance.SetLoading(false);
    }

    void FixedUpdate()
    {
    }

    public static void OpenGameOverMenu()
    {
        LevelStarter.ResetLevel = true;
    }



    public static void OpenLevelClearedMenu()
    {
		// Returns early if the screen is already up, so repeated calls during one win don't rerun
		// the success handling.
		if (SwfCameraManager.LevelCompleted.IsActive) return;

        Game.gameIsPaused = true;
        Game.gameIsPlayable = false;
		HUD.buttonEnabled = false;

        SwfCameraManager.LevelCompleted.UpdateVisibility(true);
        SwfCameraManager.LevelCompleted.OnLevelSuccess();
        SwfCameraManager.InGame.HideTop();

        // Skipped on the -1000 value that MainScreen sets.
        if (Game.currentLevel > -1000)
        {
            PlayerPrefs.SetInt("CurrentLevel", 0);
            PlayerPrefs.Save();
        }
    }

    public static void OpenLoadingScreen(string levelName)
    {
        LoadingProgressScript.ActiveLoader = Application.LoadLevelAsync("LevelsForest");
    }
}
