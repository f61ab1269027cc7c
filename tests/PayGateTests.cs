/*
 * Covers the pay gate popup opened from a locked level tile, the error popup, the IAPManager
 * store, and how the A/B-test variation and the IpopConfig resource are merged into PlayerPrefs.
 * Tests click through Stage paths and compare label texts with values taken from the store and the
 * config. OpenPayGate is the shared path to the gate. Variation reads the variation through the
 * promise callback so that a test can compare its values with the merged PlayerPrefs. Frames(1)
 * after Boot gives the variation and the config time to load before any of them is read.
 */
using Ipop;
using Ipop.ABTest;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>The pay gate, the error popup, the store and the A/B-test settings.</summary>
public class PayGateTests : GameTest
{
    static void OpenPayGate()
    {
        // Tile 12 is used because the unlock level starts at 12 in these tests, as the store test
        // asserts, so this tile opens the gate.
        BootLater();
        Click("MainScreen/Play");
        Click("LevelSelector/Tiles/Level12");
    }

    [Fact]
    public void PayGateShowsPriceAndLevelsItsBuyEndsInTheErrorPopupAndItsVideoUnlocksFourLevels()
    {
        OpenPayGate();
        Assert.Contains(IAPManager.Instance().GetProductPrice(0), Text("PayGatePopup/container/BuyMessage"));
        // The product 0 price appears in the buy text, and "x 4" is the number of levels one video
        // unlocks.
        Assert.Equal("x 4", Text("PayGatePopup/container/VideoUnlockQuatity"));
        // The buy is not paid here, so the gate closes and the error popup names the SKU.
        Click("PayGatePopup/container/BuyButton");
        Assert.Null(Stage.Find("PayGatePopup"));
        Assert.Equal("The purchase of " + IAPManager.Instance().GetProductSKU(0) + " was not paid.", Text("ErrorPopup/container/VideoMessage"));
        Click("ErrorPopup/container/OkButton");
        Assert.Null(Stage.Find("ErrorPopup"));
        Click("LevelSelector/Tiles/Level12");
        // Watching the video moves the unlock level from 12 to 16.
        Click("PayGatePopup/container/VideoButton");
        Assert.Equal(16, Game.currentUnlockLevel);
        Assert.Equal("Locked", ((pumpkin.display.MovieClip)Stage.Find("LevelSelector/Tiles/Level12")).currentLabel);
    }

    [Fact]
    public void AClosedPayGateNoLongerHearsALaterVideo()
    {
        OpenPayGate();
        // The gate is closed through the overlay and a new one opens on the second click. One
        // video then gives 16 and not 20, so the closed popup's video listener no longer fires.
        Click("PayGatePopup/Overlay");
        Assert.Null(Stage.Find("PayGatePopup"));
        Click("LevelSelector/Tiles/Level12");
        Click("PayGatePopup/container/VideoButton");
        Assert.Equal(16, Game.currentUnlockLevel);
    }

    [Fact]
    public void PayGateTextsTakeThePriceAndTheLevelCount()
    {
        BootLater();
        // Every text key gets the [level] and [price] placeholders. Each field then reads "5 for
        // <price>", so [level] takes the KEY_INTERVAL value, here 5.
        PlayerPrefs.SetInt(PayGatePopup.KEY_INTERVAL, 5);
        foreach (string key in new[] { PayGatePopup.KEY_MESSAGE_TITLE, PayGatePopup.KEY_MESSAGE_BUY, PayGatePopup.KEY_MESSAGE_VIDEO, PayGatePopup.KEY_BUTTON_BUY, PayGatePopup.KEY_BUTTON_VIDEO })
            PlayerPrefs.SetString(key, "[level] for [price]");
        Click("MainScreen/Play");
        Click("LevelSelector/Tiles/Level12");
        string expected = "5 for " + IAPManager.Instance().GetProductPrice(0);
        foreach (string field in new[] { "container/TitleMessage", "container/BuyMessage", "container/VideoMessage", "container/BuyButton/Label", "container/VideoButton/Label" })
            Assert.Equal(expected, Text("PayGatePopup/" + field));
    }

