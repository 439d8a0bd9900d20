/*
 * Tracks the worker's position in the background, apart from any job, and uploads fixes through
 * DbSynchro.WyslijPozycjeGPS. OnStartCommand reads the company and worker ids from the
 * "Fieldworker" shared preferences and calls InitializeLocationManager. That method registers for
 * updates from the first matching fine-accuracy provider at a 15-minute minimum interval. If no
 * provider exists and the ustawienia flag czyGPSdojazd is set, it raises the location alert
 * instead. A fix is sent only inside the configured hour window, and only from the gps provider or
 * when i equals 5. A disabled provider raises the same alert; an enabled one re-runs
 * initialization.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.Core.App;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy.GPS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static Android.App.DownloadManager;
using TaskStackBuilder = AndroidX.Core.App.TaskStackBuilder;

namespace FW_Android.Activities.Services
{
    //Tracking lokalizacji beż użycia Google Play Service


    [Service]
    public class PozycjaSerwisant : Service, ILocationListener
    {
        LocationManager _locationManager;
        string _locationProvider;
        int i;

        int firmaID;
        int serwisantID;
        Context kontekst;


        public override IBinder OnBind(Intent intent)
        {
            return null;
        }


        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                kontekst = this;

                Log.Info("StartCommandResult", "wszedłem");

                ISharedPreferences sharedpreferences = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                firmaID = sharedpreferences.GetInt("firmaid", 0);
                serwisantID = sharedpreferences.GetInt("serwisantid", 0);

                // SyncObject is taken because initialization may read ustawienia; the nested lock
                // inside is fine since C# locks are re-entrant on the same thread.
                lock (DbSynchro.SyncObject)
                {
                    InitializeLocationManager();
                }

                // Sticky asks the system to recreate the service after it is killed.
                return StartCommandResult.Sticky;
            }
            catch (Exception e)
            {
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



                // Passing false includes disabled providers, so a provider can be picked while
                // location is switched off; the alert below fires only when no provider matches at
                // all.
                IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, false);



                if (acceptableLocationProviders.Any())
                {
                    _locationProvider = acceptableLocationProviders.First();

                }
                else
                {
                    _locationProvider = string.Empty;
                }

                if (_locationProvider != string.Empty)
                {

                    // 900000 ms is a 15-minute minimum interval; a minimum distance of 0 m means
                    // distance never holds a fix back.
                    _locationManager.RequestLocationUpdates(_locationProvider, 900000, 0, this); //czas pomiedzy odświeżeniami lokalizacji
                }
                else
                {
                    lock (DbSynchro.SyncObject)
                    {
                        // The alert is raised only when the first ustawienia row enables
                        // czyGPSdojazd.
                        if (DbSynchro.db.Table<FW_Android.Klasy.Baza.ustawienia>().FirstOrDefault().czyGPSdojazd)
                        {
                            powiadomienieGPS();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                int d = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string msg = e.Message + "\n numer lini:" + d.ToString();
                Log.Error("ERROR W GSM!", e.Message);
                if (e.InnerException != null)
                {
                    Log.Error("ERROR W GSM!", e.InnerException.Message);
                }
            }
        }



        public async void OnLocationChanged(Location location)
        {

            int linia = 0;
            try
            {             

            if (DbSynchro.db == null)
            {
                // Creates the shared database if this callback runs before anything else has
                // opened it.
                DbSynchro.createDB(this.kontekst);
            }


            FW_Android.Klasy.Baza.ustawienia us = new FW_Android.Klasy.Baza.ustawienia();
            lock (DbSynchro.SyncObject)
            {
                // First() needs a settings row; without one, the exception is caught at the end
                // and the fix is ignored.
                us = DbSynchro.db.Table<FW_Android.Klasy.Baza.ustawienia>().First();
            }



            if (us != null && location != null)
            {
                // Only hour parts are compared: with godzinaGPSod 07:30 and godzinaGPSdo 17:00,
                // fixes pass from 07:00:00 to 16:59:59, so the minutes of the settings are
                // ignored.
                if (DateTime.Now.Hour >= us.godzinaGPSod.Hour)
                {
                    if (DateTime.Now.Hour < us.godzinaGPSdo.Hour)
                    {

                        Context kontekst = this;
                            // Fixes pass only from a provider named gps, in any letter case, or
                            // when i equals 5.
                            if (_locationProvider.ToLower() == "gps" || i == 5)
                            {

                        // Nothing is sent unless both ids from shared preferences are set.
                        if (serwisantID != 0 && firmaID != 0)
                                {


                                    FW_Android.Klasy.GPS.PozycjaGPS p = new FW_Android.Klasy.GPS.PozycjaGPS();
                                    // The time is stored as DateTime ticks (100 ns units) rather
                                    // than as a formatted string.
                                    p.data = DateTime.Now.Ticks;
                                    p.firmaID = firmaID;
                                    p.serwsantid = serwisantID;
                                    p.latid = location.Latitude;
                                    p.longt = location.Longitude;
                                    p.provider = location.Provider.ToString() == null ? "gps" : location.Provider;
                            





                            if (p.firmaID != 0 && p.provider != "" && p.provider != null)
                                    {


                                try
                                {
                                    if(kontekst != null)
                                    {
                                        // The method is async void, so callers do not wait for the
                                        // upload; send failures are logged below and not retried
                                        // here.
                                        await DbSynchro.WyslijPozycjeGPS(kontekst, p);
                                    }
                                   





                                }
                                catch (Exception er)
                                {
                                    DbSynchro.LogowanieError(kontekst, er, "GPS SERWISANT " + linia.ToString());
                                }


                            }






                            }

                        }
                    }
                }
            }


            }
            catch (Exception e)
            {
                string msg = e.Message;
                Log.Error("ERROR W GSM!", e.Message);
                if (e.InnerException != null)
                {
                    Log.Error("ERROR W GSM!", e.InnerException.Message);
                }
            }


        }

        public async void OnProviderDisabled(string provider)
        {  
            if (DbSynchro.db == null)
            {
                // Started at boot, the service may see location switched off before the app
                // opens the database.
                DbSynchro.createDB(this);
            }

            lock (DbSynchro.SyncObject)
            {
                // A missing settings row counts as the flag being off.
                if (DbSynchro.db.Table<FW_Android.Klasy.Baza.ustawienia>().FirstOrDefault()?.czyGPSdojazd == true)
                {
                    powiadomienieGPS();
                }
            }

            Log.Debug("GPS!", provider + " disabled by user");
        }

        public void OnProviderEnabled(string provider)
        {
            try
            {
                // Registering the same listener again replaces its earlier request, so re-enabling
                // does not add a second stream of fixes.
                InitializeLocationManager();
                Log.Debug("GPS!", provider + " enabled by user");
            }
            catch { }
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            Log.Debug("GPS!", provider + " availability has changed to " + status.ToString());
        }

        /// <summary>
        /// Posts a notification with sound and vibration whose tap opens the system location
        /// settings above Zlecenie's parent stack, then hands the same event to
        /// DbSynchro.powiadomienieGPS.
        /// </summary>
        private void powiadomienieGPS()
        {
            try
            {


                int VibrationFrequency = 200; // Duration before/after a ring or a pulse
                int multiplierVibrate = 500;
                int VibrationFrequency2 = 200; //Duration of each pulse
                int VibrationFrequency3 = 500; // Duration of the first ring
                int Pause = 1000;
                // Android reads the pattern as alternating off and on times, starting with off.
                // Here that gives no initial wait, then three 200 ms pulses, three 500 ms pulses
                // and three 200 ms pulses, ending on a 1000 ms pause.
                long[] pattern = new long[]{ 0,

                        VibrationFrequency, VibrationFrequency2, VibrationFrequency, VibrationFrequency2, VibrationFrequency, VibrationFrequency3,
                        multiplierVibrate, VibrationFrequency2, multiplierVibrate, VibrationFrequency2, multiplierVibrate, VibrationFrequency3,
                        VibrationFrequency, VibrationFrequency2, VibrationFrequency, VibrationFrequency2, VibrationFrequency, Pause};


               Intent resultIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);


                TaskStackBuilder stackBuilder = TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Zlecenie)));
                stackBuilder.AddNextIntent(resultIntent);

                PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(1,
                1);

                var builder = new NotificationCompat.Builder(this.kontekst)
                 .SetAutoCancel(true)
            .SetContentIntent(resultPendingIntent)
            .SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification))
                       .SetVibrate(pattern)
                    .SetContentTitle(kontekst.Resources.GetString(Resource.String.alertgpstitle)).SetSmallIcon(Constans.favIco).SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(this.kontekst.Resources, Constans.favIco)).SetContentText(this.kontekst.Resources.GetString(Resource.String.alertgpstitle));

                NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                // The id is fixed at 0, so a repeated alert replaces the one already shown rather
                // than stacking.
                notificationManager.Notify(0, builder.Build());


                DbSynchro.powiadomienieGPS(kontekst);
            }
            catch (Exception e)
            {
                // Any failure here is swallowed, so a missing alert leaves no log.
                string msg = e.Message;
            }

        }



    }



}
