/*
 * Captures a signature drawn on a SignaturePadView, saves it as a JPEG in the app's documents
 * folder, and then either records the file path in a Zdjecia row tied to zlecenieID or, when the
 * techSignature extra is set, uploads the file to Azure blob storage. OnCreate reads the intent
 * extras, builds the pad and prefills uwagiKlienta from the matching Zlecenia row. The
 * CzyscPodpisKlienta menu item triggers the save, which first writes the edited uwagiKlienta text
 * back through zapiszUwagi. All database access goes through DbSynchro.db under the
 * DbSynchro.SyncObject lock.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy.Baza;
using AndroidX.AppCompat.App;
using SignaturePad;
using Android.Net;
using System.Collections.Generic;
using Android.Provider;
using Debug = System.Diagnostics.Debug;
using AndroidX.AppCompat.Widget;
using Android;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using static Android.InputMethodServices.InputMethodService;
using System.Net.Http;
using FFImageLoading;
using System.Runtime.InteropServices;
using Android.Net.Wifi;
using System.Net.Http.Headers;
using SQLite;
using FW_Android.Klasy;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using com.refractored.fab;
using System.Net.Mail;
using Android.Util;
using Java.IO;
using Java.Util;
using System.Numerics;

namespace FW_Android
{
    /// <summary>
    /// NoHistory keeps this screen off the back stack once it finishes. Handling Orientation and
    /// ScreenSize here means rotation does not recreate the activity, so the drawn strokes and
    /// typed text survive it.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", NoHistory = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class Podpis : AppCompatActivity
    {

        /// <summary>
        /// Modal, non-cancelable dialog shown while a save runs.
        /// </summary>
        ProgressDialog progressDialog;
        /// <summary>
        /// Bitmap rendered from the pad on each save.
        /// </summary>
        Bitmap podpis = null;
        Context kontekst;
        SignaturePadView signature;
        EditText uwagiKlienta;
        /// <summary>
        /// Zlecenia key taken from the intent; it is 0 when the extra is absent.
        /// </summary>
        int zlecenieID;
        /// <summary>
        /// When true, the file is uploaded instead of being recorded against zlecenieID, and
        /// uwagiKlienta is neither loaded nor saved.
        /// </summary>
        bool techSignature;

        protected async override void OnCreate(Bundle bundle)
        {

            try
            {


                base.OnCreate(bundle);
                kontekst = this;
                techSignature = Intent.GetBooleanExtra("techSignature", false);
                
                zlecenieID = Intent.GetIntExtra("zlecenieID", 0);

                // With no id and no tech signature there is nothing to attach the image to. Finish
                // only schedules closing, so the rest of OnCreate still runs.
                if (zlecenieID == 0 && !techSignature)
                {
                    RunOnUiThread(() => { Toast.MakeText(this, "Error", ToastLength.Long).Show(); });
                    Finish();

                }
                SetContentView(Resource.Layout.podpisPage);

                uwagiKlienta = FindViewById<EditText>(Resource.Id.uwagiKlienta);
                AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.Toolbar);

                SetSupportActionBar(toolbar);

                ImageView image = FindViewById<ImageView>(Resource.Id.topbar_layout_image);
                image.SetImageResource(Constans.logoBar);
                // The pad is built in code rather than in the layout and is attached to
                // RelativeLayoutPodpis further down.
                signature = new SignaturePadView(this);
                signature.ClearLabel.Text = kontekst.Resources.GetString(Resource.String.wyczysc);
                signature.Caption.Text = kontekst.Resources.GetString(Resource.String.podpis_klienta);
                signature.BackgroundColor = Color.White;
                signature.StrokeColor = Android.Graphics.Color.Black;
                signature.StrokeWidth = 2F;
                signature.SignatureLineColor = Android.Graphics.Color.Black;
                signature.SignaturePrompt.Text = "✍";




                var colorDrawable = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.White);

                // Prefills the text from the local row. If no row matches, the field keeps the
                // layout's default text.
                if (zlecenieID != 0 && !techSignature)
                {
                    List<Zlecenia> zlecenie = new List<Zlecenia>();
                    // The lock serialises use of the shared SQLite connection with other threads.
                    lock (DbSynchro.SyncObject)
                        zlecenie = DbSynchro.db.Table<Zlecenia>().Where(z => z.zlecenieID == zlecenieID).ToList();

                    if (zlecenie.Count > 0)
                        uwagiKlienta.Text = zlecenie.First().uwagkiKlienta;
                }
                else
                {
                    uwagiKlienta.Text = "";
                }


                var rl = FindViewById<RelativeLayout>(Resource.Id.RelativeLayoutPodpis);
                rl.AddView(signature);

   



            }
            catch (Exception e)
            {
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string lineInfo = "\n numer lini:" + line.ToString();
                var error = e.Message;
            }
        }
        /// <summary>
        /// Adds the podpisMenu items, whose clicks are handled in OnOptionsItemSelected.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {



            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.podpisMenu, menu);




            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Parses the connection string in Constans.storageAddress, so each call builds a new blob
        /// client.
        /// </summary>
        private static CloudBlobClient GetClient()
        {
            var account = CloudStorageAccount.Parse(Constans.storageAddress);
            return account.CreateCloudBlobClient();
        }
        /// <summary>
        /// podpis_klienta and Home close the screen without saving, and CzyscPodpisKlienta saves.
        /// Any other id returns false, reporting the event as not handled here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {


            int id = item.ItemId;

            if (id == Resource.Id.podpis_klienta)
            {
                Finish();
                return true;
            }



            // The toolbar's Home/Up button closes the screen here.
            if (id == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            else if (id == Resource.Id.CzyscPodpisKlienta)
            {

                progressDialog = ProgressDialog.Show(kontekst, kontekst.Resources.GetString(Resource.String.blokuj), kontekst.Resources.GetString(Resource.String.zapis_podpisu), true, false);
                // An empty pad shows an error and keeps the screen open so the user can sign.
                if (signature.IsBlank == true)
                {
                    RunOnUiThread(() => { Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.blad_podpisu), ToastLength.Long).Show(); });
                    progressDialog.Dismiss();
                    return true;
                }

                try
                {
                    // The text is saved before the image, so it persists even if the image step
                    // throws.
                    if(!techSignature)
                    {
                        zapiszUwagi();
                    }

                    podpis = signature.GetImage(Android.Graphics.Color.Black, Android.Graphics.Color.White, true, true);
                    string fPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

                    // A fresh GUID in the name means repeated saves never overwrite an earlier
                    // file.
                    string filePath = System.IO.Path.Combine(fPath, "podpis_" + Guid.NewGuid().ToString() + ".jpg");
                    using (var fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        // JPEG quality 10 on the 0–100 scale keeps files small.
                        podpis.Compress(Bitmap.CompressFormat.Jpeg, 10, fs);

                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.podpis_dodany), ToastLength.Long).Show();
                        });

                        // Reads the same "Fieldworker" preferences that Splash uses. If
                        // serwisantid is unset, techID is 0 and the container becomes
                        // "serwisant0".
                        ISharedPreferences prefs = global::Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                        int techID = prefs.GetInt("serwisantid", 0);

                        if (!techSignature)
                        {

                            // Only the local path is stored, along with the order and technician
                            // ids.
                            Zdjecia zdjecie = new Zdjecia()
                            {
                                sciezka = filePath,
                                zlecenieID = zlecenieID,
                                serwisantID = techID
                            };
                        

                            lock (DbSynchro.SyncObject)
                                DbSynchro.db.Insert(zdjecie);


                        }
                        else
                        {
                           // Flushing pushes the compressed bytes to disk before the same file is
                           // reopened for reading. FileShare.ReadWrite is needed because the
                           // writing stream is still open.
                           fs.Flush();
                           // upload is async void and is not awaited, so the activity finishes
                           // while the transfer may still be running.
                           upload(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), techID);
                        }
                        GC.Collect();

                        this.Finish();
                    }
                }
                catch (Exception e)
                {
                    int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    string lineInfo = "\n numer lini:" + line.ToString();
                    RunOnUiThread(() => { Toast.MakeText(this, e.Message, ToastLength.Long).Show(); });
                    progressDialog.Dismiss();
                    return true;
                }
                return true;

            }

            return false;
        }
        
        /// <summary>
        /// Uploads the stream to a per-technician container under a new GUID name, which differs
        /// from the local file name. The stream is disposed in finally whether or not the upload
        /// succeeds.
        /// </summary>
        public async void upload(FileStream file, int techID)
        {

            try
            {
                
                var blobClient = GetClient();
                //------CONTAINER------//
                var kontener = blobClient.GetContainerReference("serwisant" + techID);
                BlobContainerPermissions permissions = new BlobContainerPermissions();
                permissions.PublicAccess = BlobContainerPublicAccessType.Blob;
                // CreateIfNotExistsAsync returns true only when it creates the container.
                // Blob-level public access is therefore applied only to new containers, and
                // existing ones keep their permissions.
                if (await kontener.CreateIfNotExistsAsync())
                    await kontener.SetPermissionsAsync(permissions);
                //------BLOB------//
                var blob = kontener.GetBlockBlobReference(Guid.NewGuid().ToString() + ".jpg");
                await blob.UploadFromStreamAsync(file);





            }
            catch (Exception e)
            {
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string lineInfo = "\n numer lini:" + line.ToString();
                // On failure the user sees the generic error toast and the screen is closed.
                pokazBlad();
                this.Finish();

            }
            finally
            {
                file.Dispose();
            }
        
        }
        /// <summary>
        /// Copies uwagiKlienta into the Zlecenia row for zlecenieID and updates it. When no row
        /// matches, First throws, the message is logged under "PODPIS ERROR!" and the database is
        /// left unchanged.
        /// </summary>
        public void zapiszUwagi()
        {
            try {
                Zlecenia z = new Zlecenia();
                lock (DbSynchro.SyncObject)
                    z = DbSynchro.db.Table<Zlecenia>().Where(v => v.zlecenieID == zlecenieID).First();

                if (z != null)
                {
                    z.uwagkiKlienta = uwagiKlienta.Text;
                    lock (DbSynchro.SyncObject)
                        DbSynchro.db.Update(z);
                }
            }
            catch (Exception e)
            {
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                string lineInfo = "\n numer lini:" + line.ToString();
                Log.Info("PODPIS ERROR!", e.Message);
            }


                







        }
        /// <summary>
        /// Generic error toast used by the upload failure path.
        /// </summary>
        void pokazBlad()
        {
            Toast.MakeText(this, "Error", ToastLength.Long).Show();


        }

    }
}
