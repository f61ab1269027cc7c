/// <summary>
/// Asks the ad plugin for a video or an interstitial offer and shows it when one is available.
/// The popups and the level-completed screen hear the results through the plugin's own events.
/// </summary>
public class FyberManager
{
    private static FyberManager mInstance;

    public static FyberManager Instance()
    {
        if (mInstance == null)
        {
            mInstance = new FyberManager();
        }
        return mInstance;
    }

    public void RequestVideoAds()
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageRequestResponseReceived += OnVideoOffersReceived;
        SponsorPayPluginMonoBehaviour.PluginInstance.RequestBrandEngageOffers();
    }

    public void RequestInterstitialAds()
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialRequestResponseReceived += OnInterstitialReceived;
        SponsorPayPluginMonoBehaviour.PluginInstance.RequestInterstitialAds();
    }

    private void OnVideoOffersReceived(bool aIsOffersAvailable)
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.OnBrandEngageRequestResponseReceived -= OnVideoOffersReceived;
        if (aIsOffersAvailable)
        {
            SponsorPayPluginMonoBehaviour.PluginInstance.StartBrandEngage();
        }
    }

    private void OnInterstitialReceived(bool aIsAdsAvailable)
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.OnInterstitialRequestResponseReceived -= OnInterstitialReceived;
        if (aIsAdsAvailable)
        {
            SponsorPayPluginMonoBehaviour.PluginInstance.ShowInterstitialAd();
        }
    }
}
