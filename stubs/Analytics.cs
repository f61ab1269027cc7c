// Stand-ins for the analytics SDKs (GoogleUniversalAnalytics, and FlurryAnalytics, the SDK that the
// game's FlurryAnalyticsManager hands its events to) and for the review prompt (EtceteraAndroid):
// each hit, event or prompt is printed as one line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoogleUniversalAnalytics
{
    public static readonly GoogleUniversalAnalytics Instance = new GoogleUniversalAnalytics();

    public void sendAppScreenHit(string screenName)
    {
        Engine.Print("[analytics] screen " + screenName);
    }

    public void sendEventHit(string eventCategory, string eventAction, string eventLabel, int eventValue)
    {
        Engine.Print("[analytics] event " + eventCategory + " " + eventAction + " " + eventLabel + " " + eventValue);
    }
}

public static class FlurryAnalytics
{
    public static void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        Engine.Print("[flurry] " + eventName + (parameters.Count == 0 ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
    }
}

public static class EtceteraAndroid
{
    public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
    {
        Engine.Print("[review] " + title + ": " + message);
    }
}
