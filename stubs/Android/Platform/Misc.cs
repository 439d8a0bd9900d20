// Stand-in for smaller platform pieces the app uses: ValueAnimator (runs to its end on the next
// turn of the UI thread), the system-service registration of this folder's services, and the
// Android namespaces the app only imports (telephony, Wi-Fi, preferences, text spans, the input
// method service, the download manager).
using System;
using Android.Content;
using StandIn;

namespace Android.Animation
{
    /// <summary>Reports each of its values (an int animation: the start and end) and ends, all on
    /// the next turn of the UI thread, so handlers added right after Start still hear the end.</summary>
    public class ValueAnimator : Animator
    {
        int[] values = new int[0];
        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values };
        public Java.Lang.Object AnimatedValue { get; private set; }
        public event EventHandler<AnimatorUpdateEventArgs> Update;
        public event EventHandler AnimationEnd;

        public void Start()
        {
            Host.Post(() =>
            {
                foreach (var v in values)
                {
                    AnimatedValue = v;
                    Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
                }
                AnimationEnd?.Invoke(this, EventArgs.Empty);
            });
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
        }
    }
}

namespace Android.App
{
    /// <summary>Only imported by the app (`using static Android.App.DownloadManager`); it is asked for nothing.</summary>
    public class DownloadManager : Java.Lang.Object { }
}

namespace Android.InputMethodServices
{
    /// <summary>Only imported by the app (`using static`); none of its members is called.</summary>
    public class InputMethodService : Android.App.Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
    }
}

// Namespaces the app imports without using any of their types: each holds one internal marker
// (invisible to the app, so it cannot make any of the app's names ambiguous).
namespace Android.Telephony { internal static class NamespaceMarker { } }
namespace Android.Telephony.Gsm { internal static class NamespaceMarker { } }
namespace Android.Net.Wifi { internal static class NamespaceMarker { } }
namespace Android.Preferences { internal static class NamespaceMarker { } }
namespace Android.Text.Style { internal static class NamespaceMarker { } }

namespace Android.Content
{
    /// <summary>Adds this folder's system services to the table GetSystemService reads.</summary>
    static class PlatformServices
    {
#pragma warning disable CA2255 // the stand-in is a library, but its services must be in the table before any lookup
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
            => SystemServiceRegistry.Extra.Add(f => f[Context.LocationService] = c => Android.Locations.LocationManager.Instance);
#pragma warning restore CA2255
    }
}
