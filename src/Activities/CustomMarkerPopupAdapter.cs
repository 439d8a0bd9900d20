/*
 * Supplies the map's info-window view. GetInfoWindow returns null so the map keeps its default
 * frame and asks GetInfoContents for the inner view, which fills the two custom_map text views
 * from the marker's Title and Snippet.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Console = System.Console;


namespace FW_Android.Activities
{
    public class CustomMarkerPopupAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
    {
        private LayoutInflater _layoutInflater;

        public CustomMarkerPopupAdapter(LayoutInflater inflater)
        {
            _layoutInflater = inflater;
        }

        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        public View GetInfoContents(Marker marker)
        {
            // A new view is inflated on every call, with no parent, so the root's XML layout
            // parameters are not applied.
            var popup = _layoutInflater.Inflate(Resource.Layout.custom_map, null);
            var t = popup.FindViewById<TextView>(Resource.Id.MyView);
            if (t != null)
            {
                t.Text = marker.Title;
            }

            var s = popup.FindViewById<TextView>(Resource.Id.textView2);
            if (s != null)
            {
                s.Text = marker.Snippet;
            }
            return popup;
        }
    }
}
