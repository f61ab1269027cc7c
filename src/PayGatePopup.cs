/*
 * Pay-gate popup that offers to keep playing by watching a video ad or by buying the game at a
 * page-specific price. The caller creates it, then calls Init and SetCallback. UpdatePage then
 * picks the price page, logs the showing and fills the texts from PlayerPrefs, substituting
 * [price] and [level]. A click is routed by the clicked object's name: the overlay closes at once,
 * the video button requests an ad whose plugin events later close the popup, and the buy button
 * starts a purchase through IAPManager. Every exit goes through Close, which logs the result,
 * drops the video subscriptions and hands the result and any error text to the callback.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using System.Collections.Generic;

public class PayGatePopup : MovieClip
{
    private const string UP = "Up";
    private const string DOWN = "Down";

    /// <summary>
    /// Placeholders that UpdateText replaces in all five texts. A template without them is shown
    /// unchanged.
    /// </summary>
    public const string REPLACE_PRICE = "[price]";
    public const string REPLACE_LEVEL = "[level]";
    public const int DEFAULT_BEGIN = 12;
    /// <summary>
    /// UpdatePage uses this level count when PlayerPrefs holds no KEY_INTERVAL value. The count
    /// fills [level] and the "x N" quantity label.
    /// </summary>
    public const int DEFAULT_INTERVAL = 4;
    public const int DEFAULT_PAYGATE_COUNT = 3;

    public const string DEFAULT_TITLE = "Help us make more games";
    public const string DEFAULT_MESSAGE_BUY = "Unlock all levels, remove ads, and help us make more games!";
    public const string DEFAULT_MESSAGE_VIDEO = "Watch an ad to keep playing free.";
    public const string DEFAULT_BUTTON_BUY = "Unlock";
    public const string DEFAULT_BUTTON_VIDEO = "Watch ad";

    public const string DEFAULT_PAGE_1 = "t5";
    public const string DEFAULT_PAGE_2 = "t4";
    public const string DEFAULT_PAGE_3 = "t3";
    public const string DEFAULT_PAGE_4 = "t2";
    public const string DEFAULT_PAGE_5 = "t1";

    /// <summary>
    /// PlayerPrefs keys. The message ID only tags analytics events, while the title, message and
    /// button keys override the DEFAULT_ texts.
    /// </summary>
    public const string KEY_BEGIN = "PayGateBegin";
    public const string KEY_INTERVAL = "PayGateInterval";
    public const string KEY_CURRENTLY_UNLOCKED = "PayGateBegin_LocalSaved";
    public const string KEY_MESSAGE_ID = "PayGateMessage";

    public const string KEY_MESSAGE_TITLE = "PayGateMessage_Title";
    public const string KEY_MESSAGE_BUY = "PayGateMessage_UnlockFullGame";
    public const string KEY_MESSAGE_VIDEO = "PayGateMessage_UnlockLevel";
    public const string KEY_BUTTON_BUY = "PayGateMessage_ButtonBuy";
    public const string KEY_BUTTON_VIDEO = "PayGateMessage_ButtonVideo";

    public const string KEY_PRICE_PAGE_1 = "PayGatePriceP1";
    public const string KEY_PRICE_PAGE_2 = "PayGatePriceP2";
    public const string KEY_PRICE_PAGE_3 = "PayGatePriceP3";
    public const string KEY_PRICE_PAGE_4 = "PayGatePriceP4";
    public const string KEY_PRICE_PAGE_5 = "PayGatePriceP5";
    public const string KEY_PAYGATE_COUNT = "PayGateDisplayCounter";
    /// <summary>
    /// Names passed to IpopManager.Intance.RecordEvent on each outcome.
    /// </summary>
    public const string AB_EVENT_TRIGGER = "PayGateTrigger";
    public const string AB_EVENT_WATCHED_VIDEO = "PayGateWatchedVideo";
    public const string AB_EVENT_BUY_PAGE_1 = "PayGateUnlockedP1";
    public const string AB_EVENT_BUY_PAGE_2 = "PayGateUnlockedP2";
    public const string AB_EVENT_BUY_PAGE_3 = "PayGateUnlockedP3";
    public const string AB_EVENT_BUY_PAGE_4 = "PayGateUnlockedP4";
    public const string AB_EVENT_BUY_PAGE_5 = "PayGateUnlockedP5";
    public const string AB_EVENT_BUY_PAGE_UNKNOW = "PayGateUnlockedPUnknow";
    public const string AB_EVENT_CLOSE = "PayGateClosed";
    public const string AB_EVENT_ERROR = "PayGateError";
    /// <summary>
    /// Values sent as the callback's first argument.
    /// </summary>
    public const string RESULT_CLOSE = "CLOSE";
    public const string RESULT_VIDEO_UNAVAILABLE = "VIDEO_ADS_UNAVAILABLE";
    public const string RESULT_VIDEO_SUCCESS = "VIDEO_SUCCESS";
    public const string RESULT_VIDEO_ERROR = "VIDEO_ERROR";
    public const string RESULT_BUY_SUCCESS = "BUY_GAME_SUCCESS";
    public const string RESULT_BUY_FAIL = "BUY_GAME_FAIL";

    /// <summary>
    /// Matched against the video plugin's result message. An aborted video matches no case, so it
    /// leaves the popup open.
    /// </summary>
    public const string FYBER_CLOSE_FINISHED = "CLOSE_FINISHED";
    public const string FYBER_CLOSE_ABORTED = "CLOSE_ABORTED"; 
    public const string FYBER_CLOSE_ERROR = "ERROR";

    /// <summary>
    /// The error text is non-empty only for RESULT_BUY_FAIL, where it carries the purchase message;
    /// every other result passes an empty string.
    /// </summary>
    public delegate void Callback(string aPopupResult, string aErrorMessage);
    private Callback mCallback;

    private MovieClip mVideoButton = null;
    private MovieClip mBuyButton = null;

    private TextField mTitleText = null;
    private TextField mVideoText = null;
    private TextField mBuyText = null;
    private TextField mQuatityText = null;

    private TextField mBuyButtonText = null;
    private TextField mVideoButtonText = null;

    /// <summary>
    /// Set by UpdatePage. Until then the page is 0 and both strings are empty.
    /// </summary>
    private string mPriceValue = string.Empty;
    private string mUnlockLevelQuantity = string.Empty;
    /// <summary>
    /// Index of the price page; it selects the IAP product's price and SKU and the buy event in
    /// GetBuyPageEvent.
    /// </summary>
    private int mPage = 0;

    private DisplayObject mOverlay = null;

    public PayGatePopup() : base(MovieClipUtils.GetResolutionPath("Yuki_UI_Popup.swf", "PayGatePopup"))
    {

    }

    /// <summary>
    /// Video event handlers are registered here and taken off when the popup closes, so a closed
    /// popup no longer hears the results of a later popup's video.
    /// </summary>
    public void Init()
    {
        InitAnim();
        // Must run before UpdatePage: UpdateText reads the Label children of the buttons created
        // here.
        InitButton();
        InitOverlay();
        RegisterVideoEvent();
    }

    /// <summary>
    /// Holds the five promo clips still on their Up frame.
    /// </summary>
    private void InitAnim()
    {
        FindAndStopClip("PromoLvl1", UP);
        FindAndStopClip("PromoLvl2", UP);
        FindAndStopClip("PromoLvl3", UP);
        FindAndStopClip("PromoLvl4", UP);
        FindAndStopClip("PromoLvl5", UP);
    }

    public void UpdatePage(int aPage)
    {
        mPage = aPage;
        mUnlockLevelQuantity = PlayerPrefs.GetInt(KEY_INTERVAL, DEFAULT_INTERVAL).ToString();
        // The price comes from IAPManager by page index, so the text matches the product BuyGame
        // buys for the same page.
        mPriceValue = IAPManager.Instance().GetProductPrice(aPage);

        Dictionary<string, string> lPopupParams = new Dictionary<string, string>();

        lPopupParams.Add("page", aPage.ToString());
        lPopupParams.Add("price", mPriceValue);
        lPopupParams.Add("unlockLevelQuantity", mUnlockLevelQuantity);
        // Without a stored ID, GetString returns an empty string, which is logged as is.
        lPopupParams.Add("messageId", PlayerPrefs.GetString(KEY_MESSAGE_ID));


        FlurryAnalyticsManager.Instance().LogEvent("ShowPayGate", lPopupParams);

        // Runs last, because it needs the page's price and level count set above.
        UpdateText();
    }

    private void FindAndStopClip(string aLinkageName, string aLabel)
    {
        MovieClip lButton = getChildByName("container").getChildByName(aLinkageName) as MovieClip;
        // A clip missing from the symbol is skipped instead of failing.
        if (lButton != null)
        {
            lButton.stopAll();
            lButton.gotoAndStop(aLabel);
        }
    }

    private void InitButton()
    {
        // The null guards keep repeated Init calls from adding a second set of listeners to a
        // button.
        if (mVideoButton == null) mVideoButton = CreateButtonEvent("VideoButton");
        if (mBuyButton == null) mBuyButton = CreateButtonEvent("BuyButton");
    }

    private void InitOverlay()
    {
        if (mOverlay == null)
        {
            mOverlay = getChildByName("Overlay");
            mOverlay.addEventListener(MouseEvent.CLICK, OnButtonClick);
        }
    }

    private MovieClip CreateButtonEvent(string aLinkageName)
    {
        MovieClip lButton = getChildByName("container").getChildByName(aLinkageName) as MovieClip;
        lButton.gotoAndStop(UP);
        // Children are kept from taking the mouse, so the button and its Label act as one hit
        // area.
        lButton.mouseChildrenEnabled = false;
        lButton.addEventListener(MouseEvent.MOUSE_DOWN, OnButtonDown);
        // Leaving the button also restores the Up frame, so a press dragged away doesn't stay
        // drawn pressed.
        lButton.addEventListener(MouseEvent.MOUSE_LEAVE, OnButtonUp);
        lButton.addEventListener(MouseEvent.MOUSE_UP, OnButtonUp);
        lButton.addEventListener(MouseEvent.CLICK, OnButtonClick);
        return lButton;
    }

    private void UpdateText()
    {
        // The text fields are looked up again on every call. Each value is taken from PlayerPrefs
        // when stored, otherwise from the defaults.
        mTitleText = getChildByName("container").getChildByName("TitleMessage") as TextField;
        mVideoText = getChildByName("container").getChildByName("VideoMessage") as TextField;
        mBuyText = getChildByName("container").getChildByName("BuyMessage") as TextField;
        mQuatityText = getChildByName("container").getChildByName("VideoUnlockQuatity") as TextField;

        mBuyButtonText = mBuyButton.getChildByName("Label") as TextField;
        mVideoButtonText = mVideoButton.getChildByName("Label") as TextField;

        mTitleText.text = PlayerPrefs.GetString(KEY_MESSAGE_TITLE, DEFAULT_TITLE);
        mVideoText.text = PlayerPrefs.GetString(KEY_MESSAGE_VIDEO, DEFAULT_MESSAGE_VIDEO);
        mBuyText.text = PlayerPrefs.GetString(KEY_MESSAGE_BUY, DEFAULT_MESSAGE_BUY);
        // With the default interval this reads "x 4".
        mQuatityText.text = "x " + mUnlockLevelQuantity;

        mBuyButtonText.text = PlayerPrefs.GetString(KEY_BUTTON_BUY, DEFAULT_BUTTON_BUY);
        mVideoButtonText.text = PlayerPrefs.GetString(KEY_BUTTON_VIDEO, DEFAULT_BUTTON_VIDEO);

        // Substitution comes after the stored text is loaded, so stored templates may use the
        // placeholders. For example, a title "Unlock for [price]" with the price "$1.99" becomes
        // "Unlock for $1.99".
        mTitleText.text = mTitleText.text.Replace(REPLACE_PRICE, mPriceValue);
        mTitleText.text = mTitleText.text.Replace(REPLACE_LEVEL, mUnlockLevelQuantity);
        mVideoText.text = mVideoText.text.Replace(REPLACE_PRICE, mPriceValue);
        mVideoText.text = mVideoText.text.Replace(REPLACE_LEVEL, mUnlockLevelQuantity);
        mBuyText.text = mBuyText.text.Replace(REPLACE_PRICE, mPriceValue);
        mBuyText.text = mBuyText.text.Replace(REPLACE_LEVEL, mUnlockLevelQuantity);
        mBuyButtonText.text = mBuyButtonText.text.Replace(REPLACE_PRICE, mPriceValue);
        mBuyButtonText.text = mBuyButtonText.text.Replace(REPLACE_LEVEL, mUnlockLevelQuantity);
        mVideoButtonText.text = mVideoButtonText.text.Replace(REPLACE_PRICE, mPriceValue);
        mVideoButtonText.text = mVideoButtonText.text.Replace(REPLACE_LEVEL, mUnlockLevelQuantity);
    }

    public void SetCallback(Callback aCallback)
    {
        mCallback = aCallback;
    }

    //=========================
    // UTIL
    //=========================
    private void OnButtonDown(CEvent aEvent)
    {
        (aEvent.currentTarget as MovieClip).gotoAndStop(DOWN);
    }

    private void OnButtonUp(CEvent aEvent)
    {
        (aEvent.currentTarget as MovieClip).gotoAndStop(UP);
    }

    private void OnButtonClick(CEvent aEvent)
    {
        // Routing depends on the SWF child names "Overlay", "VideoButton" and "BuyButton"; a click
        // on anything else does nothing. The video and buy cases don't close the popup here; they
        // wait for asynchronous results.
        switch ((aEvent.currentTarget as DisplayObject).name)
        {
            case "Overlay":
                FlurryAnalyticsManager.Instance().LogEvent("PayGate_ButtonClick", "button", "Close");
                IpopManager.Intance.RecordEvent(AB_EVENT_CLOSE);
                Close(RESULT_CLOSE);
                break;

            case "VideoButton":
                FlurryAnalyticsManager.Instance().LogEvent("PayGate_ButtonClick", "button", "Video");
                LoadAndShowVideo();
                break;

            case "BuyButton":
                FlurryAnalyticsManager.Instance().LogEvent("PayGate_ButtonClick", "button", "Buy");
                BuyGame();
                break;
        }

    }

    private void LoadAndShowVideo()
    {
        // This only requests an ad. The outcome arrives through the handlers that
        // RegisterVideoEvent subscribed.
        FyberManager.Instance().RequestVideoAds();
    }

    private void RegisterVideoEvent()
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageRequestResponseReceived += OnRequestVideoAdsLoaded;
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageRequestErrorReceived += OnRequestVideoAdsError;
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageResultReceived += OnVideoAdsResultReceived;
    }

    private void UnregisterVideoEvent()
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageRequestResponseReceived -= OnRequestVideoAdsLoaded;
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageRequestErrorReceived -= OnRequestVideoAdsError;
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageResultReceived -= OnVideoAdsResultReceived;
    }

    private void OnRequestVideoAdsLoaded(bool aIsOffersAvailable)
    {
        // When offers exist the popup stays open and waits for OnVideoAdsResultReceived.
        if (!aIsOffersAvailable)
        {
            Close(RESULT_VIDEO_UNAVAILABLE);
        }
        //Ready to play ads
    }

    /// <summary>
    /// Any request error closes with RESULT_VIDEO_ERROR, and the plugin's message is not forwarded
    /// to the callback.
    /// </summary>
    private void OnRequestVideoAdsError(string aErrorMessage)
    {
        IpopManager.Intance.RecordEvent(AB_EVENT_ERROR);
        Close(RESULT_VIDEO_ERROR);
    }

    private void OnVideoAdsResultReceived(string aMessage)
    {
        // Only a finished or errored video closes the popup. Any other message leaves it open, so
        // the player can choose again.
        switch (aMessage)
        {
            case FYBER_CLOSE_FINISHED:
                IpopManager.Intance.RecordEvent(AB_EVENT_WATCHED_VIDEO);
                Close(RESULT_VIDEO_SUCCESS);
                break;
            
            case FYBER_CLOSE_ERROR:
                IpopManager.Intance.RecordEvent(AB_EVENT_ERROR);
                Close(RESULT_VIDEO_ERROR);
                break;
        }
    }

    private void BuyGame()
    {
        // Subscribing before the purchase starts means a result raised during the BuyGame call
        // itself is still heard.
        IAPManager.Instance().OnGameBuy += OnBuyGame;
        IAPManager.Instance().BuyGame(mPage);
    }

    private void OnBuyGame(bool aIsSuccess, string aMessage)
    {
        // The SKU is looked up by page, and the logged price is looked up by that SKU.
        string lSku = IAPManager.Instance().GetProductSKU(mPage);

        Dictionary<string, string> lPopupParams = new Dictionary<string, string>();
        lPopupParams.Add("result", aIsSuccess.ToString());
        lPopupParams.Add("message_id", PlayerPrefs.GetString(KEY_MESSAGE_ID, "unknow"));
        lPopupParams.Add("page", mPage.ToString());
        lPopupParams.Add("sku", lSku);
        lPopupParams.Add("price", IAPManager.Instance().GetProductPrice(lSku));
        lPopupParams.Add("info", aMessage);
        
        FlurryAnalyticsManager.Instance().LogEvent("OnBuyGame", lPopupParams);

        // Unsubscribing here, before Close, keeps a later purchase from calling back into this
        // popup, for example a purchase from a new popup that the callback opens.
        IAPManager.Instance().OnGameBuy -= OnBuyGame;
        if (aIsSuccess)
        {
            // A success records a page-specific event. A failure records the generic error and
            // passes the purchase message on to the callback.
            IpopManager.Intance.RecordEvent(GetBuyPageEvent());
            Close(RESULT_BUY_SUCCESS);
        }
        else
        {
            IpopManager.Intance.RecordEvent(AB_EVENT_ERROR);
            Close(RESULT_BUY_FAIL, aMessage);
        }
    }

    private string GetBuyPageEvent()
    {
        // Maps pages 0 to 4 onto the P1 to P5 events; mPage 2, for example, gives
        // PayGateUnlockedP3. Any other page gives the Unknow event.
        switch (mPage)
        {
            case 0: return AB_EVENT_BUY_PAGE_1;
            case 1: return AB_EVENT_BUY_PAGE_2;
            case 2: return AB_EVENT_BUY_PAGE_3;
            case 3: return AB_EVENT_BUY_PAGE_4;
            case 4: return AB_EVENT_BUY_PAGE_5;
            default: return AB_EVENT_BUY_PAGE_UNKNOW;
        }
    }

    /// <summary>
    /// The result is logged and the video handlers removed before the callback runs, so a popup the
    /// callback opens does not share this one's video events. The popup is not removed from the
    /// display here.
    /// </summary>
    private void Close(string aCloseResult, string aErrorMessage = "")
    {
        FlurryAnalyticsManager.Instance().LogEvent("PayGateClose", "result", aCloseResult);
        UnregisterVideoEvent();

        if (mCallback != null)
            mCallback(aCloseResult, aErrorMessage);
    }
}
