/*
 * Sends analytics events through a single instance created on first use. Every LogEvent overload
 * builds a string dictionary of parameters and ends in the dictionary overload, which passes the
 * event name and its parameters to FlurryAnalytics.LogEvent.
 */
using System.Collections.Generic;

/// <summary>
/// Builds the parameters of each analytics event and hands the event to the analytics SDK.
/// </summary>
public class FlurryAnalyticsManager
{
    private static FlurryAnalyticsManager mInstance;

    public static FlurryAnalyticsManager Instance()
    {
        if (mInstance == null)
        {
            // Created on the first call to Instance and returned by every later one.
            mInstance = new FlurryAnalyticsManager();
        }
        return mInstance;
    }

    public void LogEvent(string aEventName)
    {
        // An event without parameters still passes an empty dictionary rather than null.
        LogEvent(aEventName, new Dictionary<string, string>());
    }

    public void LogEvent(string aEventName, Dictionary<string, string> aParameters)
    {
        FlurryAnalytics.LogEvent(aEventName, aParameters);
    }

    public void LogEvent(string aEventName, string aKey, string aValue)
    {
        Dictionary<string, string> lParameters = new Dictionary<string, string>();
        lParameters.Add(aKey, aValue);
        LogEvent(aEventName, lParameters);
    }

    public void LogEvent(string aEventName, string aKey1, string aValue1, string aKey2, string aValue2)
    {
        Dictionary<string, string> lParameters = new Dictionary<string, string>();
        lParameters.Add(aKey1, aValue1);
        // Dictionary.Add throws ArgumentException when the two keys are equal, so callers must
        // pass two different keys.
        lParameters.Add(aKey2, aValue2);
        LogEvent(aEventName, lParameters);
    }
}
