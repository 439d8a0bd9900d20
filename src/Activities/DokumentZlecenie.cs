/*
 * Shows the documents attached to one job, identified by a GUID passed in the launching intent,
 * and lets the user attach new ones. The list joins the blobs in the job's Azure blob container
 * with the entries returned by DbSynchro.GetDocs. It is built by ladujDokumenty on a worker
 * thread, which hands the adapter to the UI thread and hides the loading spinner when done.
 * Picking a file through the floating button uploads it to that container, registers its URL with
 * the job and reloads the list. Tapping a row opens its URL in an external viewer or, for rows
 * flagged as local, downloads the object from S3 into Downloads and opens it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using com.refractored.fab;
using FW_Android.DokumentyAdapter;
using FW_Android.Klasy;
using FW_Android.Klasy.API;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using Xamarin.Essentials;
using AlertDialog = Android.App.AlertDialog;
using File = Java.IO.File;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme")]
    public class DokumentZlecenie : AppCompatActivity
    {
        private ListView _listView;
        private Context kontekst;
        /// <summary>
        /// Spinner shown while the list loads or a tapped document is opened; ladujDokumenty hides
        /// it in its finally block.
        /// </summary>
        private ProgressDialog progres;
        private FloatingActionButton fab;
        /// <summary>
        /// Name-and-description dialog for a picked file; it is dismissed from code only after a
        /// successful save.
        /// </summary>
        private AlertDialog dialog;
        /// <summary>
        /// Separate spinner used only while an upload is in progress, so it does not clash with
        /// progres.
        /// </summary>
        private AlertDialog progress;
        /// <summary>
        /// Job GUID read from the "zlecGuid" extra; while it stays empty, ladujDokumenty shows the
        /// no-documents message instead of querying storage.
        /// </summary>
        private string zlecenieGuid = "";
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.dokumentyZlecenie);
            OverridePendingTransition(Android.Resource.Animation.SlideInLeft,
                Android.Resource.Animation.SlideOutRight);


            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var imageView1 = FindViewById<ImageView>(Resource.Id.imageView1);
            imageView1.SetImageResource(Constans.logoBar);


            // Kept as a field so lambdas and dialog handlers can build views and toasts against
            // this activity.
            kontekst = this;

            var prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            zlecenieGuid = Intent.GetStringExtra("zlecGuid");


            fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            fab.Click += Fab_Click;
            _listView = FindViewById<ListView>(Resource.Id.listView1);
            _listView.ItemClick += _listView_ItemClick;

            // The spinner is shown before the worker thread starts and is hidden by that thread's
            // finally block, so it stays up for the whole first load.
            progres = new ProgressDialog(kontekst, ProgressDialogStyle.Spinner);
            progres.SetTitle(Resource.String.LoaderInfo);
            progres.SetMessage("");
            progres.SetCancelable(false);
            progres.Show();

            // The load runs off the UI thread; every UI change inside it goes through
            // RunOnUiThread.
            var thread = new System.Threading.Thread(ladujDokumenty);
            thread.Start();
        }

        private async void Fab_Click(object sender, EventArgs e)
        {
            
            try
            {
                // PickAsync yields null when the user backs out of the picker, and then nothing
                // else happens.
                var result = await FilePicker.PickAsync();

                if (result != null)
                {
                    var alert = new AlertDialog.Builder(kontekst);
                    var nazwaLabel = new TextView(kontekst);
                    nazwaLabel.Text = "Nazwa";
                    var name = new EditText(kontekst);
                    name.Text = "";

                    var opisLabel = new TextView(kontekst);
                    opisLabel.Text = "Opis";
                    var editDesc = new EditText(kontekst);
                    editDesc.SetLines(6);
                    editDesc.Text = "";


                    LinearLayout layout = new LinearLayout(kontekst);
                    layout.Orientation = Orientation.Vertical;
                    layout.AddView(nazwaLabel);
                    layout.AddView(name);
                    layout.AddView(opisLabel);
                    layout.AddView(editDesc);
                    alert.SetView(layout);


                    // The save button gets no handler here. Its click is wired after Show, so
                    // tapping it with an empty name only shows a toast and leaves the dialog open.
                    alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.save), (EventHandler<DialogClickEventArgs>) null);
                    alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.cancel),
                        (object s, DialogClickEventArgs args) => alert = null);
                    

                    dialog = alert.Create();
                    dialog.Show();

                    // The button can be fetched only after Show has created the dialog's views.
                    var dialogPositive = dialog.GetButton((int) DialogButtonType.Positive);
                    dialogPositive.Click += async (object sender2, EventArgs e2) =>
                    {
                        if (!string.IsNullOrEmpty(name.Text))
                        {
                            progress = ProgressDialog.Show(kontekst,
                                kontekst.Resources.GetString(Resource.String.LoaderInfo),
                                kontekst.Resources.GetString(Resource.String.NewLocationPopulate), true, false);
                            progress.Show();

                            try
                            {
                                // The container is named after the job GUID, the same one
                                // ladujDokumenty lists.
                                BlobStorage c = new BlobStorage();
                                CloudBlobContainer container = c.GetContainer(zlecenieGuid);

                                bool existContainer = await container.ExistsAsync();

                                // A new container gets public read access to blobs, so the blob
                                // URL stored with the job can be opened directly by the viewer a
                                // row tap starts.
                                if (!existContainer)
                                {
                                    if (await container.CreateIfNotExistsAsync())
                                    {
                                        BlobContainerPermissions permissions = await container.GetPermissionsAsync();
                                        permissions.PublicAccess = BlobContainerPublicAccessType.Blob;

                                        await container.SetPermissionsAsync(permissions);
                                    }
                                }

                                // The blob name is built from the picked file's own name, so
                                // picking a file with the same name again targets the same blob.
                                CloudBlockBlob blob = container.GetBlockBlobReference($"techFiles_{result.FileName}");

                                using (var s = new FileStream(result.FullPath, FileMode.Open, FileAccess.Read))
                                {
                                    await blob.UploadFromStreamAsync(s);
                                }

                                // Guid.Parse throws if zlecenieGuid is not a GUID; that error, and
                                // a false result from the server, both end in the catch below as a
                                // toast.
                                if (!await DbSynchro.AddFileToJob(new AddJobFileAPI()
                                {
                                    Guid = Guid.Parse(zlecenieGuid),
                                    FileName = name.Text,
                                    Description = editDesc.Text,
                                    FileUrl = blob.Uri.AbsoluteUri
                                }))
                                    throw new HttpRequestException(kontekst.Resources.GetString(Resource.String.ErrorWidok));

                                // The list is reloaded on a new worker thread so the new document
                                // appears.
                                var thread = new System.Threading.Thread(ladujDokumenty);
                                thread.Start();

                                progress.Dismiss();
                                progress.Dispose();
                                dialog.Dismiss();
                                dialog.Dispose();
                            }
                            catch (Exception ex)
                            {
                                // The name dialog stays open, so the file can be saved again.
                                progress.Dismiss();
                                Toast.MakeText(kontekst, "Error - " + ex.Message, ToastLength.Long).Show();
                            }
                        }
                        else
                        {
                            Android.Widget.Toast.MakeText(kontekst, kontekst.Resources.GetString(Resource.String.TaskNamePopulate), ToastLength.Long).Show();
                        }

                    };
                }
            }
            catch (Exception exception)
            {
                // Reached by errors outside the save handler, such as from the picker; either
                // dialog may still be null here.
                dialog?.Dismiss();
                dialog?.Dispose();
                progress?.Dismiss();
                progress?.Dispose();
            }
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int itemid = item.ItemId;

            switch (itemid)
            {
                // The toolbar's home button closes this activity.
                case Android.Resource.Id.Home:
                    this.Finish();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }

        }

        private async void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A new spinner replaces the field, so ladujDokumenty's later Hide call acts on
            // whichever spinner was created last.
            progres = new ProgressDialog(kontekst, ProgressDialogStyle.Spinner);
            try
            {
                progres.SetTitle(Resource.String.LoaderInfo);
                progres.SetMessage("");
                progres.SetCancelable(false);
                progres.Show();

                Dialog lokalneDialog = new Dialog(kontekst);

                // The row view holds hidden TextViews filled by the adapter; these two decide
                // between opening a link and downloading a file.
                var urlLink = e.View.FindViewById<TextView>(Resource.Id.TVurl);
                var existLocal = e.View.FindViewById<TextView>(Resource.Id.TVexistLocal);

                // Any value other than the exact text "true" counts as a remote document.
                if (existLocal.Text != "true")
                {
                    if (!string.IsNullOrEmpty(urlLink.Text))
                    {
                        // Image links and all other links are both opened through ACTION_VIEW,
                        // which leaves the choice of app to Android.
                        if (urlLink.Text.Contains(".jpg") || urlLink.Text.Contains(".png"))
                        {
                            var uri = Android.Net.Uri.Parse(urlLink.Text);
                            var intent = new Intent(Intent.ActionView, uri);
                            StartActivity(intent);
                            progres.Dismiss();
                            return;
                        }
                    }

                    if (!string.IsNullOrEmpty(urlLink.Text))
                    {
                        var uri = Android.Net.Uri.Parse(urlLink.Text);
                        var intent = new Intent(Intent.ActionView, uri);
                        StartActivity(intent);
                        progres.Dismiss();
                        return;
                    }

                    // A remote row with no URL only shows the no-documents toast.
                    progres.Dismiss();
                    Toast.MakeText(kontekst, this.Resources.GetString(Resource.String.NoDocs), ToastLength.Long).Show();
                    return;
                }

                // Downloading is done only when the package name contains this marker; for other
                // packages a local row just closes the spinner.
                if (this.ApplicationContext.PackageName.ToLower().Contains("elnotia"))
                {
                    string AccessKey = "YOUR_AWS_ACCESS_KEY";
                    string SecretKey = "YOUR_AWS_SECRET_KEY";
                    string bucketName = "nornetro-production";

                    // For local rows the TVurl text is used as the S3 object key rather than as a
                    // link.
                    var key = e.View.FindViewById<TextView>(Resource.Id.TVurl);
                    var mimeType = e.View.FindViewById<TextView>(Resource.Id.TVMIMEType);
                    var fileName = e.View.FindViewById<TextView>(Resource.Id.TVfileName);

                    AmazonS3Client client = new AmazonS3Client(new BasicAWSCredentials(AccessKey, SecretKey), Amazon.RegionEndpoint.EUCentral1);
                    GetObjectRequest request = new GetObjectRequest
                    {
                        BucketName = bucketName,
                        Key = key.Text,
                    };

                    

                    File downloadFolder = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads);

                    // A trailing separator is added so the prefix check below matches whole folder
                    // names. For a root ending in Download/, a resolved path in a sibling folder
                    // named Download2 does not start with that prefix.
                    string downloadRoot = Path.GetFullPath(downloadFolder.AbsolutePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // GetFullPath resolves any .. segments in the row's file name. For example,
                    // a.pdf resolves inside the root, while ../a.pdf resolves to the parent folder
                    // and fails the check below.
                    string localPath = Path.GetFullPath(Path.Combine(downloadRoot, fileName.Text));

                    if (!localPath.StartsWith(downloadRoot, StringComparison.Ordinal))
                    {
                        // The exception goes to the catch below, which only closes the spinner, so
                        // nothing is written and no message is shown.
                        throw new UnauthorizedAccessException();
                    }

                    // An earlier copy with the same name is deleted before the download writes a
                    // fresh one.
                    if (System.IO.File.Exists(localPath))
                    {
                        System.IO.File.Delete(localPath);
                    }

                    using (GetObjectResponse response = await client.GetObjectAsync(request))
                    using (Stream responseStream = response.ResponseStream)
                    {
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            // The whole object is buffered in memory and written in one call, so
                            // file size is limited by available memory.
                            await responseStream.CopyToAsync(memoryStream);
                            memoryStream.Position = 0;

                            System.IO.File.WriteAllBytes(localPath, memoryStream.ToArray());
                        }
                    }
                    

                    progres.Dismiss();

                    var fileUri = Android.Net.Uri.Parse("file://" + localPath);
                    var intent = new Android.Content.Intent(Intent.ActionView);
                    intent.SetDataAndType(fileUri, mimeType.Text);
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);
                    StartActivity(intent);
                }
                else
                {
                    progres.Dismiss();
                }

            }
            catch (Exception exception)
            {
                // Every failure in this handler, including download and path errors, only closes
                // the spinner.
                progres.Dismiss();
            }


        }


        /// <summary>
        /// Started on a plain thread and declared async void. After an await it may continue on
        /// another thread, which is why all view and toast work is wrapped in RunOnUiThread.
        /// </summary>
        public async void ladujDokumenty()
        {
            try
            {
                if (zlecenieGuid != "")
                {
                    BlobStorage c = new BlobStorage();
                    CloudBlobContainer blobContainer = c.GetContainer(zlecenieGuid);


                    List<DokumentyWidok> blobs = new List<DokumentyWidok>();
                    BlobContinuationToken continuationToken = null;
                    List<IListBlobItem> results = new List<IListBlobItem>();
                    // A job's container is made with its first uploaded file; until then only the
                    // office's documents are listed.
                    if (await blobContainer.ExistsAsync())
                    {
                        // Blob listing is paged; segments are fetched until the service returns no
                        // continuation token, then merged into one list.
                        do
                        {
                            var response = await blobContainer.ListBlobsSegmentedAsync(continuationToken);
                            continuationToken = response.ContinuationToken;
                            results.AddRange(response.Results);
                        }
                        while (continuationToken != null);
                    }

                    foreach (var item in results)
                    {
                        // Container blobs have no separate title, so the full blob URI is used as
                        // both the name and the link.
                        blobs.Add(new DokumentyWidok()
                        {
                            nazwa = item.Uri.ToString(),
                            url = item.Uri.ToString(),
                        });
                    }

                    // Documents known to the server are appended after the container's blobs, in
                    // that order.
                    blobs.AddRange(await DbSynchro.GetDocs(zlecenieGuid));

                    // An empty result clears any previous adapter, so a list from an earlier load
                    // does not remain on screen.
                    if (blobs.Count > 0)
                    {
                        RunOnUiThread(() =>
                        {
                            _listView.Adapter = new DokumentyAdapter.DokumentyAdapter(this, blobs);
                        });
                        
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            _listView.Adapter = null;
                            Toast.MakeText(kontekst, Resource.String.NoDocs, ToastLength.Long).Show();

                        });
                        
                    }

                    
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        _listView.Adapter = null;
                        Toast.MakeText(kontekst, Resource.String.NoDocs, ToastLength.Long).Show();

                    });
                }
            }
            catch (System.Exception e)
            {
                // Any error in listing or fetching clears the list and shows its message.
                RunOnUiThread(() =>
                {
                    _listView.Adapter = null;
                    Toast.MakeText(kontekst, "Error - " + e.Message, ToastLength.Long).Show();
                });
                

            }
            finally
            {
                RunOnUiThread(() =>
                {
                    // Runs on success, empty result and error alike, so the spinner never stays up
                    // after a load.
                    progres.Hide();
                });
                
            }
        }

        
        /// <summary>
        /// Downloads synchronously and blocks the calling thread until done. It returns null when
        /// no bytes come back, and passes on what DecodeByteArray returns for data it cannot
        /// decode.
        /// </summary>
        private Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }


        /// <summary>
        /// Back closes the activity outright instead of using the default back handling.
        /// </summary>
        public override void OnBackPressed()
        {
            this.Finish();
        }
    }
}
