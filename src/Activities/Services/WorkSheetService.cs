/*
 * Records one work-time event stamped with a GPS position, then stops. OnStartCommand reads the
 * company and worker ids from the "Fieldworker" shared preferences and the Status extra. It then
 * requests updates from the first enabled fine-accuracy provider, or posts the location alert when
 * none is enabled. The first fix becomes a WorkTime row, which is inserted and followed by
 * DbSynchro.WorkTimeSheetSync and a toast. The listener is then removed and the service stops
 * itself, whatever the outcome. Turning the provider off also stops it without recording anything.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.Core.App;
using FW_Android.Klasy.GPS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy;
using TaskStackBuilder = AndroidX.Core.App.TaskStackBuilder;

namespace FW_Android.Activities.Services
{
    [Service]
    public class WorkSheetService : Service,ILocationListener
    {
        Context kontekst;
        LocationManager _locationManager;
        string _locationProvider;
        int firmaID;
        int serwisantID;
        /// <summary>
        /// The value written to WorkTime.status and compared against StatusPraca values; 0 when the
        /// extra is missing.
        /// </summary>
        int status;
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            ISharedPreferences sharedpreferences = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            firmaID = sharedpreferences.GetInt("firmaid", 0);
            serwisantID = sharedpreferences.GetInt("serwisantid", 0);
            status = intent.GetIntExtra("Status",0);
            kontekst = this;
            


            InitializeLocationManager();


            // With NotSticky the system does not recreate the service after killing it, so an
            // event still waiting for a fix is not retried.
            return StartCommandResult.NotSticky;
        }

        public async void OnLocationChanged(Location location)
        {
            try
            {
                // A Guid string has 36 characters; removing 28 from index 7 leaves the first seven
                // and the last one, giving an 8-character check sum.
                string sumaKontrolna = Guid.NewGuid().ToString().Remove(7, 28);
                try
                { 

                    lock(DbSynchro.SyncObject)
                    { 

                        // Rows are grouped by CheckSum: while the newest row by startDate is not
                        // koniecDnia, its CheckSum is reused. So every event from a day's start to
                        // its end shares one value, and the first event after a day end gets the
                        // new one.
                        if (DbSynchro.db.Table<WorkTime>().Any())
                        {
                            WorkTime workTimeLast = DbSynchro.db.Table<WorkTime>().OrderByDescending(w => w.startDate).FirstOrDefault();
                            if (workTimeLast.status != (int)StatusPraca.koniecDnia)
                            {
                                sumaKontrolna = workTimeLast.CheckSum;
                            }
                        }
                    }



                    WorkTime workTimeNew = new WorkTime
                    {
                       firmaID = this.firmaID,
                        GPSdesc = location.Provider.Trim().ToString(),
                        latid = location.Latitude.ToString(),
                        longt = location.Longitude.ToString(),
                        startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, 0),                      
                        status = status,
                        userID = this.serwisantID,
                        CheckSum = sumaKontrolna  
                    };
                  
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Insert(workTimeNew);
                        DbSynchro.WorkTimeSheetSync(kontekst);
                        Toast.MakeText(kontekst, "GPS position saved", ToastLength.Short).Show();
                        // Unregistering inside the same block means no later fix can add a second
                        // row for this start.
                        _locationManager.RemoveUpdates(this);

                    }


                }
                catch (Exception err)
                {
                    // Errors while building or saving are swallowed; the finally block still stops
                    // the service.
                    int d = new StackTrace(err, true).GetFrame(0).GetFileLineNumber();
                    string msg = err.Message + "\n numer lini:" + d.ToString();
                }





            }
            catch (Exception e)
            { }
            finally
            {
                StopSelf();

            }

        }

        public void OnProviderDisabled(string provider)
        {
            // Losing the provider ends the service without a row.
            StopSelf();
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
                _locationManager.RemoveUpdates(this);
            }
            StopSelf();
            base.OnDestroy();
        }

        void InitializeLocationManager()
        {
            _locationManager = (LocationManager)GetSystemService(LocationService);
            Criteria criteriaForLocationService = new Criteria
            {
                Accuracy = Accuracy.Fine
            };

            // Unlike PozycjaSerwisant, only enabled providers count, so with location off the
            // alert is raised at once.
            IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);
            if (acceptableLocationProviders.Any())
            {
                _locationProvider = acceptableLocationProviders.First();
                // 900000 ms (15 minutes) is only a minimum spacing; the first fix ends the service
                // anyway.
                _locationManager.RequestLocationUpdates(_locationProvider, 900000, 0, this); //czas pomiedzy odświeżeniami lokalizacji
            }
            else
            {
                 _locationProvider = string.Empty;
                powiadomienieGPS();


            }
        }

        /// <summary>
        /// Same alert as PozycjaSerwisant's, but with the pulserakieta large icon and no call into
        /// DbSynchro. Both use notification id 0, so either alert replaces the other.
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

                var builder = new NotificationCompat.Builder(kontekst)
                .SetAutoCancel(true)
           .SetContentIntent(resultPendingIntent)
           .SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification))
                      .SetVibrate(pattern)
                   .SetContentTitle(kontekst.Resources.GetString(Resource.String.alertgpstitle)).SetSmallIcon(Constans.favIco).SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(kontekst.Resources, Resource.Mipmap.pulserakieta)).SetContentText(kontekst.Resources.GetString(Resource.String.alertgpstitle));

                NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                notificationManager.Notify(0, builder.Build());
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
    }
}
