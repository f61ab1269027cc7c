/// <summary>
/// The in-game HUD state that the gameplay reads: whether its buttons take input, and the number of
/// enemies of the level.
/// </summary>
public static class HUD
{
    public static bool buttonEnabled = true;
    public static int nbEnemies = 0;
}
