// Stand-in for the Refractored FloatingActionButton library (com.refractored.fab): a round image
// button the device taps; Hide takes it off the screen. Not the real library.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace com.refractored.fab
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context) { }

        /// <summary>Slides the button off the screen: the device no longer sees it.</summary>
        public void Hide(bool animate) { Visibility = ViewStates.Invisible; }
    }
}

namespace Refractored.FloatingActionButton
{
    // Zlecenie.cs imports this namespace but uses none of its types.
    internal static class NamespaceMarker { }
}

namespace Refractored.FabControl
{
    // Zlecenie.Wysylanie.cs imports this namespace but uses none of its types.
    internal static class NamespaceMarker { }
}
