// Stand-in for Google Play services Maps (Android.Gms.Maps, Android.Gms.Maps.Model) and the
// Android.Gms.Tasks namespace: no map is drawn; the map records the markers the app adds, the
// camera it moves and the info window a tapped marker shows, for the device to print.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : Java.Lang.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>The map fragment of a layout (&lt;fragment class="com.google.android.gms.maps.MapFragment"/&gt;).</summary>
    public class MapFragment : Fragment
    {
        /// <summary>The fragment's map, for the device to print.</summary>
        public GoogleMap Map { get; } = new GoogleMap();

        /// <summary>Hands the map to the callback on the UI thread, once the map is "ready".</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Host.Post(() => callback.OnMapReady(Map));
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter : Java.Lang.IJavaObject
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        readonly List<Marker> markers = new List<Marker>();
        IInfoWindowAdapter infoWindowAdapter;
        internal GoogleMap() { }

        /// <summary>The markers the app added, in order.</summary>
        public IReadOnlyList<Marker> Markers => markers;
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        /// <summary>The info window on show (the adapter's view, or the default title/snippet text), and its marker.</summary>
        public View InfoWindow { get; private set; }
        public Marker InfoWindowMarker { get; private set; }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) { infoWindowAdapter = adapter; }

        /// <summary>Takes the options' values as they are now: the app may reuse one options object.</summary>
        public Marker AddMarker(MarkerOptions options)
        {
            var m = new Marker(this, options.Position, options.Title, options.Snippet);
            markers.Add(m);
            return m;
        }

        public void MoveCamera(CameraUpdate update) { CameraPosition = update.Apply(CameraPosition); }

        /// <summary>The device taps marker `index`: as on a phone, the camera centres on it and its info window opens.</summary>
        public void TapMarker(int index)
        {
            var m = markers[index];
            CameraPosition = new CameraPosition(m.Position, CameraPosition.Zoom);
            m.ShowInfoWindow();
        }

        internal void ShowInfoWindow(Marker m)
        {
            var view = infoWindowAdapter?.GetInfoWindow(m) ?? infoWindowAdapter?.GetInfoContents(m);
            if (view == null)
                view = new TextView(Application.Context) { Text = m.Title + (string.IsNullOrEmpty(m.Snippet) ? "" : "\n" + m.Snippet) };
            InfoWindow = view;
            InfoWindowMarker = m;
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        readonly Func<CameraPosition, CameraPosition> apply;
        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply) { this.apply = apply; }
        internal CameraPosition Apply(CameraPosition current) => apply(current);
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(_ => cameraPosition);
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public readonly double Latitude;
        public readonly double Longitude;
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public override bool Equals(object obj) => obj is LatLng o && o.Latitude == Latitude && o.Longitude == Longitude;
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public readonly LatLng Target;
        public readonly float Zoom;
        public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        public static Builder InvokeBuilder() => new Builder();
        public override string ToString() => FormattableString.Invariant($"{Target} zoom {Zoom}");

        public sealed class Builder : Java.Lang.Object
        {
            LatLng target = new LatLng(0, 0);
            float zoom;
            public Builder Target(LatLng location) { target = location; return this; }
            public Builder Zoom(float zoom) { this.zoom = zoom; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom);
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;
        internal Marker(GoogleMap map, LatLng position, string title, string snippet) { this.map = map; Position = position; Title = title; Snippet = snippet; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public void ShowInfoWindow() => map.ShowInfoWindow(this);
        public override string ToString() => Title + (Snippet == null ? "" : " / " + Snippet) + " @ " + Position;
    }
}

namespace Android.Gms.Tasks
{
    // src/ imports this namespace but calls nothing in it; a namespace needs a type to exist.
    internal static class NamespacePlaceholder { }
}
