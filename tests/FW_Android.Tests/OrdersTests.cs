using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using Android.Content;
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
                var order = new Order { zlecenieID = zlecenieID, date = DateTime.Now, modified = DateTime.Now.AddHours(-1), send = send, partOrderID = partOrderID };
                DbSynchro.db.Insert(order);
                foreach (var p in parts)
                    DbSynchro.db.Insert(new OrderPartList { phoneOrderID = order.phoneOrderID, name = p.name, qnty = p.qnty, modified = DateTime.Now });
                return order.phoneOrderID;
            }
        }

        static Order Stored(int phoneOrderID) { lock (DbSynchro.SyncObject) return DbSynchro.db.Find<Order>(phoneOrderID); }

        static OrderPartList[] StoredParts(int phoneOrderID)
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<OrderPartList>().Where(p => p.phoneOrderID == phoneOrderID).ToArray();
        }

        /// <summary>Logged in as jan, on Start, then the order screen opened with its extras.</summary>
        static void OpenOrder(AppSession app, int zlecenieID, int phoneOrderID)
        {
            Host.Invoke(() =>
            {
                var intent = new Intent(Host.Top, typeof(JobPartOrder));
                intent.PutExtra("zlecenieID", zlecenieID);
                intent.PutExtra("phoneOrderID", phoneOrderID);
                Host.Top.StartActivity(intent);
            });
            app.WaitFor<JobPartOrder>();
        }

        [Fact]
        public void SeeAnOrderWithItsPartsAndHeader()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int id = StoreOrder(1001, true, 7, ("Filtr", 2m), ("Uszczelka", 10m));
                lock (DbSynchro.SyncObject)
                {
                    var o = Stored(id);
                    o.orderID = "ZAM/7/2026";
                    o.delivery = new DateTime(2026, 3, 5);
                    DbSynchro.db.Update(o);
                }
                OpenOrder(app, 1001, id);
                var screen = app.Run("screen");
                Assert.Contains("tvNrParts TextView \"Nr zamówienia: ZAM/7/2026\"", screen);
                Assert.Contains("tvPartDate TextView \"Termin dostawy: " + new DateTime(2026, 3, 5).ToString("d", Host.Phone) + "\"", screen);
                Assert.Contains("tvSend TextView \"Wysłane: TAK\"", screen);
                Assert.Contains("tvReceived TextView \"Przyjęte: TAK\"", screen);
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
        public void AnOrderWithoutPartsAsksForThem()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int id = StoreOrder(1001);
                OpenOrder(app, 1001, id);
                var screen = app.Run("screen");
                Assert.Contains("textViewDodajTowary TextView \"Brak części. Dodaj je przyciskiem +\"", screen);
                Assert.Contains("tvSend TextView \"Wysłane: NIE\"", screen);
                Assert.Contains("tvReceived TextView \"Przyjęte: NIE\"", screen);
                Assert.Contains("tvPartDate TextView \"Termin dostawy: \"", screen);
            }
        }

        [Fact]
        public void EditAPartOfAnUnsentOrder()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int first = StoreOrder(1001, false, 0, ("Pasek", 1m));
                int id = StoreOrder(1001, false, 0, ("Filtr", 2m));
                OpenOrder(app, 1001, id);
                app.Run("tap listOrders 0");
                Assert.Contains("#2 EditText \"Filtr\"", app.LastScreen);
                Assert.Contains("#4 EditText \"2\"", app.LastScreen);
                var screen = app.Run("type #2 Filtr oleju", "type #4 1.5", "dialog positive");
                Assert.Contains("tv_zamownienie_nazwa TextView \"Filtr oleju\"", screen);
                Assert.Contains("tv_Towr_ile EditText \"1.5\"", screen);
                var part = StoredParts(id).Single();
                Assert.Equal("Filtr oleju", part.name);
                Assert.Equal(1.5m, part.qnty);
                Assert.True(DateTime.Now - Stored(id).modified < TimeSpan.FromMinutes(1));
                Assert.True(DateTime.Now - Stored(first).modified > TimeSpan.FromMinutes(30));
            }
        }

        [Fact]
        public void AddedPartsAreSentAndTheOrderNumbered()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int id = StoreOrder(1001);
                OpenOrder(app, 1001, id);
                app.Run("tap fabEkspert");
                app.WaitFor<JobAddPartOrder>();
                app.Run("type partName Filtr", "type partQty 2.5", "tap partAdd");
                Assert.Contains("toast: Dodano część", app.LastScreen);
                app.Run("type partName Uszczelka", "type partQty 4", "tap partAdd", "back");
                app.WaitFor<JobPartOrder>();
                app.WaitUntil(() => Stored(id).send, "the order sent");
                var year = DateTime.Today.Year;
                JsonObject office;
                lock (app.Office.Sync) office = (JsonObject)app.Office.Arr("partOrders").Single();
                Assert.Equal(1001, (int)office["zlecenieID"]);
                Assert.Equal(new[] { ("Filtr", 2.5m), ("Uszczelka", 4m) }, office["ApiOrderProductList"].AsArray().Select(l => ((string)l["name"], (decimal)l["qnty"])).ToArray());
                var order = Stored(id);
                Assert.Equal(1, order.partOrderID);
                Assert.Equal("ZAM/1/" + year, order.orderID);
                Assert.Equal(new[] { 1, 2 }, StoredParts(id).Select(p => p.partOrderListID).OrderBy(x => x).ToArray());
                app.WaitUntil(() => app.Phone.Screen().Contains("tvSend TextView \"Wysłane: TAK\""), "the order shown as sent");
                var screen = app.Run("screen");
                Assert.Contains("tvNrParts TextView \"Nr zamówienia: ZAM/1/" + year + "\"", screen);
                Assert.Contains("tv_zamownienie_nazwa TextView \"Uszczelka\\n\"", screen);
                Assert.Contains("fabEkspert FloatingActionButton (gone)", screen);
            }
        }

        [Theory]
        [InlineData("", "2")]
        [InlineData("Filtr", "0")]
        public void APartNeedsANameAndAQuantity(string name, string qnty)
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int id = StoreOrder(1001);
                OpenOrder(app, 1001, id);
                app.Run("tap fabEkspert");
                app.WaitFor<JobAddPartOrder>();
                app.Run("type partName " + name, "type partQty \"" + qnty + "\"", "tap partAdd");
                Assert.Contains("toast: Podaj nazwę i ilość", app.LastScreen);
                Assert.Empty(StoredParts(id));
            }
        }

        [Fact]
        public async Task OnlyTheJobsUnsentOrdersAreSentAndOfflineNothing()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                int sent = StoreOrder(1001, true, 5, ("Pasek", 1m));
                int other = StoreOrder(1002, false, 0, ("Wentylator", 1m));
                int id = StoreOrder(1001, false, 0, ("Filtr", 2m));
                var context = Host.Top;
                app.Run("offline");
                await DbSynchro.SendPartOrders(context, 1001);
                Assert.False(Stored(id).send);
                app.Run("online");
                await DbSynchro.SendPartOrders(context, 1001);
                Assert.True(Stored(id).send);
                Assert.False(Stored(other).send);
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
                await DbSynchro.SendPartOrders(Host.Top, 1001);
                lock (app.Office.Sync)
                {
                    var order = (JsonObject)app.Office.Arr("partOrders").Single();
                    order["delivery"] = "2026-03-05 00:00:00";
                    order["ApiOrderProductList"][0]["qnty"] = 3;
                    app.Office.Arr("partOrders").Add(new JsonObject { ["partOrderID"] = 9, ["orderID"] = "ZAM/9", ["zlecenieID"] = 1002, ["send"] = true, ["date"] = OfficeData.Now(), ["modified"] = OfficeData.Now(), ["ApiOrderProductList"] = new JsonArray(new JsonObject { ["name"] = "Pompa", ["qnty"] = 1, ["partOrderListID"] = 20, ["partOrderID"] = 9 }) });
                    app.Office.Arr("partOrders").Add(new JsonObject { ["partOrderID"] = 10, ["orderID"] = "ZAM/10", ["zlecenieID"] = 1005, ["send"] = true, ["date"] = OfficeData.Now(), ["modified"] = OfficeData.Now() });
                }
                await DbSynchro.GetPartOrdersList(Host.Top);
                Assert.Equal(new DateTime(2026, 3, 5), Stored(id).delivery);
                Assert.Equal(3m, StoredParts(id).Single().qnty);
                Order office;
                lock (DbSynchro.SyncObject)
                {
                    Assert.Equal(2, DbSynchro.db.Table<Order>().Count());
                    office = DbSynchro.db.Table<Order>().Where(o => o.partOrderID == 9).Single();
                }
                Assert.Equal("Pompa", StoredParts(office.phoneOrderID).Single().name);
                OpenOrder(app, 1001, id);
                Assert.Contains("tvPartDate TextView \"Termin dostawy: " + new DateTime(2026, 3, 5).ToString("d", Host.Phone) + "\"", app.Run("screen"));
            }
        }
    }
}
