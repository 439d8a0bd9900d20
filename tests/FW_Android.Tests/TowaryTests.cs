/*
 * Drives the job-products screens through an AppSession with text commands, then checks both the
 * screen dump and the local database. Each test begins with Start, which can change the office
 * data under its lock, logs in and waits for the full sync. OpenSummary and OpenProducts then walk
 * from the job list to the summary and on to the products screen. The static Job field, set by
 * Start, picks the job that every helper and assertion targets, so Start has to run first. JobRow,
 * RowWith, Texts and Shown parse the "row N:" and "id Type \"text\"" lines of the dump, and Rows
 * and Stock read tables under DbSynchro.SyncObject.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using FW_Android.Activities;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using OfficeStandIn;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>Products on a job: the catalogue (no storage) and booking from the technician's storages.</summary>
    public class TowaryTests
    {
        /// <summary>
        /// Shared by all helpers and assertions and overwritten by every Start call. It only holds
        /// the right job because xUnit runs the tests of one class one at a time by default.
        /// </summary>
        static int Job = 1001;

        /// <summary>Logs in and runs the full sync (products, storages, kinds of release): jan with his job
        /// 1001 and storage (extra: a second one), or (no storage) anna, who has none, with her job 1005;
        /// the office's data changed first where asked.</summary>
        static AppSession Start(bool storage = true, bool secondStorage = false, Action<OfficeData> office = null)
        {
            var app = new AppSession();
            // Set before logging in, so a wait that runs while the sync is still going already
            // looks for the right job's row.
            Job = storage ? 1001 : 1005;
            // The office's data is changed under its Sync lock before logging in, so the login and
            // the full sync download the changed rows.
            if (office != null)
                lock (app.Office.Sync) office(app.Office);
            if (secondStorage)
                lock (app.Office.Sync)
                {
                    // A second storage, 13, owned by technician 1, which makes the app offer a
                    // storage picker. It holds one product, 104, with 6 in stock;
                    // WithSeveralStoragesTheTechnicianPicksOne books 2 of them and expects 6 − 2 =
                    // 4.
                    app.Office.Arr("storages").Add(new JsonObject { ["StorageID"] = 13, ["modified"] = OfficeData.Now(), ["deleted"] = false, ["nazwa"] = "Magazyn Wola", ["serwisantID"] = 1 });
                    app.Office.Arr("storageProducts").Add(new JsonObject { ["productID"] = 104, ["stroageID"] = 13, ["nazwa"] = "Uszczelka drzwi 60x180", ["cena"] = 65.0, ["modified"] = OfficeData.Now(), ["deleted"] = false, ["imageURL"] = "", ["ilosc"] = 6, ["ean"] = "5901234123488", ["kod"] = "USZ60" });
                }
            // The case without a storage logs in with the second account; the default LogIn serves
            // the storage case.
            if (storage) app.LogIn(); else app.LogIn("anna", "anna123");
            // Opens the side menu and taps its first entry, which starts the full sync waited for
            // below.
            app.Run("tap menuButton", "tap sideMenu 0");
            // Start returns only after the sync's toast, so products, storages and kinds of
            // release are already in the database when a test begins.
            app.WaitUntil(() => Host.Toasts.Contains("Synchronizacja zakończona"), "the end of the sync");
            return app;
        }

        /// <summary>The row of Start that shows the job (by its number), or -1.</summary>
        static int JobRow(string screen, int job)
        {
            // Holds the number of the last "row N:" header seen, because a zlecenieSymbol line
            // belongs to the row above it.
            int row = -1;
            foreach (var line in screen.Split('\n'))
            {
                // For "row 3:", Substring(4) gives "3:" and TrimEnd gives "3", so row becomes 3.
                if (line.Trim().StartsWith("row ")) row = int.Parse(line.Trim().Substring(4).TrimEnd(':'));
                // Matches the quoted prefix including its trailing slash, so job 1001 finds
                // "ZL/1001/..." but not "ZL/10010/...".
                if (line.Contains("zlecenieSymbol") && line.Contains("\"ZL/" + job + "/")) return row;
            }
            return -1;
        }

        /// <summary>From Start: the job's row and the job's summary.</summary>
        static string OpenSummary(AppSession app)
        {
            // Waits until the job's row appears on screen; a tap on -1 would fail.
            app.WaitUntil(() => JobRow(app.Phone.Screen(), Job) >= 0, "the job's row");
            // Reads the screen again instead of reusing the waited value, so the row number
            // matches the list at the time of the tap.
            app.Run("tap calendarView " + JobRow(app.Phone.Screen(), Job));
            app.WaitFor<Zlecenie>();
            app.Run("tap podsumowanieButton");
            app.WaitFor<Podsumowanie>();
            return app.Run("screen");
        }

        /// <summary>From Start: the job's summary, the summary's menu and its products button.</summary>
        static void OpenProducts(AppSession app)
        {
            OpenSummary(app);
            app.Run("tap fabMenu", "tap fabTowar");
            // The product screen depends on the login: TowaryDodaneStorage with a storage,
            // Towarydodane without one. The wait accepts either.
            app.WaitUntil(() => Host.Top is TowaryDodaneStorage || Host.Top is Towarydodane, "the job's products");
        }

        /// <summary>The first row of the screen's list that shows the view, or -1.</summary>
        static int RowWith(string screen, string id)
        {
            // Works like JobRow, but the match needs the id at the start of the line followed by a
            // space, so "fab" does not match "fabMenu".
            int row = -1;
            foreach (var line in screen.Split('\n'))
            {
                if (line.Trim().StartsWith("row ")) row = int.Parse(line.Trim().Substring(4).TrimEnd(':'));
                if (line.TrimStart().StartsWith(id + " ")) return row;
            }
            return -1;
        }

        /// <summary>
        /// A gone view is still listed in the dump with "(gone)", so the button counts as shown
        /// only when it is listed and not marked gone.
        /// </summary>
        static bool Shown(string screen, string id) => screen.Contains(id + " FloatingActionButton") && !screen.Contains(id + " FloatingActionButton (gone)");

        /// <summary>The texts a view shows in the rows of the screen.</summary>
        static string[] Texts(string screen, string id) =>
            screen.Split('\n').Where(l => l.TrimStart().StartsWith(id + " ")).Select(l => l.Contains('"') ? l.Split('"')[1].Replace("\\n", "\n") : "").ToArray();

        /// <summary>
        /// Copies the whole table with ToList under the database lock and filters the copy in
        /// memory. The returned array can be read after the lock is released.
        /// </summary>
        static T[] Rows<T>(Func<T, bool> which) where T : new()
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<T>().ToList().Where(which).ToArray();
        }

        /// <summary>
        /// Single throws unless the storage has exactly one row for the product, so every stock
        /// check also checks that there are no duplicate stock rows.
        /// </summary>
        static decimal Stock(int storage, int product) => Rows<MobileStorageProducts>(p => p.stroageID == storage && p.productID == product).Single().ilosc;

        /// <summary>Books 2 of the 5 thermostats (103) of storage 11 on the job, as a sale; 3 are left.</summary>
        static void BookTwoThermostats()
        {
            // The booking and the stock change go in under one lock. The stock is set by hand: 5 −
            // 2 = 3, as the app would leave it after booking.
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Insert(new MobileProductsJobs { zlecenieID = Job, productID = 103, ilosc = 2, storageID = 11, firmaID = 1, serwisantID = 1, TypeOfProReleID = 1 });
                var s = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.stroageID == 11 && p.productID == 103).First();
                s.ilosc = 3;
                DbSynchro.db.Update(s);
            }
        }

        /// <summary>
        /// The summary's floating menu starts closed, opens on fabMenu with both buttons and closes
        /// on a second tap. It is closed again when the summary is reopened after being left with
        /// the menu open.
        /// </summary>
        [Fact]
        public void TheSummarysMenuOpensAndClosesAndStartsClosed()
        {
            using (var app = Start())
            {
                // OpenSummary returns the first screen dump, so this checks the state right after
                // the summary opens.
                Assert.False(Shown(OpenSummary(app), "fabTowar"));
                var screen = app.Run("tap fabMenu");
                Assert.True(Shown(screen, "fabTowar") && Shown(screen, "fabStaty"));
                app.Run("tap fabTowar");
                app.WaitFor<TowaryDodaneStorage>();
                app.Run("back");
                app.WaitFor<Podsumowanie>();
                app.Run("back");
                app.WaitFor<Zlecenie>();
                // Left with its menu open, the summary opens again with it closed, and the menu button opens it.
                app.Run("tap podsumowanieButton");
                app.WaitFor<Podsumowanie>();
                Assert.False(Shown(app.Run("screen"), "fabTowar"));
                Assert.True(Shown(app.Run("tap fabMenu"), "fabTowar"));
                // A second tap on the menu button closes the menu and hides both of its buttons.
                screen = app.Run("tap fabMenu");
                Assert.False(Shown(screen, "fabTowar") || Shown(screen, "fabStaty"));
            }
        }

        /// <summary>
        /// Without a storage, products come from the company catalogue; here one is found by
        /// scanning its EAN and is saved on the job.
        /// </summary>
        [Fact]
        public void ProductsWithoutStorageArePickedFromTheCatalogue()
        {
            using (var app = Start(storage: false))
            {
                OpenProducts(app);
                // The job has no products yet.
                Assert.Empty(Texts(app.Run("screen"), "tv_zamownienie_nazwa"));
                app.Run("tap fab");
                app.WaitFor<TowaryLista>();
                app.Run("menu action_scan");
                app.WaitFor<ZXing.Mobile.ZxingActivity>();
                app.Run("scan 5901234123471");
                // The scan filters the list down to the one product with that EAN.
                app.WaitUntil(() => Texts(app.Phone.Screen(), "tv_zamownienie_nazwa").Length == 1, "the scanned product alone");
                // Taps the product, types 2 into dialog field #2, picks spinner item 1 in #4,
                // confirms and then saves the job's products.
                app.Run("tap listView1 0", "type #2 2", "item #4 1", "dialog positive", "tap zapiszTowar");
                app.WaitFor<Towarydodane>();
                var screen = app.Run("screen");
                // Texts turns the dump's "\n" into a real line break, so the name and the code
                // arrive on two lines.
                Assert.Equal(new[] { "Termostat Danfoss 077B\n077B" }, Texts(screen, "tv_zamownienie_nazwa"));
                Assert.Equal(new[] { "2" }, Texts(screen, "tv_Towr_ile"));
                var row = Rows<ZlecenieTowary>(z => z.ZlecenieId == Job).Single();
                // The quantity is stored as the string "2". The kind picked in the spinner is
                // stored as 1, and the technician id is 2, that of this login.
                Assert.Equal((103, "2", 1, 1, 2), (row.TowarID, row.ile, row.TypeOfProReleID, row.FirmaID, row.serwisantID));
            }
        }

        /// <summary>
        /// The first product is confirmed with an empty quantity and the second with 2. Only the
        /// second becomes a job row.
        /// </summary>
        [Fact]
        public void AGoodWithAnEmptyQuantityIsNotTakenAndTheRestIsSaved()
        {
            using (var app = Start(storage: false))
            {
                OpenProducts(app);
                app.Run("tap fab");
                app.WaitFor<TowaryLista>();
                app.Run("tap listView1 0", "dialog positive", "tap listView1 1", "type #2 2", "dialog positive", "tap zapiszTowar");
                app.WaitFor<Towarydodane>();
                Assert.Equal(new[] { "2" }, Rows<ZlecenieTowary>(z => z.ZlecenieId == Job).Select(z => z.ile).ToArray());
            }
        }

        [Fact]
        public void ACompanyWithoutKindsOfReleaseTakesGoods()
        {
            using (var app = Start(storage: false))
            {
                // Deleting all kinds of release after the sync leaves the dialog with nothing to
                // pick. The saved row then gets kind 0.
                lock (DbSynchro.SyncObject) DbSynchro.db.DeleteAll<TypeOfProRele>();
                OpenProducts(app);
                app.Run("tap fab");
                app.WaitFor<TowaryLista>();
                app.Run("tap listView1 0", "type #2 2", "dialog positive", "tap zapiszTowar");
                app.WaitFor<Towarydodane>();
                var row = Rows<ZlecenieTowary>(z => z.ZlecenieId == Job).Single();
                Assert.Equal(("2", 0), (row.ile, row.TypeOfProReleID));
            }
        }

        /// <summary>
        /// "uSZCZELKA" finds the product in spite of its mixed case. "brak" finds nothing and
        /// brings the "Brak towarów" toast.
        /// </summary>
        [Theory]
        [InlineData("uSZCZELKA", "Uszczelka drzwi 60x180\nUSZ60")]
        [InlineData("brak", null)]
        public void TheCatalogueSearchFindsAProductOrSaysThereIsNone(string query, string found)
        {
            using (var app = Start(storage: false))
            {
                OpenProducts(app);
                app.Run("tap fab");
                app.WaitFor<TowaryLista>();
                var screen = app.Run("type action_search " + query);
                Assert.Equal(found == null ? new string[0] : new[] { found }, Texts(screen, "tv_zamownienie_nazwa"));
                Assert.Equal(found == null, screen.Contains("toast: Brak towarów"));
                // Clearing the search restores the full list, with one row for each catalogue
                // product of company 1.
                Assert.Equal(Rows<Towary>(t => t.FirmaID == 1).Length, Texts(app.Run("type action_search \"\""), "tv_zamownienie_nazwa").Length);
            }
        }

        /// <summary>
        /// Rows 0 and 1 are the job's own product and another product. Setting 1.5 on row 0 updates
        /// the job row, setting 0 deletes it, and setting 0 on row 1 leaves the existing "2" and
        /// adds nothing.
        /// </summary>
        [Theory]
        [InlineData(0, "1.5", "1.5")]
        [InlineData(0, "0", null)]
        [InlineData(1, "0", "2")]
        public void SavingTheCatalogueUpdatesDeletesOrSkipsTheJobsRows(int row, string quantity, string termostat)
        {
            using (var app = Start(storage: false))
            {
                // The job starts with 2 of product 103, so the list shows that product first.
                lock (DbSynchro.SyncObject)
                    DbSynchro.db.Insert(new ZlecenieTowary { ZlecenieId = Job, TowarID = 103, ile = "2", FirmaID = 1, serwisantID = 2, TypeOfProReleID = 1 });
                OpenProducts(app);
                app.Run("tap fab");
                app.WaitFor<TowaryLista>();
                var screen = app.Run("screen");
                // The job's product comes first, with its quantity.
                Assert.Equal("Termostat Danfoss 077B\n077B", Texts(screen, "tv_zamownienie_nazwa")[0]);
                // The expected quantities are "2" for the job's product and "0" for each of the
                // company's other catalogue products.
                Assert.Equal(new[] { "2" }.Concat(Enumerable.Repeat("0", Rows<Towary>(t => t.FirmaID == 1).Length - 1)), Texts(screen, "tv_Towr_ile"));
                app.Run("tap listView1 " + row, "type #2 " + quantity, "dialog positive", "tap zapiszTowar");
                app.WaitFor<Towarydodane>();
                var rows = Rows<ZlecenieTowary>(z => z.ZlecenieId == Job);
                Assert.Equal(termostat == null ? new string[0] : new[] { termostat }, rows.Select(z => z.ile).ToArray());
                // Every remaining row is product 103, so no row was added for the other product.
                Assert.All(rows, z => Assert.Equal(103, z.TowarID));
            }
        }

        /// <summary>
        /// With one storage, the fab goes straight to that storage's product list without a picker.
        /// </summary>
        [Fact]
        public void GoodsAreBookedFromTheOnlyStorageAndEdited()
        {
            using (var app = Start())
            {
                OpenProducts(app);
                app.Run("tap fab");
                app.WaitFor<StorageProductListActivity>();
                // Books 3 of the second product, 102. Its stock of 10 drops to 7.
                var screen = app.Run("tap listaProduktowMagazynu 1", "type #2 3", "dialog positive");
                Assert.Equal(new[] { "0", "3", "0" }, Texts(screen, "productAmount"));
                // productAmountMax shows the stock left after booking, so "/7" for the booked
                // product.
                Assert.Equal(new[] { "/5", "/7", "/2" }, Texts(screen, "productAmountMax"));
                var booked = Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Single();
                // Without a spinner pick, the booking gets kind 2 and the storage's price of 45.5.
                Assert.Equal((102, 3m, 11, 1, 1, 2, 45.5m), (booked.productID, booked.ilosc, booked.storageID, booked.serwisantID, booked.firmaID, booked.TypeOfProReleID, booked.cena));
                Assert.Equal(7, Stock(11, 102));

                app.Run("back");
                app.WaitFor<TowaryDodaneStorage>();
                Assert.Equal(new[] { "3" }, Texts(app.Run("screen"), "productAmount"));
                // Editing the booking to 5 replaces its quantity instead of adding to it, so the
                // stock is 10 − 5 = 5, not 7 − 5.
                screen = app.Run("tap produkty_dodane 0", "type #2 5", "dialog positive");
                Assert.Equal(new[] { "5" }, Texts(screen, "productAmount"));
                Assert.Equal(5, Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Single().ilosc);
                Assert.Equal(5, Stock(11, 102));
            }
        }

        /// <summary>
        /// With 2 booked and 3 left in stock: "2.5" leaves 2.5 booked and 3 + 2 − 2.5 = 2.5 in
        /// stock. "5" is refused with a toast and leaves 2 and 3. "0" deletes the booking and
        /// returns both units, giving 5.
        /// </summary>
        [Theory]
        [InlineData("2.5", 2.5, 2.5)]
        [InlineData("5", 2.0, 3.0)]
        [InlineData("0", null, 5.0)]
        public void EditingABookingChecksTheStockAndZeroDeletesIt(string quantity, double? booked, double stock)
        {
            using (var app = Start())
            {
                BookTwoThermostats();
                OpenProducts(app);
                var screen = app.Run("tap produkty_dodane 0", "type #2 " + quantity, "dialog positive");
                // The toast is expected only in the refused case, which is the one whose booking
                // stays at 2.
                Assert.Equal(booked == 2, screen.Contains("toast: Za mały stan magazynowy!"));
                Assert.Equal(booked == null ? new decimal[0] : new[] { (decimal)booked.Value }, Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Select(p => p.ilosc).ToArray());
                Assert.Equal((decimal)stock, Stock(11, 103));
            }
        }

        [Fact]
        public void EditingABookingShowsItsKindOfReleaseAndCountsFromTheBookedQuantity()
        {
            using (var app = Start())
            {
                BookTwoThermostats();
                OpenProducts(app);
                // The edit dialog opens with the booking's kind 1 already selected in spinner #4.
                Assert.Contains("#4 Spinner selected \"Sprzedaż\"", app.Run("tap produkty_dodane 0"));
                // A cleared quantity and a refused one keep the dialog open; the next try counts from the booked 2.
                var screen = app.Run("type #2 ", "dialog positive");
                // The dialog is still open after the empty quantity, and no error was logged.
                Assert.Contains("-- dialog", screen);
                Assert.DoesNotContain("error: ", screen);
                Assert.Contains("toast: Za mały stan magazynowy!", app.Run("type #2 5", "dialog positive"));
                // Spinner item 0 stores kind 2. The stock is counted from the booked 2: 3 + 2 − 1
                // = 4.
                app.Run("type #2 1", "item #4 0", "dialog positive");
                var booked = Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Single();
                Assert.Equal((1m, 2), (booked.ilosc, booked.TypeOfProReleID));
                Assert.Equal(4, Stock(11, 103));
            }
        }

        [Fact]
        public void ABookingOfACompanyWithoutKindsOfReleaseIsEdited()
        {
            using (var app = Start())
            {
                // A booking without a kind, with the kinds table empty, so the dialog has nothing
                // to select.
                lock (DbSynchro.SyncObject)
                {
                    DbSynchro.db.DeleteAll<TypeOfProRele>();
                    DbSynchro.db.Insert(new MobileProductsJobs { zlecenieID = Job, productID = 103, ilosc = 2, storageID = 11, firmaID = 1, serwisantID = 1 });
                }
                OpenProducts(app);
                app.Run("tap produkty_dodane 0", "type #2 1", "dialog positive");
                var booked = Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Single();
                // The edit changes the quantity and keeps kind 0.
                Assert.Equal((1m, 0), (booked.ilosc, booked.TypeOfProReleID));
            }
        }

        /// <summary>
        /// "2" and then "3" add up on the same job row: 5 booked and 10 − 5 = 5 left. "11" is more
        /// than the stock of 10, so it is refused, no row is made and the stock stays 10.
        /// </summary>
        [Theory]
        [InlineData("2", "3", 5, 5)]
        [InlineData("11", null, 0, 10)]
        public void BookingAddsToTheJobsRowAndNeverMoreThanTheStock(string first, string second, int booked, int stock)
        {
            using (var app = Start())
            {
                OpenProducts(app);
                app.Run("tap fab");
                app.WaitFor<StorageProductListActivity>();
                var screen = app.Run("tap listaProduktowMagazynu 1", "type #2 " + first, "dialog positive");
                if (second != null) screen = app.Run("tap listaProduktowMagazynu 1", "type #2 " + second, "dialog positive");
                Assert.Equal(second == null, screen.Contains("toast: Za mały stan magazynowy!"));
                Assert.Equal(booked == 0 ? new decimal[0] : new decimal[] { booked }, Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Select(p => p.ilosc).ToArray());
                Assert.Equal(stock, Stock(11, 102));
            }
        }

        [Fact]
        public void WithSeveralStoragesTheTechnicianPicksOne()
        {
            using (var app = Start(secondStorage: true))
            {
                OpenProducts(app);
                var screen = app.Run("tap fab");
                app.WaitFor<StorageZlecenie>();
                // The picker lists both storages, the second storage first.
                Assert.Equal(new[] { "Magazyn Wola", "Samochód WX 12345 (Jan)" }, Texts(screen, "step_title"));
                app.Run("tap listaMagazynow 0");
                app.WaitFor<StorageProductListActivity>();
                // Storage 13's only product is 104. Booking 2 of its 6 leaves 4.
                screen = app.Run("tap listaProduktowMagazynu 0", "type #2 2", "dialog positive");
                // The product text shows the name and, under it, the price 65.
                Assert.Equal(new[] { "Uszczelka drzwi 60x180\nCena: 65" }, Texts(screen, "productTxt"));
                Assert.Equal(13, Rows<MobileProductsJobs>(p => p.zlecenieID == Job).Single().storageID);
                Assert.Equal(4, Stock(13, 104));
                // Back returns to the job's booked products, not to the storage picker.
                app.Run("back");
                app.WaitFor<TowaryDodaneStorage>();
            }
        }

        /// <summary>One product with a picture among products without: from the catalogue (anna) or from
        /// jan's storage. Its row shows the picture button, also in a row recycled from a product without
        /// one, and a tap shows the progress dialog while the picture downloads, then the picture.</summary>
        [Theory]
        [InlineData(false, "towary", "magazynID", 103, "imgUrl", "listView1", "fb_towary_img", "item_img")]
        [InlineData(true, "storageProducts", "productID", 102, "imageURL", "listaProduktowMagazynu", "imageproduct", "picexit")]
        public void AProductsPictureButtonShowsAndLoadsThePictureWhileTheScreenWaits(bool storage, string array, string key, int product, string field, string list, string button, string picture)
        {
            // The picture's server answers when the test lets it (at the latest after 10 s).
            var answer = new TaskCompletionSource();
            // An 8x8 bitmap compressed to JPEG is the picture the server returns.
            var jpeg = new MemoryStream();
            Android.Graphics.Bitmap.CreateBitmap(8, 8, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, jpeg);
            var pictures = WebApplication.Create();
            // Port 0 lets the system pick a free port. The bound address is read back from Urls
            // after StartAsync.
            pictures.Urls.Add("http://127.0.0.1:0");
            // The handler holds its answer until the test completes answer, or for at most 10 s,
            // so the progress dialog can be seen.
            pictures.MapGet("/p.jpg", async () => { await Task.WhenAny(answer.Task, Task.Delay(10000)); return Results.File(jpeg.ToArray(), "image/jpeg"); });
            // The server has to be listening before Start, because the office data points at its
            // URL.
            pictures.StartAsync().Wait();
            try
            {
                // Sets the picture URL in the office rows whose key field equals the product,
                // before the sync downloads them.
                using (var app = Start(storage, office: o => { foreach (var p in o.Where(array, key, product)) p[field] = pictures.Urls.First() + "/p.jpg"; }))
                {
                    OpenProducts(app);
                    app.Run("tap fab");
                    app.WaitUntil(() => Host.Top is TowaryLista || Host.Top is StorageProductListActivity, "the products to pick");
                    // other is a different row, whose view is passed as convertView below.
                    int row = RowWith(app.Run("screen"), button), other = row == 0 ? 1 : 0;
                    Assert.True(row >= 0);
                    Assert.Equal(ViewStates.Visible, Host.Invoke(() =>
                    {
                        var l = Host.Top.FindViewById<ListView>(AppResources.Id("Id", list));
                        // Asks the adapter for the picture row's view, reusing the view of another
                        // row. The button has to be visible again even when the reused view hid
                        // it.
                        return l.Adapter.GetView(row, l.Rows[other], l).FindViewById(AppResources.Id("Id", button)).Visibility;
                    }));

                    // The tap shows the progress dialog while the server is still holding back the
                    // picture.
                    Assert.Contains("-- dialog ProgressDialog", app.Run("tap " + button + " " + row));
                    answer.SetResult();
                    // Done when exactly one dialog is left and its ImageView has a bitmap, so the
                    // progress dialog has closed.
                    app.WaitUntil(() => { lock (Host.Dialogs) return Host.Dialogs.Count == 1 && Host.Dialogs[0].FindViewById<ImageView>(AppResources.Id("Id", picture))?.ImageBitmap != null; }, "the picture");
                }
            }
            finally
            {
                // Runs in finally, so the server is stopped and disposed even when an assertion
                // fails.
                pictures.StopAsync().Wait();
                ((IDisposable)pictures).Dispose();
            }
        }
    }
}
