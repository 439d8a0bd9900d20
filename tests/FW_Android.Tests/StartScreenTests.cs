/*
 * Drives the main screen through an AppSession: each test logs in, or seeds preferences and boots,
 * waits for the job list to fill, then reads the rendered screen dump or the phone's database.
 * Firms pulls firm names out of the dump, and WaitForJobs polls it until the expected count shows,
 * so assertions never read a half-filled list. Changes to the office's data are made under its
 * Sync lock, and reads of the phone's database under DbSynchro.SyncObject.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Views;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using OfficeStandIn;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The main screen: the day's jobs, calls and maps from a row, the side menu's full sync and log out.</summary>
    public class StartScreenTests
    {
        /// <summary>
        /// Keeps only dump lines holding a zlecenieFirma view and returns the text between the
        /// first pair of double quotes on each, in screen order.
        /// </summary>
        static string[] Firms(string screen) => screen.Split('\n').Where(l => l.Contains("zlecenieFirma")).Select(l => l.Split('"')[1]).ToArray();

        /// <summary>
        /// Polls instead of asserting once because the list fills after login. The count also names
        /// the wait in its failure message, e.g. "2 jobs on the screen".
        /// </summary>
        static void WaitForJobs(AppSession app, int count) =>
            app.WaitUntil(() => Firms(app.Phone.Screen()).Length == count, count + " jobs on the screen");

        [Fact]
        public void ShowsMyJobsOfTheChosenDay()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                WaitForJobs(app, 2);
                Assert.Equal(new[] { "Piekarnia Złoty Kłos", "Sklep Społem nr 12" }, Firms(app.Run("screen")));
                // Choosing a date through the date command redraws the list: tomorrow has one job
                // and the day five days ahead has none, so the empty case is checked too.
                Assert.Equal(new[] { "Restauracja Pod Lipami" }, Firms(app.Run("date " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"))));
                Assert.Empty(Firms(app.Run("date " + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd"))));
            }
        }

        [Fact]
        public void SwipingChangesTheDay()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                WaitForJobs(app, 2);
                // The touches are dispatched on the host's UI thread. A down at x=600 and an up at
                // x=100 is a leftward drag of 500 pixels, and the assertion expects it to show
                // tomorrow's single job.
                Host.Invoke(() =>
                {
                    var calendar = Host.Top.FindViewById(Resource.Id.calendarView);
                    calendar.DispatchTouch(MotionEvent.Obtain(MotionEventActions.Down, 600, 500));
                    calendar.DispatchTouch(MotionEvent.Obtain(MotionEventActions.Up, 100, 510));
                });
                Assert.Equal(new[] { "Restauracja Pod Lipami" }, Firms(app.Run("screen")));
            }
        }

        [Fact]
        public void RowButtonsCallAndNavigate()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                WaitForJobs(app, 2);
                // The expected number is read from the office's record of job 1001, so the
                // assertion follows that data instead of a fixed number.
                Assert.Contains("intent: android.intent.action.VIEW tel:" + (string)app.Office.FindJob(1001)["telefon"], app.Run("tap call 0"));
                // Company 1's settings (downloaded at login) say the map takes the job's coordinates.
                Assert.Contains("intent: android.intent.action.VIEW geo:0,0?q=52.2250,21.0170&z=20", app.Run("tap mapButton 0"));
            }
        }

        [Fact]
        public void FullSyncBringsTheOfficesChangesAndLookups()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                WaitForJobs(app, 2);
                // The job's name and modified stamp change together under the office lock, and job
                // 1002 is deleted, so after the sync only the renamed job should remain.
                lock (app.Office.Sync)
                {
                    var job = app.Office.FindJob(1001);
                    job["nazwaFirmy"] = "Piekarnia Nowa";
                    job["modified"] = OfficeData.Now();
                    app.Office.DeleteJob(1002);
                }
                // Side-menu item 0 starts the full sync. Its end shows only as a toast, hence the
                // wait.
                app.Run("tap menuButton", "tap sideMenu 0");
                app.WaitUntil(() => Host.Toasts.Contains("Synchronizacja zakończona"), "the end of the sync");
                Assert.Equal(new[] { "Piekarnia Nowa" }, Firms(app.Run("screen")));
                // Besides the job list, the sync must fill the lookup tables and exactly one
                // settings row, and that row's gpsCords flag must be set.
                lock (DbSynchro.SyncObject)
                {
                    Assert.NotEmpty(DbSynchro.db.Table<Towary>().ToList());
                    Assert.NotEmpty(DbSynchro.db.Table<PaymentMethods>().ToList());
                    Assert.NotEmpty(DbSynchro.db.Table<LeaveOfAbsenceReasons>().ToList());
                    Assert.NotEmpty(DbSynchro.db.Table<MobileStorage>().ToList());
                    Assert.True(DbSynchro.db.Table<ustawienia>().Single().gpsCords);
                }
            }
        }

        [Fact]
        public void LogOutForgetsTheSession()
        {
            using (var app = new AppSession())
            {
                // A remembered session is written straight into preferences, so Boot goes to Start
                // without a login round trip.
                app.Prefs.Edit().PutBoolean("ZapamietajMnie", true).PutInt("serwisantid", 1).PutInt("firmaid", 1).Commit();
                app.Boot();
                app.WaitFor<Start>();
                // Side-menu item 1 logs out and returns to the login activity.
                app.Run("tap menuButton", "tap sideMenu 1");
                app.WaitFor<MainActivity>();
                // Logging out clears remember-me and resets the last-login stamp to a fixed early
                // value.
                Assert.False(app.Prefs.GetBoolean("ZapamietajMnie", true));
                Assert.Equal("1900-01-01 0:0:0", app.Prefs.GetString("ostatnieLogowanie", null));
            }
        }
    }
}
