/*
 * Runs a level by keeping the level's authored children as templates and instantiating fresh
 * copies on every start or restart. Start records and deactivates the children. Update performs
 * the first start, a restart one second after the player's death, and restarts requested elsewhere
 * through the static ResetLevel and RetryLevel flags. StartLevel resets the shared Game, HUD and
 * camera state, sends analytics events, rebuilds the clones, counts enemies and adds one to a
 * per-level play counter in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelStarter : MonoBehaviour
{

    static public bool ResetLevel;
    static public bool RetryLevel;
    /// <summary>
    /// Holds 999 until the first StartLevel sets it to the real count of Enemy-tagged clones.
    /// </summary>
    public static int EnemyCount = 999;
    public static string LaunchSource = "Direct";
    List<GameObject> OriginalList;
    List<GameObject> CurrentList;
    private bool Levelstarted = false;
    private float LastRetry;

    void Start()
    {

        OriginalList = new List<GameObject>();
        CurrentList = new List<GameObject>();
        foreach (Transform child in transform)
        {
            // The originals stay inactive as templates, so only their clones are live or are found
            // by tag searches.
            OriginalList.Add(child.gameObject);
            child.gameObject.SetActive(false);
        }

        if (SwfCameraManager.Instance != null)
        {
            SwfCameraManager.Instance.KillIntro = true;
            SwfCameraManager.MainScreen.UpdateVisibility(false);
            SwfCameraManager.LevelSelector.UpdateVisibility(false);
        }

        LastRetry = Time.time;
    }
	void Update()
	{
		
        if (Controller._Instance != null && Controller._Instance.DeathTime != -1)
        {
            // DeathTime is -1 while no death is pending; it is cleared before ResetLevel is
            // raised, so each death causes exactly one reset.
            float dt = Time.time - Controller._Instance.DeathTime;
            if (dt > 1.0f)
            {
                Controller._Instance.DeathTime = -1;
                ResetLevel = true;
            }
        }

        if (!Levelstarted)
        {
            // The first start happens in Update rather than Start so that other components' Start
            // methods have already run.
            StartLevel(false, false);
            Levelstarted = true;
        }

        if (ResetLevel || RetryLevel)
        {
            // The flags are copied and cleared before StartLevel, so a flag raised during the
            // restart is handled on the next frame. If both are set, the dead branch takes
            // priority.
            bool isDead = ResetLevel;
            bool isRetry = RetryLevel;
            ResetLevel = false;
            RetryLevel = false;
            StartLevel(isDead, isRetry);

        }

    }

    public void StartLevel(bool isDead, bool isRetry)
    {


        Game.gameIsPlayable = true;



        BonusEmiter.MaxTime = 0;

        if (Game.currentLevelType == Game.LevelType.Bonus)
        {
            // DestroyImmediate removes each object at once, so the next Find returns the next one
            // instead of the same object again.
            for (GameObject go = GameObject.Find("BreadSliceExplosion"); go != null; go = GameObject.Find("BreadSliceExplosion"))
            {
                DestroyImmediate(go);
            }


        }
        else
        {
            GameFX.ShowBonusFX(false);
        }


        foreach (GameObject go in CurrentList)
        {
            if (go != null)
                DestroyImmediate(go);
        }

        AudioManager.PlaySound("LevelStart");

        GameObject.Find("Camera").GetComponent<CameraTravel>().GoToMainView();


        Game.isAlive = true;
        Time.timeScale = 1f;



        // For example, currentLevel 3 gives id "2", or "2B" for a bonus level, and the key prefix
        // "Level2B_".
        string id = (Game.currentLevel - 1).ToString();
        if (Game.currentLevelType == Game.LevelType.Bonus)
            id += "B";



        string level = "Level" + id + "_";

        // The tutorial level's stored progress keys are reset to 0 on every start, reset or retry.
        if (Game.currentLevelType == Game.LevelType.Intro)
        {
            PlayerPrefs.SetInt(level + "Played", 0);
            PlayerPrefs.SetInt(level + "S1", 0);
            PlayerPrefs.SetInt(level + "S2", 0);
            PlayerPrefs.SetInt(level + "S3", 0);
            PlayerPrefs.SetInt(level + "S1_Viewed", 0);
            PlayerPrefs.SetInt(level + "S2_Viewed", 0);
            PlayerPrefs.SetInt(level + "S3_Viewed", 0);
            PlayerPrefs.SetInt(level + "_Orphan1", 0);
            PlayerPrefs.SetInt(level + "_Orphan2", 0);
            PlayerPrefs.SetInt(level + "_Orphan3", 0);
            if (isDead)
			{
				GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_Tutorial_Reset");
				FlurryAnalyticsManager.Instance().LogEvent("Level_Tutorial_Reset");
			}
            else if (isRetry)
			{
				GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_Tutorial_Retry");
				FlurryAnalyticsManager.Instance().LogEvent("Level_Tutorial_Retry");
			}
            else
			{
				GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_Tutorial_Start");
				FlurryAnalyticsManager.Instance().LogEvent("Level_Tutorial_Start");
			}														
            PlayerPrefs.Save();
        }
        else
        {
            if (isDead)
            {
                // Reset events are sent at most once a second and retry events at most once every
                // five seconds, measured from LastRetry. Start events are always sent and do not
                // move LastRetry.
                if (Time.time - LastRetry > 1f)
                {
                    LastRetry = Time.time;
					GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_" + id + "_Reset");
					FlurryAnalyticsManager.Instance().LogEvent("Level_" + id + "_Reset");
                }
            }
            else if (isRetry)
            {
                if (Time.time - LastRetry > 5f)
                {
                    LastRetry = Time.time;
					GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_" + id + "_Retry");
					FlurryAnalyticsManager.Instance().LogEvent("Level_" + id + "_Retry");
                }

            }
            else
			{
				GoogleUniversalAnalytics.Instance.sendAppScreenHit("Level_" + id + "_Start");
				FlurryAnalyticsManager.Instance().LogEvent("Level_" + id + "_Start");
			}
				
        }

        if (SwfCameraManager.InGame != null)
        {
            if (Game.currentLevel > 0 || Game.currentLevelType == Game.LevelType.Intro)
            {
                SwfCameraManager.InGame.UpdateVisibility(true);
                SwfCameraManager.InGame.Resume();
            }
            else
            {
                SwfCameraManager.InGame.UpdateVisibility(false);
            }
        }


        Game.gameIsPaused = false;
        Game.Reset();

        CurrentList.Clear();
        EnemyCount = 0;
        HUD.buttonEnabled = true;
        foreach (GameObject go in OriginalList)
        {
            GameObject co = (GameObject)Instantiate(go);
            co.SetActive(true);
            co.name = go.name;

            if (co.CompareTag("Enemy"))
                EnemyCount++;

            CurrentList.Add(co);
        }

        // Counts every active Enemy-tagged object in the scene, not just the clones. The old
        // clones were destroyed at once above, so they are not counted.
        GameObject[] baddies = GameObject.FindGameObjectsWithTag("Enemy");
        HUD.nbEnemies = baddies.Length;
        Game.enemy_count = baddies.Length;


        Game.isWinner = false;

        if (Game.currentLevelType == Game.LevelType.Bonus)
        {
            SwfCameraManager.InGame.StartTimer();
        }

        // The per-level "TT" counter goes up on every start, including each reset and retry.
        PlayerPrefs.SetInt(level + "TT", PlayerPrefs.GetInt(level + "TT", 0) + 1);
        PlayerPrefs.Save();

      
    }


}
