/*
 * Keeps an ongoing notification showing how long work on one job has lasted. OnStartCommand reads
 * id_zlecenia, resets the start time, prepares a tap intent that opens Zlecenie above its parent
 * activities, and starts a timer. Each tick rebuilds the notification from the time since
 * czasStart and posts it under the job id, replacing the previous one. OnDestroy stops the timer
 * and cancels that notification. A start without a job id (0) sets up nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using System;
using System.Text;
using SQLite;
using FW_Android.Klasy.Baza;
using static System.Decimal;
using Android.Locations;
using FW_Android.Klasy.GPS;
using TaskStackBuilder = AndroidX.Core.App.TaskStackBuilder;

namespace FW_Android.Activities.Services
{
    [Service]
    class JobNotifyService : Service
    {
        /// <summary>
        /// Also serves as the notification id, so each job has its own notification.
        /// </summary>
        public int id_zlecenia;
        public int statusID;
        private NotificationCompat.Builder builder;
        private NotificationManager notificationManager;
        PendingIntent resultPendingIntent;
        TaskStackBuilder stackBuilder;
        System.Timers.Timer timer;



        DateTime czasStart;
        Context kontekst;
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            id_zlecenia = intent.GetIntExtra("id_zlecenia", 0);
            // Reset on every start command, so starting again for a job restarts the count from
            // zero.
            czasStart = DateTime.Now;
            kontekst = this;


            if (id_zlecenia != 0)
            {
                Intent resultIntent = new Intent(this, typeof(Zlecenie));
                resultIntent.PutExtra("ZlecenieID", id_zlecenia);

                stackBuilder = TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Zlecenie)));
                stackBuilder.AddNextIntent(resultIntent);
                // UpdateCurrent makes an existing matching pending intent take the new extras, so
                // a tap opens the latest ZlecenieID.
                resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);
                notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

                    // One timer per service: a new start command replaces it, OnDestroy stops it.
                    timer?.Stop();
                    timer = new System.Timers.Timer();
                    // Ticks every 900 ms, a bit under the one-second resolution shown; Elapsed
                    // runs on a thread-pool thread.
                    timer.Interval = (900);
                    timer.Elapsed += timer_Elapsed;
                    timer.Start();
     
            }



            return StartCommandResult.NotSticky;
        }
        protected void timer_Elapsed(object sender,System.Timers.ElapsedEventArgs e)
        {

            // Hours is the 0–23 component of the span, so whole days are not shown. Minutes and
            // seconds are padded to two digits (5 becomes "05"); hours are not.
            string godziny = (DateTime.Now - czasStart).Hours.ToString();


            string minuty = (DateTime.Now - czasStart).Minutes.ToString();
            if (minuty.Length == 1)
            {
                minuty = "0" + minuty;
            }


            string sekundy = (DateTime.Now - czasStart).Seconds.ToString();
            if ( sekundy.Length == 1)
            {
                 sekundy = "0" + sekundy;
            }



            // Ongoing with auto-cancel off keeps the notification in place when the user swipes or
            // taps it.
            builder = new NotificationCompat.Builder(kontekst)
            .SetAutoCancel(false)
            .SetContentIntent(resultPendingIntent)                   
            .SetContentTitle("Fieldworker")
            .SetOngoing(true)
            .SetSmallIcon(Constans.favIco)
            .SetContentText(kontekst.Resources.GetString(Resource.String.workingTime) + godziny + "h : " 
            + minuty + "min : " + sekundy + "s");
            notificationManager.Notify(id_zlecenia, builder.Build());

        }

        public override void OnDestroy()
        {
            // Started without a job there is no timer and no manager.
            timer?.Stop();
            notificationManager?.Cancel(id_zlecenia);
            notificationManager?.Dispose();
            base.OnDestroy();
        }

    }
}
