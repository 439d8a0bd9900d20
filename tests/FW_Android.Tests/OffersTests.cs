/*
 * Drives the app through AppSession with text commands such as "tap", "type", "dialog" and "back",
 * then checks the phone's screen text, its toasts, its local tables in DbSynchro.db and the
 * office's JSON arrays. The helpers find side-menu rows by reading the screen, then read local
 * jobs under DbSynchro.SyncObject and office jobs under app.Office.Sync. FreshOffer moves the
 * seeded offer and its documents onto a new guid with its own blob container. The tests cover
 * accepting, refusing and answering a withdrawn offer, and listing, attaching and opening
 * documents. They also cover taking a job from the buffer, adding a job with a customer's device,
 * and the company settings that shape the new-job screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FW_Android.Activities;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using Microsoft.WindowsAzure.Storage.Blob;
using OfficeStandIn;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>Job offers, the job buffer, a new job with a customer's device, and a job's documents.</summary>
    public class OffersTests
    {
        /// <summary>
        /// The guid of the seeded offer; its documents point to it through zlecenieGuid, and
        /// FreshOffer moves both the offer and those documents off it.
        /// </summary>
        const string Offer = "000000ff-0000-4000-8000-000000000001";

        /// <summary>Opens the side menu entry with that label (found on the screen, not by a fixed row).</summary>
        static void Menu(AppSession app, string label)
        {
            // row keeps the last "row N:" header seen, so when the label's line turns up it holds
            // that line's row; for example a "row 3:" header followed by a sideMenuText line with
            // the label leads to "tap sideMenu 3".
            int row = -1;
            foreach (var line in app.Run("tap menuButton").Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*row (\d+):");
                if (m.Success) row = int.Parse(m.Groups[1].Value);
                // The label is matched inside quotes, so the whole label text must match; breaking
                // here stops later headers from overwriting row.
                if (line.Contains("sideMenuText") && line.Contains("\"" + label + "\"")) break;
            }
            app.Run("tap sideMenu " + row);
        }

        static void Sync(AppSession app)
        {
            Menu(app, "Synchronizacja");
            // WaitUntil polls the condition, and the text names what is being awaited.
            app.WaitUntil(() => Host.Toasts.Contains("Synchronizacja zakończona"), "the end of the sync");
        }

        /// <summary>
        /// Takes a lock on the toast list itself while searching it.
        /// </summary>
        static bool Toast(string text) { lock (Host.Toasts) return Host.Toasts.Contains(text); }

        static Zlecenia LocalJob(Func<Zlecenia, bool> which)
        {
            // The rows are loaded with ToList first so the Func predicate runs in memory; the lock
            // keeps this read from overlapping the app's own use of the database.
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<Zlecenia>().ToList().FirstOrDefault(which);
        }

        static JsonObject OfficeJob(AppSession app, string nazwa)
        {
            // Gives null when the office has no job with that company name, which the tests use to
            // show that no job was created.
            lock (app.Office.Sync) return app.Office.Jobs.OfType<JsonObject>().FirstOrDefault(j => (string)j["nazwaFirmy"] == nazwa);
        }

        /// <summary>Gives the offer (and its documents) a new guid, so its blob container is new in this run.</summary>
        static async Task<string> FreshOffer(AppSession app)
        {
            string guid = Guid.NewGuid().ToString();
            lock (app.Office.Sync)
            {
                // Single requires exactly one offer for serwisantID 1; renaming its Id and the
                // documents' zlecenieGuid together keeps the documents attached to the offer.
                app.Office.Where("jobOffers", "serwisantID", 1).Single()["Id"] = guid;
                foreach (var doc in app.Office.Arr("documents").OfType<JsonObject>().Where(d => (string)d["zlecenieGuid"] == Offer))
                    doc["zlecenieGuid"] = guid;
            }
            // The container is created after the lock is released; its name is the new guid, so
            // blobs from earlier runs do not show up.
            await new BlobStorage().GetContainer(guid).CreateIfNotExistsAsync();
            return guid;
        }

        /// <summary>Logs in as jan and opens the documents of the offer for Kawiarnia Mocca.</summary>
        static void OpenOfferDocuments(AppSession app)
        {
            app.LogIn();
            Menu(app, "Oferty zleceń");
            app.WaitUntil(() => app.Phone.Screen().Contains("Kawiarnia Mocca"), "the offer");
            // Tapping the pin image in the first offer row opens the offer's document screen
            // instead of the answer dialog.
            app.Run("tap imgViewPinClient 0");
            app.WaitFor<DokumentZlecenie>();
        }

        [Fact]
        public void AcceptingAnOfferBringsTheJob()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Menu(app, "Oferty zleceń");
                // The menu entry opens AcceptJobsView, and the offers are filled in after it
                // appears, so the test waits for the name separately.
                app.WaitFor<AcceptJobsView>();
                app.WaitUntil(() => app.Phone.Screen().Contains("Kawiarnia Mocca"), "the offer");
                // The address may already be in the last captured screen or only in a new capture,
                // so both are searched.
                Assert.Contains("ul. Hoża 7 Warszawa mazowieckie", app.LastScreen + app.Phone.Screen());
                // Tapping the offer row returns the screen with the answer dialog, whose button
                // reads "Przyjmij"; "dialog positive" presses it.
                Assert.Contains("\"Przyjmij\"", app.Run("tap listaOfert 0"));
                app.Run("dialog positive");
                // The accepted job reaches the phone's local table under the same guid the offer
                // had.
                app.WaitUntil(() => LocalJob(z => z.guid == Offer) != null, "the accepted job in the phone");
                Assert.True(Toast("Zlecenie przyjęte"));
                // Accepting removes the offer from the office's jobOffers and makes an office job
                // assigned to serwisantID 1.
                Assert.DoesNotContain(app.Office.Arr("jobOffers").OfType<JsonObject>(), o => (string)o["Id"] == Offer);
                Assert.Equal(1, (int)OfficeJob(app, "Kawiarnia Mocca")["serwisantID"]);
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Brak ofert\""), "the empty list");
                app.Run("back");
                app.WaitFor<Start>();
                // The "date" command switches the start screen to tomorrow's day, where the
                // accepted job is listed.
                Assert.Contains("Kawiarnia Mocca", app.Run("date " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")));
            }
        }

        [Fact]
        public void RefusingAnOfferSendsTheChosenReason()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Menu(app, "Oferty zleceń");
                app.WaitUntil(() => app.Phone.Screen().Contains("Kawiarnia Mocca"), "the offer");
                // The negative button opens a list of refusal reasons, which LastScreen captures.
                app.Run("tap listaOfert 0", "dialog negative");
                Assert.Contains("item 1 \"Za daleko\"", app.LastScreen);
                // Choosing list item 1 reaches the office as refusalID 2, and this test pins that
                // mapping.
                app.Run("dialog 1");
                app.WaitUntil(() => Toast("Zlecenie odrzucone"), "the refusal");
                var refusal = app.Office.Arr("refusals").OfType<JsonObject>().Single();
                Assert.Equal(2, (int)refusal["refusalID"]);
                Assert.Equal(Offer, (string)refusal["JobID"]);
                // A refusal makes no office job for the offer's company.
                Assert.Null(OfficeJob(app, "Kawiarnia Mocca"));
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Brak ofert\""), "the empty list");
            }
        }

        [Fact]
        public void AnAnswerToAWithdrawnOfferFailsAndTheListIsRefreshed()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Menu(app, "Oferty zleceń");
                app.WaitUntil(() => app.Phone.Screen().Contains("Kawiarnia Mocca"), "the offer");
                // The offers are removed at the office after the phone has listed them, so the
                // answer refers to an offer that no longer exists.
                lock (app.Office.Sync) app.Office.Arr("jobOffers").Clear();
                app.Run("tap listaOfert 0", "dialog positive");
                app.WaitUntil(() => Toast("Nie udało się wysłać odpowiedzi"), "the failure");
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Brak ofert\""), "the refreshed list");
                Assert.Null(OfficeJob(app, "Kawiarnia Mocca"));
            }
        }

        [Fact]
        public async Task OfferDocumentsAreListedAndAFileIsAttached()
        {
            using (var app = new AppSession())
            {
                string guid = await FreshOffer(app);
                var container = new BlobStorage().GetContainer(guid);
                // A blob placed directly in the container must appear in the list next to the
                // office's own document entry, shown as guid/blob name.
                await container.GetBlockBlobReference("instrukcja.pdf").UploadTextAsync("instrukcja");
                // A unique file name gives a unique blob name, because the upload is named after
                // the file.
                string file = Path.Combine(Path.GetTempPath(), "tabliczka-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(file, "tabliczka znamionowa");

                OpenOfferDocuments(app);
                app.WaitUntil(() => app.Phone.Screen().Contains("Schemat ekspresu.pdf") && app.Phone.Screen().Contains(guid + "/instrukcja.pdf"), "the documents");

                // The "file" command supplies the file chosen after the add button; a name dialog
                // with a "Zapisz" button follows.
                app.Run("tap fab", "file " + file);
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Zapisz\""), "the name dialog");
                // Saving with an empty name only shows a toast asking for the name, and the dialog
                // stays open.
                app.Run("dialog positive");
                Assert.True(Toast("Podaj nazwę"));
                // #2 and #4 are the name and description fields of the dialog.
                app.Run("type #2 Tabliczka", "type #4 Zdjęcie tabliczki", "dialog positive");
                app.WaitUntil(() => app.Office.Arr("documents").OfType<JsonObject>().Any(d => (string)d["nazwa"] == "Tabliczka"), "the file at the office");
                var doc = app.Office.Arr("documents").OfType<JsonObject>().Single(d => (string)d["nazwa"] == "Tabliczka");
                Assert.Equal(guid, (string)doc["zlecenieGuid"]);
                Assert.Equal("Zdjęcie tabliczki", (string)doc["opis"]);
                // The blob is stored in the job's container under "techFiles_" plus the file name,
                // and the office record's url ends with that path.
                Assert.EndsWith(guid + "/techFiles_" + Path.GetFileName(file), (string)doc["url"]);
                Assert.Equal("tabliczka znamionowa", await container.GetBlockBlobReference("techFiles_" + Path.GetFileName(file)).DownloadTextAsync());
                // The list is checked again only once no dialog remains on screen.
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Tabliczka\"") && !app.Phone.Screen().Contains("-- dialog"), "the list again");
            }
        }

        [Fact]
        public async Task TheFirstFileMakesTheJobsContainerAndAFailedSaveCanBeRepeated()
        {
            using (var app = new AppSession())
            {
                string guid = await FreshOffer(app);
                var container = new BlobStorage().GetContainer(guid);
                // With the container deleted, the first upload must create it.
                await container.DeleteAsync();
                string file = Path.Combine(Path.GetTempPath(), "tabliczka-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(file, "tabliczka znamionowa");

                OpenOfferDocuments(app);
                app.WaitUntil(() => app.Phone.Screen().Contains("Schemat ekspresu.pdf"), "the office's documents");

                // The office cannot be reached: the name dialog stays for another try.
                string office = Constans.APIAddress;
                // Nothing listens on port 1, so the save fails; the address is static and is put
                // back before the retry.
                Constans.APIAddress = "http://127.0.0.1:1/";
                app.Run("tap fab", "file " + file);
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Zapisz\""), "the name dialog");
                app.Run("type #2 Tabliczka", "dialog positive");
                app.WaitUntil(() => Toast("Error - Wystąpił błąd"), "the failure");
                // After the failure the name dialog is still shown and the progress dialog is
                // gone, so the same dialog can be saved again.
                Assert.Contains("\"Zapisz\"", app.Run("screen"));
                Assert.DoesNotContain("ProgressDialog", app.LastScreen);

                Constans.APIAddress = office;
                app.Run("dialog positive");
                app.WaitUntil(() => app.Office.Arr("documents").OfType<JsonObject>().Any(d => (string)d["nazwa"] == "Tabliczka"), "the file at the office");
                // Its files are read at their address, but the container does not list them.
                Assert.Equal(BlobContainerPublicAccessType.Blob, (await container.GetPermissionsAsync()).PublicAccess);
                var url = (string)app.Office.Arr("documents").OfType<JsonObject>().Single(d => (string)d["nazwa"] == "Tabliczka")["url"];
                // A plain HttpClient with no credentials reads the file, which shows that the new
                // container lets anyone read its blobs.
                using (var http = new HttpClient())
                    Assert.Equal("tabliczka znamionowa", await http.GetStringAsync(url));
            }
        }

        /// <summary>
        /// The cases cover a remote address, which opens a VIEW intent with that address, an empty
        /// address with no local file, which only shows a toast, and a local file, for which only
        /// the absence of a dialog is checked.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:10000/devstoreaccount1/dokumenty/schemat.pdf", false, "intent: android.intent.action.VIEW http://127.0.0.1:10000/devstoreaccount1/dokumenty/schemat.pdf")]
        [InlineData("", false, "toast: Brak dokumentów")]
        [InlineData("schemat.pdf", true, null)]
        public async Task OpeningADocument(string url, bool existLocal, string shown)
        {
            using (var app = new AppSession())
            {
                string guid = await FreshOffer(app);
                lock (app.Office.Sync)
                {
                    var docs = app.Office.Arr("documents");
                    // The office's document list is replaced by the single document of this case.
                    docs.Clear();
                    docs.Add(new JsonObject { ["zlecenieGuid"] = guid, ["nazwa"] = "Schemat", ["url"] = url, ["existLocal"] = existLocal, ["fileName"] = "schemat.pdf", ["MIMEType"] = "application/pdf" });
                }
                OpenOfferDocuments(app);
                app.WaitUntil(() => app.Phone.Screen().Contains("\"Schemat\"") && !app.Phone.Screen().Contains("-- dialog"), "the document");
                string screen = app.Run("tap listView1 0");
                // Whatever the case, tapping the document must leave no dialog open.
                Assert.DoesNotContain("-- dialog", screen);
                if (shown != null) Assert.Contains(shown, screen);
            }
        }

        [Fact]
        public void TakingAJobFromTheBuffer()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                // A sync is run first so the phone has the data the new-job screen needs.
                Sync(app);
                Menu(app, "Nowe zlecenie");
                app.WaitFor<NewJob>();
                app.WaitUntil(() => app.Phone.Screen().Contains("Sklep Żabka"), "the buffer");
                Assert.Contains("\"Lodziarnia Bambino\"", app.LastScreen + app.Phone.Screen());
                // Row 0 of the buffer is the job taken here, and the positive button confirms
                // taking it.
                app.Run("tap listaBuffor 0", "dialog positive");
                app.WaitUntil(() => LocalJob(z => z.nazwaFirmy == "Lodziarnia Bambino") != null, "the job in the phone");
                Assert.True(Toast("Zlecenie pobrane z bufora"));
                // Taking assigns the office job to serwisantID 1 and copies its description to the
                // phone.
                Assert.Equal(1, (int)OfficeJob(app, "Lodziarnia Bambino")["serwisantID"]);
                Assert.Equal("Witryna na lody szroni się.", LocalJob(z => z.nazwaFirmy == "Lodziarnia Bambino").opis);
                app.WaitUntil(() => !app.Phone.Screen().Contains("Lodziarnia Bambino"), "the job gone from the buffer");
                // One of the two buffer entries is left at the office.
                Assert.Single(app.Office.Arr("buffer"));
            }
        }

        [Fact]
        public void ABufferJobTakenMeanwhileFailsAndTheListIsRefreshed()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Sync(app);
                Menu(app, "Nowe zlecenie");
                app.WaitUntil(() => app.Phone.Screen().Contains("Lodziarnia Bambino"), "the buffer");
                // The office's first buffer entry, the one in row 0, is removed behind the phone's
                // back, so taking it fails.
                lock (app.Office.Sync) app.Office.Arr("buffer").RemoveAt(0);
                app.Run("tap listaBuffor 0", "dialog positive");
                app.WaitUntil(() => Toast("Nie udało się pobrać zlecenia"), "the failure");
                // After the failure the phone reloads the buffer, which drops the removed job and
                // keeps the other.
                app.WaitUntil(() => !app.Phone.Screen().Contains("Lodziarnia Bambino"), "the refreshed buffer");
                Assert.Contains("Sklep Żabka", app.Phone.Screen());
                Assert.Null(OfficeJob(app, "Lodziarnia Bambino"));
            }
        }

        [Fact]
        public void AddingANewJobWithACustomersDevice()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Sync(app);
                Menu(app, "Nowe zlecenie");
                app.WaitFor<NewJob>();
                // With only the customer name filled in, adding is refused with a toast asking for
                // the name and description.
                app.Run("type nazwaKlienta Lodziarnia Bambino", "tap dodajZlecenie");
                Assert.True(Toast("Podaj nazwę klienta i opis"));
                // The customer number decides which devices are offered, so only devices of
                // customer 301 are listed.
                app.Run("type numerKlienta 301", "type ulica ul. Targowa 15", "type miasto Warszawa", "type opisZlecenia Witryna nie chłodzi", "tap wybierzUrzadzenie");
                app.WaitFor<UrzadzeniaPrzypisz>();
                app.WaitUntil(() => app.Phone.Screen().Contains("Zamrażarka skrzyniowa Tefcold"), "the customer's devices");
                Assert.Contains("Numer seryjny: ISA-2020-118", app.Phone.Screen());
                Assert.DoesNotContain("Regał chłodniczy Arneg", app.Phone.Screen());
                // Picking a device returns to NewJob, where the device button shows the chosen
                // device's name.
                app.Run("tap listView1 0");
                app.WaitFor<NewJob>();
                Assert.Contains("wybierzUrzadzenie Button \"Witryna do lodów Isa Millennium\"", app.Run("screen"));
                app.Run("tap dodajZlecenie");
                app.WaitFor<Start>();
                var job = OfficeJob(app, "Lodziarnia Bambino");
                Assert.Equal("Witryna nie chłodzi", (string)job["opis"]);
                // The office job carries the chosen device as urzadzeniaKlienciID 701 in its first
                // urzadzenieZlecenie entry, and the phone stores the same link.
                Assert.Equal(701, (int)job["urzadzenieZlecenie"][0]["urzadzeniaKlienciID"]);
                Assert.True(Toast("Zlecenie dodane"));
                var local = LocalJob(z => z.nazwaFirmy == "Lodziarnia Bambino");
                lock (DbSynchro.SyncObject)
                    Assert.Equal(701, DbSynchro.db.Table<UrzadzenieZlecenie>().Where(u => u.zlecenieID == local.zlecenieID).Single().urzadzeniaKlienciID);
                app.WaitUntil(() => app.Phone.Screen().Contains("Lodziarnia Bambino"), "the new job on today's list");
            }
        }

        /// <summary>
        /// The two cases set the flags in opposite ways, so each layout is checked both shown and
        /// gone.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void TheCompanySettingsDecideWhatNewJobOffers(bool czyBuffor, bool dodawanieZlecen)
        {
            using (var app = new AppSession())
            {
                lock (app.Office.Sync)
                {
                    // Single requires exactly one settings entry for firmaID 1.
                    var settings = app.Office.Where("ustawienia", "firmaID", 1).Single();
                    settings["czyBuffor"] = czyBuffor;
                    settings["dodawanieZlecen"] = dodawanieZlecen;
                }
                app.LogIn();
                // The company's settings come with the login's download, without a sync from the menu.
                ustawienia us;
                lock (DbSynchro.SyncObject) us = DbSynchro.db.Table<ustawienia>().First();
                Assert.Equal((czyBuffor, dodawanieZlecen), (us.czyBuffor, us.dodawanieZlecen));
                Menu(app, "Nowe zlecenie");
                app.WaitFor<NewJob>();
                string screen = app.Run("screen");
                // Each layout is gone exactly when its flag is false.
                Assert.Equal(!czyBuffor, screen.Contains("bufforLayout LinearLayout (gone)"));
                Assert.Equal(!dodawanieZlecen, screen.Contains("noweZlecenieLayout LinearLayout (gone)"));
            }
        }
    }
}
