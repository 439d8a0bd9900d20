// Stand-in for Android.Locations' location service: the phone's GPS is what the device was told.
// `gps LAT LNG` calls LocationManager.MoveTo (a fix for every registered listener, on the UI
// thread); turning location off or on calls LocationManager.SetGps. The one provider is "gps",
// switched by StandIn.Host.GpsOn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using StandIn;

namespace Android.Locations
{
    public interface ILocationListener : Java.Lang.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras);
    }

    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2, Low = 1, Medium = 2, High = 3 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }

    public class Criteria : Java.Lang.Object
    {
        Accuracy accuracy;
        /// <summary>As Android's setAccuracy: no requirement, fine or coarse; any other value (High) is refused.</summary>
        public Accuracy Accuracy
        {
            get => accuracy;
            set => accuracy = value >= Accuracy.NoRequirement && value <= Accuracy.Coarse ? value : throw new Java.Lang.IllegalArgumentException("accuracy=" + (int)value);
        }
        public Power PowerRequirement { get; set; }
    }

    /// <summary>The location service (GetSystemService(LocationService)): one "gps" provider.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public static LocationManager Instance { get; } = new LocationManager();

        /// <summary>One listener's registration; minTime is not kept: the device's fixes are the clock.</summary>
        class Request { public string Provider; public float MinDistance; public Location Last; }
        static readonly Dictionary<ILocationListener, Request> requests = new Dictionary<ILocationListener, Request>();

        public IList<string> AllProviders => new List<string> { GpsProvider };
        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) => enabledOnly && !Host.GpsOn ? new List<string>() : AllProviders;
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Host.GpsOn;

        /// <summary>Registers (or replaces) the listener. A disabled provider is reported at once
        /// (OnProviderDisabled); an enabled one with a known position gives its first fix soon after.</summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            var r = new Request { Provider = provider, MinDistance = minDistance };
            lock (requests) requests[listener] = r;
            if (!IsProviderEnabled(provider)) Host.Post(() => { if (Current(listener) == r) listener.OnProviderDisabled(provider); });
            else if (Fix() is Location fix) Deliver(listener, r, fix);
        }

        public void RemoveUpdates(ILocationListener listener) { lock (requests) requests.Remove(listener); }

        /// <summary>A new phone: no app is listening for positions.</summary>
        internal static void Clear() { lock (requests) requests.Clear(); }

        /// <summary>Device hook (`gps LAT LNG`): the phone is now here. Every listener on an enabled
        /// provider that has moved at least its minDistance since its last fix gets OnLocationChanged.</summary>
        public static void MoveTo(double lat, double lng)
        {
            Host.Latitude = lat;
            Host.Longitude = lng;
            if (!Host.GpsOn) return;
            foreach (var kv in Snapshot()) Deliver(kv.Key, kv.Value, Fix());
        }

        /// <summary>Device hook: location switched off (listeners get OnProviderDisabled) or on
        /// (OnProviderEnabled, then a fix if the position is known).</summary>
        public static void SetGps(bool on)
        {
            if (Host.GpsOn == on) return;
            Host.GpsOn = on;
            foreach (var kv in Snapshot())
            {
                var (listener, r) = (kv.Key, kv.Value);
                Host.Post(() =>
                {
                    if (Current(listener) != r) return;
                    if (on) listener.OnProviderEnabled(r.Provider); else listener.OnProviderDisabled(r.Provider);
                });
                if (on && Fix() is Location fix) Deliver(listener, r, fix);
            }
        }

        static List<KeyValuePair<ILocationListener, Request>> Snapshot() { lock (requests) return requests.ToList(); }
        static Request Current(ILocationListener l) { lock (requests) return requests.TryGetValue(l, out var r) ? r : null; }

        static Location Fix() => Host.Latitude is double lat && Host.Longitude is double lng
            ? new Location(GpsProvider) { Latitude = lat, Longitude = lng }
            : null;

        /// <summary>Hands the fix over on the UI thread if the registration still stands and the
        /// listener has moved at least its minDistance.</summary>
        static void Deliver(ILocationListener listener, Request r, Location fix)
        {
            Host.Post(() =>
            {
                if (Current(listener) != r || !Host.GpsOn) return;
                if (r.Last != null && r.Last.DistanceTo(fix) < r.MinDistance) return;
                r.Last = fix;
                listener.OnLocationChanged(fix);
            });
        }
    }
}
