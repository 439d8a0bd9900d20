// Stand-in for AndroidX Fragment (Xamarin.AndroidX.Fragment): the DialogFragment the app hands
// around with its Arguments bundle. Not the real library.
using Android.OS;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
    }

    public class DialogFragment : Fragment { }
}
