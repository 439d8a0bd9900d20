/*
 * Handles incoming Firebase messages. Every message first gets a notification builder with sound,
 * a vibration pattern and, on Android 8 and later, a channel. The "rodzaj" data value then picks
 * the action: some kinds refresh local data through DbSynchro, some point the notification at a
 * screen, and logout resets stored preferences. The built notification is shown only for kinds
 * that set pokazAlert.
 */
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.OS;
using Firebase.Messaging;
using System;
using System.Linq;
using Android.Media;
using AndroidX.Core.App;
using FW_Android.Klasy;
using Xamarin.Essentials;

namespace FW_Android.Klasy
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyMessagingService : FirebaseMessagingService
    {

        // Because the method is async void, the caller regains control at the first await and
        // cannot observe when the method finishes or whether it failed.
        public override async void OnMessageReceived(RemoteMessage message)
        {

            int pauza = 200;
            int dlugiaPauza = 500;
            int dlugoscWibracji = 200;
            int dlugiaWibracja = 500;
            int najdluzsza_pauza = 1000;

            // Android reads this array as a 0 ms start delay followed by alternating on and off
            // times. The on times are 200, 200, 200, 500, 500, 500, 200, 200 and 200 ms, which
            // makes three short buzzes, three long and three short. The whole pattern lasts 5900
            // ms.
            long[] pattern = { 0, pauza, dlugoscWibracji, pauza, dlugoscWibracji, pauza, dlugiaWibracja, dlugiaPauza, dlugoscWibracji, dlugiaPauza, dlugoscWibracji, dlugiaPauza, dlugiaWibracja, pauza, dlugoscWibracji, pauza, dlugoscWibracji, pauza, najdluzsza_pauza };

            //------------------------------------------TWORZENIE NOTYFIKACJI

            var manager = (NotificationManager)GetSystemService(Context.NotificationService);
            // The builder is made for every message, including kinds that never show it, so the
            // channel setup below also runs each time.
            var builder = new NotificationCompat.Builder(this)
              .SetAutoCancel(true) // dismiss the notification from the notification area when the user clicks on it
              .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
              .SetVibrate(pattern)
              .SetSmallIcon(Constans.favIco); // this is the icon to display

            // From Android 8 a notification needs a channel. The channel id is the package name,
            // so later messages reuse the same channel, and on those versions the channel's
            // settings govern sound and vibration.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notifChannel = new NotificationChannel(ApplicationContext.PackageName, "Fieldworker", NotificationImportance.Default);
                notifChannel.Description = "Fieldworker";
                notifChannel.EnableLights(true);
                // This is set before CreateNotificationChannel, so the channel is registered with
                // High importance rather than the Default passed to the constructor.
                notifChannel.Importance = NotificationImportance.High;
                manager.CreateNotificationChannel(notifChannel);
                builder.SetChannelId(ApplicationContext.PackageName);
            }

            //------------------------------------------



            var pokazAlert = false;
            // When no "rodzaj" key exists, FirstOrDefault yields a default pair whose Value is
            // null. No branch below then matches and nothing is shown.
            var rodzaj = message.Data.Where(m => m.Key == "rodzaj").FirstOrDefault().Value;

            // The branches below are separate ifs, but rodzaj holds one value, so at most one of
            // them runs. Logout turns off ZapamietajMnie and commits the change synchronously
            // before the notice is built.
            if (rodzaj == "wyloguj")
            {

                var prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                var prefEditor = prefs.Edit();
                prefEditor.PutString("ostatnieLogowanie", "1900-01-01 0:0:0"); // robimy to w celu delty ( zeby sie zaciagnely zlcecenia)
                prefEditor.PutBoolean("ZapamietajMnie", false);

                prefEditor.Commit();


                builder.SetContentTitle(Resources.GetString(Resource.String.LogoutNotyTitle));
                builder.SetContentText(Resources.GetString(Resource.String.LogoutNotyText));
                pokazAlert = true;


            }


            if (rodzaj == "zlecenieDodaj")
            {

                // A missing zlecenieID key throws here, and so does a value that is not a number.
                // The rest of the method then does not run and no notification appears.
                var zlecenieId_Msg = int.Parse(message.Data["zlecenieID"]);
                Intent intent = new Intent(this, typeof(Activities.Zlecenie));
                intent.PutExtra("ZlecenieID", zlecenieId_Msg);

                // The task stack puts the declared parents of Zlecenie beneath it, so Back from
                // the opened job returns through them.
                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Activities.Zlecenie)));
                stackBuilder.AddNextIntent(intent);

                // Every branch uses request code 0 with UpdateCurrent. A newer pending intent for
                // the same activity therefore replaces the ZlecenieID extra of an older one.
                var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

                builder.SetContentIntent(resultPendingIntent);
                // The content intent is set before this awaited download and the texts after it,
                // so the notice appears only once the download has finished.
                await DbSynchro.PobierzZlecenia(this);

                var nrZlecenia = message.Data["numerZlecenia"];
                builder.SetContentTitle(Resources.GetString(Resource.String.AckaJ));
                builder.SetContentText(Resources.GetString(Resource.String.PowiadomienieN_O) + " " + nrZlecenia);

                // An optional "title" key: "popraw" swaps in the edited-job wording.
                if (message.Data.TryGetValue("title", out var title) && title == "popraw")
                {
                    builder.SetContentTitle(Resources.GetString(Resource.String.JobEdited));
                    // Each "[numer]" in the resource text is replaced by a space and the number.
                    // For number 123, the text gets " 123" where the placeholder stood.
                    builder.SetContentText(Resources.GetString(Resource.String.JobEditedBody).Replace("[numer]", " " + nrZlecenia));
                }

                pokazAlert = true;

            }




            if (rodzaj == "zlecenieUsun")
            {
                await DbSynchro.SynchronizacjaPelna(this, false);
                var nrZlecenia = message.Data["numerZlecenia"];
                builder.SetContentTitle(Resources.GetString(Resource.String.JobDeleted));
                builder.SetContentText(Resources.GetString(Resource.String.JobDeletedBody).Replace("[numer]", " " + nrZlecenia));
                pokazAlert = true;

            }


            if (rodzaj == "zamowienie")
            {

                // Order lists are fetched first and jobs afterwards, and both calls are awaited
                // before the status-change notice is shown.
                await DbSynchro.GetPartOrdersList(this);

                var zlecenieId_Msg = int.Parse(message.Data["zlecenieID"]);


                Intent intent = new Intent(this, typeof(Activities.Zlecenie));
                intent.PutExtra("ZlecenieID", zlecenieId_Msg);

                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Activities.Zlecenie)));
                stackBuilder.AddNextIntent(intent);

                var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

                builder.SetContentIntent(resultPendingIntent);
                await DbSynchro.PobierzZlecenia(this);

                var nrZlecenia = message.Data["numerZlecenia"];

                builder.SetContentTitle(Resources.GetString(Resource.String.orderStatusChange));
                builder.SetContentText(Resources.GetString(Resource.String.orderStatusChangeBody).Replace("[numer]", " " + nrZlecenia));

                pokazAlert = true;

            }


            // The kinds towar, ustawienia and zleceniaSynchro call DbSynchro without await and
            // leave pokazAlert false, so none of them shows a notification.
            if (rodzaj == "towar")
            {
                DbSynchro.pobierzTowary(this);
                DbSynchro.PobierzMagazynProducts(this);
                pokazAlert = false;
            }

            if (rodzaj == "ustawienia")
            {
                DbSynchro.SynchronizacjaPelna(this, false);
                pokazAlert = false;
            }

            if (rodzaj == "zleceniaSynchro")
            {
                DbSynchro.synchronizujZlecenia(this);
                pokazAlert = false;
            }

            if(rodzaj == "zlecenieBuffor")
            {
                // No extra goes on this intent, so NewJob opens without a job id.
                Intent intent = new Intent(this, typeof(Activities.NewJob));

                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Activities.NewJob)));
                stackBuilder.AddNextIntent(intent);

                var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

                builder.SetContentIntent(resultPendingIntent);

                builder.SetContentTitle("Bufor");
                builder.SetContentText("Nowe zlecenie w buforze");

                pokazAlert = true;
            }

            if (rodzaj == "subAccept")
            {
                Intent intent = new Intent(this, typeof(Activities.AcceptJobsView));

                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Activities.AcceptJobsView)));
                stackBuilder.AddNextIntent(intent);

                var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

                builder.SetContentIntent(resultPendingIntent);
                builder.SetContentTitle("Zaakceptuj");
                builder.SetContentText("Nowe zlecenie " + message.Data["numerZlecenia"] + " do zaakceptowania" );
                pokazAlert = true;
            }

            if (rodzaj == "extraworker")
            {
                // Same flow as zlecenieDodaj, except that the body is a fixed string plus the
                // number. An optional "popraw" title swaps in the edited-job wording.
                var zlecenieId_Msg = int.Parse(message.Data["zlecenieID"]);
                Intent intent = new Intent(this, typeof(Activities.Zlecenie));
               intent.PutExtra("ZlecenieID", zlecenieId_Msg);

                var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
              stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Activities.Zlecenie)));
                stackBuilder.AddNextIntent(intent);

                var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

                builder.SetContentIntent(resultPendingIntent);
                await DbSynchro.PobierzZlecenia(this);

                var nrZlecenia = message.Data["numerZlecenia"];
                builder.SetContentTitle(Resources.GetString(Resource.String.AckaJ));
                builder.SetContentText("Zostałeś dodany jako dodatkowy pracownik" + " " + nrZlecenia);

                if (message.Data.TryGetValue("title", out var title) && title == "popraw")
                {
                    builder.SetContentTitle(Resources.GetString(Resource.String.JobEdited));
                    builder.SetContentText(Resources.GetString(Resource.String.JobEditedBody).Replace("[numer]", " " + nrZlecenia));
                }

                pokazAlert = true;

            }



            // Notify uses id 0 for every kind, so each new notice replaces any earlier one still
            // showing instead of adding another.
            if (pokazAlert)
            {

                ////-------------------------------------------POKAZUJE NOTYFIKACJE
                manager.Notify(0, builder.Build());
                ////------------------------------------------

            }
        }

    }
}
