/*
 * Tests the screens reached from Start's side menu, the technicians' map and the knowledge base,
 * and a customer's history opened from a job. Each test logs in through AppSession, opens its
 * screen, and asserts on the phone's text dump of the screen, its toasts and the intents it sends.
 * Failure cases point Constans.APIAddress at port 1 of the loopback address after login, so only
 * the screen's own request fails. Dates are compared through Pl, which formats them with the
 * phone's culture as the app does.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using FW_Android.Activities;
using FW_Android.Klasy;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The technicians' map and the knowledge base of Start's side menu, and the customer's history from the job screen.</summary>
    public class MapTests
    {
        /// <summary>
        /// Short date and short time in the phone's culture, joined by a space.
        /// </summary>
        static string Pl(DateTime d) => d.ToString("d", Host.Phone) + " " + d.ToString("t", Host.Phone);

        /// <summary>Opens the side menu's entry with this label (its row depends on the entries before it).</summary>
        static void OpenFromMenu(AppSession app, string label)
        {
            // The entry's row is looked up on the host's thread in the side menu's adapter. First
            // throws when no entry has this label.
            int row = -1;
            Host.Invoke(() =>
            {
                var menu = (BaseAdapter<SideMenuClass>)Host.Top.FindViewById<ListView>(Resource.Id.sideMenu).Adapter;
                row = Enumerable.Range(0, menu.Count).First(i => menu[i].itemName == label);
            });
            app.Run("tap menuButton", "tap sideMenu " + row);
        }

        static void LogInWithMapPermission(AppSession app, bool checkUserGPS)
        {
            // The settings come with the login's download: data.json gives jan's company the permission, piotr's none.
            if (checkUserGPS) app.LogIn(); else app.LogIn("piotr", "piotr123");
            OpenFromMenu(app, "Mapa serwisantów");
            app.WaitFor<GoogleMaps>();
        }

        [Fact]
        public void MapShowsWhereTheCompanysTechniciansAre()
        {
            using (var app = new AppSession())
            {
                LogInWithMapPermission(app, true);
                // Waiting for marker 1 means both markers have arrived.
                app.WaitUntil(() => app.Phone.Screen().Contains("marker 1:"), "the markers");
                var screen = app.Run("screen");
                Assert.Contains("map confirmMap: camera lat/lng: (52.2297,21.0122) zoom 8", screen);
                Assert.Contains("marker 0: Jan Kowalski\\n" + Pl(DateTime.Today.AddHours(8).AddMinutes(15)) + " @ lat/lng: (52.2297,21.0122)", screen);
                // Only the two technicians of jan's company are marked; Piotr is not among them.
                Assert.DoesNotContain("marker 2:", screen);
                Assert.DoesNotContain("Piotr", screen);
                // Tapping marker 1 shows its name and time in the map's info view.
                Assert.Contains("MyView TextView \"Anna Nowak\\n" + Pl(DateTime.Today.AddHours(8).AddMinutes(20)) + "\"", app.Run("tap confirmMap 1"));
            }
        }

        [Theory]
        [InlineData(false, true, "Brak uprawnień")]
        [InlineData(true, false, null)]
        public void MapNeedsThePermissionAndADeviceTheOfficeKnows(bool checkUserGPS, bool knownDevice, string toast)
        {
            using (var app = new AppSession())
            {
                // Removing jan's token makes his phone a device the office does not know.
                if (!knownDevice) lock (app.Office.Sync) app.Office.FindTechnicianByLogin("jan").Remove("token");
                LogInWithMapPermission(app, checkUserGPS);
                // A fixed pause, since there are no markers to wait for in either case.
                Host.Settle(500);
                var screen = app.Run("screen");
                Assert.DoesNotContain("marker 0:", screen);
                // The login's sync toast is skipped. Without the permission the toast is "Brak
                // uprawnień"; with an unknown device there is none.
                Assert.Equal(toast, Host.Toasts.FirstOrDefault(t => t != "Synchronizacja zakończona"));
            }
        }

        [Fact]
        public void MapSaysSoWhenTheServerCannotBeReached()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                // Set after login, so login and its download still reach the office.
                Constans.APIAddress = "http://127.0.0.1:1/";
                OpenFromMenu(app, "Mapa serwisantów");
                app.WaitFor<GoogleMaps>();
                // The failure's toast names the unreachable address.
                app.WaitUntil(() => { lock (Host.Toasts) return Host.Toasts.Any(t => t.Contains("127.0.0.1:1")); }, "the failure");
                // The screen shows no app error, so the map survived the failed request.
                Assert.DoesNotContain("app error:", app.Run("screen"));
            }
        }

        [Fact]
        public void KnowledgeBaseListsTheCompanysEntriesAndOpensThem()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                OpenFromMenu(app, "Baza wiedzy");
                app.WaitFor<KnowledgeBase>();
                // Row 1 appearing means both of the company's entries are listed.
                app.WaitUntil(() => app.Phone.Screen().Contains("row 1:"), "the entries");
                var screen = app.Run("screen");
                Assert.Contains("nazwaWiedzy TextView \"Procedura próby szczelności\"", screen);
                // An entry that is not the company's is left out, and there is no third row.
                Assert.DoesNotContain("Czyszczenie klimatyzatorów", screen);
                Assert.DoesNotContain("row 2:", screen);

                screen = app.Run("tap listaWiedzy 0");
                Assert.Contains("-- dialog AlertDialog \"Lista czynników chłodniczych\"", screen);
                Assert.Contains("WebView page \"R404A – chłodnictwo niskotemperaturowe;", screen);
                Assert.Contains("#2 Button \"czynniki.pdf\"", screen);
                // The entry's file button opens a view intent to the file's blob address.
                Assert.Contains("intent: android.intent.action.VIEW http://127.0.0.1:10000/devstoreaccount1/baza-wiedzy/czynniki.pdf", app.Run("tap #2"));

                // An entry without files (files null) shows only its body.
                screen = app.Run("back", "tap listaWiedzy 1");
                Assert.Contains("WebView page \"Układ napełnić azotem", screen);
                Assert.DoesNotContain("Button", screen);
            }
        }

        [Fact]
        public void KnowledgeBaseSaysSoWhenTheServerCannotBeReached()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Constans.APIAddress = "http://127.0.0.1:1/";
                OpenFromMenu(app, "Baza wiedzy");
                app.WaitFor<KnowledgeBase>();
                // When the request fails, a toast is shown and the list shows its empty text.
                app.WaitUntil(() => Host.Toasts.Contains("Nie udało się pobrać bazy wiedzy"), "the toast");
                Assert.Contains("brakWiedzy TextView \"Brak wpisów\"", app.Run("screen"));
            }
        }

        /// <summary>Opens the job (the first of its day on Start) and its customer's history.</summary>
        static void OpenHistory(AppSession app, DateTime day, bool serverDown = false)
        {
            app.LogIn();
            // For any day other than today, Start is first moved to that date.
            if (day != DateTime.Today) app.Run("date " + day.ToString("yyyy-MM-dd"));
            app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the day's jobs");
            app.Run("tap calendarView 0");
            app.WaitFor<Zlecenie>();
            // Broken after the job opens, so only the history request fails.
            if (serverDown) Constans.APIAddress = "http://127.0.0.1:1/";
            app.Run("tap historiaButton");
            app.WaitFor<Historia>();
        }

        [Fact]
        public void HistoryShowsTheCustomersPastVisitsWithTheirNotesAndPhotos()
        {
            using (var app = new AppSession())
            {
                // The photo's server answers when the test lets it (at the latest after 10 s).
                var answer = new TaskCompletionSource();
                // A second web server on a free port serves the office's lada-1.jpg, and every
                // history picture's FileUrl is pointed at it.
                var pictures = WebApplication.Create();
                pictures.Urls.Add("http://127.0.0.1:0");
                pictures.MapGet("/p.jpg", async () => { await Task.WhenAny(answer.Task, Task.Delay(10000)); return Results.File(Path.Combine(app.Office.Folder, "lada-1.jpg"), "image/jpeg"); });
                pictures.StartAsync().Wait();
                lock (app.Office.Sync)
                    foreach (var pic in app.Office.Arr("history").SelectMany(h => h["pictures"].AsArray())) pic["FileUrl"] = pictures.Urls.First() + "/p.jpg";
                OpenHistory(app, DateTime.Today);
                app.WaitUntil(() => app.Phone.Screen().Contains("row 1:"), "the visits");
                var screen = app.Run("screen");
                Assert.DoesNotContain("row 2:", screen);
                // The visit from 10 days ago must come before the one from 40 days ago. IndexOf
                // returns -1 when a text is missing, so both must be found.
                int newer = screen.IndexOf("dataText TextView \"" + Pl(DateTime.Today.AddDays(-10).AddHours(14)) + "\"");
                int older = screen.IndexOf("dataText TextView \"" + Pl(DateTime.Today.AddDays(-40).AddHours(9).AddMinutes(30)) + "\"");
                Assert.True(newer > 0 && older > newer, screen);
                Assert.Contains("textUwagiSerwisanta TextView \"Wymieniono uszczelkę drzwi.\"", screen);

                // The phone button of row 1 dials the customer's number, and its map button opens
                // a geo query with the address URL-encoded.
                Assert.Contains("intent: android.intent.action.VIEW tel:501 111 222", app.Run("tap phoneButton 1"));
                Assert.Contains("intent: android.intent.action.VIEW geo:0,0?q=ul.%20Marsza%C5%82kowska%2010%2C%2000-590%20Warszawa", app.Run("tap button1 1"));

                // Tapping a visit offers its notes with their count; choosing item 0 opens Uwagi.
                Assert.Contains("item 0 \"Uwagi (2)\"", app.Run("tap listaHistoria 1"));
                app.Run("dialog 0");
                app.WaitFor<Uwagi>();
                screen = app.Run("screen");
                Assert.Contains("uwagajedentekst TextView \"Klient prosi o kontakt przed kolejną wizytą.\"", screen);
                // The hidden add button and the toast on tap show that past notes are read-only.
                Assert.Contains("fab FloatingActionButton (invisible)", screen);
                Assert.Contains("toast: Brak możliwości edycji", app.Run("tap listaDatyUwagi 0"));

                // The visit's photo, the office's 40x30 picture, opens from the photos' history mode;
                // the screen does not wait for its download (its server answers when the test lets it).
                app.Run("back");
                app.WaitFor<Historia>();
                Assert.Contains("item 1 \"Zdjęcia (1)\"", app.Run("tap listaHistoria 1"));
                app.Run("dialog 1");
                app.WaitFor<Zdjecia>();
                screen = app.Run("screen");
                Assert.Contains("fab FloatingActionButton (invisible)", screen);
                Assert.DoesNotContain("row 1:", screen);
                // Tapping the photo shows no dialog while the picture's server is still held.
                app.Run("tap recyclerView 0");
                Assert.Equal(0, Host.Invoke(() => Host.Dialogs.Count));
                answer.SetResult();
                // Once released, one dialog appears whose image is the downloaded picture, 40
                // pixels wide.
                app.WaitUntil(() => Host.Invoke(() => Host.Dialogs.Count == 1 && ((ImageView)Host.Dialogs.Last().View).ImageBitmap?.Width == 40), "the picture");
                pictures.StopAsync().Wait();
            }
        }

        /// <summary>
        /// Tomorrow's first job has a customer with no past visits and gives no toast. Today's job
        /// with the server down also shows no visits, and the toast says the history could not be
        /// downloaded.
        /// </summary>
        [Theory]
        [InlineData(1, false)]
        [InlineData(0, true)]
        public void HistoryWithoutVisitsOrServerShowsNone(int daysAhead, bool serverDown)
        {
            using (var app = new AppSession())
            {
                OpenHistory(app, DateTime.Today.AddDays(daysAhead), serverDown);
                app.WaitUntil(() => app.Phone.Screen().Contains("brakHistorii TextView \"Brak wcześniejszych wizyt\""), "no visits");
                Assert.Equal(serverDown, Host.Toasts.Contains("Nie udało się pobrać historii"));
            }
        }
    }
}
