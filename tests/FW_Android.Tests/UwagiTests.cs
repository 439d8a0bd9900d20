/*
 * Tests the job's notes screen: listing, adding, editing, deleting and sending notes to the
 * office. OpenNotes logs in, opens job 1001 from row 0 of Start and opens its notes, checking the
 * intent's job id. Job and Notes read the local tables under DbSynchro.SyncObject, and OfficeNote
 * reads a copy of the office's note by guid under the office's lock. SendJob sends the job, and
 * its notes travel with it.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Views;
using Android.Widget;
using FW_Android.Activities;
using FW_Android.Klasy;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The job's notes (Uwagi), opened from the job screen.</summary>
    public class UwagiTests
    {
        /// <summary>Logs in as jan and opens the job's row on Start (row 0 = job 1001).</summary>
        static void OpenJob(AppSession app, int row = 0)
        {
            // Waits for the row's "row N:" header before tapping it.
            app.WaitUntil(() => app.Phone.Screen().Contains("row " + row + ":"), "the job's row");
            app.Run("tap calendarView " + row);
            app.WaitFor<Zlecenie>();
        }

        /// <summary>Opens the notes of job 1001 from Splash.</summary>
        static void OpenNotes(AppSession app)
        {
            app.LogIn();
            OpenJob(app);
            app.Run("tap uwagiButton");
            app.WaitFor<Uwagi>();
            // The notes activity gets the job id as the "ZlecenieID" extra, which reads 0 when the
            // extra is missing.
            Assert.Equal(1001, Host.Invoke(() => Host.Top.Intent.GetIntExtra("ZlecenieID", 0)));
        }

        /// <summary>The add dialog: #2 its text, #3 the scan button, #4 the share box.</summary>
        static string Add(AppSession app, string text) => app.Run("tap fab", "type #2 " + text, "dialog positive");

        /// <summary>Interrupts job 1001 and sends it (status 50) from the job screen.</summary>
        static void SendJob(AppSession app)
        {
            // pracaButton is tapped twice, then the job is interrupted and sent. The wait ends
            // when the local job has status 50.
            app.Run("tap pracaButton", "tap pracaButton", "tap przerwijButton", "tap wyslijButton");
            app.WaitUntil(() => Job().status == 50, "the job sent");
        }

        static Klasy.Baza.Zlecenia Job()
        {
            // First throws when job 1001 is no longer in the database.
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<Klasy.Baza.Zlecenia>().Where(z => z.zlecenieID == 1001).First();
        }

        static Klasy.Baza.Uwagi[] Notes()
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<Klasy.Baza.Uwagi>().Where(u => u.zlecenieID == 1001).ToArray();
        }

        static JsonObject OfficeNote(AppSession app, string guid)
        {
            // DeepClone hands back a copy that can be read after the lock is released. The result
            // is null when no office note has the guid.
            lock (app.Office.Sync) return (JsonObject)app.Office.Arr("uwagi").OfType<JsonObject>().FirstOrDefault(n => (string)n["uwagiGuid"] == guid)?.DeepClone();
        }

        [Fact]
        public void ListsTheJobsNotesNewestFirst()
        {
            using (var app = new AppSession())
            {
                OpenNotes(app);
                // With no notes, the placeholder text is shown.
                Assert.Contains("brakUwagiText TextView \"Brak uwag\"", app.Run("screen"));

                // On the way the office's note of the job comes down with the full sync.
                app.Run("back", "tap dojazdButton", "back", "tap menuButton", "tap sideMenu 0");
                // Waits for both the sync's toast and the office note in the local table.
                app.WaitUntil(() => Host.Toasts.Contains("Synchronizacja zakończona") && Notes().Length == 1, "the office's note");
                OpenJob(app);
                app.Run("tap uwagiButton");
                var screen = Add(app, "Wymieniono uszczelkę");

                Assert.Contains("brakUwagiText TextView (gone)", screen);
                // Cuts the dump at the list, so the patterns below match the rows only.
                var rows = screen.Substring(screen.IndexOf("row 0:"));
                // [^"]* skips the date. The author's name follows it after a line break, and the
                // delete button is part of the technician's own row.
                Assert.Matches("row 0:\\s+uwagajedentekst TextView \"Wymieniono uszczelkę\"\\s+uwagadata TextView \"[^\"]*\\\\nJan Kowalski\"\\s+deleteUwaga ImageButton", rows);
                // Only the technician's own notes can be deleted.
                Assert.Matches("row 1:\\s+uwagajedentekst TextView \"Wjazd od podwórza, brama nr 2.\"\\s+uwagadata TextView \"[^\"]*\\\\nBiuro\"\\s+fab", rows);
                // A row recycled from the office's note shows the delete button again for my own note.
                Assert.Equal(ViewStates.Visible, Host.Invoke(() =>
                {
                    // Row 1's view is passed as convertView, so the adapter has to show the button
                    // again.
                    var list = Host.Top.FindViewById<ListView>(Resource.Id.listaDatyUwagi);
                    return list.Adapter.GetView(0, list.Rows[1], list).FindViewById(Resource.Id.deleteUwaga).Visibility;
                }));
            }
        }

        [Fact]
        public void ANoteWithAScanIsStoredAndTravelsWithTheJob()
        {
            using (var app = new AppSession())
            {
                OpenNotes(app);
                var screen = Add(app, "abc");
                // "abc" has 3 characters and is refused because a note needs more than 3. The note
                // is not stored and the dialog stays open.
                Assert.Contains("toast: Wpisz uwagę (więcej niż 3 znaki)", screen);
                Assert.Empty(Notes());

                // The scan appends "4", giving "abc4", which is long enough. The share box is
                // ticked before confirming.
                app.Run("tap #3", "scan 4", "tap #4", "dialog positive");
                app.WaitUntil(() => Notes().Length == 1, "the note stored");
                var note = Notes().Single();
                Assert.Equal("abc4", note.uwagiText);
                Assert.True(note.share);
                Assert.Equal(1, note.serwisantID);
                Assert.Equal("Jan Kowalski", note.serwisant);
                // The note stays on the phone until the job is sent.
                Assert.Null(OfficeNote(app, note.uwagiGuid));

                app.Run("back");
                SendJob(app);
                app.WaitUntil(() => OfficeNote(app, note.uwagiGuid) != null, "the note at the office");
                var sent = OfficeNote(app, note.uwagiGuid);
                Assert.Equal("abc4", (string)sent["uwagiText"]);
                Assert.Equal(1001, (int)sent["zlecenieID"]);
                Assert.True((bool)sent["share"]);
            }
        }

        /// <summary>
        /// With the office up, a note on a sent job goes to the office at once with an "Added"
        /// toast. With it down, the toast is "Error", nothing is stored and the dialog keeps the
        /// typed text.
        /// </summary>
        [Theory]
        [InlineData(true, "Added")]
        [InlineData(false, "Error")]
        public void ANoteOfASentJobGoesToTheOfficeAtOnce(bool officeUp, string toast)
        {
            using (var app = new AppSession())
            {
                OpenNotes(app);
                app.Run("back");
                SendJob(app);
                app.Run("tap uwagiButton");
                // The server is stopped after the notes screen has opened and before the note is
                // confirmed.
                if (!officeUp) app.Server.StopAsync().Wait();
                app.Run("tap fab", "type #2 Klient prosi o fakturę");
                app.Run("dialog positive");
                app.WaitUntil(() => Host.Toasts.Contains(toast) && Notes().Length == (officeUp ? 1 : 0), toast);

                var notes = Notes();
                if (officeUp)
                {
                    Assert.Equal("Klient prosi o fakturę", (string)OfficeNote(app, notes.Single().uwagiGuid)["uwagiText"]);
                    // A note already at the office opens only with a message that it cannot be
                    // edited.
                    Assert.Contains("Brak możliwości edycji", app.Run("tap listaDatyUwagi 0"));
                }
                else
                {
                    Assert.Empty(notes);
                    Assert.Contains("EditText \"Klient prosi o fakturę\"", app.Run("screen"));
                }
            }
        }

        [Fact]
        public void ANoteOfAJobNoLongerOnThePhoneGoesToTheOffice()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                OpenJob(app);
                // The job is deleted locally while its screen is open, so the new note is sent
                // straight to the office.
                lock (DbSynchro.SyncObject) DbSynchro.db.Delete(Job());
                app.Run("tap uwagiButton");
                app.WaitFor<Uwagi>();
                Add(app, "Klient prosi o fakturę");
                app.WaitUntil(() => Host.Toasts.Contains("Added") && Notes().Length == 1, "Added");
                Assert.Equal("Klient prosi o fakturę", (string)OfficeNote(app, Notes().Single().uwagiGuid)["uwagiText"]);
            }
        }

        [Fact]
        public void ATapOnANoteEditsIt()
        {
            using (var app = new AppSession())
            {
                OpenNotes(app);
                Add(app, "Wymiana filtra");
                var added = Notes().Single();
                // Editing to "abc" is refused like a new note of 3 characters, and the dialog
                // stays open for the next try.
                Assert.Contains("toast: Wpisz uwagę (więcej niż 3 znaki)", app.Run("tap listaDatyUwagi 0", "type #2 abc", "dialog positive"));

                var screen = app.Run("type #2 Wymiana filtra i uszczelki", "tap #3", "dialog positive");
                Assert.Contains("uwagajedentekst TextView \"Wymiana filtra i uszczelki\"", screen);
                var note = Notes().Single();
                // The guid is unchanged, so editing updates the existing note instead of adding
                // one.
                Assert.Equal(added.uwagiGuid, note.uwagiGuid);
                Assert.Equal("Wymiana filtra i uszczelki", note.uwagiText);
                Assert.True(note.share);
                Assert.True(note.modified > added.modified);
            }
        }

        [Fact]
        public void DeletingMyNoteFlagsItAndTheFlagTravelsWithTheJob()
        {
            using (var app = new AppSession())
            {
                OpenNotes(app);
                Add(app, "Pomyłka");
                var added = Notes().Single();
                // Deleting keeps the row with deleted set and a newer modified time. The list no
                // longer shows it.
                var screen = app.Run("tap deleteUwaga 0");

                Assert.Contains("brakUwagiText TextView \"Brak uwag\"", screen);
                var note = Notes().Single();
                Assert.True(note.deleted);
                Assert.True(note.modified > added.modified);

                app.Run("back");
                SendJob(app);
                app.WaitUntil(() => OfficeNote(app, note.uwagiGuid) != null, "the note at the office");
                // The deleted flag reaches the office together with the job.
                Assert.True((bool)OfficeNote(app, note.uwagiGuid)["deleted"]);
            }
        }
    }
}
