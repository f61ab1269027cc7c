// Replacement for the A/B-test service (namespaces Ipop, Ipop.ABTest, Ipop.Impl.Parsing): a small
// working service over the test definitions in ipop_tests.json (project name -> variations, each a
// set of variables). Each user (an id kept in the settings) gets one variation of a project, the
// same across runs; an unknown project is an error; recorded events are printed with the variation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Ipop.ABTest;

namespace Ipop
{
    public static class IpopAPI
    {
        private static readonly Dictionary<string, object> mConfig = new Dictionary<string, object>();

        public static ABTestService ABTestService { get; private set; } = new ABTestService();

        internal static void Reset()
        {
            mConfig.Clear();
            ABTestService = new ABTestService();
        }

        public static void SetConfig<T>(string key, T value)
        {
            mConfig[key] = value;
        }
    }

    /// <summary>A result to come: Then gets the value, or the error.</summary>
    public class Promise<T>
    {
        private readonly T mValue;
        private readonly Exception mError;

        internal Promise(T value, Exception error)
        {
            mValue = value;
            mError = error;
        }

        public Promise<T> Then(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (mError == null) onResolved(mValue);
            else onRejected(mError);
            return this;
        }
    }
}

namespace Ipop.ABTest
{
    using Ipop.Impl.Parsing;

    public class IpopTestVariation
    {
        public string Project;
        public string Name;
        internal Dictionary<string, string> mVariables = new Dictionary<string, string>();

        public T GetOrDefault<T>(string variableName, T defaultValue)
        {
            if (!mVariables.TryGetValue(variableName, out string value)) return defaultValue;
            try
            {
                return Parser.Parse<T>(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }

    public class ABTestService
    {
        public const string USER_KEY = "Ipop.ABTest.UserId";
        private IpopTestVariation mVariation;

        public Promise<IpopTestVariation> GetTestVariation(string projectName)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "ipop_tests.json");
            using (JsonDocument tests = JsonDocument.Parse(File.ReadAllText(file)))
            {
                if (!tests.RootElement.TryGetProperty(projectName, out JsonElement project))
                    return new Promise<IpopTestVariation>(null, new KeyNotFoundException("No A/B test for the project " + projectName));
                if (!PlayerPrefs.HasKey(USER_KEY)) PlayerPrefs.SetString(USER_KEY, Guid.NewGuid().ToString("N"));
                List<JsonProperty> variations = project.EnumerateObject().ToList();
                uint hash = 2166136261;
                foreach (char c in PlayerPrefs.GetString(USER_KEY) + projectName) hash = (hash ^ c) * 16777619;
                JsonProperty chosen = variations[(int)(hash % (uint)variations.Count)];
                mVariation = new IpopTestVariation { Project = projectName, Name = chosen.Name };
                foreach (JsonProperty variable in chosen.Value.EnumerateObject())
                    mVariation.mVariables[variable.Name] = variable.Value.ToString();
                Engine.Print("[ipop] " + projectName + ": variation " + chosen.Name);
                return new Promise<IpopTestVariation>(mVariation, null);
            }
        }

        public void RecordEvent(string eventLink)
        {
            Engine.Print("[ipop] event " + eventLink + (mVariation == null ? " (no variation)" : " (" + mVariation.Project + ": " + mVariation.Name + ")"));
        }
    }
}

namespace Ipop.Impl.Parsing
{
    public static class Parser
    {
        /// <summary>int, float, bool or string, read with the invariant culture.</summary>
        public static T Parse<T>(string value)
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
