/*
 * Builds each scene by creating its objects, attaching the game's scripts and filling their public
 * fields; Program installs Build as the engine's scene builder. Boot sets up the SwfCamera object:
 * its manager gets one sound prefab per entry of SoundNames, and its overlay behaviour owns the
 * stage. LevelsForest lays out the level, the ninja and its effect prefabs, while LevelSelector
 * and Menu build the selector pages and the menu buttons. Child and Effect are the shared helpers
 * for parented objects and for inactive effect prefabs.
 */
using UnityEngine;
using pumpkin.display;

/// <summary>
/// The engine's part: the scenes of the game, built by name when the game loads them, with the
/// objects whose scripts belong there and the values their fields are given.
/// </summary>
public static class Scenes
{
    public const string BOOT = "Boot";

    /// <summary>Every sound that the game plays by name.</summary>
    public static readonly string[] SoundNames =
    {
        "Intro_Audio", "Outro_Audio", "LevelStart", "ClickFront", "ClickBack", "Complete_NotDone",
        "Complete_PreviousSuccess", "Complete_StarLand", "Complete_CurrencyPop", "Complete_CurrencyAdded", "Complete_MetaNotif"
    };

    public static void Build(string name)
    {
        // An unknown name only prints a message and builds nothing.
        switch (name)
        {
            case BOOT: Boot(); break;
            case "LevelsForest": LevelsForest(); break;
            case "LevelSelector": LevelSelector(); break;
            case "Menu": Menu(); break;
            // Credits Menu gets only a camera, on an object named CreditsMenu.
            case "Credits Menu": new GameObject("CreditsMenu").AddComponent<Camera>(); break;
            case "Loading": new GameObject("Loading").AddComponent<LoadingActions>(); break;
            default: Engine.Print("[scene] there is no scene " + name); break;
        }
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // Parenting through the transform makes the child's localPosition relative to the parent.
        child.transform.parent = parent.transform;
        return child;
    }

    static void Boot()
    {
        GameObject swfCamera = new GameObject("SwfCamera");
        swfCamera.AddComponent<Camera>();
        AudioSource music = swfCamera.AddComponent<AudioSource>();
        // The music clip loops at 0.8 volume and starts on awake.
        music.clip = new AudioClip { name = "Music" };
        music.volume = 0.8f;
        music.loop = true;
        music.playOnAwake = true;
        swfCamera.AddComponent<MovieClipOverlayCameraBehaviour>();
        SwfCameraManager manager = swfCamera.AddComponent<SwfCameraManager>();
        // One prefab per sound, named after it and carrying its own AudioSource, added to the
        // manager's list in SoundNames order.
        foreach (string sound in SoundNames)
        {
            GameObject prefab = Engine.MakePrefab(new GameObject(sound));
            prefab.AddComponent<AudioSource>();
            manager.sounds.Add(prefab);
        }
        // CrossPromoCam is a camera on a child of SwfCamera.
        manager.CrossPromoCam = Child(swfCamera, "CrossPromoCamera").AddComponent<Camera>();

        new GameObject("IAPManager").AddComponent<IAPManager>();
        new GameObject("IpopManager").AddComponent<IpopManager>();
        new GameObject("MainScreen").AddComponent<MainScreen>();
        // LevelsForest and LevelSelector create a LoadingProgress object too, so each of these
        // scenes has its own loading progress script.
        new GameObject("LoadingProgress").AddComponent<LoadingProgressScript>();
    }

    static GameObject Effect(string name)
    {
        GameObject effect = Engine.MakePrefab(new GameObject(name));
        // Effect prefabs start inactive, and their Animation is given a length of 0.5.
        effect.SetActive(false);
        effect.AddComponent<Animation>().length = 0.5f;
        return effect;
    }

