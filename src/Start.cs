using Android.App;
using Android.OS;

namespace FW_Android
{
    /// <summary>
    /// The main screen, opened by Splash and by the login screen.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class Start : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Start);
        }
    }
}
