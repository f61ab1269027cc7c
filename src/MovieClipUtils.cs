using UnityEngine;
using pumpkin.display;
using pumpkin.swf;
using System.Collections.Generic;

/// <summary>
/// Helpers for the SWF screens: the stage scale (screen height against a 768-pixel reference), the
/// resolution paths (the ".low" SWF on screens narrower than 1200 pixels), placing, removing and
/// muting clips, and freeing and recovering the materials of a SWF or texture.
/// </summary>
public static class MovieClipUtils
{
    public const float REFERENCE_HEIGHT = 768f;
    public const int LOW_RESOLUTION_WIDTH = 1200;
    private const string LOW_RESOLUTION = ".low";

    // The material keys that FreeTexture took away, by the name they were freed under.
    private static readonly Dictionary<string, List<string>> mFreedTextures = new Dictionary<string, List<string>>();

    public static float SCALE_Y
    {
        get { return Screen.height / REFERENCE_HEIGHT; }
    }

    public static float ScreenWidthScaled
    {
        get { return Screen.width / SCALE_Y; }
    }

    public static float ScreenHeightScaled
    {
        get { return Screen.height / SCALE_Y; }
    }

    private static string GetResolutionSwf(string aSwf)
    {
        return Screen.width < LOW_RESOLUTION_WIDTH ? aSwf + LOW_RESOLUTION : aSwf;
    }

    public static string GetResolutionPath(string aSwf, string aSymbol)
    {
        return "swf/" + GetResolutionSwf(aSwf) + ":" + aSymbol;
    }

    public static string GetTextureResolutionPath(string aSwf, int aIndex)
    {
        string lSwf = GetResolutionSwf(aSwf);
        return "swf/" + lSwf + "/" + lSwf + "_Tex" + aIndex;
    }

    /// <summary>
    /// Puts the clip at that point of the scaled screen: its left, centre or right, and its top,
    /// centre or bottom.
    /// </summary>
    public static void SetPosition(MovieClip aClip, SpriteAlignment aAlignment)
    {
        float lX = 0.5f;
        float lY = 0.5f;
        if (aAlignment == SpriteAlignment.TopLeft || aAlignment == SpriteAlignment.LeftCenter || aAlignment == SpriteAlignment.BottomLeft) lX = 0f;
        if (aAlignment == SpriteAlignment.TopRight || aAlignment == SpriteAlignment.RightCenter || aAlignment == SpriteAlignment.BottomRight) lX = 1f;
        if (aAlignment == SpriteAlignment.TopLeft || aAlignment == SpriteAlignment.TopCenter || aAlignment == SpriteAlignment.TopRight) lY = 0f;
        if (aAlignment == SpriteAlignment.BottomLeft || aAlignment == SpriteAlignment.BottomCenter || aAlignment == SpriteAlignment.BottomRight) lY = 1f;
        aClip.x = lX * ScreenWidthScaled;
        aClip.y = lY * ScreenHeightScaled;
    }

    /// <summary>
    /// Stops the clip, takes it off the display list and drops its own listeners; those of its
    /// children stay, for a screen that shows the clip again.
    /// </summary>
    public static void Kill(MovieClip aClip)
    {
        if (aClip == null)
        {
            return;
        }
        aClip.stopAll();
        Detatch(aClip);
        aClip.removeAllEventListeners();
    }

    public static void Detatch(DisplayObject aClip)
    {
        if (aClip != null && aClip.parent != null)
        {
            aClip.parent.removeChild(aClip);
        }
    }

    public static void NoMouse(MovieClip aClip)
    {
        aClip.mouseEnabled = false;
        aClip.mouseChildrenEnabled = false;
    }

    /// <summary>
    /// Destroys the materials of a SWF ("File.swf") or of one texture key, and of its ".low"
    /// variant too when aAllResolutions is set.
    /// </summary>
    public static void FreeTexture(string aName, bool aAllResolutions)
    {
        if (!mFreedTextures.ContainsKey(aName))
        {
            mFreedTextures[aName] = new List<string>();
        }
        foreach (string lKey in GetTextureKeys(aName, aAllResolutions))
        {
            Object.Destroy(TextureManager.instance.materials[lKey]);
            TextureManager.instance.materials.Remove(lKey);
            mFreedTextures[aName].Add(lKey);
        }
    }

    /// <summary>
    /// Brings back the materials that FreeTexture took away under that name.
    /// </summary>
    public static void RecoverTexture(string aName, bool aAllResolutions)
    {
        List<string> lFreed;
        if (!mFreedTextures.TryGetValue(aName, out lFreed))
        {
            return;
        }
        foreach (string lKey in lFreed)
        {
            if (aAllResolutions || !lKey.Contains(LOW_RESOLUTION))
            {
                TextureManager.instance.materials[lKey] = new Material { name = lKey };
            }
        }
        mFreedTextures.Remove(aName);
    }

    private static List<string> GetTextureKeys(string aName, bool aAllResolutions)
    {
        List<string> lNames = new List<string> { aName };
        if (aAllResolutions)
        {
            lNames.Add(aName.Replace(".swf", ".swf" + LOW_RESOLUTION));
        }
        List<string> lKeys = new List<string>();
        foreach (string lKey in TextureManager.instance.materials.Keys)
        {
            foreach (string lName in lNames)
            {
                if (lKey == lName || lKey.StartsWith("swf/" + lName + "/"))
                {
                    lKeys.Add(lKey);
                }
            }
        }
        return lKeys;
    }
}
