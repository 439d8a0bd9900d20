/*
 * Shows the photos stored for one location in an Azure blob container named after lokalizacjaID,
 * and adds new ones from the camera or the gallery. LoadPictures lists every blob in the container
 * into a three-column grid each time the screen resumes; tapping one opens its URL in an external
 * viewer. The add button starts the camera (request 1, writing to a file in the public Pictures
 * folder) or a gallery picker (request 0). OnActivityResult uploads the chosen file to the same
 * container, creating it with public blob read access if needed, and then lists the photos again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using FW_Android.Klasy;
using Java.IO;
using Java.Util;
using FW_Android.Klasy.Baza;
using com.refractored.fab;
using System.Net;
using Android.Webkit;
using FW_Android.Activities.Adapter;
using AndroidX.AppCompat.App;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class Lokalizacja : AndroidX.AppCompat.App.AppCompatActivity
    {
        FloatingActionButton fab;
        /// <summary>
        /// Read from the intent with 0 as default. It names the container for both listing and
        /// upload, as "lokalizacja" followed by the id, for example "lokalizacja42".
        /// </summary>
        int lokalizacjaID;
        /// <summary>
        /// _file is the camera output file; it is kept so OnActivityResult can scan and upload it
        /// after the camera returns.
        /// </summary>
        Java.IO.File _dir;
        Java.IO.File _file;
        private AndroidX.RecyclerView.Widget.RecyclerView mRecyclerView;
        private AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager mLayoutManager;
        private adapterZdjeciaFF mAdapter;
        private Context kontekst;
        /// <summary>
        /// Stops a second camera or gallery launch while one is pending. It is cleared when the
        /// launched activity answers, or when the camera cannot be launched.
        /// </summary>
        private bool wlaczamAplikacje;
        /// <summary>
        /// Rebuilt by each LoadPictures; grid positions index into it.
        /// </summary>
        private List<Klasy.Baza.ZdjeciaAdapter> zdjecia;
        /// <summary>
        /// Upload progress dialog, also dismissed by LoadPictures when listing fails.
        /// </summary>
        private ProgressDialog dialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Create your application here
            SetContentView(Resource.Layout.ImagesLayout);
            AndroidX.AppCompat.Widget.Toolbar _toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar1);
            SetSupportActionBar(_toolbar);
            Android.Widget.ImageView imageView = FindViewById<Android.Widget.ImageView>(Resource.Id.imageView2);
            imageView.SetImageResource(Constans.logoBar);
            lokalizacjaID = Intent.GetIntExtra("lokalizacjaID", 0);
            mRecyclerView = FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recyclerView);
            // Three columns, scrolling vertically.
            mLayoutManager = new AndroidX.RecyclerView.Widget.GridLayoutManager(this, 3, AndroidX.RecyclerView.Widget.LinearLayoutManager.Vertical, false);
            mRecyclerView.SetLayoutManager(mLayoutManager);
            fab = FindViewById<FloatingActionButton>(Resource.Id.fabEkspert);
            fab.Click += Fab_Click;
            kontekst = this;


        }

        private void Fab_Click(object sender, EventArgs e)
        {
            // The positive button opens the camera, the negative button the gallery.
            Android.App.AlertDialog.Builder dbuilder = new Android.App.AlertDialog.Builder(kontekst);
            dbuilder.SetTitle(Resource.String.location_photo);
            dbuilder.SetPositiveButton(kontekst.Resources.GetString(Resource.String.open_camera), (c, i) =>
            {
                try
                {
                    if (!wlaczamAplikacje)
                    {
                        wlaczamAplikacje = true;

                        // Photos go to a Fieldworker folder under the public Pictures directory,
                        // created on first use.
                        _dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Fieldworker");

                        if (!_dir.Exists())
                        {
                            _dir.Mkdirs();
                        }


                        var intent = new Intent(MediaStore.ActionImageCapture);
                        // The name carries the current time, passed through
                        // DbSynchro.FileNameCheck before use.
                        _file = new Java.IO.File(_dir, String.Format("myPhoto_{0}.jpg", DbSynchro.FileNameCheck(System.DateTime.Now.ToString())));
                        System.GC.Collect();
                        // The camera writes the full image to _file rather than returning a
                        // thumbnail; request code 1 marks a camera result.
                        intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_file));
                        this.StartActivityForResult(intent, 1);
                    }
                }
                catch (Exception z)
                {
                    // Clears the guard so the camera can be tried again.
                    wlaczamAplikacje = false;
                    Toast.MakeText(kontekst, z.Message, ToastLength.Long).Show();
                }

            });
            dbuilder.SetNegativeButton(kontekst.Resources.GetString(Resource.String.open_gallery), (c, o) =>
            {
                if (!wlaczamAplikacje)
                {
                    wlaczamAplikacje = true;
                    Intent intent = new Intent();
                    intent.SetType("image/*");
                    intent.SetAction(Intent.ActionGetContent);
                    // Request code 0 marks a gallery result.
                    StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
                }
            });
            dbuilder.Show();

        }
        /// <summary>
        /// async void, started from OnResume and again after an upload. The container comes from
        /// BlobStorage.GetContainer under the same name the upload uses. Each blob becomes one grid
        /// item holding its URI. When the container does not exist, a message is shown and the grid
        /// keeps its previous adapter.
        /// </summary>
        public async void LoadPictures()
        {
            try
            {
                string nazwaFolderu = "lokalizacja" + lokalizacjaID.ToString();
                BlobContinuationToken continuationToken = null;
                List<IListBlobItem> results = new List<IListBlobItem>();
                BlobStorage storage = new BlobStorage();
                CloudBlobContainer blobContainer = storage.GetContainer(nazwaFolderu);
                zdjecia = new List<ZdjeciaAdapter>();


                if (await blobContainer.ExistsAsync())
                {
                    do

                    {
                        // Each call returns one page of blobs and a token for the next; a null
                        // token ends the loop, so all pages are collected.
                        var response = await blobContainer.ListBlobsSegmentedAsync(continuationToken);
                        continuationToken = response.ContinuationToken;
                        results.AddRange(response.Results);

                    }

                    while (continuationToken != null);

                    foreach (var item in results)
                    {
                        zdjecia.Add(new ZdjeciaAdapter()
                        {
                            sciezka = item.Uri.ToString(),
                            url = true
                        });
                    }

                    mAdapter = new adapterZdjeciaFF(zdjecia, (Activity)kontekst);
                    mAdapter.ItemClick += ImageList_ItemClick;
                    mRecyclerView.SetAdapter(mAdapter);
                }
                else
                {
                    Toast.MakeText(this, kontekst.GetString(Resource.String.no_containter), ToastLength.Long).Show();
                }

            }
            catch (Exception ex)
            {
                // On failure only the progress dialog is closed; no message is shown.
                RunOnUiThread(() =>
                {
                    dialog?.Dismiss();
                });
            }

        }

        /// <summary>
        /// e is the tapped grid position, an index into zdjecia.
        /// </summary>
        private void ImageList_ItemClick(object sender, int e)
        {

            ProgressDialog progressD = new ProgressDialog(kontekst, Android.App.AlertDialog.ThemeTraditional);
            try
            {
                progressD.SetTitle("");
                progressD.SetMessage(kontekst.Resources.GetString(Resource.String.load));
                progressD.SetCancelable(false);
                progressD.Show();

                Dialog builder = new Dialog(kontekst);

                var sciezkaZdjecia = zdjecia[e].sciezka;
                if (sciezkaZdjecia != null && sciezkaZdjecia != "")
                {
                    // The blob URI is handed to whatever app handles ACTION_VIEW for it.
                    Android.Net.Uri uri = Android.Net.Uri.Parse(sciezkaZdjecia);
                    Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                    StartActivity(intent);
                    progressD.Dismiss();
                }
                else
                {
                    progressD.Dismiss();
                    Toast.MakeText(kontekst, "No picture!", ToastLength.Long).Show();
                }

            }
            catch (Exception ex)
            {
                progressD.Dismiss();
            }
        }

        public override void OnBackPressed()
        {
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            LoadPictures();
        }
        /// <summary>
        /// Downloads the whole image synchronously on the calling thread and decodes it; returns
        /// null when no bytes come back.
        /// </summary>
        private Android.Graphics.Bitmap GetImageBitmapFromUrl(string url)
        {
            Android.Graphics.Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }

        /// <summary>
        /// Runs when the camera or gallery returns, before OnResume. The guard is cleared for every
        /// result. Only Result.Ok uploads. The path is the camera file for request 1, or the path
        /// resolved from the returned content URI for request 0.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                wlaczamAplikacje = false;

                if (requestCode == 1)
                {
                    // The camera file is announced to the media scanner even when the user
                    // cancelled the shot.
                    Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                    Android.Net.Uri contentUri = Android.Net.Uri.FromFile(_file);
                    mediaScanIntent.SetData(contentUri);
                    this.SendBroadcast(mediaScanIntent);
                }

                if (resultCode == Result.Ok)
                {
                    try
                    {
                        RunOnUiThread(() =>
                        {
                            dialog = ProgressDialog.Show(kontekst, kontekst.Resources.GetString(Resource.String.load), "", true, false);
                        });
                        CloudBlobClient cloudBlobClient = CloudStorageAccount.Parse(Constans.storageAddress).CreateCloudBlobClient();
                        CloudBlobContainer container = cloudBlobClient.GetContainerReference("lokalizacja" + lokalizacjaID.ToString());

                        if (!await container.ExistsAsync())
                        {
                            // A newly created container gets public read access for blobs, so the
                            // blob URIs in the grid can be read without credentials.
                            if (await container.CreateIfNotExistsAsync())
                            {
                                BlobContainerPermissions permissions = await container.GetPermissionsAsync();
                                permissions.PublicAccess = BlobContainerPublicAccessType.Blob;
                                await container.SetPermissionsAsync(permissions);
                            }
                        }

                        string sciezka = requestCode != 0 ? _file.Path : UriHelper.GetActualPathFromFile(data.Data, kontekst);
                        // The blob is named by the file name alone, so a file whose name already
                        // exists in the container is not uploaded again.
                        CloudBlockBlob blob = container.GetBlockBlobReference(System.IO.Path.GetFileName(sciezka));

                        if (!await blob.ExistsAsync())
                        {
                            MemoryStream memoryStream = new MemoryStream();

                            using (FileStream fileStream = new FileStream(sciezka, FileMode.Open, FileAccess.Read))
                            {
                                fileStream.CopyTo(memoryStream);
                            }
                            // Rewinds after the copy; otherwise the upload would start at the end
                            // of the stream and send nothing.
                            memoryStream.Position = 0;
                            await blob.UploadFromStreamAsync(memoryStream);
                        }
                        wlaczamAplikacje = false;
                        dialog.Dismiss();

                    }
                    catch (Exception ex)
                    {
                        dialog.Dismiss();
                        Toast.MakeText(kontekst, ex.Message, ToastLength.Long).Show();
                    }
                    // Reloads the grid whether or not the upload succeeded.
                    LoadPictures();
                }
            }
            catch (Exception exx)
            {

            }
        }
    }
}
