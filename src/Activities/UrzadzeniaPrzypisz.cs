/*
 * Shows a customer's devices, fetched through DbSynchro.PobierzUrzadzenia, and returns the one
 * picked to the activity that started this one. OnCreate sets up the toolbar and reads the
 * customer id from the "kontrahentID" intent extra, defaulting to 0. It then starts the
 * asynchronous load, and tapping a row ends the activity with Result.Ok.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FW_Android.AdapterMaszyny;
using FW_Android.Klasy;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

namespace FW_Android.Activities
{
    [Activity(Label = "UrzadzeniaPrzypisz")]
    public class UrzadzeniaPrzypisz : AndroidX.AppCompat.App.AppCompatActivity
    {
        int firmaid;
        int serwisantID;
        int kontrahentID;
        ListView lista;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.UrzadzeniaPrzypisz);
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            var logo = FindViewById<ImageView>(Resource.Id.imageView1);
            logo.SetImageResource(Constans.logoBar);
             ISharedPreferences prefInstall = global::Android.App.Application.Context.GetSharedPreferences("Fieldworker", Android.Content.FileCreationMode.Private);
            firmaid = (prefInstall.GetInt("firmaid", 0));
            serwisantID = (prefInstall.GetInt("serwisantid", 0));
            // This customer id is the key passed to PobierzUrzadzenia.
            kontrahentID = Intent.GetIntExtra("kontrahentID", 0);
            lista = FindViewById<ListView>(Resource.Id.listView1);
            lista.ItemClick += Lista_ItemClick;
            // ladujUrzadzenia is async void, so OnCreate returns at once and the list stays empty
            // until the fetch completes.
            ladujUrzadzenia();
        }

        /// <summary>
        /// Fetches the customer's devices into the list.
        /// </summary>
        public async void ladujUrzadzenia()
        {

            List<Klasy.API.maszynyLista> urzadzenia = await DbSynchro.PobierzUrzadzenia(this, kontrahentID);
            // A null result becomes an empty list, so the adapter always gets a list.
            lista.Adapter = new AdapterMaszyny.AdapterMaszyny(this, urzadzenia ?? new List<Klasy.API.maszynyLista>());
        }

        /// <summary>
        /// The chosen device goes back to the caller as "urzadzenieID" and "nazwa".
        /// </summary>
        void Lista_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The adapter's indexer gives the device at the tapped position.
            Klasy.API.maszynyLista urzadzenie = ((AdapterMaszyny.AdapterMaszyny)lista.Adapter)[e.Position];
            Intent wynik = new Intent();
            wynik.PutExtra("urzadzenieID", urzadzenie.urzadzenieID);
            wynik.PutExtra("nazwa", urzadzenie.nazwa);
            // The caller receives these extras in its activity-result handler.
            SetResult(Result.Ok, wynik);
            Finish();
        }
    }
}
