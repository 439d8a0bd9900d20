/*
 * Exercises the screens reached from a job row: the summary with its products, per-visit
 * statistics, editable kilometres and times, customer remarks and signature, and the handover
 * protocol; then the standalone signature screen and the web report with its photo and signature
 * uploads to blob storage. Tests log in, seed local tables through Db (which takes
 * DbSynchro.SyncObject around each access), navigate with FromJob, and then assert on screen text,
 * toasts, the phone's database, the data the office received, or blob containers. The blob checks
 * read the same storage account the app uses through Constans.storageAddress. Containers therefore
 * keep their contents between tests, so some tests delete them or count their blobs first.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using FW_Android.Activities;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The job's summary (products, visit statistics, kilometres, remarks and signature, the
    /// handover protocol), the signature screen and the web report.</summary>
    public class SummaryTests
    {
        /// <summary>Logs in and waits for the day's jobs on the main screen.</summary>
        static void LogIn(AppSession app, string login = "jan", string password = "jan123")
        {
            // Waiting for any zlecenieFirma line makes sure Start has drawn its list before a test
            // looks for a row.
            app.LogIn(login, password);
            app.WaitUntil(() => app.Phone.Screen().Contains("zlecenieFirma"), "the day's jobs");
        }

        /// <summary>The row of Start that shows the job (by its number), or -1.</summary>
        static int JobRow(string screen, int job)
        {
            // Walks the dump from top to bottom, remembering the number of the latest "row N:"
            // header. It returns that number at the first symbol line containing a quote followed
            // by ZL/<job>/; e.g. "row 3:" followed by a symbol "ZL/1001/..." gives 3. If the job
            // never appears, the result is -1.
            int row = -1;
            foreach (var line in screen.Split('\n'))
            {
                // Substring(4) drops "row " and TrimEnd removes the trailing colon, leaving only
                // the number to parse.
                if (line.Trim().StartsWith("row ")) row = int.Parse(line.Trim().Substring(4).TrimEnd(':'));
                if (line.Contains("zlecenieSymbol") && line.Contains("\"ZL/" + job + "/")) return row;
            }
            return -1;
        }

        /// <summary>Taps the job's row on Start and, on the job screen, the button of one of its screens.</summary>
        static void FromJob<T>(AppSession app, int job, string button) where T : Android.App.Activity
        {
            // The wait only proves the row exists; the index used for the tap is recomputed from a
            // fresh dump.
            app.WaitUntil(() => JobRow(app.Phone.Screen(), job) >= 0, "the job's row");
            // Job rows are tapped by index through the calendarView list.
            app.Run("tap calendarView " + JobRow(app.Phone.Screen(), job));
            // The job screen must be on top before its button is tapped, and the target activity
            // is awaited last.
            app.WaitFor<Zlecenie>();
            app.Run("tap " + button);
            app.WaitFor<T>();
        }

        /// <summary>
        /// Summary tests open Podsumowanie through the job screen's podsumowanieButton, the same
        /// path a user takes.
        /// </summary>
        static void OpenSummary(AppSession app, int job) => FromJob<Podsumowanie>(app, job, "podsumowanieButton");

        /// <summary>
        /// Both overloads use the app's own lock, so the tests' inserts and reads do not interleave
        /// with the app's background use of the shared connection.
        /// </summary>
        static void Db(Action a) { lock (DbSynchro.SyncObject) a(); }
        static T Db<T>(Func<T> f) { lock (DbSynchro.SyncObject) return f(); }

        /// <summary>A visit's events (status, hour of today) under the visit's sumaKontrolna.</summary>
        static void Visit(int job, int visit, params (int status, double hour)[] events) =>
            Db(() => DbSynchro.db.InsertAll(events.Select(e => new zdarzenie { ZlecenieID = job, sumaKontrolna = visit, status = e.status, data = DateTime.Today.AddHours(e.hour), FirmaID = 1, serwisantID = 1 })));

        /// <summary>
        /// Returns the quoted text of each view whose dump line starts with the id followed by a
        /// space, in screen order. The space keeps, e.g., editText1 from also matching editText10.
        /// </summary>
        static string[] Texts(string screen, string id) =>
            screen.Split('\n').Where(l => l.Trim().StartsWith(id + " ")).Select(l => l.Split('"')[1]).ToArray();

        /// <summary>
        /// The connection string is parsed on every call, so a test that swaps
        /// Constans.storageAddress changes where later lookups go.
        /// </summary>
        static CloudBlobContainer Container(string name) => CloudStorageAccount.Parse(Constans.storageAddress).CreateCloudBlobClient().GetContainerReference(name);

        static string[] Blobs(string container)
        {
            var c = Container(container);
            // A missing container counts as no blobs instead of an error, so counts taken before a
            // container is created start at zero.
            if (!c.ExistsAsync().Result) return new string[0];
            // Lists flat, including names under virtual folders, and keeps only block blobs. Only
            // the first result segment is read, since no continuation token is followed.
            return c.ListBlobsSegmentedAsync(null, true, BlobListingDetails.None, null, null, null, null).Result.Results.OfType<CloudBlockBlob>().Select(b => b.Name).ToArray();
        }

        /// <summary>
        /// Each row gives whether technician 1 has a storage, whether products are recorded, the
        /// expected row texts, and the toast expected when there is nothing to show. With a storage
        /// the rows come from storage products and show a price line; without one they show the
        /// goods with their codes and quantities.
        /// </summary>
        [Theory]
        [InlineData(false, true, new[] { "Termostat Danfoss 077B\n077B", "Czynnik chłodniczy R404A 1 kg\nR404A" }, null)]
        [InlineData(true, true, new[] { "Filtr odwadniacz DML 083\nCena: 0" }, null)]
        [InlineData(true, false, new string[0], "Brak towarów")]
        public void ProductsUsedOnTheJob(bool storage, bool products, string[] rows, string toast)
        {
            using (var app = new AppSession())
            {
                // Removing technician 1's storages at the office before login means the phone has
                // none after the sync, and the products screen then uses the tv_zamownienie views.
                if (!storage)
                    lock (app.Office.Sync) foreach (var s in app.Office.Where("storages", "serwisantID", 1)) app.Office.Arr("storages").Remove(s);
                LogIn(app);
                // The full sync fills the product and storage lookups that the rows are built
                // from.
                app.Run("tap menuButton", "tap sideMenu 0");
                app.WaitUntil(() => Host.Toasts.Contains("Synchronizacja zakończona"), "the end of the sync");
                // Storage products go into MobileProductsJobs and the others into ZlecenieTowary,
                // both for job 1001. In the row with neither, nothing is inserted.
                if (products && storage)
                    Db(() => DbSynchro.db.Insert(new MobileProductsJobs { zlecenieID = 1001, productID = 102, storageID = 11, ilosc = 3, firmaID = 1, serwisantID = 1 }));
                else if (products)
                    Db(() => DbSynchro.db.InsertAll(new[] { new ZlecenieTowary { ZlecenieId = 1001, TowarID = 101, ile = "1" }, new ZlecenieTowary { ZlecenieId = 1001, TowarID = 103, ile = "2" } }));
                OpenSummary(app, 1001);
                var screen = app.Run("tap TowaryButton");
                // The dump escapes line breaks as \n, so they are turned back before being
                // compared with the two-line expected rows.
                Assert.Equal(rows, Texts(screen, storage ? "productTxt" : "tv_zamownienie_nazwa").Select(t => t.Replace("\\n", "\n")).ToArray());
                if (storage && products) Assert.Equal(new[] { "3" }, Texts(screen, "productAmount"));
                // The quantities come back as 2 then 1, the reverse of the order they were
                // inserted in.
                if (!storage) Assert.Equal(new[] { "2", "1" }, Texts(screen, "tv_Towr_ile"));
                Assert.Equal(toast != null, Host.Toasts.Contains("Brak towarów"));
            }
        }

        [Fact]
        public void StatisticsShowEachVisitAndTheTotal()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                // In visit 0, status 4 at 8:30 and status 5 at 10:45 make 2h 15min of work, and
                // the travel events add up to 45 min. In visit 1, status 4 at 13:00 and 5 at 14:00
                // make one hour of work and no travel.
                Visit(1001, 0, (2, 8), (3, 8.5), (4, 8.5), (5, 10.75), (6, 11), (7, 11.25));
                Visit(1001, 1, (4, 13), (5, 14));
                OpenSummary(app, 1001);
                var screen = app.Run("tap StatystykiButton");
                string today = DateTime.Today.ToString("dd.MM.yyyy");
                // One row per visit, both dated today, then the RAZEM total row. The total's
                // travel cell also carries the kilometres label.
                Assert.Equal(new[] { today, today, "RAZEM" }, Texts(screen, "dataStatWin"));
                Assert.Equal(new[] { "02h 15min", "01h 00min", "03h 15min" }, Texts(screen, "praceText"));
                Assert.Equal(new[] { "00h 45min", "00h 00min", "00h 45min kilometry:" }, Texts(screen, "dojazdyText"));
                // The handover protocol button stays gone for this job, unlike the job in the
                // handover test.
                Assert.Contains("protokolButton Button (gone)", screen);
            }
        }

        [Fact]
        public void KilometresAndVisitTimesAreEdited()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                Visit(1001, 0, (4, 8.5), (5, 10.75));
                OpenSummary(app, 1001);
                // List item 1 is the kilometres row. Its field #0 takes 12,5 with a decimal comma,
                // which is stored as 12.5 in Zlecenia.kilometry and shown as typed.
                app.Run("tap StatystykiButton", "tap listaStaty 1", "type #0 12,5", "dialog positive");
                Assert.Equal(new[] { "12,5" }, Texts(app.Run("screen"), "razemStat"));
                Assert.Equal(12.5m, Db(() => DbSynchro.db.Table<Zlecenia>().First(z => z.zlecenieID == 1001).kilometry));
                // A decimal point is taken too; a cleared field changes nothing.
                app.Run("tap listaStaty 1", "type #0 7.5", "dialog positive", "tap listaStaty 1", "type #0 ", "dialog positive");
                // The cleared field left the earlier 7.5 in place, both on screen and in the
                // database.
                Assert.Equal(new[] { "7.5" }, Texts(app.Run("screen"), "razemStat"));
                Assert.Equal(7.5m, Db(() => DbSynchro.db.Table<Zlecenia>().First(z => z.zlecenieID == 1001).kilometry));

                // The visit's work from 11:00 to 10:45 is refused and the dialog stays; to 12:00 it is saved.
                app.Run("tap listaStaty 0", "tap #6", "time 11:00", "dialog positive");
                Assert.Contains("Data do nie może być mniejsza od dataty od", Host.Toasts);
                // The refused save left the end of work at 10:45 in the database.
                Assert.Equal(DateTime.Today.AddHours(10.75), Db(() => DbSynchro.db.Table<zdarzenie>().First(z => z.status == 5).data));
                // With the start already moved to 11:00 in the open dialog, #12 sets the end to
                // 12:00. The save then goes through, the dialog closes, and the work becomes one
                // hour.
                var screen = app.Run("tap #12", "time 12:00", "dialog positive");
                Assert.DoesNotContain("-- dialog", screen);
                // Sorting by status, 4 then 5, puts the start of the pair before its end.
                Assert.Equal(new[] { DateTime.Today.AddHours(11), DateTime.Today.AddHours(12) },
                    Db(() => DbSynchro.db.Table<zdarzenie>().OrderBy(z => z.status).Select(z => z.data).ToList()));
                Assert.Equal("01h 00min", Texts(screen, "praceText")[0]);
            }
        }

        [Fact]
        public void TheTravelOfAVisitWithoutWorkIsEdited()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                // The visit has only travel events, 2 at 8:00 and 3 at 8:30.
                Visit(1001, 0, (2, 8), (3, 8.5));
                OpenSummary(app, 1001);
                // Choosing entry 1 of view #2 and then setting #14 to 09:00 moves the status-3
                // event. The travel becomes 8:00 to 9:00, one hour, and the dialog closes.
                var screen = app.Run("tap StatystykiButton", "tap listaStaty 0", "item #2 1", "tap #14", "time 09:00", "dialog positive");
                Assert.DoesNotContain("-- dialog", screen);
                Assert.Equal(new[] { DateTime.Today.AddHours(8), DateTime.Today.AddHours(9) },
                    Db(() => DbSynchro.db.Table<zdarzenie>().OrderBy(z => z.status).Select(z => z.data).ToList()));
                Assert.Equal("01h 00min", Texts(screen, "dojazdyText")[0]);
            }
        }

        [Fact]
        public void CustomerRemarksAndSignatureFromTheSummary()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                OpenSummary(app, 1001);
                // In the summary's signature dialog, field #1 takes the remarks and a drawn
                // signature is added. Confirming returns to the job screen.
                app.Run("tap DodajPodpis", "type #1 Bez zastrzeżeń", "sign", "dialog positive");
                app.WaitFor<Zlecenie>();
                Assert.Contains("Podpis zapisany", Host.Toasts);
                AssertSignatureStored(1001, "Bez zastrzeżeń");
            }
        }

        /// <summary>
        /// Exactly one photo row must exist for the job. It must sit directly in the app's files
        /// folder under a podpis_ name, begin with the JPEG marker FF D8, belong to technician 1
        /// and not yet be synchronized. The remarks must be in the job's uwagkiKlienta.
        /// </summary>
        static void AssertSignatureStored(int job, string remarks)
        {
            var photo = Db(() => DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Single(z => z.zlecenieID == job));
            Assert.Equal(Path.Combine(Host.Folder("files"), Path.GetFileName(photo.sciezka)), photo.sciezka);
            Assert.StartsWith("podpis_", Path.GetFileName(photo.sciezka));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(photo.sciezka).Take(2).ToArray());
            Assert.Equal(1, photo.serwisantID);
            Assert.False(photo.synchronized);
            Assert.Equal(remarks, Db(() => DbSynchro.db.Table<Zlecenia>().First(z => z.zlecenieID == job).uwagkiKlienta));
        }

        [Fact]
        public void CustomerSignsOnTheSignatureScreen()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                FromJob<Podpis>(app, 1001, "podpisButton");
                // With nothing drawn, the save item only asks for a signature with a toast and
                // stores no photo.
                var screen = app.Run("menu CzyscPodpisKlienta");
                Assert.Contains("toast: Złóż podpis", screen);
                Assert.Empty(Db(() => DbSynchro.db.Table<Klasy.Baza.Zdjecia>().ToList()));
                // After a signature is drawn and the remarks typed, the same menu item saves and
                // returns to the job screen.
                app.Run("sign", "type uwagiKlienta Klient zadowolony", "menu CzyscPodpisKlienta");
                app.WaitFor<Zlecenie>();
                Assert.Contains("Podpis dodany", Host.Toasts);
                AssertSignatureStored(1001, "Klient zadowolony");
            }
        }

        [Fact]
        public void TechniciansOwnSignatureGoesToTheirContainer()
        {
            // The container is deleted first, so the test shows that the upload creates it and
            // that exactly one blob arrives.
            Container("serwisant1").DeleteIfExistsAsync().Wait();
            using (var app = new AppSession())
            {
                LogIn(app);
                // The signature entry's side-menu position is found by its text instead of a fixed
                // index.
                var menu = app.Run("tap menuButton").Split('\n').Where(l => l.Contains("sideMenuText")).ToList();
                app.Run("tap sideMenu " + menu.FindIndex(l => l.Contains("Mój podpis")));
                app.WaitFor<Podpis>();
                app.Run("sign", "menu CzyscPodpisKlienta");
                app.WaitFor<Start>();
                app.WaitUntil(() => Blobs("serwisant1").Length == 1, "the signature in container serwisant1");
                // The signature makes the container with the public access to its files it asks for.
                Assert.Equal(BlobContainerPublicAccessType.Blob, Container("serwisant1").GetPermissionsAsync().Result.PublicAccess);
                // The technician's own signature goes to blob storage and leaves no photo row in
                // the local table.
                Assert.Empty(Db(() => DbSynchro.db.Table<Klasy.Baza.Zdjecia>().ToList()));
            }
        }

        [Fact]
        public void TechniciansSignatureThatTheStorageRefusesIsReported()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                var menu = app.Run("tap menuButton").Split('\n').Where(l => l.Contains("sideMenuText")).ToList();
                app.Run("tap sideMenu " + menu.FindIndex(l => l.Contains("Mój podpis")));
                app.WaitFor<Podpis>();
                // The address is kept and restored in finally, because both Container and the app
                // read this same static field.
                string storage = Constans.storageAddress;
                // The storage emulator's account with another key: the upload is refused.
                Constans.storageAddress = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=" + Convert.ToBase64String(new byte[64]) + ";BlobEndpoint=http://127.0.0.1:10000/devstoreaccount1";
                try
                {
                    app.Run("sign", "menu CzyscPodpisKlienta");
                    app.WaitFor<Start>();
                    // The refused upload is reported with an Error toast after the app has
                    // returned to Start.
                    app.WaitUntil(() => Host.Toasts.Contains("Error"), "the upload's failure");
                }
                finally { Constans.storageAddress = storage; }
            }
        }

        [Fact]
        public void HandoverProtocolOfCompany1746IsKeptAndSent()
        {
            using (var app = new AppSession())
            {
                // The job of this second test login is the one whose summary offers the protocol.
                LogIn(app, "ewa", "ewa123");
                OpenSummary(app, 1007);
                // The protocol is filled in (two text fields and two checkboxes) and left with
                // back. Reopening it from the summary must show the same values.
                app.Run("tap protokolButton", "type editText1 Osobiście", "type editText2 Kuchnia", "tap towary", "tap dopuszcza", "back");
                app.WaitFor<Zlecenie>();
                app.Run("tap podsumowanieButton");
                app.WaitFor<Podsumowanie>();
                var screen = app.Run("tap protokolButton");
                Assert.Equal(new[] { "Osobiście", "Kuchnia" }, Texts(screen, "editText1").Concat(Texts(screen, "editText2")));
                Assert.Contains("towary CheckBox \"Części płatne\" [x]", screen);
                Assert.Contains("pozostale CheckBox \"Pozostałe płatne\" [ ]", screen);
                // Exactly one Ralvolix row holds the protocol, tied to job 1007.
                var row = Db(() => DbSynchro.db.Table<Ralvolix>().Single());
                Assert.Equal(1007, row.zlecenieID);

                // Sending the job's changes from the job screen sends the protocol too.
                app.Run("back", "tap pracaButton", "tap pracaButton", "tap przerwijButton", "tap wyslijButton");
                // Waits under the office lock until exactly one protocol has arrived. Its guid
                // must match the local row, and the place and consent must match what was entered.
                app.WaitUntil(() => { lock (app.Office.Sync) return app.Office.Arr("ralvolix").Count == 1; }, "the protocol at the office");
                var sent = app.Office.Arr("ralvolix").Single();
                Assert.Equal(row.guid.ToString(), (string)sent["guid"]);
                Assert.Equal("Kuchnia", (string)sent["miejsce"]);
                Assert.True((bool)sent["dopuszcza"]);
            }
        }

        /// <summary>
        /// The report's WebView is fetched on the host's UI thread.
        /// </summary>
        static Android.Webkit.WebView Page() => Host.Invoke(() => (Android.Webkit.WebView)Host.Top.FindViewById(Resource.Id.rg_webView));

        [Fact]
        public void WebReportUploadsPhotosSavesAndSigns()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                // A four-byte file with JPEG start and end markers under a unique foto_ name is
                // recorded as an unsynchronized photo of job 1001.
                string photo = Path.Combine(Host.Folder("files"), "foto_" + Guid.NewGuid().ToString("N") + ".jpg");
                File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                Db(() => DbSynchro.db.Insert(new Klasy.Baza.Zdjecia { zlecenieID = 1001, sciezka = photo, serwisantID = 1 }));
                // Signature blobs already in the container are counted first, because the
                // container outlives the test. Exactly one more is expected at the end.
                int signatures = Blobs("firma1zlecenie1001").Count(b => b.StartsWith("podpis_"));

                FromJob<ReportGen>(app, 1001, "raportButton");
                // Opening the report with an unsynchronized photo asks first. Accepting uploads
                // the photo, marks the row synchronized, and the blob appears under the file's
                // name.
                Assert.Contains("Masz nie zsychronizowane zdjęcia!", app.Run("screen"));
                app.Run("dialog positive");
                app.WaitUntil(() => Db(() => DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Single().synchronized), "the photo's upload");
                Assert.Contains(Path.GetFileName(photo), Blobs("firma1zlecenie1001"));
                // The page text is read only after loading reaches 100.
                app.WaitUntil(() => Page().Progress == 100, "the report page");
                Assert.Contains("Raport serwisowy ZL/1001/2026 Firma: Piekarnia Złoty Kłos", Page().PageText);

                // button4 runs the page's SaveReport() script.
                Assert.Contains(" ran \"SaveReport()\"", app.Run("tap button4"));
                // The signature is drawn in the report's own dialog, and the upload's success is
                // known only from the toast.
                app.Run("tap signature_btn", "sign", "dialog positive");
                app.WaitUntil(() => Host.Toasts.Contains("Podpis wysłany"), "the signature's upload");
                Assert.Equal(signatures + 1, Blobs("firma1zlecenie1001").Count(b => b.StartsWith("podpis_")));
            }
        }

        [Fact]
        public void ReportSignatureNeedsAConnection()
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                // The blob count is taken while still online. The offline command then cuts the
                // connection, so the page fails to load and the signature is refused with a toast,
                // leaving the count unchanged.
                int before = Blobs("firma1zlecenie1002").Length;
                app.Run("offline");
                FromJob<ReportGen>(app, 1002, "raportButton");
                app.Run("tap signature_btn", "sign", "dialog positive");
                app.WaitUntil(() => Host.Toasts.Contains("To slow internet connection"), "the refusal");
                Assert.Equal("net::ERR_INTERNET_DISCONNECTED", Page().LoadError);
                Assert.Equal(before, Blobs("firma1zlecenie1002").Length);
            }
        }

        [Fact]
        public void ReportOfAJobWithoutAContainer()
        {
            // Deleting the job's container means the signature upload has to create it.
            Container("firma1zlecenie1002").DeleteIfExistsAsync().Wait();
            using (var app = new AppSession())
            {
                LogIn(app);
                string gone = Path.Combine(Host.Folder("files"), "foto_" + Guid.NewGuid().ToString("N") + ".jpg");
                // The photo row points to a file that was never written.
                Db(() => DbSynchro.db.Insert(new Klasy.Baza.Zdjecia { zlecenieID = 1002, sciezka = gone, serwisantID = 1 }));
                FromJob<ReportGen>(app, 1002, "raportButton");
                // The signature makes the container, public as for the photos the report page reads.
                app.Run("dialog negative", "tap signature_btn", "sign", "dialog positive");
                app.WaitUntil(() => Host.Toasts.Contains("Podpis wysłany"), "the signature's upload");
                Assert.Equal(BlobContainerPublicAccessType.Blob, Container("firma1zlecenie1002").GetPermissionsAsync().Result.PublicAccess);

                // A photo whose file is gone stops the sync with a message; it is offered again.
                app.Run("back");
                app.WaitFor<Zlecenie>();
                // Reopening the report brings the photo prompt back, and accepting it now tries
                // the missing file.
                app.Run("tap raportButton");
                app.WaitFor<ReportGen>();
                app.Run("dialog positive");
                // The toast list is read under its own lock, and the failure's toast names the
                // missing file.
                app.WaitUntil(() => { lock (Host.Toasts) return Host.Toasts.Any(t => t.Contains(Path.GetFileName(gone))); }, "the failure");
                // No dialog remains and the photo row stays unsynchronized.
                Assert.DoesNotContain("-- dialog", app.Run("screen"));
                Assert.False(Db(() => DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Single().synchronized));
            }
        }

        /// <summary>
        /// A summary or signature screen started with a bare intent, without a job, closes back to
        /// Start. Only the signature screen also shows an Error toast, and neither stores a photo.
        /// </summary>
        [Theory]
        [InlineData(typeof(Podsumowanie), null)]
        [InlineData(typeof(Podpis), "Error")]
        public void AScreenOfAJobClosesWithoutItsJob(Type screen, string toast)
        {
            using (var app = new AppSession())
            {
                LogIn(app);
                // The activity is started from the current top activity, on the host's UI thread.
                Host.Invoke(() => Host.Top.StartActivity(new Intent(Host.Top, screen)));
                app.WaitFor<Start>();
                Assert.Equal(toast != null, Host.Toasts.Contains("Error"));
                Assert.Empty(Db(() => DbSynchro.db.Table<Klasy.Baza.Zdjecia>().ToList()));
            }
        }
    }
}
