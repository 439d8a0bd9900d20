/*
 * Tests the part orders of a job by seeding Order and OrderPartList rows straight into the phone's
 * database and then checking the job screen, JobPartOrder and JobAddPartOrder. They also check
 * what reaches the office's partOrders array and what comes back from it. OpenJob logs in, waits
 * for job 1001, runs the test's seeding, and opens the job from the start screen's first row. The
 * tests cover how sent and unsent orders are shown, editing a part, adding and sending parts, the
 * checks on a new part, sending while offline, and downloading the office's order status.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using FW_Android.Activities;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using OfficeStandIn;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>Part orders of a job: see an order, edit its parts, add parts, send, the office's status.</summary>
    public class OrdersTests
    {
        /// <summary>A part order of the job stored on the phone, with its parts; its phoneOrderID.</summary>
        static int StoreOrder(int zlecenieID, bool send = false, int partOrderID = 0, params (string name, decimal qnty)[] parts)
        {
            lock (DbSynchro.SyncObject)
            {
                // modified is set an hour back so a later edit, which sets it to now, can be told
                // apart from an untouched order.
                var order = new Order { zlecenieID = zlecenieID, date = DateTime.Now, modified = DateTime.Now.AddHours(-1), send = send, partOrderID = partOrderID };
                // The parts below use order.phoneOrderID after Insert, so they rely on Insert
                // filling in the generated key.
                DbSynchro.db.Insert(order);
                foreach (var p in parts)
                    DbSynchro.db.Insert(new OrderPartList { phoneOrderID = order.phoneOrderID, name = p.name, qnty = p.qnty, modified = DateTime.Now });
                return order.phoneOrderID;
            }
        }

        /// <summary>
        /// Find gives null when no order has that key.
        /// </summary>
        static Order Stored(int phoneOrderID) { lock (DbSynchro.SyncObject) return DbSynchro.db.Find<Order>(phoneOrderID); }

        static OrderPartList[] StoredParts(int phoneOrderID)
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<OrderPartList>().Where(p => p.phoneOrderID == phoneOrderID).ToArray();
        }

        /// <summary>
        /// Logs in as jan, waits for job 1001 (the day's first) on the phone, stores what prepare
        /// stores and opens the job from its row on Start.
        /// </summary>
        static void OpenJob(AppSession app, Action prepare = null)
        {
            app.LogIn();
            // db is read with ?. because it may not be open yet right after login; the wait ends
            // once job 1001 has been downloaded.
            app.WaitUntil(() => { lock (DbSynchro.SyncObject) return DbSynchro.db?.Table<Zlecenia>().Where(z => z.zlecenieID == 1001).Count() == 1; }, "job 1001 on the phone");
            // The test's rows are stored after the download has brought job 1001 and before the
            // job screen opens, so the screen reads them when it loads.
            prepare?.Invoke();
            app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the day's jobs");
            app.Run("tap calendarView 0");
            app.WaitFor<Zlecenie>();
        }

        [Fact]
        public void SeeAnOrderFromTheJob()
        {
            using (var app = new AppSession())
            {
                int id = 0;
                OpenJob(app, () =>
                {
                    // A sent order with office number 7 and two parts, later given an order number
                    // and a delivery date.
                    id = StoreOrder(1001, true, 7, ("Filtr", 2m), ("Uszczelka", 10m));
                    lock (DbSynchro.SyncObject)
                    {
                        var o = Stored(id);
                        o.orderID = "ZAM/7/2026";
                        o.delivery = new DateTime(2026, 3, 5);
                        DbSynchro.db.Update(o);
                    }
                    // An order of another job, which must not appear in job 1001's list.
                    StoreOrder(1002);
                });
                // The date is formatted with the phone's culture, as the app shows it.
                var date = new DateTime(2026, 3, 5).ToString("d", Host.Phone);
                var screen = app.Run("screen");
                Assert.Contains("numberV TextView \"Zamówienie nr ZAM/7/2026\"", screen);
                Assert.Contains("dateV TextView \"Termin: " + date + "\"", screen);
                // On the job screen a sent order with an office number reads "ZAKOŃCZONE", and a
                // new unsent one reads "W TOKU".
                Assert.Contains("sendV TextView \"Wysłane: ZAKOŃCZONE\"", screen);
                // Only the rows after listaZamowien are searched, so a single order row shows that
                // job 1002's order is left out.
                Assert.DoesNotContain("row 1:", screen.Substring(screen.IndexOf("listaZamowien")));
                app.Run("tap listaZamowien 0");
                app.WaitFor<JobPartOrder>();
                // The order screen receives the job id and the order's phone key as intent extras.
                Assert.Equal((1001, id), Host.Invoke(() => (Host.Top.Intent.GetIntExtra("zlecenieID", 0), Host.Top.Intent.GetIntExtra("phoneOrderID", 0))));
                screen = app.Run("screen");
                Assert.Contains("tvNrParts TextView \"Nr zamówienia: ZAM/7/2026\"", screen);
                Assert.Contains("tvPartDate TextView \"Termin dostawy: " + date + "\"", screen);
                Assert.Contains("tvSend TextView \"Wysłane: TAK\"", screen);
                Assert.Contains("tvReceived TextView \"Przyjęte: TAK\"", screen);
                // A sent order hides the empty-list hint and the add button.
                Assert.Contains("textViewDodajTowary TextView (gone)", screen);
                Assert.Contains("fabEkspert FloatingActionButton (gone)", screen);
                Assert.Contains("tv_zamownienie_nazwa TextView \"Filtr\\n\"", screen);
                Assert.Contains("tv_Towr_ile EditText \"10\"", screen);
                // A sent order is read-only: a row tap opens no editor.
                app.Run("tap listOrders 0");
                Assert.Empty(Host.Dialogs);
            }
        }

        [Fact]
        public void ANewOrderAsksForParts()
        {
            using (var app = new AppSession())
            {
                OpenJob(app);
                app.Run("tap noweZamowienieButton");
                app.WaitFor<JobPartOrder>();
                Order order;
                lock (DbSynchro.SyncObject) order = DbSynchro.db.Table<Order>().Single();
                Assert.Equal(1001, order.zlecenieID);
                Assert.False(order.send);
                var screen = app.Run("screen");
                Assert.Contains("textViewDodajTowary TextView \"Brak części. Dodaj je przyciskiem +\"", screen);
                Assert.Contains("tvSend TextView \"Wysłane: NIE\"", screen);
                Assert.Contains("tvReceived TextView \"Przyjęte: NIE\"", screen);
                Assert.Contains("tvPartDate TextView \"Termin dostawy: \"", screen);
                app.Run("back");
                app.WaitFor<Zlecenie>();
                Assert.Contains("sendV TextView \"Wysłane: W TOKU\"", app.Run("screen"));
            }
        }

        [Fact]
        public void EditAPartOfAnUnsentOrder()
        {
            using (var app = new AppSession())
            {
                int first = 0, id = 0;
                OpenJob(app, () =>
                {
                    // The first order is dated a day earlier, so the newer order is in row 0 of
                    // the job's list and is the one opened.
                    first = StoreOrder(1001, false, 0, ("Pasek", 1m));
                    id = StoreOrder(1001, false, 0, ("Filtr", 2m));
                    lock (DbSynchro.SyncObject)
                    {
                        var o = Stored(first);
                        o.date = DateTime.Now.AddDays(-1);
                        DbSynchro.db.Update(o);
                    }
                });
                app.Run("tap listaZamowien 0");
                app.WaitFor<JobPartOrder>();
                // Tapping a part of an unsent order opens an editor whose fields #2 and #4 hold
                // its name and quantity.
                app.Run("tap listOrders 0");
                Assert.Contains("#2 EditText \"Filtr\"", app.LastScreen);
                Assert.Contains("#4 EditText \"2\"", app.LastScreen);
                var screen = app.Run("type #2 Filtr oleju", "type #4 1.5", "dialog positive");
                Assert.Contains("tv_zamownienie_nazwa TextView \"Filtr oleju\"", screen);
                Assert.Contains("tv_Towr_ile EditText \"1.5\"", screen);
                var part = StoredParts(id).Single();
                Assert.Equal("Filtr oleju", part.name);
                Assert.Equal(1.5m, part.qnty);
                // The edit sets the edited order's modified to now, and the other order keeps the
                // hour-old value from StoreOrder.
                Assert.True(DateTime.Now - Stored(id).modified < TimeSpan.FromMinutes(1));
                Assert.True(DateTime.Now - Stored(first).modified > TimeSpan.FromMinutes(30));
                // A cleared quantity changes nothing.
                screen = app.Run("tap listOrders 0", "type #4 ", "dialog positive");
                Assert.Contains("tv_Towr_ile EditText \"1.5\"", screen);
                Assert.Equal(1.5m, StoredParts(id).Single().qnty);
            }
        }

        [Fact]
        public void AddedPartsAreSentAndTheOrderNumbered()
        {
            using (var app = new AppSession())
            {
                OpenJob(app);
                app.Run("tap noweZamowienieButton");
                app.WaitFor<JobPartOrder>();
                app.Run("tap fabEkspert");
                app.WaitFor<JobAddPartOrder>();
                app.Run("type partName Filtr", "type partQty 2.5", "tap partAdd");
                Assert.Contains("toast: Dodano część", app.LastScreen);
                // Leaving the add screen with "back" sends the order, and the test waits for send
                // to turn true.
                app.Run("type partName Uszczelka", "type partQty 4", "tap partAdd", "back");
                app.WaitFor<JobPartOrder>();
                int id;
                lock (DbSynchro.SyncObject) id = DbSynchro.db.Table<Order>().Single().phoneOrderID;
                app.WaitUntil(() => Stored(id).send, "the order sent");
                // The office numbers the order "ZAM/" plus its partOrderID and the year, so the
                // first order here is ZAM/1 and the current year.
                var number = "ZAM/1/" + DateTime.Today.Year;
                JsonObject office;
                lock (app.Office.Sync) office = (JsonObject)app.Office.Arr("partOrders").Single();
                Assert.Equal(1001, (int)office["zlecenieID"]);
                Assert.Equal(new[] { ("Filtr", 2.5m), ("Uszczelka", 4m) }, office["ApiOrderProductList"].AsArray().Select(l => ((string)l["name"], (decimal)l["qnty"])).ToArray());
                var order = Stored(id);
                Assert.Equal(1, order.partOrderID);
                Assert.Equal(number, order.orderID);
                // The parts receive the office's list ids, 1 and 2.
                Assert.Equal(new[] { 1, 2 }, StoredParts(id).Select(p => p.partOrderListID).OrderBy(x => x).ToArray());
                app.WaitUntil(() => app.Phone.Screen().Contains("tvSend TextView \"Wysłane: TAK\""), "the order shown as sent");
                var screen = app.Run("screen");
                Assert.Contains("tvNrParts TextView \"Nr zamówienia: " + number + "\"", screen);
                Assert.Contains("tv_zamownienie_nazwa TextView \"Uszczelka\\n\"", screen);
                Assert.Contains("fabEkspert FloatingActionButton (gone)", screen);
                app.Run("back");
                app.WaitFor<Zlecenie>();
                Assert.Contains("numberV TextView \"Zamówienie nr " + number + "\"", app.Run("screen"));
            }
        }

        [Theory]
        [InlineData("", "2")]
        [InlineData("Filtr", "0")]
        public void APartNeedsANameAndAQuantity(string name, string qnty)
        {
            using (var app = new AppSession())
            {
                OpenJob(app);
                app.Run("tap noweZamowienieButton");
                app.WaitFor<JobPartOrder>();
                app.Run("tap fabEkspert");
                app.WaitFor<JobAddPartOrder>();
                app.Run("type partName " + name, "type partQty " + qnty, "tap partAdd");
                Assert.Contains("toast: Podaj nazwę i ilość", app.LastScreen);
                lock (DbSynchro.SyncObject) Assert.Empty(DbSynchro.db.Table<OrderPartList>().ToList());
            }
        }

        [Fact]
        public void PartsAddedOfflineGoWithTheJobsSend()
        {
            using (var app = new AppSession())
            {
                int sent = 0, other = 0;
                OpenJob(app, () =>
                {
                    // An already sent order of this job and an unsent order of job 1002 check that
                    // the job's send touches only this job's unsent orders.
                    sent = StoreOrder(1001, true, 5, ("Pasek", 1m));
                    other = StoreOrder(1002, false, 0, ("Wentylator", 1m));
                });
                app.Run("tap noweZamowienieButton");
                app.WaitFor<JobPartOrder>();
                // The phone key of the new order is read from the open screen's intent.
                int id = Host.Invoke(() => Host.Top.Intent.GetIntExtra("phoneOrderID", 0));
                app.Run("tap fabEkspert");
                app.WaitFor<JobAddPartOrder>();
                // While offline the part is stored and listed, but the order stays unsent.
                app.Run("offline", "type partName Filtr", "type partQty 2", "tap partAdd", "back");
                app.WaitFor<JobPartOrder>();
                app.WaitUntil(() => app.Phone.Screen().Contains("tv_zamownienie_nazwa TextView \"Filtr\\n\""), "the part listed");
                Assert.False(Stored(id).send);
                Assert.Contains("tvSend TextView \"Wysłane: NIE\"", app.Run("screen"));
                app.Run("back", "online");
                app.WaitFor<Zlecenie>();
                // Two taps on the work button, then the stop and send buttons, send the job, and
                // its unsent order goes with it.
                app.Run("tap pracaButton", "tap pracaButton", "tap przerwijButton", "tap wyslijButton");
                app.WaitUntil(() => Stored(id).send, "the order sent with the job");
                Assert.False(Stored(other).send);
                // The already sent order keeps its office number, and only the offline part
                // reaches the office.
                Assert.Equal(5, Stored(sent).partOrderID);
                lock (app.Office.Sync)
                    Assert.Equal(new[] { "Filtr" }, app.Office.Arr("partOrders").Select(o => (string)o["ApiOrderProductList"][0]["name"]).ToArray());
            }
        }

        [Fact]
        public async Task TheOfficesOrderStatusIsDownloaded()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int id = StoreOrder(1001, false, 0, ("Filtr", 2m));
                // The order is sent directly, without any screen, so the office holds it and can
                // change it.
                await DbSynchro.SendPartOrders(Host.Top, 1001);
                lock (app.Office.Sync)
                {
                    var order = (JsonObject)app.Office.Arr("partOrders").Single();
                    order["delivery"] = "2026-03-05 00:00:00";
                    order["ApiOrderProductList"][0]["qnty"] = 3;
                    // Order 9 belongs to job 1002 and has one part; order 10 belongs to job 1005
                    // and has no parts.
                    app.Office.Arr("partOrders").Add(new JsonObject { ["partOrderID"] = 9, ["orderID"] = "ZAM/9", ["zlecenieID"] = 1002, ["send"] = true, ["date"] = OfficeData.Now(), ["modified"] = OfficeData.Now(), ["ApiOrderProductList"] = new JsonArray(new JsonObject { ["name"] = "Pompa", ["qnty"] = 1, ["partOrderListID"] = 20, ["partOrderID"] = 9 }) });
                    app.Office.Arr("partOrders").Add(new JsonObject { ["partOrderID"] = 10, ["orderID"] = "ZAM/10", ["zlecenieID"] = 1005, ["send"] = true, ["date"] = OfficeData.Now(), ["modified"] = OfficeData.Now() });
                }
                // The download brings the delivery date and the changed quantity into the stored
                // order, and stores order 9 with its part.
                await DbSynchro.GetPartOrdersList(Host.Top);
                Assert.Equal(new DateTime(2026, 3, 5), Stored(id).delivery);
                Assert.Equal(3m, StoredParts(id).Single().qnty);
                Order office;
                lock (DbSynchro.SyncObject)
                {
                    // Only two orders end up stored, the sent one and order 9, so order 10 is not
                    // stored.
                    Assert.Equal(2, DbSynchro.db.Table<Order>().Count());
                    office = DbSynchro.db.Table<Order>().Where(o => o.partOrderID == 9).Single();
                }
                Assert.Equal("Pompa", StoredParts(office.phoneOrderID).Single().name);
                app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the day's jobs");
                app.Run("tap calendarView 0");
                app.WaitFor<Zlecenie>();
                // The downloaded delivery date shows on the job screen in the phone's date format.
                Assert.Contains("dateV TextView \"Termin: " + new DateTime(2026, 3, 5).ToString("d", Host.Phone) + "\"", app.Run("screen"));
            }
        }
    }
}
