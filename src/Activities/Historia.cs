/*
 * Shows the customer's past visits, fetched from the server for the job in the "ZlecenieID" extra,
 * and opens a visit's notes or photos. OnCreate awaits DbSynchro.PobierzHistorie, keeps the empty
 * list if the fetch fails, and binds historia to the adapter. Tapping a visit builds a two-item
 * dialog. The choice starts Uwagi or Zdjecia, passing the chosen list as JSON with the "history"
 * flag set.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Activities.Adapter;
using FW_Android.Klasy;
using Newtonsoft.Json;

namespace FW_Android.Activities
{
    /// <summary>
    /// The customer's past visits (the job's int extra "ZlecenieID"), from the server; a visit's
    /// notes and photos open in the history modes of Uwagi and Zdjecia.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class Historia : AppCompatActivity
    {
        ListView listaHistoria;
        TextView brakHistorii;
        /// <summary>
        /// Starts empty, so a failed fetch still gives a bound, empty list and shows the no-history
        /// label.
        /// </summary>
        List<ListaDzienHistoria> historia = new List<ListaDzienHistoria>();

        /// <summary>
        /// Because the method is async void, the screen appears before the fetch ends; until then
        /// the list has no rows to tap.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.historia);

            listaHistoria = FindViewById<ListView>(Resource.Id.listaHistoria);
            brakHistorii = FindViewById<TextView>(Resource.Id.brakHistorii);
            listaHistoria.ItemClick += ListaHistoria_ItemClick;

            // A missing extra sends job id 0.
            var pobrana = await DbSynchro.PobierzHistorie(this, Intent.GetIntExtra("ZlecenieID", 0));
            // Null marks a failed fetch: a toast is shown and historia stays the empty list.
            if (pobrana == null)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.historia_blad), ToastLength.Short).Show();
            }
            else
            {
                historia = pobrana;
            }

            listaHistoria.Adapter = new adapterHistoria(this, historia);
            brakHistorii.Visibility = historia.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Offers the visit's notes and photos, each with their count.
        /// </summary>
        void ListaHistoria_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var wizyta = historia[e.Position];
            // Null lists count as empty, so the counts read 0 and an empty JSON array is passed
            // on.
            var uwagi = wizyta.comments ?? new List<RemarksVM>();
            var zdjecia = wizyta.pictures ?? new List<FilesVM>();

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            // The title is the visit's date and time in the phone's short date and short time
            // formats.
            alert.SetTitle(wizyta.data.ToString("d") + " " + wizyta.data.ToString("t"));
            alert.SetItems(new[]
            {
                Resources.GetString(Resource.String.uwagi) + " (" + uwagi.Count + ")",
                Resources.GetString(Resource.String.historia_zdjecia) + " (" + zdjecia.Count + ")"
            }, (s, ev) =>
            {
                Intent intent;
                // ev.Which is 0 for the notes item and 1 for the photos item, following the order
                // of the array above.
                if (ev.Which == 0)
                {
                    intent = new Intent(this, typeof(Uwagi));
                    intent.PutExtra("comments", JsonConvert.SerializeObject(uwagi));
                }
                else
                {
                    intent = new Intent(this, typeof(Zdjecia));
                    intent.PutExtra("pictures", JsonConvert.SerializeObject(zdjecia));
                }
                // The flag makes Uwagi and Zdjecia open in their history modes for the passed
                // list.
                intent.PutExtra("history", true);
                StartActivity(intent);
            });
            alert.Show();
        }

        public override void OnBackPressed()
        {
            // Back closes this screen and returns to the one that opened it.
            Finish();
        }
    }
}
