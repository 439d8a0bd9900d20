/*
 * Posts a notification that a PZ or WZ page was printed; tapping it asks the system to view the
 * saved PNG. Every notification uses one fixed id, so a new one replaces the previous one instead
 * of piling up.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using FW_Android.Klasy.ClassHelpers;

namespace FormWorkTabletApp.NotificationCentre
{
    /// <summary>
    /// Notifications of printed documents: a tap shows the page that was printed.
    /// </summary>
    public static class NotificationManagerWidok
    {
        /// <summary>The one notification of the last printed document.</summary>
        public const int idPowiadomieniaAnnonymous = 9000;

        public static void CreatePZ(string nazwaPlik, Context kontekst, int ikona, int firmaid) => Create("PZ", nazwaPlik, kontekst, ikona, firmaid);

        public static void CreateWZ(string nazwaPlik, Context kontekst, int ikona, int firmaid) => Create("WZ", nazwaPlik, kontekst, ikona, firmaid);

        static void Create(string rodzaj, string nazwaPlik, Context kontekst, int ikona, int firmaid)
        {
            Intent intent = new Intent(Intent.ActionView);
            // The file is found through WydrukPrzyjeciaWydania.Folder and nazwaPlik, the same
            // place the page was written.
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(WydrukPrzyjeciaWydania.Folder(firmaid), nazwaPlik)), "image/png");
            // Request code 0 with UpdateCurrent makes every notification share one pending intent,
            // whose data is refreshed to the newest file. This matches the single notification id.
            PendingIntent pendingIntent = PendingIntent.GetActivity(kontekst, 0, intent, PendingIntentFlags.UpdateCurrent);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(kontekst)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetContentTitle("Wydrukowano " + rodzaj)
                .SetContentText(nazwaPlik)
                .SetSmallIcon(ikona);
            NotificationManager manager = (NotificationManager)kontekst.GetSystemService(Context.NotificationService);
            manager.Notify(idPowiadomieniaAnnonymous, builder.Build());
        }
    }
}
