using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A bonus effect object of the level; the bonus effects are shown or hidden together.
/// </summary>
public class GameFX : MonoBehaviour
{
    private static readonly List<GameFX> mBonusEffects = new List<GameFX>();

    void Awake()
    {
        mBonusEffects.Add(this);
    }

    void OnDestroy()
    {
        mBonusEffects.Remove(this);
    }

    public static void ShowBonusFX(bool aShow)
    {
        foreach (GameFX lEffect in mBonusEffects)
        {
            lEffect.gameObject.SetActive(aShow);
        }
    }
}
