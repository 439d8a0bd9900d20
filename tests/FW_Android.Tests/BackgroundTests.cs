/*
 * Covers the app's background work end to end: push messages, GPS tracking, the boot receiver, a
 * job's route and the working-time notification. Each test builds an AppSession, logs in as jan,
 * and edits either the office's JSON under Office.Sync or the phone's SQLite rows under
 * DbSynchro.SyncObject. It then drives the phone with text commands and polls with WaitUntil until
 * the office or the phone shows the change. Host's notifications, services and activity stack are
 * static and shared between tests, which holds only because the assembly turns off parallel test
 * runs.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using FW_Android.Activities;
using FW_Android.Activities.Services;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy.GPS;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>Push messages, the technician's tracking, boot, a job's route and the working-time notification.</summary>
    public class BackgroundTests
    {
        /// <summary>
        /// Returns the phone's row for this job id, or null when there is no such row or the app
        /// has not opened its database yet (db is null and ?. short-circuits). This lets it serve
        /// as a WaitUntil condition from the first moment after boot.
        /// </summary>
        static Zlecenia Job(int id)
        {
            lock (DbSynchro.SyncObject)
                return DbSynchro.db?.Table<Zlecenia>().Where(z => z.zlecenieID == id).FirstOrDefault();
        }

        /// <summary>
        /// Unlike Job, this assumes the database is already open; it returns the first row of table
        /// T, or default when the table is empty.
        /// </summary>
        static T First<T>() where T : new()
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<T>().FirstOrDefault();
        }

        /// <summary>
        /// Copies the office array out while holding Office.Sync. DeepClone lets the test read the
        /// objects after the lock is released while the server keeps changing the originals.
        /// Entries that are not JSON objects are dropped by OfType.
        /// </summary>
        static JsonObject[] Office(AppSession app, string array)
        {
            lock (app.Office.Sync) return app.Office.Arr(array).OfType<JsonObject>().Select(o => o.DeepClone().AsObject()).ToArray();
        }

        /// <summary>Logs in as jan and waits until his jobs are on the phone.</summary>
        static AppSession LogIn()
        {
            var app = new AppSession();
            app.LogIn();
            // Job 1002 arriving is the sign that the login's job download has finished.
            app.WaitUntil(() => Job(1002) != null, "jan's jobs on the phone");
            return app;
        }

        /// <summary>The phone's settings row: GPS hours from/to as hours from the current one, GPS-off alert.</summary>
        static void Settings(int fromHours, int toHours, bool alertGpsOff = false)
        {
            // Today's date at the start of the current hour. At 14:37 this gives 14:00, so
            // fromHours -2 and toHours 0 make a 12:00 to 14:00 window.
            var hour = DateTime.Today.AddHours(DateTime.Now.Hour);
            lock (DbSynchro.SyncObject)
            {
                // Edits the single settings row the login downloaded, so the phone's tracking sees
                // the new window and alert flag.
                var us = DbSynchro.db.Table<ustawienia>().First();
                us.godzinaGPSod = hour.AddHours(fromHours);
                us.godzinaGPSdo = hour.AddHours(toHours);
                us.czyGPSdojazd = alertGpsOff;
                DbSynchro.db.Update(us);
            }
        }

        /// <summary>Job 1001 is the first of the day's rows on Start.</summary>
        static void OpenJob1001(AppSession app)
        {
            // Start fills its list of the day's jobs after the screen opens, so row 0 must be on
            // screen before it can be tapped.
            app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the day's jobs");
            app.Run("tap calendarView 0");
            app.WaitFor<Zlecenie>();
        }

        /// <summary>
        /// Reads the n-th notification's text on the host's thread, under the list's lock. It gives
        /// null when there are fewer than n+1 notifications, so waits can poll it before anything
        /// is posted.
        /// </summary>
        static string Notification(int n) => Host.Invoke(() => { lock (Host.Notifications) return Host.Notifications.ElementAtOrDefault(n)?.ToString(); });

        /// <summary>
        /// Each case pairs a push kind and title with the notification text expected. A missing
        /// title gives the same text as "nowe".
        /// </summary>
        [Theory]
        [InlineData("zlecenieDodaj", "nowe", "Nowe zlecenie: Otrzymałeś nowe zlecenie ZL/1010/2026")]
        [InlineData("zlecenieDodaj", "popraw", "Zmiana zlecenia: Zlecenie ZL/1010/2026 zostało zmienione")]
        [InlineData("zlecenieDodaj", null, "Nowe zlecenie: Otrzymałeś nowe zlecenie ZL/1010/2026")]
        [InlineData("extraworker", "nowe", "Nowe zlecenie: Zostałeś dodany jako dodatkowy pracownik ZL/1010/2026")]
        [InlineData("zamowienie", "nowe", "Zamówienie części: Zmienił się status zamówienia do zlecenia ZL/1010/2026")]
        public void PushOfAJobDownloadsItAndItsNotificationOpensIt(string rodzaj, string title, string text)
        {
            using (var app = LogIn())
            {
                lock (app.Office.Sync)
                {
                    // Job 1010 is job 1001 copied with a new id, number and guid, so the push
                    // names a job that only the office has and the phone must download it.
                    var job = app.Office.FindJob(1001).DeepClone().AsObject();
                    job["zlecenieID"] = 1010;
                    job["numerZlecenia"] = "ZL/1010/2026";
                    job["guid"] = Guid.NewGuid().ToString();
                    // Emptying these lists keeps job 1001's check list, devices, extra fields and
                    // alerts from being copied under job 1010.
                    foreach (var list in new[] { "checkList", "urzadzenieZlecenie", "urzadzeniePolaDodatkowe", "jobAlerts" }) job[list] = new JsonArray();
                    app.Office.Jobs.Add(job);
                }
                // The push is sent as key=value pairs. The title pair is left out entirely when
                // the case has none.
                app.Run("push rodzaj=" + rodzaj + " zlecenieID=1010 numerZlecenia=ZL/1010/2026" + (title == null ? "" : " title=" + title));
                app.WaitUntil(() => Notification(0) == text, "the notification");
                // The job is checked only after the notification appears, so the download has to
                // be finished by the time the notification is shown.
                Assert.NotNull(Job(1010));
                app.Run("notification 0");
                // The notification opens Zlecenie with its ZlecenieID extra set to the pushed job.
                // Opening it also clears the notification list.
                app.WaitUntil(() => Host.Top is Zlecenie && Host.Top.Intent.GetIntExtra("ZlecenieID", 0) == 1010, "the job opened");
                Assert.Empty(Host.Notifications.ToList());
            }
        }

        /// <summary>
        /// Offers download no job; their notification opens a list screen instead, and that screen
        /// is compared by its exact type.
        /// </summary>
        [Theory]
        [InlineData("zlecenieBuffor", "Bufor: Nowe zlecenie w buforze", typeof(NewJob))]
        [InlineData("subAccept", "Zaakceptuj: Nowe zlecenie ZL/1020/2026 do zaakceptowania", typeof(AcceptJobsView))]
        public void PushOfAnOfferOpensItsScreen(string rodzaj, string text, Type screen)
        {
            using (var app = LogIn())
            {
                app.Run("push rodzaj=" + rodzaj + " numerZlecenia=ZL/1020/2026");
                app.WaitUntil(() => Notification(0) == text, "the notification");
                app.Run("notification 0");
                app.WaitUntil(() => Host.Top?.GetType() == screen, screen.Name);
            }
        }

        /// <summary>The office changes a job, a product with its stock and the settings; each kind of push brings its part.</summary>
        [Theory]
        [InlineData("zleceniaSynchro", true, false, false)]
        [InlineData("towar", false, true, false)]
        [InlineData("ustawienia", true, true, true)]
        [InlineData("nieznany", false, false, false)]
        public void SilentPushBringsWhatItNames(string rodzaj, bool job, bool products, bool settings)
        {
            using (var app = LogIn())
            {
                lock (app.Office.Sync)
                {
                    // The office changes one thing of each kind: job 1001's opis, the price of the
                    // product with magazynID 101, that product's stock quantity, and company 1's
                    // coIleGPS. The job and the product also get a fresh modified time.
                    var j = app.Office.FindJob(1001);
                    j["opis"] = "Zmieniony opis";
                    j["modified"] = OfficeStandIn.OfficeData.Now();
                    var t = app.Office.Arr("towary").OfType<JsonObject>().First(x => (int)x["magazynID"] == 101);
                    t["cena"] = 99.5;
                    t["modified"] = OfficeStandIn.OfficeData.Now();
                    app.Office.Arr("storageProducts").OfType<JsonObject>().First(x => (int)x["productID"] == 101)["ilosc"] = 7;
                    app.Office.Arr("ustawienia").OfType<JsonObject>().First(x => (int)x["firmaID"] == 1)["coIleGPS"] = 5;
                }
                app.Run("push rodzaj=" + rodzaj);
                Func<bool> jobCame = () => Job(1001).opis == "Zmieniony opis";
                Func<bool> productCame = () => { lock (DbSynchro.SyncObject) return DbSynchro.db.Table<Towary>().Where(x => x.magazynID == 101).FirstOrDefault()?.cena == 99.5m; };
                Func<bool> stockCame = () => { lock (DbSynchro.SyncObject) return DbSynchro.db.Table<MobileStorageProducts>().Where(x => x.productID == 101).FirstOrDefault()?.ilosc == 7; };
                Func<bool> settingsCame = () => First<ustawienia>().coIleGPS == 5;
                // A push that names nothing has nothing to wait for. The 300 ms pause gives the
                // app time to fetch something wrongly before the final check.
                if (job || products || settings)
                    app.WaitUntil(() => jobCame() == job && productCame() == products && stockCame() == products && settingsCame() == settings, "the push's sync");
                else
                    System.Threading.Thread.Sleep(300);
                // Expected flags in the order job, product, stock, settings. For example "towar"
                // expects {false, true, true, false}, and "ustawienia" expects all four.
                Assert.Equal(new[] { job, products, products, settings }, new[] { jobCame(), productCame(), stockCame(), settingsCame() });
                // Silent pushes bring data but post no notification.
                Assert.Empty(Host.Notifications.ToList());
            }
        }

        [Fact]
        public void PushOfADeletedJobRemovesItAndTellsSo()
        {
            using (var app = LogIn())
            {
                // The job is deleted at the office before the push, so the office and the phone
                // agree once the phone drops its row.
                lock (app.Office.Sync) app.Office.DeleteJob(1002);
                app.Run("push rodzaj=zlecenieUsun numerZlecenia=ZL/1002/2026");
                app.WaitUntil(() => Notification(0) == "Usunięte zlecenie: Zlecenie ZL/1002/2026 zostało usunięte", "the notification");
                Assert.Null(Job(1002));
            }
        }

        [Fact]
        public void PushLogOutForgetsTheLogin()
        {
            using (var app = LogIn())
            {
                // The flag is set to true first so the check below can only pass if the push
                // cleared it.
                app.Prefs.Edit().PutBoolean("ZapamietajMnie", true).Commit();
                app.Run("push rodzaj=wyloguj");
                app.WaitUntil(() => Notification(0) == "Wylogowano: Biuro wylogowało cię z aplikacji", "the notification");
                Assert.False(app.Prefs.GetBoolean("ZapamietajMnie", true));
                // Logging out also resets the last-login time to this fixed value.
                Assert.Equal("1900-01-01 0:0:0", app.Prefs.GetString("ostatnieLogowanie", null));
            }
        }

        /// <summary>After login each position within the settings' GPS hours goes to the office at once.</summary>
        [Theory]
        [InlineData(0, 1, true)]
        [InlineData(1, 2, false)]
        [InlineData(-2, 0, false)]
        public void TrackingSendsPositionsOnlyWithinTheGpsHours(int fromHours, int toHours, bool sent)
        {
            // Only the hours are compared, and no hour comes after 23: the last hour of the day lies outside every window.
            if (sent && DateTime.Now.Hour == 23) return;
            // The cases show the window rule. (0,1) starts at the current hour and sends. (1,2)
            // has not begun. (-2,0) ends at the current hour and does not send, so the start hour
            // counts and the end hour does not.
            using (var app = LogIn())
            {
                // Login starts the PozycjaSerwisant tracking service.
                Assert.Contains(Host.Services.ToList(), s => s is PozycjaSerwisant);
                Settings(fromHours, toHours);
                // Positions already at the office are counted so that only the ones this test adds
                // are compared.
                int before = Office(app, "gpsPositions").Length;
                app.Run("gps 52.1 21.05");
                // When nothing should be sent, a short pause stands in for a wait that has nothing
                // to wait for.
                if (sent) app.WaitUntil(() => Office(app, "gpsPositions").Length > before, "the position at the office");
                else System.Threading.Thread.Sleep(300);
                var mine = Office(app, "gpsPositions").Skip(before).ToArray();
                Assert.Equal(sent ? 1 : 0, mine.Length);
                if (sent)
                {
                    // Technician id 1 is jan, the logged-in technician.
                    Assert.Equal(1, (int)mine[0]["serwisantID"]);
                    Assert.Equal(52.1, (double)mine[0]["lat"]);
                    Assert.Equal(21.05, (double)mine[0]["lng"]);
                }
            }
        }

        /// <summary>The technician's alert comes also when the office cannot be reached (its server stopped).</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrackingWithGpsOffAlertsTheTechnicianAndTheOffice(bool officeReached)
        {
            using (var app = LogIn())
            {
                // A window covering the current hour, with the alert for GPS being switched off
                // turned on.
                Settings(0, 1, alertGpsOff: true);
                // Stopping the server before GPS goes off makes the office report fail while the
                // phone's own alert must still appear.
                if (!officeReached) app.Server.StopAsync().Wait();
                app.Run("gps off");
                app.WaitUntil(() => Notification(0)?.StartsWith("Lokalizacja jest wyłączona") == true, "the alert");
                if (officeReached) app.WaitUntil(() => Office(app, "notifications").Length == 1, "the office told");
                else System.Threading.Thread.Sleep(500);
                // The screen shows no app error, so the failed report to the office did not crash
                // the app.
                Assert.DoesNotContain("app error", app.Run("screen"));
                var told = Office(app, "notifications");
                Assert.Equal(officeReached ? 1 : 0, told.Length);
                if (officeReached)
                    Assert.Equal(new[] { 1, 1, 1 }, new[] { (int)told[0]["firmaID"], (int)told[0]["rodzaj"], (int)told[0]["workerid"] });
            }
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void BootStartsTrackingForALoggedInTechnician(int serwisantid, bool started)
        {
            // No login here. The technician and company ids are written straight into the
            // preferences, as a phone restarted after an earlier login would have them.
            using (var app = new AppSession())
            {
                app.Prefs.Edit().PutInt("serwisantid", serwisantid).PutInt("firmaid", 1).Commit();
                DbSynchro.db = null; // a phone just started: the app has not opened its database yet
                app.Run("boot");
                // Boot starts no activity. It only starts tracking, and only when serwisantid is
                // not 0.
                Assert.Null(Host.Top);
                Assert.Equal(started, Host.Services.ToList().Any(s => s is PozycjaSerwisant));
                // Location switched off before the app is opened.
                Assert.DoesNotContain("app error", app.Run("gps off"));
            }
        }

        [Fact]
        public void RouteOfAJobAddsKilometresAndGoesUpWithTheJob()
        {
            using (var app = LogIn())
            {
                OpenJob1001(app);
                // The first tap of dojazdButton starts the route, and the three positions lie 0.01
                // degrees of latitude apart.
                app.Run("tap dojazdButton", "gps 52.20 21.00", "gps 52.21 21.00", "gps 52.22 21.00");
                // Waits until the three route positions have added up to 0.45 kilometres on the
                // job's row.
                app.WaitUntil(() => Job(1001).kilometry == 0.45m, "three positions of the route");
                // The second dojazdButton tap ends the route, so 52.23 is left out of it. Starting
                // and stopping work, interrupting and sending then send the job.
                app.Run("tap dojazdButton", "gps 52.23 21.00", "tap pracaButton", "tap pracaButton", "tap przerwijButton", "tap wyslijButton");
                // One synchroLog entry at the office marks the job as received.
                app.WaitUntil(() => Office(app, "synchroLog").Length == 1, "the job sent");
                var route = Office(app, "pozycjeGPS").Where(p => (int)p["zlecenieid"] == 1001).ToArray();
                // Only the three positions taken during the route reach the office for job 1001,
                // in the order they were taken.
                Assert.Equal(new[] { 52.20, 52.21, 52.22 }, route.Select(p => (double)p["latid"]));
                Assert.All(route, p => Assert.Equal(1, (int)p["serwisantid"]));
            }
        }

        [Fact]
        public void WorkingTimeNotificationOpensTheJobAndEndsWithTheWork()
        {
            using (var app = LogIn())
            {
                OpenJob1001(app);
                // Starting work posts a notification with the running working time, starting from
                // zero.
                app.Run("tap pracaButton");
                app.WaitUntil(() => Notification(0)?.StartsWith("Fieldworker: Czas pracy: 0h : 00min : 0") == true, "the working time");
                app.Run("notification 0");
                app.WaitUntil(() => Host.Top is Zlecenie && Host.Top.Intent.GetIntExtra("ZlecenieID", 0) == 1001, "the job opened");
                // Opening the notification returns to the open job rather than stacking a second
                // Zlecenie.
                Assert.Single(Host.Stack.ToList());
                app.Run("tap pracaButton");
                // Stopping work stops JobNotifyService. The one-second pause gives any late update
                // time to repost the notification before it is checked as gone.
                app.WaitUntil(() => !Host.Services.Any(s => s is JobNotifyService), "the work ended");
                System.Threading.Thread.Sleep(1000);
                Assert.Null(Notification(0));
            }
        }
    }
}
