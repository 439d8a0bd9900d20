/*
 * Shows a report web page, whose URL comes in the intent, in a WebView, and lets the user sign it
 * and upload pictures to Azure Blob Storage in a container named after the firmaID and zlecenieID
 * extras. On open it looks in the local SQLite Zdjecia table for rows of this zlecenie not yet
 * synchronized and offers to send them with PicSync, which uploads each file and marks its row.
 * Every database access goes through the lock on DbSynchro.SyncObject. The save button leaves
 * saving to the page by calling its SaveReport JavaScript function. saveSignature reads the pad
 * that Signature_Click creates, so it is called only from that dialog's OK button.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using FFImageLoading;
using FFImageLoading.Views;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using SignaturePad;
using SQLite;
using Square.Picasso;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using static Android.Graphics.Bitmap;
using static Android.OS.Build;
using static Android.Provider.MediaStore;
using static Microsoft.WindowsAzure.Storage.Blob.CloudBlob;
using static System.Net.WebRequestMethods;
using Microsoft.AppCenter.Analytics;
using Environment = System.Environment;

namespace FW_Android.Activities
{

    /// <summary>
    /// Declaring Orientation and ScreenSize as handled configuration changes keeps the activity
    /// from being recreated on rotation, so the loaded page and the fields below survive it.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small",
              Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ReportGen : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Set to this instance in OnCreate; every dialog, toast and resource lookup in the class
        /// goes through it.
        /// </summary>
        private static Context context;
        public WebView webView;
        private string www;
        /// <summary>
        /// Defaults to 0 when the extra is missing. Together with firmaID it names the blob
        /// container and filters the Zdjecia rows.
        /// </summary>
        private int zlecenieID;
        private int firmaID;
        private FileStream file;
        /// <summary>
        /// Holds the most recent signature bitmap and is overwritten on every save.
        /// </summary>
        private Bitmap podpis;
        /// <summary>
        /// Replaced by each Signature_Click and null until the signature dialog has been opened
        /// once.
        /// </summary>
        SignaturePadView signature;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Any exception during setup only shows a toast, which can leave the activity partly
            // initialized.
            try
            {
                base.OnCreate(savedInstanceState);
                // Create your application here
                SetContentView(Resource.Layout.report_gen_layout);
                // Assigned before the drawable and dialog code below, which reads it.
                context = this;

                www = Intent.GetStringExtra("www");
                  zlecenieID = Intent.GetIntExtra("zlecenieID", 0);
                firmaID = Intent.GetIntExtra("firmaID", 0);

                 webView = FindViewById<WebView>(Resource.Id.rg_webView);

                // JavaScript must stay enabled for SaveBtn_Click's javascript: URL to reach the
                // page.
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.LoadsImagesAutomatically = true;
                webView.Settings.UseWideViewPort = true;
                webView.Settings.LoadWithOverviewMode = true;
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.SetPluginState(WebSettings.PluginState.On);
                // LoadNoCache makes the report page always come from the network, not from the
                // cache.
                webView.Settings.CacheMode = CacheModes.LoadNoCache;
                webView.Settings.SetAppCacheEnabled(true);




                // szok nie rozumiem czemu to działa bez ustawiania pozycji ... więc nie będę tego oglądać
                var signBtn = FindViewById<Button>(Resource.Id.signature_btn);
                Drawable img = context.Resources.GetDrawable(Resource.Mipmap.ic_sign_black_24dp);
                // Scales the icon to 45% of its intrinsic size, truncated: a 48 px icon becomes 21
                // x 21 because 48 * 0.45 = 21.6. SetCompoundDrawables uses these bounds as set,
                // unlike the WithIntrinsicBounds variant.
                img.SetBounds(0, 0, (int)(img.IntrinsicWidth * 0.45), (int)(img.IntrinsicHeight * 0.45));
                signBtn.SetCompoundDrawables(img, null, null, null);
                signBtn.Click += Signature_Click;


                var saveBtn = FindViewById<Button>(Resource.Id.button4);
                saveBtn.Click += SaveBtn_Click;

                img = context.Resources.GetDrawable(Resource.Mipmap.ic_save_white_24dp);
                img.SetBounds(0, 0, (int)(img.IntrinsicWidth * 0.45), (int)(img.IntrinsicHeight * 0.45));
                saveBtn.SetCompoundDrawables(img, null, null, null);


                // The fixed user agent is set before LoadUrl, so the server receives this string
                // on the first request rather than the WebView default.
                webView.Settings.UserAgentString = "Mozilla/5.0 (X11; U; Linux i686; en-US; rv:1.9.0.4) Gecko/20100101 Firefox/4.0";
                webView.LoadUrl(www);

                // Uses the same lock as PicSync's reads and updates. The dialog is only shown here
                // and does not block, so the lock is released right away.
                lock (DbSynchro.SyncObject)
                {

                    //przed wejściem do raportów sprawdzamy czy plik zdjęć w bazie nie jest pusty
                    if (DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Any(x => x.zlecenieID == zlecenieID && !x.synchronized))
                    {
                        Android.App.AlertDialog.Builder savealert = new Android.App.AlertDialog.Builder(context);
                        savealert.SetMessage("Masz nie zsychronizowane zdjęcia!" + System.Environment.NewLine + "Zrobić to teraz?");
                        savealert.SetNegativeButton(context.Resources.GetString(Resource.String.cancel).ToUpper(), delegate { });
                        // Cancel just closes the dialog, so the prompt appears again on the next
                        // open while unsynchronized rows remain.
                        savealert.SetPositiveButton(context.Resources.GetString(Resource.String.continue_).ToUpper(), delegate { PicSync(); });
                        savealert.Show();
                    }
                }





            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Builds a new pad each time, so strokes from an earlier dialog are discarded.
        /// </summary>
        private void Signature_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(context);
            alert.SetTitle("");

            LinearLayout layout = new LinearLayout(context);
            layout.Orientation = Android.Widget.Orientation.Vertical;

            signature = new SignaturePadView(context);
            signature.ClearLabel.Text = context.Resources.GetString(Resource.String.clear);
            signature.Caption.Text = context.Resources.GetString(Resource.String.signcap);
            signature.BackgroundColor = Color.White;
            signature.StrokeColor = Color.Black;
            signature.StrokeWidth = 2;
            signature.SignatureLineColor = Color.Black;
            signature.SignaturePrompt.Text = "✍";

            layout.AddView(signature);

            alert.SetView(layout);

            // The bool that saveSignature returns is ignored; its outcome reaches the user only as
            // a toast.
            alert.SetPositiveButton(context.Resources.GetString(Resource.String.ok), async delegate (object c, DialogClickEventArgs d)
            {           
                await saveSignature();
            });

            alert.SetNegativeButton(context.Resources.GetString(Resource.String.cancel), delegate (object c, DialogClickEventArgs d) { });

            Log.Debug("asd", "asd");

            alert.Show();
        }


        /// <summary>
        /// asynchroniczny zapis podpisu w chmurze
        /// </summary>
        /// <returns></returns>
        public async Task<bool> saveSignature()
        {
            podpis = signature.GetImage(Color.Black, Color.White, false, true);
            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The local file gets its own Guid name, and the uploaded blob gets a separate fresh
            // Guid name, so the two names differ.
            string internet_file = System.IO.Path.Combine(dirPath, "podpis_" + Guid.NewGuid().ToString() + ".jpg");

            var progressDialog = ProgressDialog.Show(context, context.Resources.GetString(Resource.String.loading), context.Resources.GetString(Resource.String.wait), true, false);

            // Opened ReadWrite so the same stream can first receive the JPEG and then be read back
            // for the upload.
            using (var fs = new FileStream(internet_file, FileMode.OpenOrCreate, FileAccess.ReadWrite))//stworzenie pliku tymczasowego do wysyłki
            {
                // JPEG quality 10 on the 0 to 100 scale.
                podpis.Compress(Bitmap.CompressFormat.Jpeg, 10, fs);


                // Without a connection nothing is uploaded and the method returns false, while the
                // local JPEG stays on disk.
                if (Klasy.ConnTest.Connectivity.IsConnected(context))
                {
                    try
                    {
                        CloudBlobClient client = GetClient();


                        // For firmaID 3 and zlecenieID 15 this gives "firma3zlecenie15", the same
                        // name PicSync builds, so signatures and photos share one container.
                        CloudBlobContainer container = client.GetContainerReference("firma" + this.firmaID.ToString() + "zlecenie" + this.zlecenieID.ToString());

                        var perms = new BlobContainerPermissions
                        {

                            PublicAccess = BlobContainerPublicAccessType.Blob,
                        };


                        // Permissions are set only when this call creates the container. An
                        // existing container keeps whatever access it already had.
                        if (await container.CreateIfNotExistsAsync())
                        {
                            // Blob-level public access allows anonymous reads of individual blobs
                            // but not listing of the container.
                            await container.SetPermissionsAsync(perms);
                        }


                        CloudBlockBlob sign = container.GetBlockBlobReference("podpis_" + Guid.NewGuid().ToString() + ".jpg");
                        // Compress left the position at the end of the stream; without rewinding,
                        // the upload would send no bytes.
                        fs.Position = 0;
                        await sign.UploadFromStreamAsync(fs);
                        RunOnUiThread(() => { Toast.MakeText(context, context.Resources.GetString(Resource.String.sign_complete), ToastLength.Long).Show(); });
                        progressDialog.Dismiss();
                        return true;
                    }
                    catch (Exception e)
                    {
                        RunOnUiThread(() => { Toast.MakeText(context, e.Message, ToastLength.Long).Show(); });
                        progressDialog.Dismiss();
                        return false;
                    }



                }
                else
                {
                    RunOnUiThread(() => { Toast.MakeText(context, "To slow internet connection", ToastLength.Long).Show(); });
                    progressDialog.Dismiss();
                    return false;
                }
            }
        }



        public async void upload()
        {
           

        }

        /// <summary>
        /// metoda wysyłająca zdjęcia na serwer zewn.
        /// </summary>
        public async void PicSync()
        {
            // Indeterminate and not cancelable, so the user waits until Hide runs in either
            // branch.
            var progressDialog = Android.App.ProgressDialog.Show(context, context.Resources.GetString(Resource.String.loading), context.Resources.GetString(Resource.String.wait), true, false);
            try
            {
                // Builds its own client from the same connection string that GetClient parses.
                var storageAccount = CloudStorageAccount.Parse(Constans.storageAddress);
                var blobClient = storageAccount.CreateCloudBlobClient();


                CloudBlobContainer container = blobClient.GetContainerReference("firma" + this.firmaID.ToString() + "zlecenie" + this.zlecenieID.ToString());

                // Unlike saveSignature, this keeps the container's current permissions and changes
                // only PublicAccess, and only when this call created the container.
                bool exists = await container.ExistsAsync();
                if (!exists)
                {
                    if (await container.CreateIfNotExistsAsync())
                    {
                        var perms = await container.GetPermissionsAsync();
                        perms.PublicAccess = BlobContainerPublicAccessType.Blob;
                        await container.SetPermissionsAsync(perms);
                    }
                }

                List<Klasy.Baza.Zdjecia> lista = new List<Klasy.Baza.Zdjecia>();
                lock (DbSynchro.SyncObject)
                {
                    // Takes a snapshot of the pending rows under the lock, then releases it so the
                    // network uploads below don't hold the database lock.
                    lista = DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Where(x => x.zlecenieID == this.zlecenieID && x.synchronized == false).ToList();
                }

                foreach (var i in lista)
                {
                    using (var srm = new StreamReader(i.sciezka))
                    {
                        // The blob is named by the file name alone, so two rows whose paths share
                        // a file name write to the same blob.
                        CloudBlockBlob blob = container.GetBlockBlobReference(System.IO.Path.GetFileName(i.sciezka));//nazwa pic
                        await blob.UploadFromStreamAsync(srm.BaseStream);
                    }
                    // Each row is updated right after its own upload, so progress is kept photo by
                    // photo.
                    i.synchronized = true;
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Update(i);
                    }


                }

                progressDialog.Hide();
            }
            catch (Exception e)
            {
                // Photos sent before the failure stay marked as synchronized; the rest are offered again.
                progressDialog.Hide();
                RunOnUiThread(() => { Toast.MakeText(context, e.Message, ToastLength.Long).Show(); });
            }
        }

        /// <summary>
        /// Turns a document content URI into a file path in two queries. It takes column 0 of the
        /// first row, keeps the text after the last ':' (for example "image:42" gives "42", and
        /// text with no ':' is kept whole because -1 + 1 = 0), then looks up that _ID among
        /// external MediaStore images and reads its Data column.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            string doc_id = "";
            using (var c1 = ContentResolver.Query(uri, null, null, null, null))
            {
                c1.MoveToFirst();
                string document_id = c1.GetString(0);
                doc_id = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }

            string path = null;

            // The projection contains the columns we want to return in our query.
            string selection = Android.Provider.MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = base.ManagedQuery(Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, selection, new string[] { doc_id }, null))
            {
                // Returns null when the second query gives no cursor.
                if (cursor == null) return path;
                var columnIndex = cursor.GetColumnIndexOrThrow(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                path = cursor.GetString(columnIndex);
            }
            return path;
        }

        private void SaveBtn_Click(object sender, EventArgs e)
        {
            // Native code does nothing else here. The page's own SaveReport function decides what
            // saving means, and its result is not read back.
            webView.LoadUrl("javascript:SaveReport()");
        }


        /// <summary>
        /// Parses the storage connection string and creates a new client on every call.
        /// </summary>
        private static CloudBlobClient GetClient()
        {
          

            var storageAccount = CloudStorageAccount.Parse(Constans.storageAddress);

            return storageAccount.CreateCloudBlobClient();


        }
    }
}