    static void LevelsForest()
    {
        GameObject camera = new GameObject("Camera");
        // CameraTravel takes the position it starts at, here (0, 2, -10), as the main view it
        // returns to.
        camera.transform.position = new Vector3(0f, 2f, -10f);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraTravel>();

        GameObject menus = new GameObject("MenuContainer") { tag = "MenuContainer" };
        menus.AddComponent<InGameMenus>();
        new GameObject("BonusFX").AddComponent<GameFX>();

        GameObject level = new GameObject("Level");
        level.AddComponent<LevelStarter>();
        Child(level, "Ground");
        // Guard and LuckyCat both carry the Enemy tag; Ground carries none.
        Child(level, "Guard").tag = "Enemy";
        GameObject cat = Child(level, "LuckyCat");
        cat.tag = "Enemy";
        // Level keeps its default position, so the cat's local (4, 1, 0) is also where it starts
        // in the world; its dest of (14, 6, 0) lies 10 right and 5 up from there.
        cat.transform.localPosition = new Vector3(4f, 1f, 0f);
        cat.AddComponent<MoveLuckyCatAway>().dest = new Vector3(14f, 6f, 0f);

        GameObject ninja = new GameObject("Ninja");
        ninja.transform.position = new Vector3(1f, 1f, 0f);
        ninja.AddComponent<Controller>();
        PlayerSPFXManager effects = ninja.AddComponent<PlayerSPFXManager>();
        // Yuki hangs half a unit above the ninja, which starts at (1, 1, 0).
        Child(ninja, "Yuki").transform.localPosition = new Vector3(0f, 0.5f, 0f);
        // Each effect field gets its own inactive prefab from Effect.
        effects.FX_LandLeft = Effect("FX_LandLeft");
        effects.FX_LandRight = Effect("FX_LandRight");
        effects.FX_LandDown = Effect("FX_LandDown");
        effects.FX_LandUp = Effect("FX_LandUp");
        effects.FX_Slash = Effect("FX_Slash");
        effects.FX_Alerts = Effect("FX_Alerts");
        effects.FX_Hit = Effect("FX_Hit");

        new GameObject("LoadingProgress").AddComponent<LoadingProgressScript>();
    }

    static void LevelSelector()
    {
        new GameObject("LoadingProgress").AddComponent<LoadingProgressScript>();

        GameObject selector = new GameObject("PageSelector");
        PageLevelSelector pages = selector.AddComponent<PageLevelSelector>();
        Child(selector, "Missions");
        pages.dotNavigationOn = new Texture2D { name = "DotOn" };
        pages.dotNavigationOff = new Texture2D { name = "DotOff" };
        // The three icons and the three page objects are children of PageSelector, paired by their
        // number.
        pages.Page1_Icon = Child(selector, "Page1_Icon").AddComponent<GUITexture>();
        pages.Page2_Icon = Child(selector, "Page2_Icon").AddComponent<GUITexture>();
        pages.Page3_Icon = Child(selector, "Page3_Icon").AddComponent<GUITexture>();
        pages.Page1_Obj = Child(selector, "Page1");
        pages.Page2_Obj = Child(selector, "Page2");
        pages.Page3_Obj = Child(selector, "Page3");
    }

    static void Menu()
    {
        GameObject menus = new GameObject("MenuContainer") { tag = "MenuContainer" };
        menus.AddComponent<InGameMenus>();

        GameObject menu = new GameObject("Menu");
        MainMenuActions actions = menu.AddComponent<MainMenuActions>();
        actions.start = Child(menu, "StartButton").AddComponent<GUITexture>();
        // Both buttons are 200 by 80 at x 540; the start button's y of 300 is 120 above the
        // credits button's 180, more than the 80-pixel height, so the two do not overlap.
        actions.start.pixelInset = new Rect(540f, 300f, 200f, 80f);
        actions.credit = Child(menu, "CreditsButton").AddComponent<GUITexture>();
        actions.credit.pixelInset = new Rect(540f, 180f, 200f, 80f);

        // LevelsForest is a name that Build turns into the level scene.
        new GameObject("LevelToLoad").AddComponent<LoadingLevel>().levelToLoad = "LevelsForest";
    }
}
