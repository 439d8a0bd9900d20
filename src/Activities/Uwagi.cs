/*
 * Shows and edits the text notes attached to one job, and in history mode shows a read-only list
 * passed in as JSON. Normal mode reads notes for the job from the local database under
 * DbSynchro.SyncObject, loads the job row, and lets the user add notes through the floating button
 * or edit one by tapping it; a barcode scan can append text to a new note. Whether a new note is
 * stored only locally or first sent with DbSynchro.AddComment depends on whether the job is on the
 * phone with status below 50. ladujUwagi rebuilds the list from its source and is called on
 * create, on resume and after every save. The list view, job id, context, placeholder text, list
 * and adapter are static, shared by every instance of the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using AndroidX.AppCompat.App;
using FW_Android.Activities.Adapter;
using FW_Android.Klasy.Baza;
using com.refractored.fab;
using ZXing.Mobile;
using Android.Views;
using Newtonsoft.Json;
using FW_Android.Klasy;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class Uwagi : AppCompatActivity
    {
        private FloatingActionButton fab;
        static ListView _listView;
        static int zlecenieID;
        static Context kontekst;

        public static TextView dodajUwagi;

        /// <summary>
        /// Always the list the adapter currently shows; item positions from the list view index it
        /// directly, so it must be replaced together with the adapter, as ladujUwagi does.
        /// </summary>
        public static List<FW_Android.Klasy.Baza.Uwagi> ListaUwagi = new List<FW_Android.Klasy.Baza.Uwagi>();


        Android.App.AlertDialog.Builder alert;
        Android.App.AlertDialog dialog;

        /// <summary>
        /// Stays null in history mode and when the job is not in the local database; item clicks
        /// then refuse to edit, and new notes take the AddComment path.
        /// </summary>
        Zlecenia zlecenie;

        int serwisantID;
        string naziwskoImie;

        public static uwagiAdapter adapterUwagi;

        List<RemarksVM> comments;

        /// <summary>
        /// Read from the "history" extra; when true the notes come from the "comments" JSON extra
        /// rather than the database.
        /// </summary>
        bool history;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The extra key here is "ZlecenieID" with a capital Z; the id defaults to 0 when it is
            // absent.
            zlecenieID = Intent.GetIntExtra("ZlecenieID", 0);

            history = Intent.GetBooleanExtra("history", false);

            kontekst = this;

            SetContentView(Resource.Layout.uwagi);
            AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            ImageView ikonaLog = FindViewById<ImageView>(Resource.Id.ikonaMainBar2);
            ikonaLog.SetImageResource(Constans.logoBar);

            _listView = FindViewById<ListView>(Resource.Id.listaDatyUwagi);
            _listView.ItemClick += _listView_ItemClick;

            dodajUwagi = FindViewById<TextView>(Resource.Id.brakUwagiText);
            dodajUwagi.Text = Resources.GetString(Resource.String.brakUwag);

            fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            fab.Click += Fab_Click;

            // Technician id and display name come from the "Fieldworker" preferences, falling back
            // to 0 and "N/A"; they are stamped on every new note.
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);

            serwisantID = prefs.GetInt("serwisantid", 0);
            naziwskoImie = prefs.GetString("daneSerwisanta", "N/A");

            // The button is hidden and the JSON list is deserialized before ladujUwagi runs,
            // because ladujUwagi maps that list in history mode.
            if (history)
            {
                fab.Hide(false);

                comments = JsonConvert.DeserializeObject<List<RemarksVM>>(Intent.GetStringExtra("comments"));
            }

            ladujUwagi();

            // The job row is loaded after the first list load; its status decides later whether
            // notes may be edited or are stored only locally.
            if (!history)
            {
                lock (DbSynchro.SyncObject)
                {
                    zlecenie = DbSynchro.db.Table<Zlecenia>().FirstOrDefault(x => x.zlecenieID == zlecenieID);
                }
            }
        }

        public override void OnBackPressed()
        {

            this.Finish();
        }

        void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            // Editing is allowed only for a locally stored job whose status is below 50, e.g. 40
            // allows it and 50 shows the refusal toast; history mode always refuses since zlecenie
            // is null.
            if (zlecenie != null && zlecenie.status < 50)
            {

                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(kontekst);

                alert.SetTitle(kontekst.Resources.GetString(Resource.String.uwagi));

                EditText uwagi = new EditText(kontekst);

                var jednaUwaga = ListaUwagi[e.Position];

                uwagi.Text = jednaUwaga.uwagiText;

                LinearLayout linear = new LinearLayout(kontekst);

                linear.Orientation = Orientation.Vertical;

                CheckBox share = new CheckBox(kontekst);

                share.Checked = jednaUwaga.share;
                share.Text = kontekst.GetString(Resource.String.nie_public);

                TextView info = new TextView(kontekst);
                info.Text = kontekst.GetString(Resource.String.enter_text);

                linear.AddView(info);
                linear.AddView(uwagi);
                linear.AddView(share);

                alert.SetMessage(kontekst.Resources.GetString(Resource.String.enter_comment));
                alert.SetView(linear);

                // The positive button gets no handler here and a Click handler is attached after
                // Show, so the dialog stays open when the text is too short; GetButton only
                // returns the button once the dialog is shown.
                alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.add), (EventHandler<DialogClickEventArgs>)null);
                alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.cancel), delegate
                {
                    return;
                });

                Android.App.AlertDialog dialog = alert.Create();

                dialog.Show();
                Button btnPositive = dialog.GetButton((int)DialogButtonType.Positive);

                btnPositive.Click += delegate
                {
                    // More than three characters are required, e.g. "abc" is rejected and "abcd"
                    // accepted.
                    if (uwagi.Text.Length > 3)
                    {
                        // The tapped note is changed in place and written back with Update; its
                        // creation time data is kept, so its place in the newest-first order does
                        // not change.
                        jednaUwaga.uwagiText = uwagi.Text;
                        jednaUwaga.share = share.Checked;
                        jednaUwaga.modified = DateTime.Now;

                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(jednaUwaga);
                        }

                        // Reloads from the database so the list and adapter are replaced by the
                        // saved state before the dialog closes.
                        ladujUwagi();

                        dialog.Dismiss();
                        dialog.Dispose();
                        alert.Dispose();
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(kontekst, kontekst.Resources.GetString(Resource.String.enter_comment), ToastLength.Short).Show();
                        });
                    }
                };
            }
            else
            {
                Toast.MakeText(kontekst, "Brak możliwości edycji", ToastLength.Short).Show();
            }
        }

        private void Fab_Click(object sender, EventArgs e)
        {
            try
            {
                // Builder and dialog are kept in fields so the cancel button and the save path can
                // clear them.
                alert = new Android.App.AlertDialog.Builder(kontekst);

                alert.SetTitle(kontekst.Resources.GetString(Resource.String.uwagi));
                TextView info = new TextView(kontekst);

                info.Text = System.Environment.NewLine + kontekst.GetString(Resource.String.enter_text);

                EditText uwagi = new EditText(kontekst);
                uwagi.Text = "";
                uwagi.SetLines(6);

                Button scan = new Button(kontekst);
                scan.Background = GetDrawable(Resource.Drawable.button_bar);
                scan.Text = "SCAN";
                // Opens the ZXing scanner over the camera and appends the decoded text to whatever
                // is already in the note box.
                scan.Click += async (s2, e2) =>
                {
                    MobileBarcodeScanner scanner = new MobileBarcodeScanner();

                    var option = new MobileBarcodeScanningOptions { AutoRotate = true };

                    scanner.TopText = "Ptrzytrzymaj aparat nad kodem.";
                    scanner.BottomText = "Poczekaj chwilę aż kod zostanie zeskanowany";

                    string kod = "";

                    // Background loop that asks the scanner to refocus every two seconds while kod
                    // is still empty.
                    new System.Threading.Thread(() =>
                    {
                        while (kod == "")
                        {
                            scanner.AutoFocus();
                            System.Threading.Thread.Sleep(2000);
                        }
                    }).Start();

                    ZXing.Result scanResult = null;
                    try
                    {
                        scanResult = await scanner.Scan(kontekst, option);
                    }
                    catch (Exception)
                    {
                        // The camera could not scan (no permission or none free): nothing is added.
                        Toast.MakeText(kontekst, "Error", ToastLength.Short).Show();
                    }
                    // Setting kod to null ends the refocus loop, since null is not equal to the
                    // empty string, whether the scan succeeded, was cancelled or threw.
                    kod = null;
                    if (scanResult != null)
                    {
                        uwagi.Text = uwagi.Text + scanResult.Text;
                    }
                };
                CheckBox share = new CheckBox(kontekst);
                share.Text = kontekst.GetString(Resource.String.nie_public);

                LinearLayout linear = new LinearLayout(kontekst);

                linear.Orientation = Orientation.Vertical;

                linear.AddView(info);
                linear.AddView(uwagi);
                linear.AddView(scan);
                linear.AddView(share);

                alert.SetView(linear);

                alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.add), (EventHandler<DialogClickEventArgs>)null);
                alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.cancel), delegate
                {
                    alert = null;
                    dialog = null;
                });

                dialog = alert.Create();

                dialog.Show();
                Button btnPositive = dialog.GetButton((int)DialogButtonType.Positive);

                // Attached after Show for the same reason as in the edit dialog: a short note
                // keeps the dialog open.
                btnPositive.Click += async delegate
                {
                    if (uwagi.Text.Length > 3)
                    {


                        Klasy.Baza.Uwagi nowaUwaga = new Klasy.Baza.Uwagi();

                        nowaUwaga.data = DateTime.Now;
                        nowaUwaga.share = share.Checked;
                        nowaUwaga.serwisant = naziwskoImie;
                        nowaUwaga.serwisantID = serwisantID;
                        // Each note gets a new GUID, with data and modified both set to now and
                        // deleted cleared.
                        nowaUwaga.uwagiGuid = Guid.NewGuid().ToString();
                        nowaUwaga.uwagiText = uwagi.Text;
                        nowaUwaga.zlecenieID = zlecenieID;
                        nowaUwaga.deleted = false;
                        nowaUwaga.modified = DateTime.Now;

                        // A job that is not on the phone is not sent from it, so its note goes
                        // to the office at once, as for a sent job.
                        if (zlecenie != null && zlecenie.status < 50)
                        {
                            lock (DbSynchro.SyncObject)
                            {
                                // Stored only in the local database; the note is expected to
                                // travel with the job when that job is next sent.
                                DbSynchro.db.Insert(nowaUwaga);
                            }

                            ladujUwagi();

                            dialog.Dismiss();
                            dialog.Dispose();
                            alert.Dispose();

                            alert = null;
                            dialog = null;
                        }
                        else
                        {
                            // The note is sent first and inserted locally only if AddComment
                            // reports success; on failure the dialog stays open with the text so
                            // the user can try again.
                            bool odebranie = await DbSynchro.AddComment(kontekst, nowaUwaga);

                            if (odebranie)
                            {
                                Toast.MakeText(kontekst, "Added", ToastLength.Short).Show();

                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Insert(nowaUwaga);
                                }

                                ladujUwagi();

                                dialog.Dismiss();
                                dialog.Dispose();
                                alert.Dispose();

                                alert = null;
                                dialog = null;
                            }
                            else
                            {
                                Toast.MakeText(kontekst, "Error", ToastLength.Short).Show();
                            }
                        }
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(kontekst, kontekst.Resources.GetString(Resource.String.enter_comment), ToastLength.Short).Show();
                        });
                    }
                };
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refills ListaUwagi and rebinds the list view; when the list is empty the adapter is
        /// removed and the "no notes" text is shown instead.
        /// </summary>
        public void ladujUwagi()
        {
            if (!history)
            {
                lock (DbSynchro.SyncObject)
                {
                    // Only undeleted notes for this job, newest first by creation time.
                    ListaUwagi = DbSynchro.db.Table<Klasy.Baza.Uwagi>().Where(u => u.zlecenieID == zlecenieID && u.deleted == false)
                    .OrderByDescending(t => t.data).ToList();
                }
            }
            else
            {
                // History entries are built from RemarksVM with only date and text; the date
                // string is parsed with DateTime.Parse in the current culture, and the technician
                // name is left empty.
                ListaUwagi = comments.Select(x => new Klasy.Baza.Uwagi { data = DateTime.Parse(x.CreateDate), serwisant = "", uwagiText = x.RemarkText }).ToList();
            }

            if (ListaUwagi.Count > 0)
            {
                // A new adapter is made on every load with the history flag, so it always matches
                // the list just built.
                adapterUwagi = new uwagiAdapter((Activity)kontekst, ListaUwagi, history);

                _listView.Adapter = adapterUwagi;

                dodajUwagi.Visibility = ViewStates.Gone;
            }
            else
            {
                _listView.Adapter = null;

                dodajUwagi.Visibility = ViewStates.Visible;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Reloads on every return to the activity, so notes changed elsewhere in the local
            // database are shown.
            ladujUwagi();
        }
    }
}
