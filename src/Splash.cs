/*
 * Launcher screen that initialises Firebase, shows the splash logo, then waits 1.5 s on a
 * background thread and routes on saved preferences. A stored "remember me" flag goes straight to
 * Start. Otherwise a last login older than 30 minutes goes to MainActivity and a recent one goes
 * to Start.
 */
using System;
using System.Net;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using FW_Android.Klasy.Baza;
using Java.Security;
using SQLite;
using FW_Android.Klasy;
using Android.Media;
using Android.Widget;
using System.Diagnostics;
using Firebase;

namespace FW_Android
{
    /// <summary>
    /// MainLauncher makes this the entry screen. NoHistory means Back from the next screen does not
    /// return here.
    /// </summary>
    [Activity(MainLauncher = true, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", NoHistory = true)]
    public class Splash : Android.App.Activity
    {
        Context kontekst;
        protected override void OnCreate(Bundle bundle)
        {
            try
            {

                
                // Firebase is initialised before base.OnCreate.
                FirebaseApp.InitializeApp(this);
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.activity_splash);
                kontekst = this;
                OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
                // ServicePointManager is process-wide, so this handler affects every later HTTPS
                // call. It accepts a server certificate only when there are no policy errors, and
                // += adds another handler each time Splash is created.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
                ImageView img = (ImageView)FindViewById(Resource.Id.img);
                img.SetImageResource(Constans.splashLogo);

                // Routing runs off the UI thread so the sleep in ladunek does not freeze the
                // splash.
                System.Threading.Thread background = new System.Threading.Thread(ladunek);
                background.Start();



            }
            catch (Exception e)
            {
                Android.Util.Log.Error("Splash", e.ToString());

            }


        }
        public void ladunek()
        {
            try
            {
                ISharedPreferences prefs = global::Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                
                // A missing value falls back to a 1900 date. If parsing fails, TryParse yields
                // DateTime.MinValue. Either case counts as older than 30 minutes.
                DateTime ostatnieLogowanie = new DateTime(1900,1,1);
                DateTime.TryParse(prefs.GetString("ostatnieLogowanie", "1900-01-01 00:00:0"), out ostatnieLogowanie);
                System.Threading.Thread.Sleep(1500);
                if (prefs.GetBoolean("ZapamietajMnie", false))
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Auto logowanie");
                    Intent intent = new Intent(this, typeof(Start));
                    this.StartActivity(intent);
                    Finish();
                    
                }
                else if (DateTime.Now.Subtract(ostatnieLogowanie).TotalMinutes > 30)
                {
                    Intent intent = new Intent(this, typeof(MainActivity));
                    // "pierwsze" defaults to 1, so the toast appears only when 0 was stored.
                    if (prefs.GetInt("pierwsze", 1) == 0)
                    {
                        // RunOnUiThread is required because this method runs on the background
                        // thread.
                        RunOnUiThread(() => { Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.dodaj_drugi_raz_klients), ToastLength.Long).Show(); });

                    }
                    this.StartActivity(intent);
                    Finish();
                }
                else
                {
                    Intent intent = new Intent(this, typeof(Start));
                    this.StartActivity(intent);
                    Finish();
                }

            }

            catch (Exception e)
            {
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string lineInfo = "\n numer lini:" + line.ToString();
                Android.Util.Log.Error("Splash", e.ToString());
            }
        }
    }
}
