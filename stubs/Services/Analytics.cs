// Stand-in for Unity Analytics: records and prints each custom event with its data.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static readonly List<(string name, Dictionary<string, object> data)> Sent = new List<(string, Dictionary<string, object>)>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var copy = new Dictionary<string, object>(eventData);
            Sent.Add((customEventName, copy));
            Host.Print("analytics: " + customEventName + " " + string.Join(", ", copy.Select(d => d.Key + "=" + d.Value)));
            // This stub always returns Ok, whereas Unity can return failure results such as
            // NotInitialized.
            return AnalyticsResult.Ok;
        }
    }
}
