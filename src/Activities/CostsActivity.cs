/*
 * Lists and adds the extra costs of the job given by the "ZlecenieID" extra, using the local
 * database's Costs table. Adding a cost checks the typed fields, inserts a row under
 * DbSynchro.SyncObject and reloads the list. The static ladujKoszty works through the static
 * widok, which OnCreate points at the newest instance, so other code can refresh the open screen
 * without holding a reference to the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Activities.Adapter;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;

namespace FW_Android.Activities
{
    /// <summary>
    /// The extra costs of a job: the list, with adding a cost; a row's delete button removes one.
    /// The costs travel with the job when it is sent.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class CostsActivity : AppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate. ladujKoszty reads the job id and the list view from it, so it needs a
        /// costs screen to have been created first.
        /// </summary>
        static CostsActivity widok;
        int zlecenieID;
        ListView listaKosztow;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.costs);
            widok = this;
            // A missing extra gives job id 0.
            zlecenieID = Intent.GetIntExtra("ZlecenieID", 0);
            listaKosztow = FindViewById<ListView>(Resource.Id.listaKosztow);
            FindViewById<Button>(Resource.Id.dodajKoszt).Click += DodajKoszt_Click;
            ladujKoszty();
        }

        void DodajKoszt_Click(object sender, EventArgs e)
        {
            EditText nazwa = FindViewById<EditText>(Resource.Id.kosztNazwa);
            EditText opis = FindViewById<EditText>(Resource.Id.kosztOpis);
            EditText kwota = FindViewById<EditText>(Resource.Id.kosztKwota);
            decimal wartosc;
            // The name must not be blank, and the amount must parse as a decimal in the phone's
            // culture; the description may stay empty.
            if (nazwa.Text.Trim().Length == 0 || !decimal.TryParse(kwota.Text, out wartosc))
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.koszt_uzupelnij), ToastLength.Short).Show();
                return;
            }
            // Every access to DbSynchro.db goes through this lock, which the screens using the
            // database share.
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Insert(new Costs { nazwa = nazwa.Text, opis = opis.Text, kwota = wartosc, zlecenieID = zlecenieID, modified = DateTime.Now });
            }
            // The fields are cleared only after a successful insert, ready for the next cost.
            nazwa.Text = "";
            opis.Text = "";
            kwota.Text = "";
            ladujKoszty();
        }

        /// <summary>
        /// Lists the costs of the job on the open costs screen.
        /// </summary>
        public static void ladujKoszty()
        {
            List<Costs> koszty;
            lock (DbSynchro.SyncObject)
            {
                // Reads all Costs rows of this job, in table order.
                koszty = DbSynchro.db.Table<Costs>().Where(k => k.zlecenieID == widok.zlecenieID).ToList();
            }
            widok.listaKosztow.Adapter = new adapterCosts(widok, koszty);
        }
    }
}
