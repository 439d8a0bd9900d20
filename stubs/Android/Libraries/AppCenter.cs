// Stand-in for Microsoft.AppCenter.Analytics: nothing is sent; the events the app tracks are
// recorded for the device and the tests to read.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>The tracked events, in order: name and properties (null when none were given).</summary>
        public static readonly List<(string Name, IDictionary<string, string> Properties)> Events = new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events) Events.Add((name, properties == null ? null : new Dictionary<string, string>(properties)));
        }
    }
}
