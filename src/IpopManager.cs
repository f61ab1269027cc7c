/*
 * Builds the pay-gate settings from two sources and stores the merged result in PlayerPrefs. One
 * source is a JSON text resource that is loaded right away; the other is an A/B test variation
 * that is fetched asynchronously. Each of the four load or error callbacks sets its own loaded
 * flag and then calls MergeConfigAndVariation. That method writes only once both flags are set, so
 * the writes happen whether each source succeeded or failed. Each value is picked by GetConfig:
 * the variation wins, then the JSON config, then the fallback passed in, which is usually the
 * value already in PlayerPrefs.
 */
using UnityEngine;
using Ipop.ABTest;
using Ipop;
using Ipop.Impl.Parsing;
using SimpleJSON;
using System;

public class IpopManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start rather than Awake, so Intance returns null to any caller that runs before
    /// this component's Start.
    /// </summary>
    private static IpopManager mInstance;
    private IpopTestVariation mVariation;
    private JSONNode mConfig;
    /// <summary>
    /// Each flag means the source has finished, whether it succeeded or failed, not that data is
    /// present; mVariation or mConfig can still be null when the flag is true.
    /// </summary>
    private bool IsVariationLoaded = false;
    private bool IsConfigLoaded = false;

    public string PublicKey = string.Empty;
    public string PrivateKey = string.Empty;

	public string ProjectNameAndroid = "Yuki F2P Pay Gate Optimization";
	public string ProjectNameIOS = "Yuki Live Project iOS";

    public static IpopManager Intance
    {
        get
        {
            return mInstance;
        }
    }

    void Start()
    {
        // Initial public and private key to ipop connect
        IpopAPI.SetConfig<string>("Ipop.ABTest.PublicKey", "YOUR_IPOP_PUBLIC_KEY");
        // The keys are set before LoadConfig so they are in place when the variation request is
        // made.
        IpopAPI.SetConfig<string>("Ipop.ABTest.PrivateKey", "YOUR_IPOP_PRIVATE_KEY");
        mInstance = this;
        LoadConfig();
    }

    public void RecordEvent(string aEventLink)
    {
        IpopAPI.ABTestService.RecordEvent(aEventLink);
    }

    #region LoadConfig

    private void LoadConfig()
    {
		// The variation arrives later through Then, so the config below may be merged first;
		// whichever side finishes second triggers the PlayerPrefs writes.
		IpopAPI.ABTestService.GetTestVariation(ProjectNameAndroid).
        Then(variation => OnVariationLoaded(variation),
             error => OnVariationError(error));

        TextAsset lConfig = Resources.Load("IpopConfig") as TextAsset;
        // A missing resource goes down the error path, so the merge is not left waiting for the
        // config forever.
        if (lConfig != null) OnConfigLoaded(JSON.Parse(lConfig.text));
        else OnConfigError("no IpopConfig resource");
    }

    public void OnConfigLoaded(JSONNode aConfig)
    {
        // The success event is logged only on the first load; a later call to this public method
        // just replaces mConfig and merges again.
        if (mConfig == null)
        {
            FlurryAnalyticsManager.Instance().LogEvent("OnConfigLoaded", "result", "success");
        }
        mConfig = aConfig;
        IsConfigLoaded = true;
        // The display counter is taken from the config alone, never from the variation, and is
        // written on every config load, even before the variation has arrived.
        SetPaygateCountInterval();
        MergeConfigAndVariation();
    }

    public void OnConfigError(string aErrorMessage)
    {
        FlurryAnalyticsManager.Instance().LogEvent("OnConfigLoaded", "result", "error", "message", aErrorMessage);
        IsConfigLoaded = true;
        MergeConfigAndVariation();
    }

	private void OnVariationLoaded(IpopTestVariation aVariationConfigs)
	{
        FlurryAnalyticsManager.Instance().LogEvent("OnABTestLoaded", "result", "success");
		mVariation = aVariationConfigs;
        IsVariationLoaded = true;
        MergeConfigAndVariation();
	}

	private void OnVariationError(Exception aError)
	{
        FlurryAnalyticsManager.Instance().LogEvent("OnABTestLoaded", "result", "error", "message", aError.Message);
        IsVariationLoaded = true;
        MergeConfigAndVariation();
	}

    private void MergeConfigAndVariation()
    {
        if (IsConfigLoaded && IsVariationLoaded)
        {
            SetPaygateInterval();
            SetPaygateMessage();
            SetPaygatePricebyPage();
            PlayerPrefs.Save();
        }
    }

    #endregion


    private void SetPaygateCountInterval()
    {
        if (string.IsNullOrEmpty(mConfig["PayGateDisplayCounter"].Value))
        {
            PlayerPrefs.SetInt("PayGateDisplayCounter", PayGatePopup.DEFAULT_PAYGATE_COUNT);
        }
        else
        {
            PlayerPrefs.SetInt("PayGateDisplayCounter", Parser.Parse<Int32>(mConfig["PayGateDisplayCounter"].Value));
        }
    }

    private void SetPaygatePricebyPage()
    {
        // Each page's price tier is stored under PayGatePriceP1 to P5, and
        // IAPManager.GetProductSKU reads these keys back. For example, P2 = "t4" makes page 1 buy
        // "unlock_game_t4". The fallback tiers match the ones in GetProductSKU.
        string lPriceIndex1 = GetConfig("PayGatePriceP1", PlayerPrefs.GetString("PayGatePriceP1", "t5"));
        string lPriceIndex2 = GetConfig("PayGatePriceP2", PlayerPrefs.GetString("PayGatePriceP2", "t4"));
        string lPriceIndex3 = GetConfig("PayGatePriceP3", PlayerPrefs.GetString("PayGatePriceP3", "t3"));
        string lPriceIndex4 = GetConfig("PayGatePriceP4", PlayerPrefs.GetString("PayGatePriceP4", "t2"));
        string lPriceIndex5 = GetConfig("PayGatePriceP5", PlayerPrefs.GetString("PayGatePriceP5", "t1"));

        PlayerPrefs.SetString("PayGatePriceP1", lPriceIndex1);
        PlayerPrefs.SetString("PayGatePriceP2", lPriceIndex2);
        PlayerPrefs.SetString("PayGatePriceP3", lPriceIndex3);
        PlayerPrefs.SetString("PayGatePriceP4", lPriceIndex4);
        PlayerPrefs.SetString("PayGatePriceP5", lPriceIndex5);
    }

    private void SetPaygateMessage()
    {
        // The message index chooses a set of suffixed keys. For example, index "2" reads
        // "PayGateMessage_Title_2" and so on. The results are then stored under the unsuffixed
        // keys, so readers do not need to know the index.
        string lPayGateMessageIndex = GetConfig("PayGateMessage", PlayerPrefs.GetString("PayGateMessage", "1"));
        PlayerPrefs.SetString("PayGateMessage", lPayGateMessageIndex);

        string lKeyTitle = "PayGateMessage_Title_" + lPayGateMessageIndex; 
        string lKeyUnlockLevel = "PayGateMessage_UnlockLevel_" + lPayGateMessageIndex; 
        string lKeyUnlockLevelButtonVideo = "PayGateMessage_UnlockLevel_Button_" + lPayGateMessageIndex; 
        string lKeyUnlockFullGame = "PayGateMessage_UnlockFullGame_" + lPayGateMessageIndex; 
        string lKeyUnlockFullGameButton = "PayGateMessage_UnlockFullGame_Button_" + lPayGateMessageIndex;

        string lTitle = GetConfig(lKeyTitle, PlayerPrefs.GetString(lKeyTitle, "Help us make more games"));
        string lUnlockLevel = GetConfig(lKeyUnlockLevel, PlayerPrefs.GetString(lKeyUnlockLevel, "Watch an ad to keep playing free."));
        string lButtonVideo = GetConfig(lKeyUnlockLevelButtonVideo, PlayerPrefs.GetString(lKeyUnlockLevelButtonVideo, "Watch ad"));
        string lUnlockFullGame = GetConfig(lKeyUnlockFullGame, PlayerPrefs.GetString(lKeyUnlockFullGame, "Unlock all levels, remove ads, and help us make more games!"));
        string lButtonBuy = GetConfig(lKeyUnlockFullGameButton, PlayerPrefs.GetString(lKeyUnlockFullGameButton, "Unlock"));

        PlayerPrefs.SetString("PayGateMessage_Title", lTitle); 
        PlayerPrefs.SetString("PayGateMessage_UnlockLevel", lUnlockLevel);
        PlayerPrefs.SetString("PayGateMessage_ButtonVideo", lButtonVideo);
        PlayerPrefs.SetString("PayGateMessage_UnlockFullGame",lUnlockFullGame);
        PlayerPrefs.SetString("PayGateMessage_ButtonBuy", lButtonBuy);
    }

    private void SetPaygateInterval()
    {
        // The default constants from PayGatePopup apply only when PlayerPrefs has never stored
        // these keys.
        int lPayGateBegin = GetConfig("PayGateBegin", PlayerPrefs.GetInt("PayGateBegin", PayGatePopup.DEFAULT_BEGIN));
        int lPayGateInterval = GetConfig("PayGateInterval", PlayerPrefs.GetInt("PayGateInterval", PayGatePopup.DEFAULT_INTERVAL));
        PlayerPrefs.SetInt("PayGateBegin", lPayGateBegin);
        PlayerPrefs.SetInt("PayGateInterval", lPayGateInterval);
    }

    private T GetConfig<T>(string aVariableName, T aDefaultValue)
    {
        // For example, if the variation holds PayGateBegin = 5 and the config holds 3, the result
        // is 5. With no variation it is 3. If neither has it, the result is aDefaultValue.
        // Parser.Parse runs only when the config value is not empty.
        if (mVariation == null 
            && (mConfig == null || string.IsNullOrEmpty(mConfig[aVariableName].Value)))
        {
            return aDefaultValue;
        }
        
        if(mVariation == null)
        {
            return Parser.Parse<T>(mConfig[aVariableName].Value);
        }
        
        if (mConfig == null || string.IsNullOrEmpty(mConfig[aVariableName].Value))
        {
            return mVariation.GetOrDefault<T>(aVariableName, aDefaultValue);
        }

        return mVariation.GetOrDefault<T>(aVariableName, Parser.Parse<T>(mConfig[aVariableName].Value));
    }
}
