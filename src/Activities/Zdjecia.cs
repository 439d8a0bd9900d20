/*
 * Shows a three-column grid of photos for one job and lets the user add, caption, delete or choose
 * them. The job id, technician id and mode flags come from the launching intent. In history mode
 * the grid lists remote URLs passed as JSON and the add button is hidden; otherwise rows come from
 * the shared SQLite Zdjecia table filtered by job id, always accessed under DbSynchro.SyncObject.
 * ladujZdjecia rebuilds the item list and adapter from scratch, and runs on every resume and after
 * each change. The camera or picker result is stored as a new row in OnActivityResult, and in
 * report mode a tapped JPEG's id is saved to shared preferences before the activity closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;

using SQLite;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using Android.Media;
using Java.Net;
using Java.IO;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy;
using Android.Content;
using FW_Android.Activities.Adapter;
using Square.Picasso;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using _Image = Android.Provider.MediaStore.Images;

namespace FW_Android.Activities
{
    /// <summary>
    /// Because orientation and screen-size changes are declared here, rotating the device does not
    /// recreate the activity, so fields such as newPictureUri and wlaczamAplikacje keep their
    /// values across a turn.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme",ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class Zdjecia : AndroidX.AppCompat.App.AppCompatActivity
    {
        com.refractored.fab.FloatingActionButton fab;
        Android.Content.Context kontekst;
        Java.IO.File _file;
        Java.IO.File _dir;
        /// <summary>
        /// Read from the intent in OnCreate; 0 when the extra is missing, which then filters the
        /// table to job id 0.
        /// </summary>
        Int32 zlecenieID;
        Int32 serwisantID;
        ListView imageList;
        /// <summary>
        /// MediaStore row created just before the camera starts; OnActivityResult falls back to it
        /// when the result intent carries no URI.
        /// </summary>
        Android.Net.Uri newPictureUri;
        /// <summary>
        /// Items bound to the grid; the position passed to ImageList_ItemClick indexes this list,
        /// so it must match the adapter that raised the click.
        /// </summary>
        List<ZdjeciaAdapter> zdjecia;
        Boolean wlaczamAplikacje = false;

        RecyclerView mRecyclerView;
        RecyclerView.LayoutManager mLayoutManager;
        adapterZdjeciaFF mAdapter;
        /// <summary>
        /// When true, items are remote URLs built from files and nothing is written to the
        /// database.
        /// </summary>
        Boolean history;
        /// <summary>
        /// Report mode: tapping a JPEG picks it for a report instead of opening the edit and delete
        /// dialog.
        /// </summary>
        public Boolean reportPictures;
        /// <summary>
        /// Set only in history mode; ladujZdjecia reads it only in that mode.
        /// </summary>
        List<FilesVM> files;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Typeface tf1 = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            SetContentView(Resource.Layout.Zdjecia);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var imgLogoIcon = this.FindViewById<ImageView>(Resource.Id.imgLogoIcon);

            imgLogoIcon.SetImageResource(Constans.logoBar);

            kontekst = this;
            fab = FindViewById<com.refractored.fab.FloatingActionButton>(Resource.Id.fab);
            fab.Click += Fab_Click;
            // OnCreate does not fill the grid; OnResume, which follows it, makes the first
            // ladujZdjecia call.
            zlecenieID = this.Intent.GetIntExtra("zlecenieID", 0);
            serwisantID = this.Intent.GetIntExtra("serwisantID", 0);
            history = this.Intent.GetBooleanExtra("history", false);
            reportPictures = this.Intent.GetBooleanExtra("reportPictures", false);

            if (history)
            {
                // History mode needs the "pictures" extra as a JSON list of FilesVM; each FileUrl
                // becomes one grid item.
                files = JsonConvert.DeserializeObject<List<FilesVM>>(this.Intent.GetStringExtra("pictures"));
                fab.Hide(true);
            }

            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // Grid of three columns; the adapter is attached later by ladujZdjecia.
            mLayoutManager = new GridLayoutManager(this, 3);
            mRecyclerView.SetLayoutManager(mLayoutManager);
        }

        /// <summary>
        /// Handles a tap on grid position e. Before the branch on mode, it deletes every table row
        /// whose path is null or equal to the tapped path, across all jobs, whenever that path is
        /// null or not an existing local file. Any error in this purge is swallowed.
        /// </summary>
        async void ImageList_ItemClick(object sender, int e)
        {
            try
            {
                if (zdjecia[e].sciezka == null || !System.IO.File.Exists(zdjecia[e].sciezka))
                {
                    var sciezka = zdjecia[e].sciezka;
                    lock (DbSynchro.SyncObject)
                    {
                        var doUsuniecia = DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Where(z => z.sciezka == null || z.sciezka == sciezka).ToList();
                        foreach (var item in doUsuniecia)
                        {
                            DbSynchro.db.Delete(item);
                        }
                    }
                }
            }
            catch(Exception ex) { }

            // The check is made again after the purge; a null-path cell, or in a live job a cell
            // whose file is gone, only triggers a reload, which drops the rows just deleted.
            Boolean brakZdjecia = zdjecia[e].sciezka == null || (!history && !System.IO.File.Exists(zdjecia[e].sciezka));

            // Live job with an existing file: the normal mode offers caption and delete, and
            // report mode offers selection.
            if (!history && !brakZdjecia) {
                if (!reportPictures)
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(kontekst);
                    alert.SetTitle(kontekst.Resources.GetString(Resource.String.InformacjaZdjecie));
                    // Only paths containing "jpg" (case-insensitive) get the caption editor, which
                    // uses the EXIF Model tag as the caption. Other files show the dialog with
                    // only the delete button.
                    if (zdjecia[e].sciezka.ToLower().Contains("jpg"))
                    {
                        var newExif = new ExifInterface(zdjecia[e].sciezka);
                        alert.SetMessage(newExif.GetAttribute("Model"));
                        alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.Edycja).ToUpper(), (c, ev) =>
                        {
                            AlertDialog.Builder opis = new AlertDialog.Builder(kontekst);
                            opis.SetTitle(kontekst.Resources.GetString(Resource.String.Opis));

                            EditText opiseditor = new EditText(kontekst);
                            opiseditor.Text = newExif.GetAttribute("Model");

                            opis.SetView(opiseditor);

                            opis.SetPositiveButton("OK", (d, eve) =>
                            {
                                // Writes the edited caption into the image file itself; the
                                // database row is not touched.
                                newExif.SetAttribute("Model", opiseditor.Text);
                                newExif.SaveAttributes();
                                newExif.Dispose();
                            });

                            opis.SetNegativeButton(kontekst.Resources.GetString(Resource.String.Anuluj).ToUpper(), (d, eve) =>
                            {
                            });
                            opis.Show();

                        });
                    }

                    // Deletion asks for confirmation and removes only the database row; the image
                    // file stays on disk.
                    alert.SetNeutralButton(kontekst.Resources.GetString(Resource.String.Usuwanie), (c, ev) =>
                    {
                        AlertDialog.Builder deleteAlert = new AlertDialog.Builder(kontekst);
                        deleteAlert.SetTitle(kontekst.Resources.GetString(Resource.String.UsunElement));

                        deleteAlert.SetPositiveButton("OK", (ob, eve) =>
                        {
                            var zdjecie = zdjecia[e];
                            List<Klasy.Baza.Zdjecia> list = new List<Klasy.Baza.Zdjecia>();

                            lock (DbSynchro.SyncObject)
                            {
                                // Reloads the job's rows and deletes only if the tapped id is
                                // still among them, so a row already removed is not deleted twice.
                                list = DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Where(z => z.zlecenieID == zlecenieID).ToList();
                            }
                            if (list.Where(z => z.id == zdjecie.id).Count() > 0)
                            {
                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Delete(list.Where(z => z.id == zdjecie.id).FirstOrDefault());
                                }

                                // The list is trimmed here, but ladujZdjecia then replaces it from
                                // the database anyway.
                                zdjecia.Remove(zdjecia[e]);
                                ladujZdjecia();
                            }

                        });
                        deleteAlert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.Anuluj).ToUpper(), (ob, eve) =>
                        {
                        });
                        deleteAlert.Show();
                    });
                    alert.Show();
                }
                else
                {
                    // In report mode only JPEG paths react; a tap on any other file does nothing.
                    if (zdjecia[e].sciezka.ToLower().Contains("jpg"))
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(kontekst);
                        alert.SetTitle($"Dodać zdjęcie do raportu?");

                        alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.Tak).ToUpper(), (c, ev) =>
                        {
                            var Report = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                            var reportzlecenie = Report.Edit();
                            // Stores the chosen row id under "reportPictureID" in the private
                            // "Fieldworker" preferences, then Finish returns to the previous
                            // screen.
                            reportzlecenie.PutInt("reportPictureID", zdjecia[e].id);
                            reportzlecenie.Commit();
                            Finish();
                        });
                        alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.Nie).ToUpper(), (c, ev) =>
                        {
                        });
                        alert.Show();
                    }

                }
            }
            else if (history && !brakZdjecia)
            {
                // History mode shows the remote image in a dialog with a single cancel button.
                AlertDialog.Builder alert = new AlertDialog.Builder(kontekst);
                ImageView pic = new ImageView(kontekst);

                // The image is downloaded off the UI thread before the dialog shows. A failed
                // download yields a null bitmap and an empty view.
                string adres = zdjecia[e].sciezka;
                pic.SetImageBitmap(await System.Threading.Tasks.Task.Run(() => GetImageBitmapFromUrl(adres)));
                
                alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.Anuluj).ToUpper(), (c, ev) =>
                {
                });
                alert.SetView(pic);
                alert.Show();
            }
            else if (brakZdjecia)
            {
                // Missing photo: reloading the grid shows the table without the rows purged above.
                ladujZdjecia();
            }

        }

        /// <summary>
        /// Resolves a content URI to its Data column. Returns the first row's value, or null when
        /// the query gives no cursor or no rows; the cursor is closed in every case.
        /// </summary>
        public String GetPath(Android.Net.Uri uri)
        {
            String path = null;
            String[] proj = { _Image.Media.InterfaceConsts.Data };
            Android.Content.ContentResolver resolver = this.ApplicationContext.ContentResolver;
            var cursor = resolver.Query(uri, proj, null, null, null);
            if (cursor != null)
            {
                try
                {
                    if (cursor.MoveToFirst())
                    {
                        path = cursor.GetString(0);
                    }
                }
                finally
                {
                    cursor.Close();
                }
            }

            return path;
        }

        /// <summary>
        /// Offers two sources: the camera and the system picker. Both use request code 0, so
        /// OnActivityResult handles them through the same path.
        /// </summary>
        void Fab_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(kontekst);
            alert.SetTitle(Resource.String.DodawanieZdjecia);
            alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.Zrob), (c, ev) =>
            {
                try
                {
                    // wlaczamAplikacje blocks a second camera or picker launch until OnResume
                    // (or a failed launch) clears it, so a double tap can't start two activities.
                    if (!wlaczamAplikacje)
                    {
                        wlaczamAplikacje = true;
                        
                        // The MediaStore entry, titled "Fieldworker" with description "JobID n"
                        // (for example "JobID 57"), is created first so the camera writes its
                        // picture into that URI through ExtraOutput.
                        ContentValues values = new ContentValues();
                        values.Put(MediaStore.Images.Media.InterfaceConsts.Title, "Fieldworker");
                        values.Put(MediaStore.Images.Media.InterfaceConsts.Description, "JobID " + zlecenieID.ToString());
                        newPictureUri = kontekst.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);

                        Intent intent = new Intent(MediaStore.ActionImageCapture);
                        intent.PutExtra(MediaStore.ExtraOutput, newPictureUri);
                        StartActivityForResult(intent, 0);
                        
                    }

                }
                catch (Exception ex)
                {
                    int i = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    string errorMessage = ex.Message + "\n numer lini:" + i.ToString();
                    // Clearing the flag after a failed launch lets the user try again at once; the
                    // toast shows only the exception message.
                    wlaczamAplikacje = false;
                    Toast.MakeText(kontekst, ex.Message, ToastLength.Long).Show();
                }
            });

            alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.ZNalezionych), (c, ev) =>
            {
                if (!wlaczamAplikacje)
                {
                    wlaczamAplikacje = true;
                    Intent intent = new Intent();
                    intent.SetType("image/*");
                    intent.SetAction(Intent.ActionGetContent);

                    StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
                }
            });
            alert.Show();
        }

        /// <summary>
        /// Live mode maps each row of this job to an item with id, path and widoczne false. History
        /// mode maps each FileUrl to an item marked url. A new adapter is built each time and the
        /// click handler is attached to that adapter only, so old adapters stop feeding clicks.
        /// </summary>
        public void ladujZdjecia()
        {
            if (!history)
            {
                lock (DbSynchro.SyncObject)
                {
                    zdjecia = DbSynchro.db.Table<Klasy.Baza.Zdjecia>().Where(z => z.zlecenieID == zlecenieID).Select(z => new ZdjeciaAdapter
                    {
                        id = z.id,
                        sciezka = z.sciezka,
                        widoczne = false
                    }).ToList();
                }
            }
            else
            {
                zdjecia = files.Select(x => new ZdjeciaAdapter
                {
                    url = true,
                    sciezka = x.FileUrl
                }).ToList();
            }

            mAdapter = new adapterZdjeciaFF(zdjecia, this);
            mRecyclerView.SetAdapter(mAdapter);
            mAdapter.ItemClick += ImageList_ItemClick;
        }

        /// <summary>
        /// Android calls this before OnResume, so the grid is loaded here and again on resume, and
        /// the launch flag is cleared only afterwards.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Android.Content.Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                //stage 1: when the file is scanned

                if (requestCode == 1)
                {
                    try
                    {
                        //This is to refresh my Gallery
                        Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                        Android.Net.Uri contentUri = Android.Net.Uri.FromFile(_file); // file is the filename
                        mediaScanIntent.SetData(contentUri);
                        SendBroadcast(mediaScanIntent);
                    }
                    catch { }
                }

                if (resultCode == Android.App.Result.Ok)
                {
                    try
                    {
                        string path = "";
                        if (requestCode == 0)
                        {
                            // The picker returns a URI in data, while the camera writing to
                            // ExtraOutput may return none; in that case the pre-created
                            // newPictureUri is resolved instead. Both go through UriHelper.
                            if (data == null || data.Data == null)
                            {
                                path = UriHelper.GetActualPathFromFile(newPictureUri, kontekst);
                            }
                            else
                            {
                                path = UriHelper.GetActualPathFromFile(data.Data, kontekst);
                            }
                        }

                        var seed = new Klasy.Baza.Zdjecia
                        {
                            sciezka = (requestCode == 0) ? path : _file.Path,
                            serwisantID = serwisantID,
                            zlecenieID = zlecenieID
                        };

                        // A row is inserted only when a path was resolved. Otherwise the result
                        // adds nothing, but the grid is still reloaded below.
                        if (seed.sciezka != null)
                        {
                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Insert(seed);
                            }

                            // The item takes seed.id as it stands after Insert, so a later delete
                            // from the dialog can match it.
                            zdjecia.Add(new ZdjeciaAdapter
                            {
                                id = seed.id,
                                sciezka = seed.sciezka,
                                widoczne = false
                            });

                            if (requestCode == 1)
                            {
                                //Dodawanie metadaty zdjęcia
                                var exif = new ExifInterface(_file.Path);
                                exif.SetAttribute("Model", "");
                                exif.SaveAttributes();
                                exif.Dispose();
                            }

                            ladujZdjecia();
                        }


                    }
                    catch (Exception ex)
                    {
                        
                    }
                }

                // Runs for every result, including cancel, so the grid always matches the table
                // after returning.
                ladujZdjecia();
            }
            catch (Exception ex)
            {
                // Errors anywhere in result handling are caught and dropped; the user sees no
                // message.
                int i = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                string errorMessage = ex.Message + "\n numer lini:" + i.ToString();
            }
           
        }

        /// <summary>
        /// Closes the activity directly, without setting a result for the caller.
        /// </summary>
        public override void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Treats the first column of the URI's first row as a document id and keeps the text after
        /// the last ':' (for example "image:42" gives "42"). It then looks that id up among
        /// external MediaStore images and returns the Data column. Any exception, including an
        /// empty cursor, returns null.
        /// </summary>
        String GetPathToImage(Android.Net.Uri uri)
        {
            try
            {
                string doc_id = "";
                using (var c1 = this.ContentResolver.Query(uri, null, null, null, null))
                {
                    c1.MoveToFirst();
                    String document_id = c1.GetString(0);
                    doc_id = document_id.Substring(document_id.LastIndexOf(":") + 1);
                }

                string path = null;

                string selection = _Image.Media.InterfaceConsts.Id + " =? ";
                using (var cursor = ManagedQuery(_Image.Media.ExternalContentUri, null, selection, new string[] { doc_id }, null))
                {
                    if (cursor == null) return path;
                    var columnIndex = cursor.GetColumnIndexOrThrow(_Image.Media.InterfaceConsts.Data);
                    cursor.MoveToFirst();
                    path = cursor.GetString(columnIndex);
                }
                return path;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The grid is rebuilt on each resume, which picks up rows changed while the camera or
        /// picker was open. The launch guard is then released.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ladujZdjecia();
            wlaczamAplikacje = false;
        }

        /// <summary>
        /// Downloads synchronously with WebClient, which is why the caller runs this through
        /// Task.Run. It returns null for an empty body or any exception, and BitmapFactory yields
        /// null for bytes it cannot decode.
        /// </summary>
        Bitmap GetImageBitmapFromUrl(String url)
        {
            Bitmap imageBitmap = null;

            try
            {
                using (var webClient = new System.Net.WebClient())
                {
                    var imageBytes = webClient.DownloadData(url);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    }
                }
                return imageBitmap;
            }
            catch
            {
                return null;
            }
        }
    }

}
