/*
 * Lists, opens and adds photos for one job and device, stored as blobs in an Azure Storage
 * container named "job" + job id + "deviceid" + device id. OnResume and each finished upload call
 * loadPictures, which creates the container with blob-level public access if needed, lists every
 * blob page by page and shows their URLs in a three-column grid. Tapping a cell opens that URL in
 * a viewer app. The floating button offers the camera (request code 1) or the gallery (request
 * code 0), and OnActivityResult turns the returned photo into a file path and uploads it. The
 * wlaczamAplikacje flag is set when either app starts and cleared in OnResume, so a second tap
 * meanwhile launches nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Activities.Adapter;
using FW_Android.Klasy.Baza;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.File;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Table;
using com.refractored.fab;
using AndroidX.RecyclerView.Widget;
using FW_Android.Klasy;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class UrzadzenieZdjecia : AppCompatActivity
    {
        private FloatingActionButton fab;
        Context kontekst;
        /// <summary>
        /// Target file for the camera app, set just before the capture intent starts;
        /// OnActivityResult reads it for request code 1, both for the media scan and as the upload
        /// path.
        /// </summary>
        Java.IO.File _file;
        Java.IO.File _dir;
        int zlecenieID;

        ListView imageList;

        /// <summary>
        /// True from the moment the camera or gallery is launched until OnResume runs again, so
        /// repeated taps on the dialog buttons start only one external app.
        /// </summary>
        bool wlaczamAplikacje;

        string deviceID = "";
        List<ZdjeciaAdapter> zdjecia = new List<ZdjeciaAdapter>();

        RecyclerView mRecyclerView;
        RecyclerView.LayoutManager mLayoutManager;

        adapterZdjeciaFF mAdapter;

        /// <summary>
        /// Parsed from Constans.storageAddress when the activity object is constructed, before
        /// OnCreate runs, so its blob client is ready once OnCreate has finished.
        /// </summary>
        CloudStorageAccount storageAccount = CloudStorageAccount.Parse(Constans.storageAddress);
        CloudBlobClient blobStorage;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                Typeface myTypeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Roboto-Medium.ttf");
                OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_right);
                SetContentView(Resource.Layout.foto_layout);

                AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                ImageView ikonaLog = FindViewById<ImageView>(Resource.Id.ikonaMainBar2);
                ikonaLog.SetImageResource(Constans.logoBar);


                kontekst = this;

                fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
                fab.Click += Fab_Click;

                // The job id defaults to 0 and the device id may be missing; both go straight into
                // the container name, so they decide which set of photos is shown and where
                // uploads go.
                zlecenieID = Intent.GetIntExtra("zlecenieID", 0);
                deviceID = Intent.GetStringExtra("deviceID");

                mRecyclerView = FindViewById<RecyclerView>(Resource.Id.my_recycler_view);
                // Three columns, vertical scrolling, not reversed; the adapter itself is attached
                // later by loadPictures.
                mLayoutManager = new GridLayoutManager(this, 3, LinearLayoutManager.Vertical, false);
                mRecyclerView.SetLayoutManager(mLayoutManager);

                blobStorage = storageAccount.CreateCloudBlobClient();
            }
            catch (Exception e)
            {
                Toast.MakeText(kontekst, e.Message, ToastLength.Short).Show();
            }
        }

        private void Fab_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(kontekst);
            builder.SetTitle(Resource.String.add_photo);
            builder.SetPositiveButton(kontekst.Resources.GetString(Resource.String.camera), delegate
            {
                try
                {
                    // Guarded so that only one camera launch is in flight; the flag is cleared in
                    // OnResume, or in the catch below if starting the camera throws.
                    if (!wlaczamAplikacje)
                    {
                        wlaczamAplikacje = true;

                        // Photos go into a "Fieldworker" folder under the public Pictures
                        // directory, which is created on first use.
                        _dir = new Java.IO.File(
                            Android.OS.Environment.GetExternalStoragePublicDirectory(
                                Android.OS.Environment.DirectoryPictures), "Fieldworker");

                        if (!_dir.Exists())
                        {
                            _dir.Mkdirs();
                        }

                        Intent intent = new Intent(MediaStore.ActionImageCapture);
                        // The name is "myPhoto_" plus the current date-time passed through
                        // DbSynchro.FileNameCheck, so each capture normally gets its own file and,
                        // later, its own blob name.
                        _file = new Java.IO.File(_dir, String.Format("myPhoto_{0}.jpg", DbSynchro.FileNameCheck(DateTime.Now.ToString())));
                        GC.Collect();

                        // ExtraOutput makes the camera app write the full-size image to _file
                        // instead of returning a thumbnail in the result intent.
                        intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_file));

                        StartActivityForResult(intent, 1);
                    }
                }
                catch (Exception ex)
                {
                    StackTrace st = new StackTrace(ex, true);

                    StackFrame frame = st.GetFrame(0);

                    int line = frame.GetFileLineNumber();

                    var errorMessage = ex.Message + "\n numer lini:" + line;
                    wlaczamAplikacje = false;
                    Toast.MakeText(kontekst, ex.Message, ToastLength.Long).Show();
                }

            });
            // The gallery path uses request code 0 and needs no target file; OnActivityResult
            // later resolves the picked content URI to a path with GetPathToImage.
            builder.SetNegativeButton(kontekst.Resources.GetString(Resource.String.gallery), delegate
            {
                if (!wlaczamAplikacje)
                {
                    wlaczamAplikacje = true;
                    Intent intent = new Intent();
                    intent.SetType("image/*");
                    intent.SetAction(Intent.ActionGetContent);
                    StartActivityForResult(
                        Intent.CreateChooser(intent, "Select photo"), 0);
                }

            });
            builder.Show();
        }


        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // For camera results the new file is announced to the media scanner so it shows up
                // in the gallery; this runs before the result code is checked, so it also runs
                // when the capture was cancelled.
                if (requestCode == 1)
                {
                    Intent mediaScanIntent = new Intent(
                        "android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                    Android.Net.Uri contentUri = Android.Net.Uri.FromFile(_file);
                    mediaScanIntent.SetData(contentUri);
                    SendBroadcast(mediaScanIntent);
                }

                // Cancelled or failed picks upload nothing and leave the grid as it was.
                if (resultCode == Result.Ok)
                {
                    Toast.MakeText(kontekst, "Uploading ........", ToastLength.Short).Show();

                    // Same container name as in loadPictures, so an uploaded photo lands in the
                    // list that is shown next.
                    CloudBlobContainer container = blobStorage.GetContainerReference("job" + zlecenieID.ToString() + "deviceid" + deviceID);
                    if (!await container.ExistsAsync())
                    {
                        if (await container.CreateIfNotExistsAsync())
                        {
                            BlobContainerPermissions permission = await container.GetPermissionsAsync();
                            permission.PublicAccess = BlobContainerPublicAccessType.Blob;

                            await container.SetPermissionsAsync(permission);
                        }
                    }

                    // Any request code other than 0 is treated as a camera result and uses _file;
                    // code 0 reads the picked item's URI from data.
                    string sciezkaMiejsc = requestCode != 0 ? _file.Path : GetPathToImage(data.Data);

                    using(var sr=new StreamReader(sciezkaMiejsc))
                    {
                        // The blob takes the local file name, e.g. "myPhoto_<date>.jpg", so a
                        // second upload of the same file goes to the same blob name.
                        CloudBlockBlob cloudBlockBlob = container.GetBlockBlobReference(System.IO.Path.GetFileName(sciezkaMiejsc));

                        await cloudBlockBlob.UploadFromStreamAsync(sr.BaseStream);
                    }
                    // OnResume listed the photos while the upload was still running.
                    loadPictures();
                }

            }
            catch (Exception ex)
            {
                Toast.MakeText(kontekst, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Bierzemy sciezke do zdjecia
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            // Resolves a picked image URI to a file-system path in two queries: first the document
            // id from the given URI, then the "_data" column of the matching MediaStore image row.
            string doc_id = "";

            using (ICursor cursor = ContentResolver.Query(uri, null, null, null, null))
            {

                cursor.MoveToFirst();
                string document_id = cursor.GetString(0);
                // Keeps what follows the last colon, e.g. a first column of "image:1234" gives
                // "1234"; with no colon, LastIndexOf returns -1 and the whole string is kept.
                doc_id = document_id.Substring(document_id.LastIndexOf(":") + 1);

            }

            string path = null;
            string selector = "_id =? ";
            // Looks up the image row whose _id equals that id; the result is a null path if the
            // query returns no cursor.
            using (ICursor managedQuery = base.ManagedQuery(MediaStore.Images.Media.ExternalContentUri, null, selector, new string[] { doc_id }, null))
            {
                if (managedQuery == null)
                {
                    return path;
                }

                // "_data" holds the file path; MoveToFirst is not checked, so this expects exactly
                // one matching row.
                int columnIndex = managedQuery.GetColumnIndexOrThrow("_data");
                managedQuery.MoveToFirst();
                path = managedQuery.GetString(columnIndex);

            }

            return path;
        }

        public override void OnBackPressed()
        {

            this.Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Reloads the grid every time the activity comes back, including after the camera or
            // gallery app returns.
            loadPictures();

            // Re-enables the camera and gallery buttons now that any external app has closed.
            wlaczamAplikacje = false;
        }

        protected async void loadPictures()
        {
            try
            {
                // Cleared first, so entries from the last load are not duplicated; the list is
                // shared with the adapter and with MAdapter_ItemClick.
                zdjecia.Clear();

                BlobContinuationToken continuationToken = null;
                List<IListBlobItem> results = new List<IListBlobItem>();

                CloudBlobContainer container = blobStorage.GetContainerReference("job" + zlecenieID.ToString() + "deviceid" + deviceID);
                // Same create-if-missing step as in OnActivityResult; Blob public access lets a
                // viewer open each blob URL without credentials, though the container itself
                // cannot be listed anonymously.
                if (!await container.ExistsAsync())
                {
                    if (await container.CreateIfNotExistsAsync())
                    {
                        BlobContainerPermissions permission = await container.GetPermissionsAsync();
                        permission.PublicAccess = BlobContainerPublicAccessType.Blob;

                        await container.SetPermissionsAsync(permission);
                    }
                }

                // Listing comes back in segments; the loop keeps asking with the returned token
                // until the service sends none, collecting every blob.
                do
                {
                    // Go onto the next continuation
                    BlobResultSegment response = await container.ListBlobsSegmentedAsync(continuationToken);
                    continuationToken = response.ContinuationToken;
                    results.AddRange(response.Results);
                } while (continuationToken != null);

                // Every entry is stored as its absolute URL with url set to true, so the adapter
                // loads it from the network.
                foreach (IListBlobItem blob in results)
                {
                    zdjecia.Add(new ZdjeciaAdapter() { sciezka = blob.Uri.ToString(), url = true });
                }

                // A fresh adapter is made and subscribed on each load, so only the current adapter
                // raises ItemClick.
                mAdapter = new adapterZdjeciaFF(zdjecia, (Android.App.Activity)kontekst);
                mRecyclerView.SetAdapter(mAdapter);
                mAdapter.ItemClick += MAdapter_ItemClick;
            }
            catch (Exception ex)
            {

            }
        }

        private void MAdapter_ItemClick(object sender, int e)
        {
            // The click position indexes zdjecia, the same list the adapter was built from, so
            // position and entry match.
            Android.Net.Uri uri = Android.Net.Uri.Parse(zdjecia[e].sciezka);

            Intent intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }
    }
}
