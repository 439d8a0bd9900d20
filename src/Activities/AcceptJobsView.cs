/*
 * Shows the job offers the server holds for the technician and sends the technician's answer to
 * each one. OnCreate wires up the list and calls ladujOferty, which fetches the offers through
 * DbSynchro.GetJobsToAccept and rebuilds the adapter over the oferty field. Tapping a row opens a
 * dialog: accept goes straight to Odpowiedz, while refuse first goes through WybierzPowod to pick
 * a reason id. Odpowiedz posts an AcceptJobInfo built with the company and worker ids from the
 * shared preferences. After an acceptance it downloads the jobs, and in every case it reloads the
 * offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Activities.Adapter;
using FW_Android.Klasy;
using FW_Android.Klasy.API;
using AlertDialog = Android.App.AlertDialog;

namespace FW_Android.Activities
{
    /// <summary>
    /// The jobs the office offers the technician: a row is accepted, or refused with one of the
    /// offer's reasons; the pin of a row opens the offer's documents. An accepted job comes down
    /// with the job download.
    /// </summary>
    [Activity(Label = "", Theme = "@style/AppTheme")]
    public class AcceptJobsView : AppCompatActivity
    {
        ListView listaOfert;
        TextView brakOfert;
        /// <summary>
        /// Holds the adapter's rows in the same order, so a click's e.Position indexes straight
        /// into this list. Each reload replaces the list rather than editing it.
        /// </summary>
        List<JobsToAccept> oferty = new List<JobsToAccept>();
        ISharedPreferences prefs;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AcceptJobsView);
            // The "Fieldworker" preferences hold "firmaid" and "serwisantid", which are read when
            // an offer is answered; a missing key reads as 0.
            prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            listaOfert = FindViewById<ListView>(Resource.Id.listaOfert);
            brakOfert = FindViewById<TextView>(Resource.Id.brakOfert);
            listaOfert.ItemClick += ListaOfert_ItemClick;
            ladujOferty();
        }

        /// <summary>
        /// Lists the offers the server holds for the technician.
        /// </summary>
        async void ladujOferty()
        {
            List<JobsToAccept> lista = await DbSynchro.GetJobsToAccept(this);
            // A null list means the fetch failed. A toast says so, and an empty list replaces the
            // old rows, which shows the no-offers label.
            if (lista == null)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.brak_polaczenia_serwer), ToastLength.Long).Show();
                lista = new List<JobsToAccept>();
            }
            oferty = lista;
            listaOfert.Adapter = new AdapterAcceptJobs(this, oferty);
            brakOfert.Visibility = oferty.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        void ListaOfert_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The offer is read from oferty at click time and captured by the button lambdas, so
            // the dialog answers this offer even if the list is reloaded meanwhile.
            JobsToAccept oferta = oferty[e.Position];
            new AlertDialog.Builder(this)
                .SetTitle(oferta.ClientName)
                .SetMessage(oferta.JobType + ": " + oferta.Description)
                .SetPositiveButton(Resource.String.oferta_przyjmij, (s, a) => Odpowiedz(oferta, true, 0))
                .SetNegativeButton(Resource.String.oferta_odrzuc, (s, a) => WybierzPowod(oferta))
                .SetNeutralButton(Resource.String.cancel, (s, a) => { })
                .Show();
        }

        /// <summary>
        /// A refusal needs one of the reasons the offer carries.
        /// </summary>
        void WybierzPowod(JobsToAccept oferta)
        {
            // An offer with no Refusals gives an empty item list, so the dialog has nothing to
            // pick and sends no refusal.
            List<ApiRefusals> powody = oferta.Refusals ?? new List<ApiRefusals>();
            // a.Which is the tapped item's index in powody, which maps the shown name back to its
            // reason Id.
            new AlertDialog.Builder(this)
                .SetTitle(Resource.String.oferta_powod)
                .SetItems(powody.Select(p => p.Name).ToArray(), (s, a) => Odpowiedz(oferta, false, powody[a.Which].Id))
                .Show();
        }

        async void Odpowiedz(JobsToAccept oferta, bool przyjete, int powodID)
        {
            // An acceptance sends reason 0, and a missing preference sends 0 as the company or
            // worker id.
            bool wyslane = await DbSynchro.AcceptJob(new AcceptJobInfo
            {
                Accepted = przyjete,
                JobID = oferta.Id,
                refusalID = powodID,
                CompanyID = prefs.GetInt("firmaid", 0),
                WorkerID = prefs.GetInt("serwisantid", 0)
            });
            // On failure only a toast is shown; the offers are still reloaded below.
            if (!wyslane)
                Toast.MakeText(this, Resources.GetString(Resource.String.oferta_blad), ToastLength.Long).Show();
            else if (przyjete)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.oferta_przyjeta), ToastLength.Short).Show();
                // Awaited, so the accepted job is pulled down with the job download before the
                // offer list is read again.
                await DbSynchro.PobierzZlecenia(this);
            }
            else
                Toast.MakeText(this, Resources.GetString(Resource.String.oferta_odrzucona), ToastLength.Short).Show();
            ladujOferty();
        }
    }
}
