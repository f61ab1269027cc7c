/// <summary>
/// The bonus levels' emitters: MaxTime is how long the current level's emitters run.
/// </summary>
public static class BonusEmiter
{
    public static float MaxTime = 0;
}