    [Fact]
    public void NoVideoOfferOrAVideoErrorEndsInTheErrorPopup()
    {
        OpenPayGate();
        // With no offers, the video button goes straight to the error popup with the default
        // message.
        SponsorPayPluginMonoBehaviour.PluginInstance.OffersAvailable = false;
        Click("PayGatePopup/container/VideoButton");
        Assert.Equal(ErrorPopup.DEFAULT_MESSAGE, Text("ErrorPopup/container/VideoMessage"));
        Click("ErrorPopup/Overlay");
        Click("LevelSelector/Tiles/Level12");
        // A request error also opens the error popup, and the unlock level stays at 12.
        SponsorPayPluginMonoBehaviour.PluginInstance.RaiseBrandEngageRequestError("no network");
        Assert.NotNull(Stage.Find("ErrorPopup"));
        Assert.Equal(12, Game.currentUnlockLevel);
    }

    [Fact]
    public void EveryThirdReturnFromALevelShowsThePayGate()
    {
        StartLevel(2);
        // Each round finishes a level, goes back to the levels screen and restarts through
        // LevelsForest; the gate appears only on round 3.
        for (int i = 1; i <= 3; i++)
        {
            CompleteLevel();
            Click("LevelCompleted/Buttons/Levels");
            Frames(5);
            Assert.Equal(i == 3, Stage.Find("PayGatePopup") != null);
            Engine.LoadScene("LevelsForest");
            Frames(2);
        }
    }

    [Fact]
    public void ErrorPopupShowsDefaultsOrItsTextsAndClosesOrGivesTheRestoreResult()
    {
        Boot();
        // Built directly, outside any gate: Init runs before addChild, and the callback is set
        // before any click.
        ErrorPopup popup = new ErrorPopup();
        popup.Init();
        Stage.addChild(popup);
        string result = null;
        popup.SetCallback(r => result = r);
        Assert.Equal(ErrorPopup.DEFAULT_TITLE, Text("ErrorPopup/container/TitleMessage"));
        popup.UpdateMessage("Restored");
        popup.UpdateButton("done");
        Assert.Equal("Restored", Text("ErrorPopup/container/VideoMessage"));
        Assert.Equal("done", Text("ErrorPopup/container/OkButton/Label"));
        // UpdateMessage with no argument puts back DEFAULT_MESSAGE.
        popup.UpdateMessage();
        Assert.Equal(ErrorPopup.DEFAULT_MESSAGE, Text("ErrorPopup/container/VideoMessage"));
        Click("ErrorPopup/container/OkButton");
        Assert.Equal(ErrorPopup.RESULT_CLOSE, result);
        // After the type changes, the overlay still reports RESULT_CLOSE but the OK button reports
        // RESULT_RESTORE_TRANSACTION.
        popup.Type = ErrorPopup.TYPE_RESTORE_TRANSACTION;
        Click("ErrorPopup/Overlay");
        Assert.Equal(ErrorPopup.RESULT_CLOSE, result);
        Click("ErrorPopup/container/OkButton");
        Assert.Equal(ErrorPopup.RESULT_RESTORE_TRANSACTION, result);
    }

    [Fact]
    public void TheStorePricesEachPageByItsSkuAndNothingIsBought()
    {
        Boot();
        IAPManager store = IAPManager.Instance();
        Assert.False(store.IsGameBuy);
        // With the defaults, page 1 maps to t4 at $3.99 and page 4 to t1 at $0.99.
        Assert.Equal("unlock_game_t4", store.GetProductSKU(1));
        Assert.Equal("$3.99", store.GetProductPrice(1));
        Assert.Equal("unlock_game_t1", store.GetProductSKU(4));
        Assert.Equal("$0.99", store.GetProductPrice(4));
        // Setting the page-1 key to "t7" changes both page 0 and page 5 to unlock_game_t7 at
        // $6.99, so those pages read the page-1 key.
        PlayerPrefs.SetString(PayGatePopup.KEY_PRICE_PAGE_1, "t7");
        Assert.Equal("unlock_game_t7", store.GetProductSKU(0));
        Assert.Equal("unlock_game_t7", store.GetProductSKU(5));
        Assert.Equal("$6.99", store.GetProductPrice(5));
        Assert.Equal(12, Game.currentUnlockLevel);
    }

    [Fact]
    public void ABoughtGameHasNoFrontierAndItsPurchaseAnswersAlreadyBought()
    {
        // The purchase is registered before Boot. BuyGame then reports success without logging a
        // store purchase, and the unlock level becomes int.MaxValue.
        IAP.AddPurchasedItemForTest("unlock_game_t5");
        Boot();
        bool bought = false;
        IAPManager.Instance().OnGameBuy += (success, message) => bought = success;
        IAPManager.Instance().BuyGame(0);
        Assert.True(bought);
        Assert.Equal(int.MaxValue, Game.currentUnlockLevel);
        Assert.False(Printed("[store] purchase"));
    }

