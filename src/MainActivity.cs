/*
 * Login screen. OnCreate builds the UI, fills in the last login and asks the server for the newest
 * app version, offering a store update when this build is older. Clicking login shows a progress
 * dialog and runs logowanie on a new thread. With no network, logowanie checks the typed password
 * against a salted PBKDF2 hash kept in the "Fieldworker" preferences. Online, it posts the
 * credentials to the API. On HTTP 200 it stores the login, a fresh salt and hash, and the company
 * id, technician id and GUID, then opens Start. The stored serwisantid is what the boot receiver
 * checks.
 */
using Android.App;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using Android.OS;
using AndroidX.Lifecycle;
using Android.Content;
using Android.Runtime;

using Android.Views;
using Android.Net;
using Android.Widget;
using System.Net.Http;
using System;
using System.Text;
using Newtonsoft.Json;
using FW_Android.Klasy;
using Android.Util;
using System.Net;
using Android.Graphics;
using FW_Android.Klasy.API;
using Android.Graphics.Drawables;
using Android.Telephony;
using System.Collections.Generic;
using Square.Picasso;
using System.Threading;
using System.Linq;
using Google.Android.Material.TextField;

namespace FW_Android
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack once Start replaces it, and the screen is
    /// locked to portrait.
    /// </summary>
    [Activity(NoHistory = true, Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        TextInputLayout login;
        TextInputLayout haslo;
        private Android.Content.Context kontekst;
        private CheckBox zapamietaj;
        Android.App.ProgressDialog progressDialog;


        /// <summary>
        /// Because this is async void, OnCreate returns to Android at the first await, so the
        /// screen appears before the version check finishes.
        /// </summary>
        protected override async void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            kontekst = this;

            SetContentView(Resource.Layout.Main);
            RelativeLayout rlv = FindViewById<RelativeLayout>(Resource.Id.layout1);
            rlv.SetBackgroundResource(Constans.loginBack);

            Typeface robotoMedium = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");
            Button buttonzaloguj = FindViewById<Button>(Resource.Id.buttonzaloguj);
            login = FindViewById<TextInputLayout>(Resource.Id.login2);
            haslo = FindViewById<TextInputLayout>(Resource.Id.haslo);
            zapamietaj = FindViewById<Android.Widget.CheckBox>(Resource.Id.Zapamietaj);

            login.EditText.SetTypeface(robotoMedium, Android.Graphics.TypefaceStyle.Normal);
            haslo.EditText.SetTypeface(robotoMedium, Android.Graphics.TypefaceStyle.Normal);
            buttonzaloguj.SetTypeface(robotoMedium, Android.Graphics.TypefaceStyle.Bold);
            zapamietaj.Text = kontekst.Resources.GetString(Resource.String.remember_me);
            zapamietaj.SetTypeface(robotoMedium, Android.Graphics.TypefaceStyle.Bold);


            TextView wersja = FindViewById<TextView>(Resource.Id.wersja);
            // Commas in the version name are shown as dots.
            wersja.Text = "v" + kontekst.PackageManager.GetPackageInfo(kontekst.PackageName, 0).VersionName.Replace(',', '.');
            wersja.SetTypeface(robotoMedium, Android.Graphics.TypefaceStyle.Bold);


            //setting shared preferences
            var prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            string start = prefs.GetString("Start", "1");
            DateTime lastSync = DateTime.Parse(prefs.GetString("DataOstatne", "2014-01-01 10:00"));
            string loginname = prefs.GetString("Login", null);
            // Only an online login writes "Login", so the field stays empty until one has
            // succeeded.
            if (loginname != null)
                login.EditText.Text = loginname;


            Drawable img = kontekst.Resources.GetDrawable(Resource.Drawable.polaczenie);
            // SetCompoundDrawables uses the drawable's own bounds, so they are set here to 45% of
            // the intrinsic size; for example, 100×80 becomes 45×36.
            img.SetBounds(0, 0, (int)(img.IntrinsicWidth * 0.45), (int)(img.IntrinsicHeight * 0.45));
            buttonzaloguj.SetCompoundDrawables(img, null, null, null);

            var getCon = (ConnectivityManager)GetSystemService(ConnectivityService);

            NetworkInfo activeConnection = getCon.ActiveNetworkInfo;

            // The click handler is attached before the awaited version check, so login works while
            // that request is still pending.
            buttonzaloguj.Click += new EventHandler(zaloguj_Click);

            try
            {
                string number = await FW_Android.Klasy.DbSynchro.VersionCheck(kontekst);
                // Quotes are stripped from the returned version, and both versions are compared as
                // invariant-culture decimals. For example, a server "\"2.5\"" becomes 2.5 and an
                // app "2.4b" becomes 2.4; since 2.4 < 2.5, the update dialog is shown.
                number = number.Replace("\"", "");

                number = number.Replace(".", ",");
                var appVersion = kontekst.PackageManager.GetPackageInfo(kontekst.PackageName, 0).VersionName.Replace("b", "");

                if (decimal.Parse(appVersion.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) < decimal.Parse(number.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) && number != null)
                {
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(kontekst);
                    builder.SetMessage(kontekst.GetString(Resource.String.notceina) + " " + wersja.Text)
                            .SetCancelable(true)
                            .SetPositiveButton("Download v" + number, delegate
                            {
                                // Opens the store listing for this package through a market-scheme
                                // URI.
                                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + Android.App.Application.Context.PackageName)));
                            }).SetTitle("");
                    Android.App.AlertDialog alert = builder.Create();
                    alert.Show();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void logo_Click(object sender, EventArgs e)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("http://www.vendor.example");
            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private void zaloguj_Click(object sender, EventArgs e)
        {
            // The non-cancelable progress dialog is shown before validation, so every failure path
            // must hide it.
            progressDialog = Android.App.ProgressDialog.Show(kontekst, kontekst.Resources.GetString(Resource.String.login_title_loguje), kontekst.Resources.GetString(Resource.String.MovieDetailsActivity_wait_message), true, false);

            // Both fields must be non-empty; otherwise the generic login error is shown and no
            // thread is started.
            if (login.EditText.Text.Length > 0 && haslo.EditText.Text.Length > 0)
            {
                try
                {
                    // The login runs on its own thread, so dialog changes inside logowanie go
                    // through RunOnUiThread.
                    Thread th = new Thread(new ThreadStart(logowanie));
                    th.Start();
                }
                catch (Exception ex)
                {
                    var t = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    var res = ex.Message + "\n numer lini:" + t;
                    AlertInfo(kontekst.Resources.GetString(Resource.String.login_error), kontekst.Resources.GetString(Resource.String.login_error_message));
                    progressDialog.Hide();

                }
            }
            else
            {
                AlertInfo(kontekst.Resources.GetString(Resource.String.login_error), kontekst.Resources.GetString(Resource.String.login_error_message));
                progressDialog.Hide();
            }
        }

        /// <summary>
        /// Chooses offline or online verification from the active network, and on success opens
        /// Start and finishes this activity. On failure it hides the dialog and shows an alert or
        /// toast.
        /// </summary>
        public async void logowanie()
        {
            string mail = login.EditText.Text;
            string pass = haslo.EditText.Text;
            try
            {
                var getCon = (ConnectivityManager)GetSystemService(ConnectivityService);

                NetworkInfo activeConnection = getCon.ActiveNetworkInfo;

                var prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);

                ISharedPreferencesEditor prefEditor = prefs.Edit();

                // The device counts as offline when there is no active network or it is not
                // connected.
                if (activeConnection == null || !activeConnection.IsConnected)
                {
                    // Offline login needs the stored login and a match between the PBKDF2 hex of
                    // the typed password (with the stored salt) and the stored hash. The login
                    // test comes first, so before any online login the empty stored login never
                    // equals a non-empty mail and the empty salt is never hashed.
                    if (mail == prefs.GetString("Login", "") && this.CalculatePasswordHash(pass, Convert.FromBase64String(prefs.GetString("HasloSol", ""))) == prefs.GetString("Haslo", ""))
                    {
                        Android.Util.Log.Info("Przed start", "poszlo");
                        Intent intent = new Intent(this, typeof(Start));
                        Android.Util.Log.Info("Przed start", "poszlo2");
                        this.StartActivity(intent);
                        this.Finish();
                    }
                    else
                    {
                        Android.Util.Log.Info("Chowaj progressdialog", "chowaj");
                        RunOnUiThread(() =>
                        {
                            progressDialog.Hide();
                        });
                        Android.Util.Log.Info("PO Chowaj progressdialog", "po chowaj");
                        RunOnUiThread(() =>
                            {
                                Android.Util.Log.Info("alert", "alert");
                                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(kontekst);
                                builder.SetMessage(kontekst.Resources.GetString(Resource.String.login_login_error))
                                    .SetCancelable(true)
                                    .SetPositiveButton("OK", delegate
                                    {
                                    }).SetTitle(kontekst.Resources.GetString(Resource.String.login_error));
                                Android.App.AlertDialog alert = builder.Create();
                                alert.Show();
                                progressDialog.Hide();
                            });

                    }
                }
                else
                {
                    // Online path: the server decides, and the local hash is only refreshed on
                    // success.
                    using (var client = new HttpClient())
                    {
                        Logowanie logowanie = new Logowanie
                        {
                            haslo = pass,
                            login = mail
                        };

                        client.BaseAddress = new System.Uri(Constans.APIAddress);

                        client.DefaultRequestHeaders.Accept.Clear();

                        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                        var cont = JsonConvert.SerializeObject(logowanie);
                        HttpContent content = new StringContent(cont, Encoding.UTF8, "application/json");

                        // The body is JSON with the haslo and login fields, and the lowercased
                        // package name is sent as the appName query value.
                        HttpResponseMessage response = await client.PostAsync("api/mobileapi/logowanie?appName=" + Android.App.Application.Context.PackageName.ToLower(), content);

                        // Only status 200 counts as success; any other status shows the login
                        // error alert and leaves the stored preferences unchanged.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            string hResponse = await response.Content.ReadAsStringAsync();

                            // Status supplies the firmaid, userID and guid written below.
                            Status zwroconyStatus = JsonConvert.DeserializeObject<Status>(hResponse);

                            Android.Util.Log.Info("Wszedłem", "Jestem przed Start");
                            prefEditor.PutString("Login", mail);
                            // A new 16-byte random salt is made on each successful online login,
                            // so the stored hash changes each time and the next offline check uses
                            // this salt.
                            byte[] sol = new byte[16];
                            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                                rng.GetBytes(sol);
                            prefEditor.PutString("HasloSol", Convert.ToBase64String(sol));
                            prefEditor.PutString("Haslo", CalculatePasswordHash(pass, sol));
                            prefEditor.PutInt("firmaid", zwroconyStatus.firmaid);
                            prefEditor.PutInt("pierwsze", 0);
                            prefEditor.PutInt("serwisantid", zwroconyStatus.userID);
                            prefEditor.PutString("techGuid", zwroconyStatus.guid);
                            // DateTime.Now.ToString() uses the current culture format.
                            prefEditor.PutString("ostatnieLogowanie", DateTime.Now.ToString());
                            prefEditor.PutBoolean("ZapamietajMnie", zapamietaj.Checked);
                            // Commit writes synchronously, so serwisantid and the other values are
                            // saved before Start opens.
                            prefEditor.Commit();

                            
                            
                            
                            DbSynchro.PobierzDaneSerwisanta(kontekst, zwroconyStatus.userID);

                            Intent intent = new Intent(this, typeof(Start));

                            this.StartActivity(intent);

                            this.Finish();
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {

                                Android.Util.Log.Info("alert", "alert");
                                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(kontekst);
                                // These overloads take resource ids directly instead of resolved
                                // strings.
                                builder.SetMessage(Resource.String.login_login_error)
                                    .SetCancelable(true)
                                    .SetPositiveButton("OK", delegate
                                    {
                                    }).SetTitle(Resource.String.login_error);
                                Android.App.AlertDialog alert = builder.Create();
                                alert.Show();
                                progressDialog.Hide();
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in either path, such as network, JSON or hashing, hides the dialog
                // and shows a toast with the exception message.
                var t = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                var res = ex.Message + "\n numer lini:" + t;
                RunOnUiThread(() =>
                {
                    progressDialog.Hide();
                    Toast.MakeText(kontekst, kontekst.Resources.GetString(Resource.String.ErrorWidok) + "\n" + ex.Message, ToastLength.Long).Show();
                });
            }
        }

        /// <summary>
        /// Derives 32 bytes with PBKDF2-HMAC-SHA256 at 100000 iterations and returns them as 64
        /// uppercase hex characters. The same password and salt always give the same string, which
        /// the offline comparison relies on. Rfc2898DeriveBytes rejects salts shorter than 8 bytes.
        /// </summary>
        public string CalculatePasswordHash(string input, byte[] salt)
        {
            // step 1: convert strin to bytes (UTF-8, so national letters stay distinct)
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);

            //step 2: instance of PBKDF2 (SHA-256), a slow hash salted with the login's random salt
            System.Security.Cryptography.Rfc2898DeriveBytes pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(inputBytes, salt, 100000, System.Security.Cryptography.HashAlgorithmName.SHA256);

            //step 3: hash creation
            byte[] hash = pbkdf2.GetBytes(32);

            //step 4 convert bytes array to  string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" writes two uppercase hex digits per byte; for example, 10 becomes "0A" and
                // 255 becomes "FF".
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public override void OnBackPressed()
        {
            // Back sends the whole task to the background instead of closing the login screen.
            this.MoveTaskToBack(true);
        }

        /// <summary>
        /// Shows a cancelable dialog with a single OK button that only dismisses it.
        /// </summary>
        public void AlertInfo(String tytul, String blad)
        {
            //wyswietlanie błędu

            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(kontekst);
            builder.SetMessage(blad)
            .SetCancelable(true)
            .SetPositiveButton("OK", delegate
            {
            }).SetTitle(tytul);
            Android.App.AlertDialog alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// Checks the device and manifest for GCM, registers the sender id, logs the registration
        /// id and then collects running service class names that contain "gcmservice". Errors are
        /// only logged.
        /// </summary>
        private void RegisterWithGCM()
        {
            try
            {
                Android.Util.Log.Info("PRZED GCM!", "PRZED GCM!");
                // Check to ensure everything's setup right
                Gcm.Client.GcmClient.CheckDevice(kontekst);
                Gcm.Client.GcmClient.CheckManifest(kontekst);

                // Register for push notifications
                Gcm.Client.GcmClient.Register(kontekst, "YOUR_GCM_SENDER_ID");

                Android.Util.Log.Info("GCMLOG!!!!!!!!!!!!!!", Gcm.Client.GcmClient.GetRegistrationId(kontekst));
                IList<string> services;
                ActivityManager manager = (ActivityManager)this.GetSystemService(Context.ActivityService);
                // Passing int.MaxValue asks GetRunningServices for every running service.
                services = (from service in manager.GetRunningServices(int.MaxValue)
                            where service.Service.ClassName.ToLower().Contains("gcmservice")
                            select service.Service.ClassName).ToList();
            }
            catch (Exception ex)
            {
                var t = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                var res = ex.Message + "\n numer lini:" + t;
                Android.Util.Log.Info("GCM ERRROR!!!!!!!!", ex.Message);
                Android.Util.Log.Info("GCM ERRROR!!!!!!!!", ex.InnerException.Message);
            }
        }
    }
}
