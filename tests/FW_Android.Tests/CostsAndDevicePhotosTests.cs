/*
 * Tests a job's costs screen and the photos of a job's device. JobScreen.Open logs in, waits for
 * job 1001, lets the test seed the phone's database, and then taps 1001's row on Start. Cost tests
 * check the phone's Costs table and, after the job is sent, the office's costs array. Photo tests
 * check the blob container for job 1001's device 501 at Constans.storageAddress, and the view
 * intent that opens an uploaded photo.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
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
    static class JobScreen
    {
        /// <summary>Logs in as jan and opens today's job 1001 from its row on Start.</summary>
        public static void Open(AppSession app, Action prepare = null)
        {
            app.LogIn();
            // Counts rather than reading db directly, and db?. keeps the poll from failing while
            // the database is still unopened.
            app.WaitUntil(() => { lock (DbSynchro.SyncObject) return DbSynchro.db?.Table<Zlecenia>().Count(z => z.zlecenieID == 1001) == 1; }, "job 1001 on the phone");
            // Runs once job 1001 is on the phone and before its screen opens, so seeded rows are
            // already there when the screen loads.
            prepare?.Invoke();
            int row;
            // The row index is found by the order Start is expected to use: technician 1's jobs
            // dated today, sorted by date. If two of today's jobs come earlier than 1001, it is
            // row 2.
            lock (DbSynchro.SyncObject)
                row = DbSynchro.db.Table<Zlecenia>().Where(z => z.serwisantID == 1).ToList().Where(z => DateTime.Parse(z.data).Date == DateTime.Today)
                    .OrderBy(z => DateTime.Parse(z.data)).ToList().FindIndex(z => z.zlecenieID == 1001);
            app.WaitUntil(() => app.Phone.Screen().Contains("row " + row + ":"), "the job's row");
            app.Run("tap calendarView " + row);
            app.WaitFor<Zlecenie>();
        }
    }

    /// <summary>The costs of a job: listed, added, deleted on their screen and sent with the job.</summary>
    public class CostsTests
    {
        /// <summary>
        /// All costs on the phone, including those of other jobs.
        /// </summary>
        static Costs[] Costs()
        {
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<Costs>().ToList().ToArray();
        }

        /// <summary>
        /// Fills the three fields and taps add. It returns the screen as it is after the tap.
        /// </summary>
        static string Add(AppSession app, string name, string description, string amount)
            => app.Run("type kosztNazwa " + name, "type kosztOpis " + description, "type kosztKwota " + amount, "tap dodajKoszt");

        [Fact]
        public void CostsAreAddedDeletedAndSentWithTheJob()
        {
            using (var app = new AppSession())
            {
                // A cost of the other job stays off this job's list and out of its sending.
                JobScreen.Open(app, () => { lock (DbSynchro.SyncObject) DbSynchro.db.Insert(new Costs { nazwa = "Prom", kwota = 5, zlecenieID = 1002, modified = DateTime.Now }); });
                app.Run("tap kosztyButton");
                app.WaitFor<CostsActivity>();
                // The amount uses a decimal comma; "12,50" is then listed as "12,5".
                Add(app, "Parking", "Centrum", "12,50");
                var screen = Add(app, "Autostrada", "A2", "30");
                Assert.Contains("costnazwa TextView \"Parking\"", screen);
                Assert.Contains("costkwota TextView \"12,5\"", screen);
                Assert.Contains("costnazwa TextView \"Autostrada\"", screen);
                Assert.DoesNotContain("Prom", screen);
                // After an add the name field is empty again and shows its hint.
                Assert.Contains("kosztNazwa EditText hint \"Nazwa\"", screen);

                app.Run("tap deletecost 0", "dialog negative");
                // Declining the dialog keeps all three costs: Parking, Autostrada and the seeded
                // Prom.
                Assert.Equal(3, Costs().Length);
                // Confirming deletes row 0, which is Parking.
                screen = app.Run("tap deletecost 0", "dialog positive");
                Assert.DoesNotContain("Parking", screen);
                Assert.Equal(new[] { "Autostrada", "Prom" }, Costs().Select(c => c.nazwa).OrderBy(n => n));

                app.Run("back");
                app.WaitFor<Zlecenie>();
                // Starting and stopping work, interrupting and sending send the job, as in the
                // background tests.
                app.Run("tap pracaButton", "tap pracaButton", "tap przerwijButton", "tap wyslijButton");
                app.WaitUntil(() => { lock (app.Office.Sync) return app.Office.Arr("synchroLog").Count == 1; }, "the job sent");
                JsonObject sent;
                // Single fails unless exactly one cost of job 1001 reached the office, so Prom of
                // job 1002 was not sent.
                lock (app.Office.Sync) sent = app.Office.Where("costs", "zlecenieID", 1001).Single();
                Assert.Equal("Autostrada", (string)sent["nazwa"]);
                Assert.Equal("A2", (string)sent["opis"]);
                Assert.Equal(30m, (decimal)sent["kwota"]);
            }
        }

        /// <summary>
        /// A name of only spaces counts as missing, and "dużo" is not a number, so both are
        /// refused.
        /// </summary>
        [Theory]
        [InlineData("  ", "12,50")]
        [InlineData("Parking", "dużo")]
        public void CostWithoutNameOrAmountIsRefused(string name, string amount)
        {
            using (var app = new AppSession())
            {
                JobScreen.Open(app);
                app.Run("tap kosztyButton");
                app.WaitFor<CostsActivity>();
                Add(app, name, "Centrum", amount);
                Assert.Contains("Podaj nazwę i kwotę kosztu", Host.Toasts);
                Assert.Empty(Costs());
            }
        }
    }

    /// <summary>The photos of a device of the job, kept in blob storage.</summary>
    public class DevicePhotosTests
    {
        /// <summary>
        /// The container is named after job 1001 and device 501.
        /// </summary>
        static CloudBlobContainer Container()
            => CloudStorageAccount.Parse(Constans.storageAddress).CreateCloudBlobClient().GetContainerReference("job1001deviceid501");

        /// <summary>
        /// Writes an 8x8 JPEG to a new temp file and returns its path.
        /// </summary>
        static string Photo()
        {
            var path = Path.Combine(Path.GetTempPath(), "fw-device-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var f = File.Create(path))
                Android.Graphics.Bitmap.CreateBitmap(8, 8, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, f);
            return path;
        }

        [Theory]
        [InlineData("positive", "camera")]
        [InlineData("negative", "gallery")]
        public void PhotoIsUploadedListedAndOpened(string button, string source)
        {
            // The container is removed before the session so the test can see the screen create
            // it.
            Container().DeleteIfExistsAsync().Wait();
            using (var app = new AppSession())
            {
                JobScreen.Open(app);
                app.Run("longtap listaUrzadzen 0");
                app.WaitFor<UrzadzenieZdjecia>();
                // Long-tapping the first device opens the photos screen with that device's id as a
                // string extra.
                Assert.Equal("501", Host.Invoke(() => Host.Top.Intent.GetStringExtra("deviceID")));
                // A new device: its container is made, public, and lists nothing.
                app.WaitUntil(() => Container().ExistsAsync().Result, "the device's container");
                Assert.Equal(BlobContainerPublicAccessType.Blob, Container().GetPermissionsAsync().Result.PublicAccess);

                var picture = Photo();
                // The dialog's positive button picks the camera and the negative one the gallery;
                // the next command hands the picture to that source.
                app.Run("tap fab", "dialog " + button, source + " " + picture);
                app.WaitUntil(() => Container().ListBlobsSegmentedAsync(null).Result.Results.Any(), "the uploaded photo");
                Assert.Contains("Uploading ........", Host.Toasts);
                var blob = (CloudBlockBlob)Container().ListBlobsSegmentedAsync(null).Result.Results.Single();
                // A gallery picture keeps its file name. A camera picture is stored under a
                // generated myPhoto_ name.
                if (source == "gallery") Assert.Equal(Path.GetFileName(picture), blob.Name);
                else Assert.Matches("^myPhoto_[0-9A-Za-z_-]+\\.jpg$", blob.Name);
                // The uploaded blob's size equals the local file's size.
                Assert.Equal(new FileInfo(picture).Length, blob.Properties.Length);
                app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the photo listed after its upload");

                app.Run("back", "longtap listaUrzadzen 0");
                app.WaitFor<UrzadzenieZdjecia>();
                app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the photo listed");
                app.Run("tap my_recycler_view 0");
                Intent opened;
                // The last intent sent outside the app is the one the photo's tap produced.
                lock (Host.OutsideIntents) opened = Host.OutsideIntents.Last();
                Assert.Equal(Intent.ActionView, opened.Action);
                Assert.Equal(blob.Uri.ToString(), opened.Data.ToString());
                using (var http = new HttpClient())
                    Assert.Equal(File.ReadAllBytes(picture), http.GetByteArrayAsync(opened.Data.ToString()).Result);
            }
        }

        [Fact]
        public void APhotoThatCannotBeReadIsReported()
        {
            using (var app = new AppSession())
            {
                JobScreen.Open(app);
                app.Run("longtap listaUrzadzen 0");
                app.WaitFor<UrzadzenieZdjecia>();
                // A path whose file has been deleted, so the upload cannot read it.
                var gone = Photo();
                File.Delete(gone);
                app.Run("tap fab", "dialog negative", "gallery " + gone);
                // The failure is reported as a toast that names the missing file.
                app.WaitUntil(() => { lock (Host.Toasts) return Host.Toasts.Any(t => t.Contains(Path.GetFileName(gone))); }, "the failure");
            }
        }
    }
}