    [Fact]
    public void APlayerOfThePaidVersionKeepsTheGameBought()
    {
        // Only the PlayedOnce flag is set before Boot, yet the store reports the game as bought.
        PlayerPrefs.SetInt("PlayedOnce", 1);
        Boot();
        Assert.True(IAPManager.Instance().IsGameBuy);
    }

    /// <summary>
    /// Returns a value only if the Then callback has already run before the return; otherwise, and
    /// on an error, which is swallowed, it returns null.
    /// </summary>
    static IpopTestVariation Variation()
    {
        IpopTestVariation variation = null;
        IpopAPI.ABTestService.GetTestVariation(IpopManager.Intance.ProjectNameAndroid).Then(v => variation = v, e => { });
        return variation;
    }

    [Fact]
    public void TheVariationIsMergedIntoTheConfigAndTheEventsCarryIt()
    {
        Boot();
        Frames(1);
        IpopTestVariation variation = Variation();
        JSONNode config = JSON.Parse(((TextAsset)Resources.Load("IpopConfig")).text);
        // The message id comes from the variation, or "none" if it has none. The title is then
        // looked up in the config under "PayGateMessage_Title_" followed by that id.
        string message = variation.GetOrDefault("PayGateMessage", "none");
        Assert.Equal(message, PlayerPrefs.GetString(PayGatePopup.KEY_MESSAGE_ID));
        Assert.Equal(config["PayGateMessage_Title_" + message].Value, PlayerPrefs.GetString(PayGatePopup.KEY_MESSAGE_TITLE));
        Assert.Equal(variation.GetOrDefault("PayGatePriceP1", config["PayGatePriceP1"].Value), PlayerPrefs.GetString(PayGatePopup.KEY_PRICE_PAGE_1));
        // The stored pay gate count is 3, the same spacing as the every-third-return test.
        Assert.Equal(3, PlayerPrefs.GetInt(PayGatePopup.KEY_PAYGATE_COUNT));
        IpopManager.Intance.RecordEvent(PayGatePopup.AB_EVENT_CLOSE);
        // The logged event carries the variation's project and name.
        Assert.True(Printed("[ipop] event PayGateClosed (" + variation.Project + ": " + variation.Name + ")"));
    }

    [Fact]
    public void WithAVariationItsValuesWinOverTheConfigAndTheConfigOverTheDefaults()
    {
        Boot();
        Frames(1);
        IpopManager manager = IpopManager.Intance;
        string message = Variation().GetOrDefault("PayGateMessage", "none");
        // A saved KEY_BEGIN of 20 survives an empty config. A config with PayGateBegin "8"
        // overwrites it with 8, but its PayGateMessage "9" does not replace the message id that
        // came from the variation.
        PlayerPrefs.SetInt(PayGatePopup.KEY_BEGIN, 20);
        manager.OnConfigLoaded(JSON.Parse("{}"));
        Assert.Equal(message, PlayerPrefs.GetString(PayGatePopup.KEY_MESSAGE_ID));
        Assert.Equal(20, PlayerPrefs.GetInt(PayGatePopup.KEY_BEGIN));
        manager.OnConfigLoaded(JSON.Parse("{\"PayGateMessage\": \"9\", \"PayGateBegin\": \"8\"}"));
        Assert.Equal(message, PlayerPrefs.GetString(PayGatePopup.KEY_MESSAGE_ID));
        Assert.Equal(8, PlayerPrefs.GetInt(PayGatePopup.KEY_BEGIN));
    }

    [Fact]
    public void WithoutAVariationTheConfigWinsOverTheDefaults()
    {
        Boot();
        // An unknown project name makes the A/B-test lookup fail. The message id then falls back
        // to "1", and config values still overwrite saved ones.
        GameObject.Find("IpopManager").GetComponent<IpopManager>().ProjectNameAndroid = "No such project";
        Frames(1);
        Assert.True(Printed("[flurry] OnABTestLoaded result=error"));
        Assert.Equal("1", PlayerPrefs.GetString(PayGatePopup.KEY_MESSAGE_ID));
        PlayerPrefs.SetInt(PayGatePopup.KEY_BEGIN, 20);
        IpopManager.Intance.OnConfigLoaded(JSON.Parse("{}"));
        Assert.Equal(20, PlayerPrefs.GetInt(PayGatePopup.KEY_BEGIN));
        IpopManager.Intance.OnConfigLoaded(JSON.Parse("{\"PayGateBegin\": \"8\"}"));
        Assert.Equal(8, PlayerPrefs.GetInt(PayGatePopup.KEY_BEGIN));
    }
}
