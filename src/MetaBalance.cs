/// <summary>
/// The coin costs of the meta upgrades.
/// </summary>
public static class MetaBalance
{
    private static readonly int[] mUpgradeCosts = new int[] { 5, 10, 15, 25 };

    public static int GetLowestCost()
    {
        int lLowest = int.MaxValue;
        foreach (int lCost in mUpgradeCosts)
        {
            if (lCost < lLowest)
            {
                lLowest = lCost;
            }
        }
        return lLowest;
    }
}
