/*
 * Records position fixes for one job in progress. OnStartCommand reads the company and worker ids
 * from the "Fieldworker" shared preferences, and the job id, check sum and return flag from the
 * intent. It then registers for updates from the first enabled fine-accuracy provider; with no job
 * id or no provider the service stops itself. Each fix is saved as a PozycjaGpsZlecenie row and
 * bumps the job's kilometry under the DbSynchro lock. Every fifteenth saved fix calls
 * DbSynchro.WyslijWiadomosciTekstowe. OnDestroy unregisters the listener.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy.GPS;

namespace FW_Android.Activities.Services
{
    [Service]
    class PozycjaGPS2 : Service, ILocationListener
    {

        bool gdzieserwisant;
        /// <summary>
        /// Counts fixes stored since the last send; reset to 0 when it reaches 15.
        /// </summary>
        int ileRazy;
        int firmaID;
        int serwisantID;
        int zlecenieId;
        int sumaKontrolna;
        int powrot;
        Context kontekst;
        Location _currentLocation;
        LocationManager _locationManager;
        string _locationProvider;

        List<FW_Android.Klasy.GPS.PozycjaGpsZlecenie> pozycja = new List<FW_Android.Klasy.GPS.PozycjaGpsZlecenie>();

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {

            try
            {


            kontekst = this;

       

            ISharedPreferences sharedpreferences = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            firmaID = sharedpreferences.GetInt("firmaid", 0);          
            serwisantID = sharedpreferences.GetInt("serwisantid", 0);
            // Missing extras read as 0; a job id of 0 stops the service below.
            zlecenieId = intent.GetIntExtra("AktualneZlecenieID", 0);
            sumaKontrolna= intent.GetIntExtra("SumaKontrolna", 0);
            powrot = intent.GetIntExtra("Powrot", 0);




                Android.Util.Log.Info("W GPS", zlecenieId.ToString());
            if (zlecenieId != 0)
            {
                    Android.Util.Log.Info("W GPS", "Initialize");

                InitializeLocationManager();
            }
            else
            {
                    StopSelf();
            }

            return StartCommandResult.Sticky;
            }
            catch (Exception e)
            {
                // Exceptions are only turned into a local message; the service still returns
                // Sticky.
                int d = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string msg = e.Message + "\n numer lini:" + d.ToString();
                return StartCommandResult.Sticky;

            }

        }



        public void InitializeLocationManager()
        {
            try
            {
                _locationManager = (LocationManager)GetSystemService(LocationService);
 
                Criteria criteriaForLocationService = new Criteria
                {
                    Accuracy = Accuracy.Fine,
                    PowerRequirement = Power.NoRequirement
                };

                Android.Util.Log.Info("W GPS", "Kryteria");

                // Passing true restricts the list to providers that are currently enabled; the
                // first one returned is used.
                IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);


                if (acceptableLocationProviders.Any())
                {
                    _locationProvider = acceptableLocationProviders.First();
                }
                else
                {
                    _locationProvider = string.Empty;
                    Android.Util.Log.Info("W GPS", "_location empty");
                    // StopSelf does not end this method; the empty-provider check below is what
                    // skips registration.
                    StopSelf();
                }

                if (_locationProvider != string.Empty)
                {

                    Android.Util.Log.Info("W GPS", "Request loc upd");



                    // No minimum time and a 150 m minimum distance, so fixes are paced by movement
                    // only.
                    _locationManager.RequestLocationUpdates(_locationProvider, 0, 150, this);

                }
            }
            catch (Exception e)

            {

                int d = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string msg = e.Message + "\n numer lini:" + d.ToString();
                Android.Util.Log.Info("GPS!!!!", e.Message);
            }
        }

        public async void OnLocationChanged(Location location)
        {

         

            try
            {
               
                PozycjaGpsZlecenie p = new PozycjaGpsZlecenie();
                p.data2 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                p.firmaID = firmaID;
                p.latid = location.Latitude;
                p.longt = location.Longitude;
                p.provider = location.Provider.ToString();
                p.zlecenieid = zlecenieId;
                p.serwisantid = serwisantID;
                p.sumaKontrolna = sumaKontrolna;
                // Any nonzero Powrot extra is stored as true.
                p.powrot = powrot == 0? false:true;

                // Fixes without a company id or provider are dropped entirely: no row, no
                // kilometry and no count toward the send.
                if (p.firmaID != 0 && p.provider != "" && p.provider != null)
                {
                    // The same SyncObject lock guards DbSynchro.db in the other services, so the
                    // position insert and the job update are not interleaved with their writes.
                    lock (DbSynchro.SyncObject)
                    {

                        DbSynchro.db.Insert(p);

                        // Each fix adds 0.15 (the 150 m between fixes) to the job's kilometry,
                        // independent of the real distance; throws if the job row is missing.
                        Zlecenia z = DbSynchro.db.Table<Zlecenia>().Where(t => t.zlecenieID == zlecenieId).FirstOrDefault();
                        z.kilometry += new decimal(0.15);
                        DbSynchro.db.Update(z);

                    }

                    ileRazy += 1;

                    // Sends happen at the 15th, 30th, 45th stored fix and so on; at 150 m per fix
                    // that is roughly every 2.25 km of movement.
                    if (ileRazy == 15)
                    {
                     
                        DbSynchro.WyslijWiadomosciTekstowe(kontekst);
                        ileRazy = 0;
                    }

                }
            }
            catch (Exception e)
            {
                int d = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string msg = e.Message + "\n numer lini:" + d.ToString();
                Android.Util.Log.Error("GPS ZLECENIE", e.Message);
            }

        }

        /// <summary>
        /// No handling here: the service stays registered and receives no fixes while the provider
        /// is off.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            int d = 0;
        }

        public void OnProviderEnabled(string provider)
        {


        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {


        }

        public override void OnDestroy()
        {
            if (_locationManager != null)
            {
                // Unregistering stops LocationManager from calling OnLocationChanged on a
                // destroyed service.
                _locationManager.RemoveUpdates(this);
            }

            base.OnDestroy();
        }
    }

}
