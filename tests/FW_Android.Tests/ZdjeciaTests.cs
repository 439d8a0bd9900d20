/*
 * Tests the job photo screen and the location photo screen by driving the app with text commands
 * through an AppSession. Helpers write a small temporary JPEG, count the list rows in the text
 * screen dump, and read or insert Zdjecia rows under DbSynchro.SyncObject, because the app under
 * test uses the same database. Navigation helpers open job 1001 from Start. Reopen restarts the
 * photo screen with intent extras, so rows inserted directly into the database are listed.
 * Location tests give job 1001 a random location number, check the blob container named after it,
 * and delete that container once the session is disposed.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Media;
using FW_Android.Activities;
using FW_Android.Klasy;
using SkiaSharp;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The job's photos (Zdjecia) and the location's photos in blob storage (Lokalizacja).</summary>
    public class ZdjeciaTests
    {
        /// <summary>A small JPEG in the temp folder, as a camera or the gallery hands it over.</summary>
        static string Jpeg()
        {
            // A new GUID in the name gives each call its own file, so comparing a row's path or
            // bytes with this file matches only this picture.
            var path = Path.Combine(Path.GetTempPath(), "fw-foto-" + Guid.NewGuid().ToString("N") + ".jpg");
            // An 8×8 bitmap encoded as JPEG at quality 80 is enough. Only a decodable file with
            // known bytes is needed, not its content.
            using (var bmp = new SKBitmap(8, 8))
            using (var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 80))
                File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>
        /// Only lines that begin with four spaces and "row " are counted. These are the list rows
        /// in the screen dump, so other text mentioning a row is not counted.
        /// </summary>
        static int Rows(AppSession app) => app.Phone.Screen().Split('\n').Count(l => l.StartsWith("    row "));

        static Klasy.Baza.Zdjecia[] Photos(int job)
        {
            // ToArray runs inside the lock, so the query finishes before the app can touch the
            // table again.
            lock (DbSynchro.SyncObject) return DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Where(z => z.zlecenieID == job).ToArray();
        }

        static Klasy.Baza.Zdjecia Store(int job, string path)
        {
            // The row is written straight to the database, bypassing the screen. serwisantID 1 is
            // the logged-in mechanic, and path may be null to model a row that has no file.
            var z = new Klasy.Baza.Zdjecia { zlecenieID = job, serwisantID = 1, sciezka = path };
            // PicksAPhotoForTheReport later compares the returned object's id with a preference,
            // so it relies on this insert filling the object's id.
            lock (DbSynchro.SyncObject) DbSynchro.db.Insert(z);
            return z;
        }

        /// <summary>Logs in as jan and opens job 1001, the first of the day's jobs on Start.</summary>
        static void OpenJob(AppSession app)
        {
            app.LogIn();
            // Tapping the calendar list before its first row is rendered would have nothing to
            // tap, so the wait comes first.
            app.WaitUntil(() => app.Phone.Screen().Contains("row 0:"), "the day's jobs");
            app.Run("tap calendarView 0");
            app.WaitFor<Zlecenie>();
            // The intent extra is read on the host thread to confirm the tapped row opened job
            // 1001.
            Assert.Equal(1001, Host.Invoke(() => Host.Top.Intent.GetIntExtra("ZlecenieID", 0)));
        }

        /// <summary>Opens the photos of job 1001 from the job screen.</summary>
        static void OpenPhotos(AppSession app)
        {
            OpenJob(app);
            app.Run("tap zdjeciaButton");
            app.WaitFor<Zdjecia>();
        }

        /// <summary>Opens the photos again, after the rows were stored, in the given mode.</summary>
        static void Reopen(AppSession app, bool reportPictures = false)
        {
            app.Run("back");
            app.WaitFor<Zlecenie>();
            // The photo screen is started directly with the zlecenieID, serwisantID and
            // reportPictures extras. This key is spelled differently from the "ZlecenieID" extra
            // that Start puts on the job screen.
            Host.Invoke(() => Host.Top.StartActivity(new Intent(Host.Top, typeof(Zdjecia))
                .PutExtra("zlecenieID", 1001).PutExtra("serwisantID", 1).PutExtra("reportPictures", reportPictures)));
            app.WaitFor<Zdjecia>();
        }

        /// <summary>
        /// Each case picks its source in the chooser dialog: positive for camera, negative for
        /// gallery. A source command without a file path acts as a cancelled pick.
        /// </summary>
        [Theory]
        [InlineData("camera", "positive")]
        [InlineData("gallery", "negative")]
        public void AddsAPhotoOfTheJobUnsynchronized(string source, string button)
        {
            using (var app = new AppSession())
            {
                OpenPhotos(app);
                // The cancelled pick must neither raise an error nor store a row.
                Assert.DoesNotContain("error:", app.Run("tap fab", "dialog " + button, source)); // no file: cancelled
                Assert.Empty(Photos(1001));
                var picture = Jpeg();
                app.Run("tap fab", "dialog " + button, source + " " + picture);
                app.WaitUntil(() => Photos(1001).Length == 1, "the photo's row");
                var row = Photos(1001)[0];
                Assert.Equal(1, row.serwisantID);
                Assert.False(row.synchronized);
                // A gallery pick keeps the picked file's own path. A camera shot is stored as
                // another file with the same bytes.
                if (source == "gallery") Assert.Equal(picture, row.sciezka);
                else Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(row.sciezka));
                app.WaitUntil(() => Rows(app) == 1, "the photo on the screen");
                // the screen is back from the camera or the gallery: a second photo can be added
                app.Run("tap fab", "dialog negative", "gallery " + Jpeg());
                app.WaitUntil(() => Photos(1001).Length == 2, "the second photo's row");
            }
        }

        [Fact]
        public void DescribesAPhotoInItsExifAndDeletesIt()
        {
            using (var app = new AppSession())
            {
                OpenPhotos(app);
                var picture = Jpeg();
                app.Run("tap fab", "dialog negative", "gallery " + picture);
                app.WaitUntil(() => Rows(app) == 1, "the photo on the screen");
                // Tapping the row, then positive, opens the description input. The text is typed
                // into the first input and saved with the second positive.
                app.Run("tap recyclerView 0", "dialog positive", "type #0 Kociol w piwnicy", "dialog positive");
                // The description is written into the picture file's EXIF Model tag, not into the
                // database row.
                Assert.Equal("Kociol w piwnicy", new ExifInterface(picture).GetAttribute("Model"));
                Assert.Contains("dialog AlertDialog \"Opis zdjęcia\": Kociol w piwnicy", app.Run("tap recyclerView 0"));
                // Neutral then positive deletes the photo. The row and the list entry go, but the
                // file itself stays on disk.
                app.Run("dialog neutral", "dialog positive");
                Assert.Empty(Photos(1001));
                Assert.Equal(0, Rows(app));
                Assert.True(File.Exists(picture));
            }
        }

        [Fact]
        public void PicksAPhotoForTheReport()
        {
            using (var app = new AppSession())
            {
                OpenPhotos(app);
                // Two rows are stored for the job. In report mode, tapping list row 1 picks the
                // second one inserted, which relies on the list keeping insertion order.
                Store(1001, Jpeg());
                var picked = Store(1001, Jpeg());
                Reopen(app, reportPictures: true);
                Assert.Contains("dialog AlertDialog \"Dodać zdjęcie do raportu?\"", app.Run("tap recyclerView 1"));
                app.Run("dialog positive");
                app.WaitFor<Zlecenie>();
                // Confirming puts the chosen row's id into the reportPictureID preference and
                // returns to the job screen.
                Assert.Equal(picked.id, app.Prefs.GetInt("reportPictureID", 0));
            }
        }

        [Fact]
        public void TappingAPhotoWithoutAFilePurgesTheRowsWithoutOne()
        {
            using (var app = new AppSession())
            {
                OpenPhotos(app);
                // There are two rows without a path, one for this job and one for job 1002, plus
                // one with a file. After Reopen, job 1001 shows two rows. Tapping the pathless row
                // deletes every pathless row, across both jobs.
                Store(1001, null);
                Store(1002, null);
                var gone = Store(1001, Jpeg());
                Reopen(app);
                Assert.Equal(2, Rows(app));
                app.Run("tap recyclerView 0");
                Assert.Single(Photos(1001));
                Assert.Empty(Photos(1002));
                Assert.Equal(1, Rows(app));
                // A photo whose file was deleted goes the same way.
                File.Delete(gone.sciezka);
                // The remaining row now points at a missing file. Tapping it must raise no error,
                // and it deletes that row too.
                Assert.DoesNotContain("error:", app.Run("tap recyclerView 0"));
                Assert.Empty(Photos(1001));
                Assert.Equal(0, Rows(app));
            }
        }

        [Theory]
        [InlineData("camera", "positive")]
        [InlineData("gallery", "negative")]
        public void LocationPhotosAreListedFromItsContainerAndAddedToIt(string source, string button)
        {
            // A random six-digit number gives a fresh container name, "lokalizacja" plus the
            // number, so runs do not see each other's blobs.
            int location = new Random().Next(100000, 999999);
            var container = new BlobStorage().GetContainer("lokalizacja" + location);
            using (var app = new AppSession())
            {
                // The office's copy of the job is changed under its lock before login, so the job
                // comes down to the phone with this location.
                lock (app.Office.Sync) app.Office.FindJob(1001)["lokalizacjaID"] = location;
                OpenJob(app);
                app.Run("tap lokalizacjaButton");
                app.WaitFor<Lokalizacja>();
                // The container does not exist yet, so the screen reports that there are no
                // location photos.
                app.WaitUntil(() => Host.Toasts.Contains("Brak zdjęć lokalizacji"), "the no-container toast");
                app.Run("tap fabEkspert", "dialog " + button, source); // no file: cancelled
                var picture = Jpeg();
                app.Run("tap fabEkspert", "dialog " + button, source + " " + picture);
                // The upload goes to blob storage, so this wait is given a longer limit of 30000.
                app.WaitUntil(() => Rows(app) == 1, "the uploaded photo on the screen", 30000);
                // Single asserts that exactly one blob exists, which shows the cancelled pick
                // uploaded nothing.
                var blob = container.ListBlobsSegmentedAsync(null).Result.Results.OfType<Microsoft.WindowsAzure.Storage.Blob.CloudBlockBlob>().Single();
                // A gallery upload keeps the file's name. A camera upload gets a name starting
                // with "myPhoto_".
                if (source == "gallery") Assert.Equal(Path.GetFileName(picture), blob.Name);
                else Assert.StartsWith("myPhoto_", blob.Name);
                var stored = new MemoryStream();
                blob.DownloadToStreamAsync(stored).Wait();
                Assert.Equal(File.ReadAllBytes(picture), stored.ToArray());
                // Tapping the row launches a VIEW intent with the blob's URI.
                Assert.Contains("intent: android.intent.action.VIEW " + blob.Uri, app.Run("tap recyclerView 0"));
            }
            // Cleanup runs after the session is disposed, so the app is no longer using the
            // container.
            container.DeleteIfExistsAsync().Wait();
        }

        [Fact]
        public void ALocationPhotoThatCannotBeReadIsReported()
        {
            int location = new Random().Next(100000, 999999);
            using (var app = new AppSession())
            {
                lock (app.Office.Sync) app.Office.FindJob(1001)["lokalizacjaID"] = location;
                OpenJob(app);
                app.Run("tap lokalizacjaButton");
                app.WaitFor<Lokalizacja>();
                var gone = Jpeg();
                // The path is deleted before it is picked, so reading the picture fails.
                File.Delete(gone);
                app.Run("tap fabEkspert", "dialog negative", "gallery " + gone);
                // Toasts is locked while it is searched, because the app thread may add to it
                // meanwhile. The failure toast must name the file.
                app.WaitUntil(() => { lock (Host.Toasts) return Host.Toasts.Any(t => t.Contains(Path.GetFileName(gone))); }, "the failure");
                Assert.DoesNotContain("-- dialog", app.Run("screen"));
            }
            // The screen may have created the container before the read failed, so it is removed
            // whatever happened.
            new BlobStorage().GetContainer("lokalizacja" + location).DeleteIfExistsAsync().Wait();
        }
    }
}
