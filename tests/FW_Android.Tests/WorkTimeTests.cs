/*
 * Drives the work time screen and checks the WorkTime and LeaveOfAbsence tables and the office
 * arrays they are sent to. Open finds the "Czas pracy" entry in the side menu by its position
 * among the sideMenuText lines. Press taps a clock button and waits for the screen to return to
 * Start. Without GPS a press stores its row at once; with GPS the WorkSheetService waits for a
 * fix, and nothing is stored while it runs. Rows and Office read the local table and the office
 * array under their locks.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using FW_Android.Activities;
using FW_Android.Activities.Services;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>Work time: clock in and out, breaks (with and without GPS) and leave requests.</summary>
    public class WorkTimeTests
    {
        /// <summary>
        /// The order of this array fixes the order of Shown's result, which is also the order of
        /// statuses 0 to 3 in the tests.
        /// </summary>
        static readonly string[] Buttons = { "startWork", "startBreak", "endBreak", "endWork" };

        /// <summary>Opens the work time screen from the side menu of Start; its screen.</summary>
        static string Open(AppSession app)
        {
            // Keeps only the menu's text lines, so the index found below is the entry's row
            // number.
            var rows = app.Run("tap menuButton").Split('\n').Where(l => l.Contains("sideMenuText")).ToList();
            // FindIndex gives -1 when the entry is missing.
            return app.Run("tap sideMenu " + rows.FindIndex(l => l.Contains("\"Czas pracy\"")));
        }

        /// <summary>The clock buttons the screen shows.</summary>
        static string[] Shown(string screen) =>
            Buttons.Where(b => screen.Split('\n').Any(l => l.Trim().StartsWith(b + " Button") && !l.Contains("(gone)"))).ToArray();

        static WorkTime[] Rows()
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<WorkTime>().ToList().ToArray();
        }

        static JsonObject[] Office(AppSession app, string array)
        {
            lock (app.Office.Sync) return app.Office.Arr(array).OfType<JsonObject>().ToArray();
        }

        static void Press(AppSession app, string button)
        {
            app.WaitFor<WorkTimeView>();
            app.Run("tap " + button);
            // A press closes the work time screen and goes back to Start.
            app.WaitFor<Start>();
        }

        [Fact]
        public void ClockInBreakAndClockOutWithoutGps()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                // With GPS off, each press stores its row without a position.
                app.Run("gps off");
                Assert.Equal(new[] { "startWork" }, Shown(Open(app)));
                Press(app, "startWork");
                // Without GPS, the press posts a notification asking to turn GPS on.
                Assert.Contains("notification 0: Włącz GPS", app.Run("screen"));
                Assert.Equal(new[] { "startBreak", "endWork" }, Shown(Open(app)));
                Press(app, "startBreak");
                Assert.Equal(new[] { "endBreak" }, Shown(Open(app)));
                Press(app, "endBreak");
                Assert.Equal(new[] { "startBreak", "endWork" }, Shown(Open(app)));
                Press(app, "endWork");
                Assert.Equal(new[] { "startWork" }, Shown(Open(app)));

                var rows = Rows();
                // One row per press, with statuses 0 to 3 in the order pressed.
                Assert.Equal(new[] { 0, 1, 2, 3 }, rows.Select(r => r.status));
                // All four rows of one working day share one checksum.
                Assert.Single(rows.Select(r => r.CheckSum).Distinct());
                // latid stays empty without a fix.
                Assert.All(rows, r => Assert.Equal(("", 1, 1), (r.latid, r.userID, r.firmaID)));
                app.WaitUntil(() => Office(app, "workTime").Length == 4, "four work time rows on the server");
                var sent = Office(app, "workTime");
                Assert.Equal(new[] { 0, 1, 2, 3 }, sent.Select(r => (int)r["status"]));
                Assert.All(sent, r => Assert.Equal(rows[0].CheckSum, (string)r["CheckSum"]));
                // The office gets startDate as a "yyyy-MM-dd HH:mm:ss" string.
                Assert.Equal(rows[0].startDate.ToString("yyyy-MM-dd HH:mm:ss"), (string)sent[0]["startDate"]);

                // The next day starts with a new checksum.
                Press(app, "startWork");
                // The next start of work begins a new day, with a new checksum.
                Assert.NotEqual(rows[0].CheckSum, Rows().Last().CheckSum);
            }
        }

        [Fact]
        public void WithGpsTheServiceStoresTheEventWithThePosition()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Open(app);
                Press(app, "startWork");
                app.WaitUntil(() => ObjectTypeHelper.IsServiceRunning(Host.Top, typeof(WorkSheetService)), "the work sheet service");
                // Until the service gets a fix, no row is stored.
                Assert.Empty(Rows());

                // While it waits for a fix the screen does not open.
                Assert.Contains("toast: Poprzednia operacja jeszcze się nie zakończyła", Open(app));
                app.WaitFor<Start>();

                app.Run("gps 52.23 21.01");
                app.WaitUntil(() => !ObjectTypeHelper.IsServiceRunning(Host.Top, typeof(WorkSheetService)), "the service to stop");
                var start = Rows().Single();
                // The coordinates are stored as text formatted with the phone's culture, with
                // "gps" as the source.
                Assert.Equal((0, 52.23.ToString(Host.Phone), 21.01.ToString(Host.Phone), "gps"), (start.status, start.latid, start.longt, start.GPSdesc));
                app.WaitUntil(() => Office(app, "workTime").Length == 1, "the row on the server");

                // The end of the day gets the checksum of its start.
                Assert.Equal(new[] { "startBreak", "endWork" }, Shown(Open(app)));
                Press(app, "endWork");
                app.Run("gps 52.24 21.02");
                app.WaitUntil(() => Rows().Length == 2, "the end of the day");
                // The end-of-work row, status 3, takes its checksum from the day's start row.
                Assert.Equal((3, start.CheckSum), (Rows()[1].status, Rows()[1].CheckSum));
            }
        }

        [Fact]
        public void LocationTurnedOffWhileWaitingRecordsNothing()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Open(app);
                Press(app, "startWork");
                app.WaitUntil(() => ObjectTypeHelper.IsServiceRunning(Host.Top, typeof(WorkSheetService)), "the work sheet service");
                // Losing the location while the service is waiting stops it. No row is stored, so
                // the screen still offers only startWork.
                app.Run("gps off");
                app.WaitUntil(() => !ObjectTypeHelper.IsServiceRunning(Host.Top, typeof(WorkSheetService)), "the service to stop");
                Assert.Empty(Rows());
                Assert.Equal(new[] { "startWork" }, Shown(Open(app)));
            }
        }

        [Fact]
        public void RowsKeptOfflineAreSentOnceWithTheNextPress()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                // The first press is made offline, so its row is kept on the phone.
                app.Run("gps off", "offline");
                Open(app);
                Press(app, "startWork");
                app.Run("online");
                Open(app);
                Press(app, "startBreak");
                // The next online press sends both rows.
                app.WaitUntil(() => Office(app, "workTime").Length == 2, "both rows on the server");
                Open(app);
                Press(app, "endBreak");
                // The third press adds exactly one row, so the first row is not sent a second
                // time.
                app.WaitUntil(() => Office(app, "workTime").Length == 3, "three rows on the server");
                Assert.Equal(new[] { 0, 1, 2 }, Office(app, "workTime").Select(r => (int)r["status"]));
            }
        }

        [Fact]
        public void LeaveRequestWithCorrectedDatesIsSentWithTheWorkTime()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                // The leave reasons come with the login's download.
                app.WaitUntil(() => { lock (DbSynchro.SyncObject) return DbSynchro.db.Table<LeaveOfAbsenceReasons>().Count() > 0; }, "the leave reasons");
                Open(app);
                app.Run("tap wolneBTN", "tap #2");
                // "From" after "to": "to" becomes the day after "from", also when "to" is picked earlier.
                Assert.Contains("#4 EditText \"11.05.2030\"", app.Run("date 2030-05-10"));
                // Picking a "to" of 8 May, before "from", brings a message and sets "to" back to
                // 11.05.2030.
                Assert.Contains("Zmieniono datę do!", app.Run("tap #4", "date 2030-05-08"));
                Assert.Contains("#4 EditText \"11.05.2030\"", app.LastScreen);
                // Spinner item 1 of #6 is the reason stored as id 2.
                Assert.Contains("toast: Dodano dni wolne", app.Run("item #6 1", "dialog positive"));
                LeaveOfAbsence loa;
                lock (DbSynchro.SyncObject) loa = DbSynchro.db.Table<LeaveOfAbsence>().Single();
                Assert.Equal((new DateTime(2030, 5, 10), new DateTime(2030, 5, 11), 2, 1), (loa.dateF, loa.dateT, loa.loarID, loa.userID));

                app.Run("gps off");
                Press(app, "startWork");
                // The leave request is sent with the next work time press.
                app.WaitUntil(() => Office(app, "leaveOfAbsence").Length == 1, "the leave request on the server");
                var sent = Office(app, "leaveOfAbsence").Single();
                // The office gets the dates as "yyyy-MM-dd" strings.
                Assert.Equal(("2030-05-10", "2030-05-11", 2, 1), ((string)sent["dateF"], (string)sent["dateT"], (int)sent["reeasonID"], (int)sent["userID"]));
            }
        }

        [Fact]
        public void LeaveIsNotAddedWhereTheCompanyHasNoReasons()
        {
            using (var app = new AppSession())
            {
                app.LogIn("ewa", "ewa123"); // company 1746 has no leave reasons
                Open(app);
                // Without reasons, confirming brings a toast and no error, and nothing is stored.
                Assert.Contains("toast: Brak powodów wolnego", app.Run("tap wolneBTN", "dialog positive"));
                Assert.DoesNotContain("error:", app.LastScreen);
                lock (DbSynchro.SyncObject) Assert.Empty(DbSynchro.db.Table<LeaveOfAbsence>().ToList());
            }
        }
    }
}
