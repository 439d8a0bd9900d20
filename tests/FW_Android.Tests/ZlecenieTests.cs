/*
 * Tests the job screen end to end: showing the job, visit steps, checklist, devices, sale lines,
 * helpers, customers, payment and closing, printing, and sending to the office. OpenJob logs in,
 * waits for the job to reach the local database, runs an optional prepare hook and an optional
 * full sync, then works out the job's row on Start the way Start orders it and taps it. Job and
 * Rows read the local database under DbSynchro.SyncObject. OfficeJob deep-copies the office's job
 * under Office.Sync. Dialog reads the last dialog on the host thread. Tests then assert on local
 * rows, office data, toasts, notifications, services and files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Content;
using FW_Android.Activities;
using FW_Android.Activities.Services;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy.GPS;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The job screen: the job, its visit, checklist, devices, lines, closing and sending.</summary>
    public class ZlecenieTests
    {
        /// <summary>
        /// Logs in as jan, waits for the job on the phone (after a full sync from the side menu when
        /// asked) and opens it from Start. Start has no row tap yet: the job is opened with the
        /// intent a row tap gives.
        /// </summary>
        static void OpenJob(AppSession app, int id, bool sync = false, Action prepare = null)
        {
            app.LogIn();
            // Job returns null until the first sync has stored the row, or while the database is
            // not yet open.
            app.WaitUntil(() => Job(id) != null, "job " + id + " on the phone");
            // The hook runs once the job is on the phone but before any sync and before the screen
            // opens, so rows or files it changes are in place when the screen loads.
            prepare?.Invoke();
            if (sync)
            {
                // Side menu item 0 starts a full sync. Its finishing toast signals that the sync
                // is done.
                app.Run("tap menuButton", "tap sideMenu 0");
                app.WaitUntil(() => Host.Toasts.Contains("Synchronizacja zakończona"), "the full sync");
            }
            // The job's row among the day's jobs on Start (they are listed by their start time).
            var day = DateTime.Parse(Job(id).data).Date;
            int row;
            // This mirrors Start's order: mechanic 1's jobs on that day, sorted by start time. For
            // example, with jobs at 8:00 and 10:00 and the target at 10:00, row is 1. If the job
            // is absent, FindIndex gives -1 and the wait for "row -1:" times out.
            lock (DbSynchro.SyncObject)
                row = DbSynchro.db.Table<Zlecenia>().Where(z => z.serwisantID == 1).ToList()
                    .Where(z => DateTime.Parse(z.data).Date == day).OrderBy(z => DateTime.Parse(z.data)).ToList().FindIndex(z => z.zlecenieID == id);
            // Start shows today by default, so a job on another day needs the date command first.
            if (day != DateTime.Today) app.Run("date " + day.ToString("yyyy-MM-dd"));
            app.WaitUntil(() => app.Phone.Screen().Contains("row " + row + ":"), "the job's row");
            app.Run("tap calendarView " + row);
            app.WaitFor<Zlecenie>();
            Assert.Equal(id, Host.Invoke(() => Host.Top.Intent.GetIntExtra("ZlecenieID", 0)));
        }

        static Zlecenia Job(int id)
        {
            lock (DbSynchro.SyncObject)
                return DbSynchro.db?.Table<Zlecenia>().Where(z => z.zlecenieID == id).FirstOrDefault();
        }

        static T[] Rows<T>(Func<T, bool> which) where T : new()
        {
            // ToList loads the table first, so the predicate runs in memory as an arbitrary Func.
            lock (DbSynchro.SyncObject)
                return DbSynchro.db.Table<T>().ToList().Where(which).ToArray();
        }

        static JsonObject OfficeJob(AppSession app, int id)
        {
            // The copy is taken under the office lock, so assertions read a snapshot while the
            // server thread may still change the job.
            lock (app.Office.Sync) return (JsonObject)app.Office.FindJob(id).DeepClone();
        }

        /// <summary>
        /// Returns the newest dialog as "title: message", or null when none was ever shown. It runs
        /// on the host thread with Host.Dialogs locked.
        /// </summary>
        static string Dialog() => Host.Invoke(() => { lock (Host.Dialogs) { var d = Host.Dialogs.LastOrDefault(); return d == null ? null : d.TitleText + ": " + d.MessageText; } });

        static string Photo()
        {
            var path = Path.Combine(Path.GetTempPath(), "fw-photo-" + Guid.NewGuid().ToString("N") + ".jpg");
            // This helper uses the Android bitmap API: an 8×8 ARGB bitmap compressed to JPEG at
            // quality 90.
            using (var f = File.Create(path))
                Android.Graphics.Bitmap.CreateBitmap(8, 8, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, f);
            return path;
        }

        [Fact]
        public void ShowsTheJobWithTheOfficesAlert()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                var screen = app.Run("screen");
                Assert.Contains("numerZlecenia TextView \"ZL/1001/2026\"", screen);
                Assert.Contains("nazwaFirmy TextView \"Piekarnia Złoty Kłos\"", screen);
                Assert.Contains("adres TextView \"ul. Marszałkowska 10, 00-590 Warszawa\"", screen);
                Assert.Contains("osoba TextView \"Krystyna Zielińska\"", screen);
                Assert.Contains("telefon TextView \"501 111 222\"", screen);
                Assert.Contains("opis TextView \"Przegląd okresowy lady chłodniczej i komory mroźniczej.\"", screen);
                Assert.Contains("alerty TextView \"Klient prosi o kontakt telefoniczny 30 minut przed przyjazdem.\"", screen);
                Assert.Contains("dojazdButton Button \"Wyjazd\"", screen);
                Assert.Contains("pracaButton Button \"Rozpocznij pracę\"", screen);
            }
        }

        [Fact]
        public void VisitStepsStoreEventsAndRunTheRouteAndWorkTime()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // The first Wyjazd tap starts the route, and the gps command feeds one position,
                // which is stored as a PozycjaGpsZlecenie row.
                app.Run("tap dojazdButton", "gps 52.2297 21.0122");
                app.WaitUntil(() => Rows<PozycjaGpsZlecenie>(p => true).Length == 1, "a route position");
                // The second Wyjazd tap ends the trip. The work button then starts work, which
                // runs JobNotifyService and a working-time notification.
                app.Run("tap dojazdButton", "gps 52.3 21.1", "tap pracaButton");
                app.WaitUntil(() => Host.Notifications.Any(n => n.ToString().Contains("Czas pracy: 0h")), "the working time");
                Assert.Contains(Host.Services.ToList(), s => s is JobNotifyService);
                app.Run("tap pracaButton");
                app.WaitUntil(() => !Host.Services.Any(s => s is JobNotifyService), "work time stopped");
                // The return button starts the return leg, whose positions are stored with powrot
                // set.
                app.Run("tap powrotButton", "gps 52.2297 21.0122");
                app.WaitUntil(() => Rows<PozycjaGpsZlecenie>(p => p.powrot).Length > 0, "a position of the return");
                app.Run("tap powrotButton");
                app.WaitUntil(() => !Host.Services.Any(s => s is PozycjaGPS2), "the route stopped");
                // The count is taken after the route service stops. The gps fix that follows must
                // add no row.
                int stored = Rows<PozycjaGpsZlecenie>(p => true).Length;
                app.Run("gps 52.3 21.1");

                var route = Rows<PozycjaGpsZlecenie>(p => true);
                Assert.Equal(stored, route.Length);
                Assert.False(route[0].powrot);
                Assert.All(route, p => { Assert.Equal(1001, p.zlecenieid); Assert.Equal(0, p.sumaKontrolna); });
                Assert.DoesNotContain(Host.Notifications.ToList(), n => n.ToString().Contains("Czas pracy"));
                var events = Rows<zdarzenie>(z => z.ZlecenieID == 1001);
                // Each of the six taps (trip twice, work twice, return twice) stores one event,
                // with statuses 2 through 7 in that order. The job's status ends at 7.
                Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, events.Select(z => z.status));
                Assert.All(events, z => { Assert.Equal(0, z.sumaKontrolna); Assert.Equal(1, z.serwisantID); Assert.True(DateTime.Now - z.data < TimeSpan.FromMinutes(1)); });
                Assert.Equal(7, Job(1001).status);
                var screen = app.Run("screen");
                Assert.Contains("zakonczButton Button \"Zakończ\"", screen);
                Assert.Contains("przerwijButton Button \"Przerwij\"", screen);
            }
        }

        [Fact]
        public void ChecklistTicksNotesAndPhotos()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // A tap ticks task 0. The long tap opens the note dialog, and confirming it empty
                // only shows a toast and stores nothing.
                app.Run("tap listaZadan 0", "longtap listaZadan 0", "dialog positive");
                Assert.Contains("Wpisz opis", Host.Toasts);
                app.Run("longtap listaZadan 0", "type #0 Układ szczelny", "dialog positive");
                // Tapping task 2 launches the camera intent. The camera command then returns a
                // photo, which ticks the task and sets its picURL.
                Assert.Contains("intent: android.media.action.IMAGE_CAPTURE", app.Run("tap listaZadan 2"));
                app.Run("camera " + Photo());

                var tasks = Rows<CheckList>(c => c.zlecenieID == 1001).OrderBy(c => c.checkListID).ToArray();
                // Sorting by checkListID matches the list positions used above: tasks 0 and 2 are
                // ticked, task 1 is untouched.
                Assert.Equal(new[] { true, false, true }, tasks.Select(c => c.wykonane));
                Assert.Equal("Układ szczelny", tasks[0].opisSerwisanta);
                Assert.Null(tasks[1].picURL);
                Assert.True(File.Exists(tasks[2].picURL));
            }
        }

        [Fact]
        public void ALongTapOnATaskTheOfficeRemovedTakesNoNote()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // While the job is open the office drops its first task and a push brings the job down again.
                lock (app.Office.Sync)
                {
                    var job = app.Office.FindJob(1001);
                    // The office drops the first task and bumps modified, so the sync set off by
                    // the simulated push brings the shorter list down.
                    job["checkList"].AsArray().RemoveAt(0);
                    job["modified"] = OfficeStandIn.OfficeData.Now();
                }
                app.Run("push rodzaj=zleceniaSynchro");
                app.WaitUntil(() => Rows<CheckList>(c => c.zlecenieID == 1001).Length == 2, "the job's tasks synced");
                // The long tap lands on what is now the first remaining row. It must neither fail
                // nor open the note dialog.
                var screen = app.Run("longtap listaZadan 0");
                Assert.False(screen.StartsWith("error:"), screen);
                Assert.Null(Dialog());
            }
        }

        [Fact]
        public void EditableDeviceFieldTakesANewValue()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // Field 0 of device 1 is not editable, so tapping it opens no dialog. Field 1
                // takes the typed value.
                app.Run("tap listaUrzadzen 1", "tap listaPol 0");
                Assert.Null(Dialog());
                var screen = app.Run("tap listaPol 1", "type #0 -18", "dialog positive");
                Assert.Contains("FieldValue TextView \"-18\"", screen);
                // The edited value is stored in the field row keyed by job, device 502 and field
                // 2, with a fresh modified time.
                var field = Rows<urzadzeniePolaDodatkowe>(p => p.zlecenieID == 1001 && p.urzadzeniaKlienciID == 502 && p.poleId == 2).Single();
                Assert.Equal("-18", field.wartosc);
                Assert.True(DateTime.Now - field.modified < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void DalejUploadsThePhotosAndSendsTheFinishedJob()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                var photo = Photo();
                // The description the photos screen writes into the picture's EXIF goes up with it.
                var exif = new Android.Media.ExifInterface(photo);
                exif.SetAttribute(Android.Media.ExifInterface.TagModel, "Piec gazowy");
                exif.SaveAttributes();
                lock (DbSynchro.SyncObject)
                    DbSynchro.db.Insert(new FW_Android.Klasy.Baza.Zdjecia { sciezka = photo, zlecenieID = 1001, serwisantID = 1 });
                app.Run("tap listaZadan 2", "camera " + Photo(), "tap listaUrzadzen 1", "tap listaPol 1", "type #0 -18", "dialog positive");
                // Starting and stopping work, finishing, confirming and then Dalej sends the job
                // and returns to Start.
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton", "dialog positive", "tap dalejButton");
                app.WaitFor<Start>();
                // The wait requires status 99 both at the office and in the local row.
                app.WaitUntil(() => (int)OfficeJob(app, 1001)["status"] == 99 && Job(1001).status == 99, "the job sent");

                var job = OfficeJob(app, 1001);
                // The checklist photo taken for task 7003 must be uploaded to the job's storage
                // container, and its blob must exist there.
                string url = (string)job["checkList"].AsArray().Single(c => (int)c["checkListID"] == 7003)["picURL"];
                Assert.StartsWith("http://127.0.0.1:10000/devstoreaccount1/firma1zlecenie1001/", url);
                var account = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(Constans.storageAddress);
                Assert.True(new Microsoft.WindowsAzure.Storage.Blob.CloudBlockBlob(new Uri(url), account.Credentials).ExistsAsync().Result);
                Assert.Equal("-18", (string)job["urzadzeniePolaDodatkowe"].AsArray().Single(p => (int)p["urzadzeniaKlienciID"] == 502 && (int)p["poleId"] == 2)["wartosc"]);
                // Only the work start, work stop and closing events reach the office (4, 5, 98).
                // The final status 99 is the job's, not an event's.
                Assert.Equal(new[] { 4, 5, 98 }, app.Office.Where("zdarzenia", "zlecenieid", 1001).Select(z => (int)z["status"]));
                Assert.Contains(app.Office.Where("zdjecia", "zlecenieID", 1001), z => (string)z["fotoName"] == Path.GetFileName(photo) && (string)z["opis"] == "Piec gazowy");
                // After a successful send, the job's local photo rows are removed.
                Assert.Empty(Rows<FW_Android.Klasy.Baza.Zdjecia>(z => z.zlecenieID == 1001));
            }
        }

        [Fact]
        public void DalejOfflineSendsNothing()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // Going offline just before Dalej shows the no-connection toast and sends nothing.
                // The office's synchroLog stays empty and the local status stays 98.
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton", "dialog positive", "offline", "tap dalejButton");
                app.WaitFor<Start>();
                Assert.Contains("Brak połączenia z internetem", Host.Toasts);
                Assert.Equal(98, Job(1001).status);
                Assert.Empty(app.Office.Arr("synchroLog"));
            }
        }

        [Fact]
        public void DalejWithTheOfficeDownSaysSo()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton", "dialog positive");
                // With the office's server stopped, the call fails, the failure toast carries the
                // connection error, and the job stays at 98.
                app.Server.StopAsync().Wait();
                app.Run("tap dalejButton");
                app.WaitFor<Start>();
                app.WaitUntil(() => Host.Toasts.ToList().Any(t => t.Contains("Connection refused")), "the failure shown");
                Assert.Equal(98, Job(1001).status);
            }
        }

        [Fact]
        public void DalejKeepsATextMessageTheOfficeDidNotTake()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                lock (DbSynchro.SyncObject)
                    DbSynchro.db.Insert(new TextMessages { firmaID = 1, name = "Klient prosi o telefon", modified = DateTime.Now });
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton", "dialog positive");
                // The office answers every call with 404.
                Constans.APIAddress += "brak/";
                // The toast count is taken first so the wait catches the new toast from the failed
                // send. The message row must survive it, neither deleted nor duplicated.
                int toasts = Host.Toasts.Count;
                app.Run("tap dalejButton");
                app.WaitUntil(() => Host.Toasts.Count > toasts, "the office's answer shown");
                Assert.Single(Rows<TextMessages>(m => m.name == "Klient prosi o telefon"));
            }
        }

        [Theory]
        [InlineData("przerwijButton", 49, 50)]
        [InlineData("zakonczButton", 98, 99)]
        public void SendChangesMovesTheStatusOn(string button, int before, int after)
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // What the summary stores in the job's row meanwhile goes out with the job.
                app.Run("tap pracaButton", "tap pracaButton", "tap podsumowanieButton");
                app.WaitFor<Podsumowanie>();
                // The summary stores statistic row 1 as 44 and the signature's remark in the job
                // row. Both must go out with the send.
                app.Run("tap StatystykiButton", "tap listaStaty 1", "type #0 44", "dialog positive", "tap DodajPodpis", "type #1 bez zastrzeżeń", "sign", "dialog positive");
                app.WaitFor<Zlecenie>();
                app.Run("tap " + button);
                if (button == "zakonczButton") app.Run("dialog positive");
                Assert.Equal(before, Job(1001).status);
                app.Run("tap wyslijButton");
                app.WaitUntil(() => Job(1001).status == after && (int)OfficeJob(app, 1001)["status"] == after, "the job sent");
                // After the send, the local row's sumaKontrolna is 1.
                Assert.Equal(1, Job(1001).sumaKontrolna);
                Assert.Equal((44m, "bez zastrzeżeń"), ((decimal)OfficeJob(app, 1001)["kilometry"], (string)OfficeJob(app, 1001)["uwagkiKlienta"]));
                Assert.Equal((44m, "bez zastrzeżeń"), (Job(1001).kilometry, Job(1001).uwagkiKlienta));
                // The office gets the work start, the work stop and the pre-send status as events.
                Assert.Equal(new[] { 4, 5, before }, app.Office.Where("zdarzenia", "zlecenieid", 1001).Select(z => (int)z["status"]));
                var screen = app.Run("screen");
                Assert.Contains("wyslijButton Button (gone)", screen);
                if (after == 50)
                {
                    // A job to continue starts a new visit, counted on.
                    app.Run("tap dojazdButton");
                    // After an interrupted send, a new trip stores a status 2 event whose
                    // sumaKontrolna is already 1.
                    Assert.Equal(1, Rows<zdarzenie>(z => z.ZlecenieID == 1001 && z.status == 2).Single().sumaKontrolna);
                }
                else Assert.Contains("dojazdButton Button (gone)", screen);
            }
        }

        [Fact]
        public void SendingTheOfficeRefusesIsShownAndKeepsTheJob()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton", "dialog positive");
                // The office's address answers 503 with no body (its server is down for maintenance).
                var builder = WebApplication.CreateBuilder();
                builder.Logging.ClearProviders();
                var down = builder.Build();
                down.Urls.Add("http://127.0.0.1:0");
                down.MapFallback(() => Microsoft.AspNetCore.Http.Results.StatusCode(503));
                down.StartAsync().Wait();
                Constans.APIAddress = down.Urls.First() + "/";
                app.Run("tap wyslijButton");
                app.WaitUntil(() => Host.Toasts.Contains("Wystąpił błąd"), "the failure shown");
                down.StopAsync().Wait();
                // The refused send leaves the job at 98 and the send button still shown.
                Assert.Equal(98, Job(1001).status);
                Assert.Contains("wyslijButton Button \"", app.Run("screen"));
            }
        }

        /// <summary>An interrupted job goes up with the office's payment method; the office's later change brings its devices once.</summary>
        [Fact]
        public void InterruptedJobKeepsItsPaymentMethodAndItsDevicesOnce()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                app.Run("tap pracaButton", "tap pracaButton", "tap przerwijButton", "tap wyslijButton");
                app.WaitUntil(() => Job(1001).status == 50 && (int)OfficeJob(app, 1001)["status"] == 50, "the job sent");
                // The office's copy of the interrupted job keeps payment method 1.
                Assert.Equal(1, (int?)OfficeJob(app, 1001)["paymentMethodID"]);
                lock (app.Office.Sync)
                {
                    app.Office.FindJob(1001)["opis"] = "Zmieniony opis";
                    // The change is stamped one minute ahead in the office's date format, so the
                    // next full sync treats the office's job as newer.
                    app.Office.FindJob(1001)["modified"] = DateTime.Now.AddMinutes(1).ToString(OfficeStandIn.OfficeData.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
                app.Run("back", "tap menuButton", "tap sideMenu 0");
                app.WaitUntil(() => Job(1001).opis == "Zmieniony opis", "the office's change");
                // After the resync, the job still has two devices and five device fields, so
                // nothing is stored twice.
                Assert.Equal(2, Rows<UrzadzenieZlecenie>(u => u.zlecenieID == 1001).Length);
                Assert.Equal(5, Rows<urzadzeniePolaDodatkowe>(p => p.zlecenieID == 1001).Length);
            }
        }

        [Fact]
        public void JobWithoutAlertsComesWithItsDevicesAndChecklist()
        {
            using (var app = new AppSession())
            {
                // With jobAlerts removed from job 1003, the job must still arrive with its one
                // device and two tasks.
                lock (app.Office.Sync) app.Office.FindJob(1003).Remove("jobAlerts");
                app.LogIn();
                app.WaitUntil(() => Job(1003) != null, "job 1003 on the phone");
                Assert.Single(Rows<UrzadzenieZlecenie>(u => u.zlecenieID == 1003));
                Assert.Equal(2, Rows<CheckList>(c => c.zlecenieID == 1003).Length);
            }
        }

        [Theory]
        [InlineData(-1, false, "Empty", null)]
        [InlineData(1, false, "Ok", "0000e5a1-0000-4000-8000-000000000002")]
        [InlineData(1, true, "Error", null)]
        public void ExtraStatusIsSentToTheOffice(int row, bool reassigned, string toast, string extraStatus)
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Klient nieobecny\""), "the company's extra statuses");
                if (reassigned) lock (app.Office.Sync) app.Office.FindJob(1001)["serwisantID"] = 2;
                if (row >= 0) app.Run("tap listaStatusow " + row);
                app.Run("tap statusButton");
                app.WaitUntil(() => Host.Toasts.Contains(toast), toast);
                Assert.Equal(extraStatus, (string)OfficeJob(app, 1001)["extraStatusID"]);
            }
        }

        /// <summary>Job 1002 (PZ, mechanic 1, nothing collected yet), with the filter (45.50 net) as its line.</summary>
        static void CloseWithALine(AppSession app, Action prepare = null)
        {
            OpenJob(app, 1002, sync: true, prepare: prepare);
            // After the sync, item 2 of the offered list (the filter) is added. Then work is
            // started and stopped, and finishing opens the payment step.
            app.Run("tap dodajUslugeButton", "tap listaDostepnych 2", "tap pracaButton", "tap pracaButton", "tap zakonczButton");
        }

        [Theory]
        [InlineData(false, "Brak pobranego towaru: Czy kontynuować?")]
        [InlineData(true, ": Pobranie, Wartość: 45,5")]
        public void CashPaymentTakesTheAmountAndClosesTheJob(bool goodsTaken, string asked)
        {
            using (var app = new AppSession())
            {
                // Goods taken from a reservation: a line with Pobrano (of no value here), which only the
                // storage side sets.
                CloseWithALine(app, () =>
                {
                    // When goods were taken, the line is inserted before the sync. Its Pobrano
                    // marks the goods as collected.
                    if (goodsTaken)
                        lock (DbSynchro.SyncObject)
                            DbSynchro.db.Insert(new ZlecenieTowary { ZlecenieId = 1002, TowarID = 102, Nazwa = "Filtr odwadniacz DML 083", Ilosc = 1, Pobrano = 1 });
                });
                Assert.Contains("#2 Spinner selected \"Przelew\"", app.Run("screen"));
                // The payment spinner starts on transfer. Choosing item 0 and confirming shows the
                // amount 45.5, which the next positive accepts.
                var screen = app.Run("item #2 0", "dialog positive");
                Assert.Contains("\"45.5\"", screen);
                app.Run("dialog positive");
                // The dialog after the amount depends on the case: a warning when nothing was
                // collected, otherwise the payment summary with the value.
                Assert.Equal(asked, Dialog());
                app.Run("dialog positive");
                Assert.Equal("Zakończenie zlecenia: Czy zakończyć zlecenie?", Dialog());
                app.Run("dialog positive");

                var job = Job(1002);
                Assert.Equal(98, job.status);
                // Cash closes the job at 98 with the amount taken, przelew false, payment method 1
                // and an end date.
                Assert.Equal("45.5", job.pobranaKwota);
                Assert.False(job.przelew);
                Assert.Equal(1, job.paymentMethodID);
                Assert.NotNull(job.dataZakonczenia);
            }
        }

        [Theory]
        [InlineData(15, 0, 8, "23%", "38,675")]
        [InlineData(-0.1, 0, 8, "23%", "50,05")]
        [InlineData(0, 1, 8, "23%", "55,965")]
        [InlineData(0, 1, 8, "0%", "45,5")]
        [InlineData(15, 0, 10, "23%", "45,5")]
        public void TransferShowsTheJobsValue(double rabat, int sposob, int typDokumentu, string vat, string value)
        {
            using (var app = new AppSession())
            {
                lock (app.Office.Sync)
                {
                    app.Office.Arr("towary").OfType<JsonObject>().Single(t => (int)t["id"] == 102)["vat"] = vat;
                    var job = app.Office.FindJob(1002);
                    job["rabat"] = rabat;
                    job["sposobnaliczaniaWartosci"] = sposob;
                    job["typDokumentu"] = typDokumentu;
                }
                CloseWithALine(app);
                app.Run("dialog positive");
                // The title and the message are joined with ": ", and the message is "Wartość"
                // followed directly by the value.
                Assert.Equal("Przelew: Wartość" + value, Dialog());
            }
        }

        [Theory]
        [InlineData(1002, "PZ", "pzOut")]
        [InlineData(1003, "WZ", "wzOut")]
        public void ClosingPrintsTheGoodsNote(int id, string kind, string marker)
        {
            using (var app = new AppSession())
            {
                OpenJob(app, id, sync: true);
                // The local row id, not the job number, names the picture files, the printed page
                // and the marker file.
                int local = Job(id).id;
                // The weight's photo and the signature: files in the app's files folder name them.
                foreach (var name in new[] { "_picture.png", "_signature.png" })
                    File.WriteAllText(Path.Combine(Host.Folder("files"), local + name), "file://" + Photo());
                // Confirming the closing and then accepting the default transfer payment prints
                // the goods note.
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton", "dialog positive", "dialog positive");
                string page = kind + "_" + local + ".png";
                Assert.Contains("notification 0: Wydrukowano " + kind + ": " + page, app.Run("screen"));
                var printed = Android.Graphics.BitmapFactory.DecodeFile(Path.Combine(Host.DataDir, "printer", page)).Sk;
                // At least one pixel with x from 20 to 119 on row 25 has red below 100, which
                // shows the first line was drawn.
                Assert.Contains(Enumerable.Range(20, 100), x => printed.GetPixel(x, 25).Red < 100); // its first line is drawn
                int lines = 5 + Rows<ZlecenieTowary>(t => t.ZlecenieId == id).Length;
                // Height is 40, plus 30 per line, plus 18 for each of the two 8-pixel pictures.
                // For example, with two goods lines it is 40 + 7×30 + 36 = 286.
                Assert.Equal(40 + lines * 30 + 2 * (8 + 10), printed.Height); // and the two pictures under the lines
                // A marker file named for the local id and the note's kind is written under
                // FormWork's WL_1 folder.
                Assert.True(File.Exists(Path.Combine(Host.DataDir, "external", "FormWork", "WL_1", "ZAD_" + local + "_" + marker)));
                app.Run("dialog positive");
                Assert.Equal(98, Job(id).status);
                // Accepting the transfer closes the job with przelew true and payment method 2.
                Assert.True(Job(id).przelew);
                Assert.Equal(2, Job(id).paymentMethodID);
            }
        }

        [Fact]
        public void AnAmountTakenBeforeCopiesTheJobsLabel()
        {
            using (var app = new AppSession())
            {
                string label = null;
                OpenJob(app, 1002, prepare: () =>
                {
                    label = Path.Combine(Host.Folder("external"), "etykieta.jpg");
                    File.Copy(Photo(), label);
                    var job = Job(1002);
                    job.pobranaKwota = "45.5";
                    // With an amount already taken and a label file set, finishing skips the
                    // payment step and asks the closing question at once.
                    job.adresEtykiety = "file://" + label;
                    lock (DbSynchro.SyncObject) DbSynchro.db.Update(job);
                });
                app.Run("tap pracaButton", "tap pracaButton", "tap zakonczButton");
                Assert.Equal("Zakończenie zlecenia: Czy zakończyć zlecenie?", Dialog());
                // The label is copied to FormWork's Etykiety folder under the job number followed
                // by the local id.
                var copy = Path.Combine(Host.DataDir, "external", "FormWork", "Etykiety", "1002" + Job(1002).id + ".png");
                Assert.Equal(File.ReadAllBytes(label), File.ReadAllBytes(copy));
            }
        }

        [Fact]
        public void AddsAServiceLine()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001, sync: true);
                // The offered list includes some catalogue items and leaves out others.
                var offered = app.Run("tap dodajUslugeButton");
                Assert.Contains("\"Termostat Danfoss 077B\"", offered);
                Assert.DoesNotContain("\"Filtr klimatyzatora Daikin\"", offered);
                var screen = app.Run("tap listaDostepnych 2");
                // The added line reads name, quantity, net price and value: 1 × 45,5 = 45,5.
                Assert.Contains("TextView \"Filtr odwadniacz DML 083  1 x 45,5 = 45,5\"", screen);
                var line = Rows<ZlecenieTowary>(t => t.ZlecenieId == 1001).Single();
                Assert.Equal(102, line.TowarID);
                Assert.Equal(45.5f, line.CenaNetto);
                // Gross is net × 1.23, compared to three decimal places. For example, 45.5 × 1.23
                // = 55.965.
                Assert.Equal(45.5f * 1.23f, line.CenaBrutto, 3);
                Assert.Equal(1f, line.Ilosc);
                Assert.Equal(45.5m, line.Wartosc);
                // The line gets a nonzero pozycjaZleceniaID.
                Assert.NotEqual(0, line.pozycjaZleceniaID);
            }
        }

        [Fact]
        public void HelpersAreAddedOnceAndUpToTheLimit()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // The company's two helpers must be synced before the helper dialog can offer
                // them.
                app.WaitUntil(() => Rows<Pomoc>(p => true).Length == 2, "the company's helpers");
                // Picking helper 0 a second time is refused with a toast.
                app.Run("tap pomocnicyButton", "dialog 2", "dialog 0", "tap pomocnicyButton", "dialog 2", "dialog 0");
                Assert.Contains("Ten pomocnik jest już dodany", Host.Toasts);
                app.Run("tap pomocnicyButton", "dialog 2", "dialog 1", "tap pomocnicyButton", "dialog 2", "dialog negative");
                app.Run("tap pomocnicyButton", "dialog 2", "dialog 0");
                // The pick after the negative answer hits the helper limit.
                Assert.Contains("Osiągnięto limit pomocników", Host.Toasts);
                Assert.Contains("pomocnicy TextView \"Tomasz Nowak, Paweł Wiśniewski, Tomasz Nowak, Paweł Wiśniewski\"", app.Run("screen"));
                var rows = Rows<Zlecenia>(z => z.zlecenieID == 1001);
                Assert.Single(rows);
                // The helper names are stored on the single existing job row, and no second row is
                // created.
                Assert.Equal("Tomasz Nowak, Paweł Wiśniewski, Tomasz Nowak, Paweł Wiśniewski", rows[0].imieNazwiskoPomocnika);
            }
        }

        [Fact]
        public void ASingleHelperIsOfferedToo()
        {
            using (var app = new AppSession())
            {
                // Removing the office's second helper leaves one helper, which must still be
                // offered.
                lock (app.Office.Sync) app.Office.Arr("pomocnicy").RemoveAt(1);
                OpenJob(app, 1001);
                app.WaitUntil(() => Rows<Pomoc>(p => true).Length == 1, "the company's helper");
                app.Run("tap pomocnicyButton", "dialog 2", "dialog 0");
                Assert.Contains("pomocnicy TextView \"Tomasz Nowak\"", app.Run("screen"));
                Assert.Equal("Tomasz Nowak", Job(1001).imieNazwiskoPomocnika);
            }
        }

        [Theory]
        [InlineData("Chłodnia zapasowa", "Chłodnia zapasowa  1 x 0 = 0", 0)]
        [InlineData("Chłodnia>1", "Nazwa systemu  1 x 0 = 1", 1)]
        public void SystemNameNamesTheSystemLine(string typed, string line, int value)
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001, sync: true);
                // Item 3 is the system line. The name typed into the search field and confirmed
                // with the system-name button names that line.
                app.Run("tap dodajUslugeButton", "tap listaDostepnych 3", "type NazwaWyszukiwaneju " + typed);
                var screen = app.Run("tap MFABsystemname");
                Assert.Contains("TextView \"" + line + "\"", screen);
                // A plain name gives the line that name with value 0 and hides the button. A name
                // ending in ">1" keeps the default line text with value 1.
                Assert.Equal(value, Rows<ZlecenieTowary>(t => t.ZlecenieId == 1001).Single().Wartosc);
                if (value == 0)
                {
                    Assert.Contains("MFABsystemname FloatingActionButton (gone)", screen);
                    app.WaitUntil(() => Rows<NazwaWpisana>(n => true).Length == 2, "the office's names");
                    // A plain name is stored next to the office's name, so two names exist. For
                    // the ">1" case no name is stored.
                    Assert.Equal(new[] { "Chłodnia główna", typed }, Rows<NazwaWpisana>(n => true).Select(n => n.nazwa).OrderBy(n => n));
                }
                else Assert.Empty(Rows<NazwaWpisana>(n => true));
            }
        }

        [Theory]
        [InlineData(1, 11, "Hurtownia Chłód")]
        [InlineData(0, 0, "Klient detaliczny 29.999.999")]
        public void CustomerIsChosenAndKeptWithTheJob(int row, int id, string name)
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // The customer dialog lists customers with their IDs. The chosen one is shown on
                // the button, and the button's FAB is hidden.
                Assert.Contains("item 2 \"Bar Mleczny Pod Arkadami (ID: 12)\"", app.Run("tap uzytkownikButton"));
                var screen = app.Run("dialog " + row);
                Assert.Contains("uzytkownikButton Button \"" + name + "\"", screen);
                Assert.Contains("MFABuzytkownik FloatingActionButton (gone)", screen);
                app.Run("dialog positive");
                var rows = Rows<Zlecenia>(z => z.zlecenieID == 1001);
                Assert.Single(rows);
                // Confirming keeps the chosen customer's id in the single job row. Row 0 keeps id
                // 0.
                Assert.Equal(id, rows[0].odbiorcaID);
            }
        }

        [Fact]
        public void ThePlaceholderCustomerIsReplacedByANewOneOrCleared()
        {
            using (var app = new AppSession())
            {
                OpenJob(app, 1001);
                // After "Wybierz i dalej" the dialog offers adding a customer and clearing the data.
                app.Run("tap uzytkownikButton", "dialog 0", "dialog positive", "dialog neutral", "type #0 Nowy Klient", "dialog positive");
                Assert.Contains("uzytkownikButton Button \"Nowy Klient\"", app.LastScreen);
                var klient = Rows<Klient>(k => k.nazwa == "Nowy Klient").Single();
                Assert.Equal(klient.ID, Job(1001).odbiorcaID);

                // Taking the same path with negative clears the customer. The screen then shows
                // the QR-scan layout with no dialog left open.
                var screen = app.Run("tap uzytkownikButton", "dialog 0", "dialog positive", "dialog negative");
                Assert.Contains("W_skanQrCode LinearLayout\n", screen);
                Assert.DoesNotContain("-- dialog", screen);
            }
        }
    }
}
