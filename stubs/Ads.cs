// Stand-in for the ad SDK (SponsorPayPluginMonoBehaviour.PluginInstance and its events): an offer
// is available, a video shown ends CLOSE_FINISHED and an interstitial shown closes. Tests can take
// the offers away and raise the error events.
using System;
using UnityEngine;

public class SponsorPayPlugin
{
    public event Action<bool> OnBrandEngageRequestResponseReceived;
    public event Action<string> OnBrandEngageRequestErrorReceived;
    public event Action<string> OnBrandEngageResultReceived;
    public event Action<bool> OnInterstitialRequestResponseReceived;
    public event Action<string> OnInterstitialRequestErrorReceived;
    public event Action<string> OnInterstitialStatusCloseReceived;
    public event Action<string> OnInterstitialStatusErrorReceived;

    public bool OffersAvailable = true;

    public void RequestBrandEngageOffers()
    {
        if (OnBrandEngageRequestResponseReceived != null) OnBrandEngageRequestResponseReceived(OffersAvailable);
    }

    /// <summary>
    /// Shows nothing and reports CLOSE_FINISHED at once, as though every video were watched to its
    /// end, where the SDK reports a result only after its video closes.
    /// </summary>
    public void StartBrandEngage()
    {
        Engine.Print("[ads] video shown to the end");
        if (OnBrandEngageResultReceived != null) OnBrandEngageResultReceived("CLOSE_FINISHED");
    }

    public void RequestInterstitialAds()
    {
        if (OnInterstitialRequestResponseReceived != null) OnInterstitialRequestResponseReceived(OffersAvailable);
    }

    public void ShowInterstitialAd()
    {
        Engine.Print("[ads] interstitial shown and closed");
        if (OnInterstitialStatusCloseReceived != null) OnInterstitialStatusCloseReceived("CLOSED");
    }

    public void RaiseBrandEngageRequestError(string message)
    {
        if (OnBrandEngageRequestErrorReceived != null) OnBrandEngageRequestErrorReceived(message);
    }

    public void RaiseInterstitialRequestError(string message)
    {
        if (OnInterstitialRequestErrorReceived != null) OnInterstitialRequestErrorReceived(message);
    }
}

public class SponsorPayPluginMonoBehaviour : MonoBehaviour
{
    public static SponsorPayPlugin PluginInstance { get; private set; } = new SponsorPayPlugin();

    internal static void Reset()
    {
        PluginInstance = new SponsorPayPlugin();
    }
}
