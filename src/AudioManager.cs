/// <summary>
/// Plays the game's sounds by name, through the sound list of SwfCameraManager.
/// </summary>
public static class AudioManager
{
    public static void PlaySound(string aSoundName)
    {
        if (SwfCameraManager.Instance != null)
        {
            SwfCameraManager.Instance.PlaySound(aSoundName);
        }
    }
}
