/*
 * Drives the level page selector, the main menu buttons and the Loading relay scene through
 * Engine.Mouse screen coordinates and Frames steps, then checks component fields, active page
 * objects, dot textures and Application.loadedLevelName. OpenPages is the shared setup for the
 * selector tests and returns its PageLevelSelector so they can read mCurrentPage and the page and
 * icon fields directly.
 */
using UnityEngine;
using Xunit;

/// <summary>The GUITexture menus: the page selector, the main menu and the loading relay.</summary>
public class MenuTests : GameTest
{
    static PageLevelSelector OpenPages(int level)
    {
        BootLater();
        // Set before the scene loads, because the tests below expect the opening page to follow
        // from it; Frames(3) lets the scene start up before the component is fetched.
        Game.currentLevel = level;
        Engine.LoadScene("LevelSelector");
        Frames(3);
        return GameObject.Find("PageSelector").GetComponent<PageLevelSelector>();
    }

    [Fact]
    public void PageSelectorOpensOnTheLevelsPageAndASwipeTurnsThePageDotsAndMissions()
    {
        // Level 13 opens on page index 1, so only Page2_Obj is active and its dot uses the on
        // texture.
        PageLevelSelector pages = OpenPages(13);
        Assert.Equal(1, pages.mCurrentPage);
        Assert.True(pages.Page2_Obj.activeSelf);
        Assert.False(pages.Page1_Obj.activeSelf);
        Assert.Same(pages.dotNavigationOn, pages.Page2_Icon.texture);
        Frames(4);
        // A press and release at the same point, with no move, must not turn the page; after 60
        // frames Missions settles at x ≈ -1, checked to one decimal place.
        Engine.Mouse("down", 600, 400);
        Engine.Mouse("up", 600, 400);
        Frames(60);
        Assert.Equal(-1f, pages.transform.FindChild("Missions").localPosition.x, 1);
        // A 300-pixel leftward drag, from 900 to 600, turns to index 2 on the move itself, before
        // any release; Missions then slides to x ≈ -2.
        Engine.Mouse("down", 900, 400);
        Engine.Mouse("move", 600, 400);
        Assert.Equal(2, pages.mCurrentPage);
        Frames(60);
        Assert.Equal(-2f, pages.transform.FindChild("Missions").localPosition.x, 1);
        Assert.True(pages.Page3_Obj.activeSelf);
        Assert.False(pages.Page2_Obj.activeSelf);
        Assert.Same(pages.dotNavigationOn, pages.Page3_Icon.texture);
        Assert.Same(pages.dotNavigationOff, pages.Page2_Icon.texture);
    }

    [Fact]
    public void AShortDragKeepsThePageAndALongOneTurnsOnlyOnePageUpToTheLast()
    {
        // Even a negative level opens on page index 1.
        PageLevelSelector pages = OpenPages(-4);
        Assert.Equal(1, pages.mCurrentPage);
        Engine.Mouse("down", 900, 400);
        // A 200-pixel drag is too short to turn the page, but continuing to x = 0 (900 pixels in
        // all) still turns only one page.
        Engine.Mouse("move", 700, 400);
        Assert.Equal(1, pages.mCurrentPage);
        Engine.Mouse("move", 100, 400);
        Engine.Mouse("move", 0, 400);
        Assert.Equal(2, pages.mCurrentPage);
        Engine.Mouse("up", 0, 400);
        // From index 2, the last page, a further 400-pixel drag leaves the page where it is.
        Engine.Mouse("down", 900, 400);
        Engine.Mouse("move", 500, 400);
        Assert.Equal(2, pages.mCurrentPage);
    }

    [Fact]
    public void MenuButtonsFireOnlyWhenThePressAndTheReleaseLandOnThem()
    {
        BootLater();
        Engine.LoadScene("Menu");
        // A press on one point and a release at another point on the same row loads no scene.
        Engine.Mouse("down", 600, 330);
        Engine.Mouse("up", 900, 330);
        Assert.Equal("Menu", Application.loadedLevelName);
        Engine.Mouse("down", 600, 200);
        Engine.Mouse("up", 600, 200);
        Assert.Equal("Credits Menu", Application.loadedLevelName);
        Engine.LoadScene("Menu");
        Engine.Mouse("down", 600, 330);
        Engine.Mouse("up", 600, 330);
        Assert.Equal("LevelSelector", Application.loadedLevelName);
    }

    [Fact]
    public void TheLevelToLoadSurvivesTheSceneChangeAndTheLoadingSceneLoadsIt()
    {
        BootLater();
        // Menu runs one frame first, so that whatever it leaves behind is in place when Loading
        // starts; one frame of Loading is then enough to reach LevelsForest, and no LevelToLoad
        // object is left afterwards.
        Engine.LoadScene("Menu");
        Frames(1);
        Engine.LoadScene("Loading");
        Frames(1);
        Assert.Equal("LevelsForest", Application.loadedLevelName);
        Assert.Null(GameObject.Find("LevelToLoad"));
    }
}
