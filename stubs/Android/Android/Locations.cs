// Stand-in for Android.Locations: the phone's position is what the device was told (`gps LAT LNG`).
using System;

namespace Android.Locations
{
    /// <summary>
    /// Distances come from a haversine on a sphere of radius 6371 km, unlike Android's ellipsoid
    /// formula, so results differ slightly.
    /// </summary>
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float DistanceTo(Location dest)
        {
            float[] r = new float[1];
            DistanceBetween(Latitude, Longitude, dest.Latitude, dest.Longitude, r);
            return r[0];
        }
        /// <summary>Great-circle distance in metres.</summary>
        public static void DistanceBetween(double lat1, double lng1, double lat2, double lng2, float[] results)
        {
            double R = 6371000, f1 = lat1 * Math.PI / 180, f2 = lat2 * Math.PI / 180, df = f2 - f1, dl = (lng2 - lng1) * Math.PI / 180;
            double a = Math.Sin(df / 2) * Math.Sin(df / 2) + Math.Cos(f1) * Math.Cos(f2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
            results[0] = (float)(R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }
}
