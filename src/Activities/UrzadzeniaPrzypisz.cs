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
            // Views are looked up before SetContentView and base.OnCreate, so the layout these ids
            // come from must be set before they can resolve.
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            var logo = FindViewById<ImageView>(Resource.Id.imageView1);
            logo.SetImageResource(Constans.logoBar);
             ISharedPreferences prefInstall = global::Android.App.Application.Context.GetSharedPreferences("Fieldworker", Android.Content.FileCreationMode.Private);
            firmaid = (prefInstall.GetInt("firmaid", 0));
            serwisantID = (prefInstall.GetInt("serwisantid", 0));
            lista = FindViewById<ListView>(Resource.Id.listView1);
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Fetches the customer's devices; kontrahentID is never assigned here, so it stays 0.
        /// </summary>
        public async void ladujUrzadzenia()
        {

            List<Klasy.API.maszynyLista> oData = await DbSynchro.PobierzUrzadzenia(this, kontrahentID);
        }
    }
}
