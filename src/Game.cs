using UnityEngine;

/// <summary>
/// The game state that the scripts and screens share: the level being played, its type and
/// environment, the pay-gate frontier and the per-level flags.
/// </summary>
public static class Game
{
    public enum LevelType
    {
        Intro,
        Standard,
        Bonus
    }

    public enum LevelEnvironment
    {
        Forest
    }

    public enum ObjectiveIconStatus
    {
        Off,
        Gold
    }

    // The key of the level being played is currentLevel - 1; -1000 means that no level is active.
    public static int currentLevel = -1000;
    public static LevelType currentLevelType = LevelType.Standard;
    public static LevelEnvironment currentLevelEnvironment = LevelEnvironment.Forest;

    public static bool gameIsPaused = false;
    public static bool gameIsPlayable = false;
    public static bool isAlive = true;
    public static bool isWinner = false;
    public static int enemy_count = 0;

    public static bool AudioEnabled = true;
    public static bool MusicEnabled = true;

    /// <summary>
    /// The first level that the pay gate holds back: none once the game is bought, else the saved
    /// frontier, which starts at the pay-gate begin setting.
    /// </summary>
    public static int currentUnlockLevel
    {
        get
        {
            if (IAPManager.Instance() != null && IAPManager.Instance().IsGameBuy)
            {
                return int.MaxValue;
            }
            return PlayerPrefs.GetInt(PayGatePopup.KEY_CURRENTLY_UNLOCKED, PlayerPrefs.GetInt(PayGatePopup.KEY_BEGIN, PayGatePopup.DEFAULT_BEGIN));
        }
    }

    /// <summary>
    /// Menu start: no level is active and the audio flags come from the saved settings, where 0 or
    /// no key means enabled.
    /// </summary>
    public static void Init()
    {
        currentLevel = -1000;
        gameIsPaused = false;
        gameIsPlayable = false;
        AudioEnabled = PlayerPrefs.GetInt("AudioEnabled", 0) == 0;
        MusicEnabled = PlayerPrefs.GetInt("MusicEnabled", 0) == 0;
    }

    /// <summary>
    /// A level (re)start: clears the per-level state, the in-game objectives included.
    /// </summary>
    public static void Reset()
    {
        isWinner = false;
        SwfInGame lInGame = SwfCameraManager.InGame;
        if (lInGame != null)
        {
            lInGame.BronzeOrphanPicked = false;
            lInGame.SilverOrphanPicked = false;
            lInGame.GoldOrphanPicked = false;
            lInGame.Moves = 0;
            lInGame.TimeElapsed = 0;
            lInGame.BonusTimeLeft = 0;
        }
    }
}
