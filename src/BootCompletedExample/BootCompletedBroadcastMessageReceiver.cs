/*
 * Starts the PozycjaSerwisant service once the device finishes booting, but only if a technician
 * id was saved in the "Fieldworker" shared preferences by an earlier online login.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using FW_Android.Activities.Services;

namespace BootCompletedExample
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted, Android.Content.Intent.ActionNewOutgoingCall, Android.Content.Intent.ActionPhoneState }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
    class BootCompletedBroadcastMessageReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {

            var prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            var serwisantid = prefs.GetInt("serwisantid", 0);
            var firmaid = prefs.GetInt("firmaid", 0);
            var login = prefs.GetString("Login", null);
            int typApki = 0;
            // The filter also matches outgoing-call and phone-state broadcasts, but only the boot
            // action reaches the service start; the other actions do nothing.
            if (intent.Action != null && intent.Action == Android.Content.Intent.ActionBootCompleted)
            {

                try
                {
                    // 0 is the GetInt default, so a device on which no successful online login
                    // ever stored serwisantid never starts the service.
                    if (serwisantid != 0)
                    {

                        // From Android 8.0 (API 26) a background receiver must use
                        // StartForegroundService, and the started service then has to promote
                        // itself to the foreground.
                        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O) 
                        {
                            context.ApplicationContext.StartForegroundService(new Intent(context, typeof(PozycjaSerwisant)));
                        }
                        else 
                        {
                            context.ApplicationContext.StartService(new Intent(context, typeof(PozycjaSerwisant)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any start failure is only reported as a long toast with a marker suffix; the
                    // receiver does not retry.
                    Toast.MakeText(context, ex.Message + " BRECIEVER", ToastLength.Long).Show();
                }


            }
        }

    }
}
