/*
 * Lists knowledge base entries fetched from the web API for the company id kept in shared
 * preferences. Tapping an entry shows its HTML body, with buttons that open its files.
 * GetKnowledgeBase fills wpisy and the item click reads wpisy by position, so both rely on the
 * adapter being built from that same list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

using FW_Android.AdapterRaport;
using FW_Android.Klasy.Baza;
using Android.Webkit;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using FW_Android.Klasy;
using FW_Android.Klasy.API;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class KnowledgeBase : AndroidX.AppCompat.App.AppCompatActivity
    {
        ListView listaWiedzy;
        TextView brakWiedzy;
        /// <summary>
        /// Starts empty, so a failed or non-OK request still leaves a valid list for the adapter
        /// and for the empty-state check.
        /// </summary>
        List<knowledgeBaseAPI> wpisy = new List<knowledgeBaseAPI>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.knowledgebase);

            listaWiedzy = FindViewById<ListView>(Resource.Id.listaWiedzy);
            brakWiedzy = FindViewById<TextView>(Resource.Id.brakWiedzy);
            listaWiedzy.ItemClick += ListaWiedzy_ItemClick;

            // async void: OnCreate returns before the download ends, and the list is filled when
            // it completes.
            GetKnowledgeBase();
        }

        /// <summary>
        /// Downloads the company's entries and lists them; without an answer the list stays empty.
        /// </summary>
        public async void GetKnowledgeBase()
        {
            // A missing firmaid is read as 0 and still sent in the query.
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    HttpResponseMessage response = await client.GetAsync("api/mobileapi/getknowledgebase?firmaid=" + prefs.GetInt("firmaid", 0));
                    // Only a 200 answer replaces wpisy; any other status keeps the current list
                    // and shows no message.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        wpisy = JsonConvert.DeserializeObject<List<knowledgeBaseAPI>>(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.baza_wiedzy_blad), ToastLength.Short).Show();
            }

            listaWiedzy.Adapter = new KnowledgeBaseAdapter(this, wpisy);
            // The no-entries text is visible exactly when the list is empty.
            brakWiedzy.Visibility = wpisy.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Shows the entry's body and a button for each of its files; a file opens in the phone's
        /// viewer.
        /// </summary>
        void ListaWiedzy_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Positions match wpisy because the adapter was built from this list.
            var wpis = wpisy[e.Position];

            LinearLayout linear = new LinearLayout(this);
            linear.Orientation = Orientation.Vertical;

            WebView tresc = new WebView(this);
            // The body is rendered as HTML with no base URL.
            tresc.LoadDataWithBaseURL(null, wpis.body, "text/html", "UTF-8", null);
            linear.AddView(tresc);

            // A null file list is treated as empty. Each foreach iteration gets its own plik, so
            // each button opens its own file URL.
            foreach (var plik in wpis.files ?? new List<knowledgeBaseFilesAPI>())
            {
                Button otworz = new Button(this);
                otworz.Text = plik.fileName;
                otworz.Click += (s, ev) => StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(plik.fileUrl)));
                linear.AddView(otworz);
            }

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(wpis.name);
            alert.SetView(linear);
            alert.SetNegativeButton(Resources.GetString(Resource.String.baza_wiedzy_zamknij), (s, ev) => { });
            alert.Show();
        }

        public override void OnBackPressed()
        {
            // Back closes this screen.
            Finish();
        }

    }
}
