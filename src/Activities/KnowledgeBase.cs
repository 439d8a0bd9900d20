using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;

using FW_Android.AdapterRaport;
using FW_Android.Klasy.Baza;
using Android.Webkit;
using System.Net.Http;
using Newtonsoft.Json;
using FW_Android.Klasy;

namespace FW_Android.Activities
{
    /// <summary>
    /// Rotation is handled in place, so the activity is not recreated.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class KnowledgeBase : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            

        }

        public void GetKnowledgeBase()
        {

        }

        /// <summary>
        /// Back closes this screen directly with Finish.
        /// </summary>
        public override void OnBackPressed()
        {
            Finish();
        }

    }
}
