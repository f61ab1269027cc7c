using UnityEngine;
using System.Collections.Generic;

public class IAPManager : MonoBehaviour
{
    private const string ANDROID_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
    public const string KEY_GAME_VERSION = "KEY_GAME_VERSION";
    public const string KEY_IS_GAME_PURCHASED = "KEY_IS_GAME_PURCHASED";

    public delegate void GameBuyHandler(bool aIsSuccess, string aMessage);
    public event GameBuyHandler OnGameBuy;

    private static IAPManager mInstance;
    private List<IAPProduct> mIAPList;
    private bool mIsGameBuy;

    void Awake()
    {
        if (mInstance)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        UpdateIsGameBuy();
        UpdateIAPData();

        mInstance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    public static IAPManager Instance()
    {
        return mInstance;
    }
    #region StorInitial

    private void UpdateIsGameBuy()
    {
        if (PlayerPrefs.GetString(KEY_GAME_VERSION) != "free" && PlayerPrefs.GetInt("PlayedOnce") != 0)
        {
            PlayerPrefs.SetString(KEY_IS_GAME_PURCHASED, KEY_IS_GAME_PURCHASED);
        }
        else
        {
            PlayerPrefs.SetString(KEY_GAME_VERSION, "free");
        }

        PlayerPrefs.Save();
        mIsGameBuy = PlayerPrefs.GetString(KEY_IS_GAME_PURCHASED) == KEY_IS_GAME_PURCHASED;
    }

    private void UpdateIAPData()
    {
        GoogleIABManager.billingSupportedEvent += OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;

        // Set key for in-app billing
        IAP.init(ANDROID_PUBLIC_KEY);
    }

    #endregion
    #region Data Public

    public bool IsGameBuy
    {
        get { return mIsGameBuy; }
    }

    private void OnBillingSupported()
    {
        Debug.Log("IAPManager::OnBillingSupported");
        RequestProductData();
    }

    private void OnBillingNotSupported(string aError)
    {
        Debug.Log("IAPManager::OnBillingNotSupported > WARNING billing not supported: " + aError);
    }

    private void RequestProductData()
    {
        string[] SKUs = new string[] 
		{	"unlock_game_t1", "unlock_game_t2", "unlock_game_t3",
			"unlock_game_t4", "unlock_game_t5",	"unlock_game_t6",
			"unlock_game_t7", "unlock_game_t8", "unlock_game_t9",
			"unlock_game_t10", "unlock_game_t11", "unlock_game_t12"};

        string[] HOMEs = new string[] 
        {	"unlock_game_t1", "unlock_game_t2", "unlock_game_t3",
			"unlock_game_t4", "unlock_game_t5", "unlock_game_t6"};

        IAP.requestProductData(HOMEs, SKUs, OnQueryCompleted);
    }

	private void OnQueryCompleted( List<IAPProduct> aIAPList)
	{
		mIAPList = aIAPList;
        if (IAP.androidPurchasedItems.Count > 0)
        {
            PlayerPrefs.SetString(KEY_IS_GAME_PURCHASED, KEY_IS_GAME_PURCHASED);
            PlayerPrefs.Save();
            mIsGameBuy = true;
        }
	}

    public void BuyGame(int aCurrentpage)
    {
        if (mIsGameBuy)
        {
            OnPurchaseComplete(true, "game already purchased");
        }
        else
        {
            string sku = GetProductSKU(aCurrentpage);
            
            Dictionary<string, string> lData = new Dictionary<string, string>();
            lData.Add("message_id", PlayerPrefs.GetString("PayGateMessage", "unknow"));
            lData.Add("page", aCurrentpage.ToString());
            lData.Add("sku", sku);
            lData.Add("price", GetProductPrice(sku));
            lData.Add("store", "Google Play");
            FlurryAnalyticsManager.Instance().LogEvent("RequestBuyGame", lData);
            
            IAP.purchaseNonconsumableProduct(sku, OnPurchaseComplete);
        }
    }

    public string GetProductPrice(int aPage)
    {
        return GetProductPrice(GetProductSKU(aPage));
    }

    public string GetProductPrice(string aSKU)
    {
        #if !UNITY_EDITOR

        if (mIAPList == null || mIAPList.Count == 0) 
		{
			return "X";
		}

		foreach(IAPProduct lProduct in mIAPList)
		{
			if(lProduct.productId == aSKU)
			{
				return lProduct.price;
			}
		}

        #endif

        return "X";
    }

    public string GetProductSKU(int aCurrentpage)
    {
        string sku = string.Empty;

        switch (aCurrentpage)
        {
            case 1:
                sku = "unlock_game_" + PlayerPrefs.GetString("PayGatePriceP2", "t4");
                break;
            case 2:
                sku = "unlock_game_" + PlayerPrefs.GetString("PayGatePriceP3", "t3");
                break;
            case 3:
                sku = "unlock_game_" + PlayerPrefs.GetString("PayGatePriceP4", "t2");
                break;
            case 4:
                sku = "unlock_game_" + PlayerPrefs.GetString("PayGatePriceP5", "t1");
                break;
            default:
                sku = "unlock_game_" + PlayerPrefs.GetString("PayGatePriceP1", "t5");
                break;
        }
        return sku;
    }

    #endregion
    #region Data Private

    private void OnPurchaseComplete(bool aIsSuccess, string aMessage)
    {
        mIsGameBuy = aIsSuccess;

        if (OnGameBuy != null)
        {
            if (aIsSuccess)
            {
                OnGameBuy(aIsSuccess, string.Empty);
            }
            else
            {
                OnGameBuy(aIsSuccess, aMessage);
            }
        }
    }

    #endregion
}
