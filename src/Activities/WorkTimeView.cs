/*
 * Records a user's working-day events (start and end of work and breaks) and leave requests. On
 * creation and on each resume, sprawdzStatus reads the newest WorkTime row to choose which buttons
 * to show and which checksum the next event carries. Each event button calls SaveData with a
 * status and then closes the screen. SaveData hands the event to WorkSheetService when an enabled
 * fine-accuracy location provider exists; otherwise it writes and syncs the row itself and posts a
 * notification. The leave button builds a dialog whose dates come from pickers created in
 * OnCreateDialog, then inserts a LeaveOfAbsence row; all database access locks
 * DbSynchro.SyncObject.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using FW_Android.Klasy;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using FW_Android.Klasy.Baza;
using AndroidX.Core.App;
using FW_Android.Activities.Services;
using Android.Locations;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class WorkTimeView : AppCompatActivity
    {
        private Button startWork, endWork, startBreak, endBreak;
        private TextView dataDzisiaj;
        private Context kontekst;
        private Button wolneBTN;

        private LocationManager _locationManager;
        private string _locationProvider;
        /// <summary>
        /// Read from shared preferences in OnCreate, defaulting to 0 when a key is absent; both tag
        /// every row this screen writes, and firmaID also filters the leave reasons.
        /// </summary>
        int firmaID;
        int serwisantID;
        int status;
        /// <summary>
        /// Recreated each time the leave dialog opens; OnDateSet and OnCreateDialog always work on
        /// the most recently created pair.
        /// </summary>
        EditText dataOD, dataDO;
        /// <summary>
        /// Leave reasons for this company, loaded once in OnCreate. The spinner lists their reason
        /// texts in this same order, so a spinner position indexes this list directly.
        /// </summary>
        List<LeaveOfAbsenceReasons> loar;
        /// <summary>
        /// Ties the rows of one working day together: sprawdzStatus copies it from the latest row
        /// while a day is open, and generates a fresh value once the day has ended or no row
        /// exists.
        /// </summary>
        string checksum = "";

        Android.App.AlertDialog.Builder alert;
        /// <summary>
        /// Tells OnDateSet which field receives the picked date: true for the from date, false for
        /// the to date.
        /// </summary>
        bool dataod = true;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            kontekst = this;

            Typeface typeface1 = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            SetContentView(Resource.Layout.WorkTimeScreen);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            var Logo = FindViewById<ImageView>(Resource.Id.imageLogo);
            Logo.SetImageResource(Constans.logoBar);
            // Must run before sprawdzStatus and the leave-reason query below, since both read
            // DbSynchro.db.
            DbSynchro.createDB(kontekst);

            Drawable ikona = kontekst.Resources.GetDrawable(Resource.Drawable.start_work);
            // SetCompoundDrawables draws the icon inside these bounds, so a 100 by 80 pixel image
            // is shown at 45 by 36.
            ikona.SetBounds(0, 0, (int)(ikona.IntrinsicWidth * 0.45), (int)(ikona.IntrinsicHeight * 0.45));
            
            startWork = FindViewById<Button>(Resource.Id.startWork);
            startWork.SetCompoundDrawables(ikona, null, null, null);
            startWork.SetTypeface(typeface1, TypefaceStyle.Bold);
            startWork.Click += StartWork_Click;

            endWork = FindViewById<Button>(Resource.Id.endWork);
            ikona = kontekst.Resources.GetDrawable(Resource.Drawable.koniec);
            ikona.SetBounds(0, 0, (int)(ikona.IntrinsicWidth * 0.45), (int)(ikona.IntrinsicHeight * 0.45));
            endWork.SetCompoundDrawables(ikona, null, null, null);
            endWork.SetTypeface(typeface1, TypefaceStyle.Bold);
            endWork.Click += EndWork_Click;

            startBreak = FindViewById<Button>(Resource.Id.startBreak);
            ikona = kontekst.Resources.GetDrawable(Resource.Drawable.start_przerwa);
            ikona.SetBounds(0, 0, (int)(ikona.IntrinsicWidth * 0.45), (int)(ikona.IntrinsicHeight * 0.45));
            startBreak.SetCompoundDrawables(ikona, null, null, null);
            startBreak.SetTypeface(typeface1, TypefaceStyle.Bold);
            startBreak.Click += StartBreak_Click;

            endBreak = FindViewById<Button>(Resource.Id.endBreak);
            // The end break button reuses the start break icon still held in ikona.
            endBreak.SetCompoundDrawables(ikona, null, null, null);
            endBreak.SetTypeface(typeface1, TypefaceStyle.Bold);
            endBreak.Click += EndBreak_Click;

            dataDzisiaj = FindViewById<TextView>(Resource.Id.dataDzisiaj);
            dataDzisiaj.SetTypeface(typeface1, TypefaceStyle.Bold);
            dataDzisiaj.Text = DateTime.Now.ToShortDateString();

            wolneBTN = FindViewById<Button>(Resource.Id.wolneBTN);
            wolneBTN.Click += WolneBTN_Click;
            ikona = kontekst.Resources.GetDrawable(Resource.Drawable.wolneBTN);
            ikona.SetBounds(0, 0, (int)(ikona.IntrinsicWidth * 0.45), (int)(ikona.IntrinsicHeight * 0.45));
            wolneBTN.SetCompoundDrawables(ikona, null, null, null);
            // Sets button visibility and the checksum from the stored rows, and may close the
            // activity if WorkSheetService is still running.
            sprawdzStatus();
            
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);

            firmaID = prefs.GetInt("firmaid",0);
            serwisantID = prefs.GetInt("serwisantid", 0);

            // The lock serialises this query with the inserts and syncs that share DbSynchro.db.
            lock(DbSynchro.SyncObject)
                loar = DbSynchro.db.Table<LeaveOfAbsenceReasons>().Where(l=>l.firmaID==firmaID).ToList();
        }

        private void WolneBTN_Click(object sender, EventArgs e)
        {
            alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle("Wolne");

            LinearLayout linearLayout = new LinearLayout(kontekst);
            linearLayout.Orientation = Orientation.Vertical;

            TextView dataTV = new TextView(kontekst);
            dataTV.Text = kontekst.Resources.GetString(Resource.String.od);

            dataDO = new EditText(kontekst);
            dataOD = new EditText(kontekst);

                // With focus and clicks disabled, the keyboard never opens, so the text changes
                // only through the picker. That keeps it in the short date format that
                // DateTime.Parse reads back.
                dataOD.Focusable = false;
                dataOD.FocusableInTouchMode = false;
                dataOD.Clickable = false;
                dataOD.LongClickable = false;
                dataOD.SetCursorVisible(false);

                // Sets the flag before ShowDialog so OnDateSet writes to this field; id 0 makes
                // OnCreateDialog start the picker from the from date.
                dataOD.Click += (sender1, e1) =>
                {
                    dataod = true;
                    ShowDialog(0);
                };

            dataOD.Text = DateTime.Now.ToShortDateString();
            TextView dataDoTV = new TextView(kontekst);
            dataDoTV.Text = "Data do";
            dataDO.Text = DateTime.Now.AddDays(1).ToShortDateString();

                dataDO.Focusable = false;
                dataDO.FocusableInTouchMode = false;
                dataDO.Clickable = false;
                dataDO.LongClickable = false;
                dataDO.SetCursorVisible(false);

                // Id 1 selects the to date in OnCreateDialog, and the cleared flag routes the
                // picked date into dataDO.
                dataDO.Click += (sender1, e1) =>
                {
                    dataod = false;
                    ShowDialog(1);
                };

            

            TextView powodText = new TextView(kontekst);
            powodText.Text = kontekst.Resources.GetString(Resource.String.Powod);

            Spinner mySpinner = new Spinner(kontekst);
            // Items follow the order of loar, which lets the positive button map the selected
            // position back to a loarID.
            var adapter = new ArrayAdapter<string>(kontekst, Android.Resource.Layout.SimpleSpinnerItem, loar.Select(l=>l.reason).ToList());
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mySpinner.Adapter = adapter;

            linearLayout.AddView(dataTV);
            linearLayout.AddView(dataOD);
            linearLayout.AddView(dataDoTV);
            linearLayout.AddView(dataDO);
            linearLayout.AddView(powodText);
            linearLayout.AddView(mySpinner);

            alert.SetView(linearLayout);

            alert.SetPositiveButton( kontekst.Resources.GetString(Resource.String.Dodaj), (c, u) =>
            {
                // A company without leave reasons leaves the spinner with no position (-1).
                if (mySpinner.SelectedItemPosition < 0)
                {
                    Toast.MakeText(kontekst, "Brak powodów wolnego", ToastLength.Long).Show();
                    return;
                }

                // Both dates are parsed from the field texts, so they carry whatever OnDateSet
                // last wrote, including its automatic correction of the to date.
                LeaveOfAbsence loa = new LeaveOfAbsence()
                {
                    dateF = DateTime.Parse(dataOD.Text),
                    dateT = DateTime.Parse(dataDO.Text),
                    firmaID = firmaID,
                    guid = Guid.NewGuid(),
                    loarID = loar[mySpinner.SelectedItemPosition].loarID,
                    modified = DateTime.Now,
                    userID = serwisantID
                };

                // Only the leave row is stored here; no sync is started, unlike the no-GPS path in
                // SaveData.
                lock(DbSynchro.SyncObject)
                    DbSynchro.db.Insert(loa);

                Toast.MakeText(kontekst, "Dodano dni wolne", ToastLength.Long).Show();
            });
            alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.Anuluj), (c, x) =>
            {
                return;
            });
            alert.Show();
        }

        /// <summary>
        /// Receives the picker result, writes it to the field chosen by dataod, then re-checks the
        /// order of the two dates.
        /// </summary>
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            if (dataod)
                dataOD.Text = e.Date.ToShortDateString();
            else
                dataDO.Text = e.Date.ToShortDateString();

            DateTime d1 = DateTime.Parse(dataOD.Text);
            DateTime d2 = DateTime.Parse(dataDO.Text);

            // If from is set to the 15th while to is still the 11th, the to date becomes the 16th
            // and a toast explains the change.
            if(d1>d2)
            {
                Toast.MakeText(kontekst, "Data od nie może być większa od daty do!" + System.Environment.NewLine + "Zmieniono datę do!", ToastLength.Long).Show();
                dataDO.Text = DateTime.Parse(dataOD.Text).AddDays(1).ToShortDateString();
            }
        }


        /// <summary>
        /// Android calls this only the first time ShowDialog is used with a given id and reuses
        /// that dialog afterwards. The picker therefore starts from the field's text at that first
        /// call.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            DateTime selectedDate = DateTime.Now;

            if (id == 0)
            {
                selectedDate = DateTime.Parse(dataOD.Text);
            }
            else
            {
                selectedDate = DateTime.Parse(dataDO.Text);
            }

            // DatePickerDialog months are zero-based, so March is passed as 2; OnDateSet receives
            // a DateTime again.
            return new DatePickerDialog(this, OnDateSet, selectedDate.Year, selectedDate.Month - 1, selectedDate.Day);
        }

        /// <summary>
        /// Each event button saves its status and closes the screen, so the next visit recomputes
        /// the buttons from the new state.
        /// </summary>
        private void StartWork_Click(object sender, EventArgs e)
        {
            SaveData((int)StatusPraca.poczatekDnia);
            Finish();
        }

        private void EndWork_Click(object sender, EventArgs e)
        {
            SaveData((int)StatusPraca.koniecDnia);
            Finish();
        }

        private void StartBreak_Click(object sender, EventArgs e)
        {
            SaveData((int)StatusPraca.poczatekPrzerwy);
            Finish();
        }

        private void EndBreak_Click(object sender, EventArgs e)
        {
            SaveData((int)StatusPraca.koniecPrzerwy);
            Finish();
        }

        private void InitializeLocationManager()
        {
            // Called at the start of each SaveData, so the provider reflects the device's settings
            // at the moment of the click.
            _locationManager = (LocationManager)GetSystemService(LocationService);
            Criteria criteriaForLocationService = new Criteria
            {
                Accuracy = Accuracy.Fine
            };
            // Passing true restricts the result to providers that are currently enabled; the first
            // one that meets fine accuracy is used.
            IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);

            if (acceptableLocationProviders.Any())
            {
                _locationProvider = acceptableLocationProviders.First();
            }
            else
            { 
                // The empty string is the marker SaveData tests to choose the path that stores the
                // row without location.
                _locationProvider = string.Empty;
                startBreak.Visibility = ViewStates.Gone;
                endBreak.Visibility = ViewStates.Gone;
                startWork.Visibility = ViewStates.Gone;
                endWork.Visibility = ViewStates.Gone;

                dataDzisiaj.Text = dataDzisiaj.Text + System.Environment.NewLine + "WŁĄCZ GPS!";
            }
        }

        void powiadomienieGPS()
        {
            try
            {
                // Android reads the pattern as a starting delay followed by alternating vibrate
                // and pause lengths in milliseconds, so the 0 starts vibrating at once.
                int DOT = 200;
                int DASH = 500;

                int SHORT_GAP = 200;
                int MEDIUM_GAP = 500;
                int LONG_GAP = 1000;

                long[] gsmPattern = { 0, DOT, SHORT_GAP, DOT, SHORT_GAP, DOT, MEDIUM_GAP, DASH, SHORT_GAP, DASH, SHORT_GAP, DASH, MEDIUM_GAP, DOT, SHORT_GAP, DOT, SHORT_GAP, DOT, LONG_GAP };

                // Tapping the notification opens the system location settings, with Zlecenie's
                // parent stack placed behind it for back navigation.
                Intent notificationIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);

                AndroidX.Core.App.TaskStackBuilder stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Zlecenie)));
                stackBuilder.AddNextIntent(notificationIntent);
                PendingIntent pendingIntent = stackBuilder.GetPendingIntent(1, 1);

                NotificationCompat.Builder builder = new NotificationCompat.Builder(kontekst)
                            .SetAutoCancel(true)
                            .SetContentIntent(pendingIntent)
                            .SetSound(global::Android.Media.RingtoneManager.GetDefaultUri(global::Android.Media.RingtoneType.Notification))
                            .SetVibrate(gsmPattern)
                            .SetContentTitle(kontekst.Resources.GetString(Resource.String.WlaczGPS))
                            .SetSmallIcon(Constans.favIco)
                            .SetLargeIcon(BitmapFactory.DecodeResource(kontekst.Resources, Resource.Drawable.logo_small))
                            .SetContentText(kontekst.Resources.GetString(Resource.String.WlaczGPS));

                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);

                // A fixed id of 0 makes a later call replace an earlier notification rather than
                // add another one.
                notificationManager.Notify(0, builder.Build());
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }

        }

        public void sprawdzStatus()
        {
            try
            {
                // While WorkSheetService is still recording an earlier event, the screen shows a
                // message and closes, so two events cannot be recorded at once.
                if (ObjectTypeHelper.IsServiceRunning(kontekst, typeof(WorkSheetService)))
                {
                    Toast.MakeText(kontekst, "Poprzednia operacja jeszcze się nie zakończyła" + System.Environment.NewLine + "Słaby zasięg GPS", ToastLength.Long).Show();
                    Finish();
                }
                else
                {
                    string todayDate = DateTime.Now.ToShortDateString();
                    List<WorkTimeAPI> lpc = new List<WorkTimeAPI>();

                    int maxID = 0;
                    lock (DbSynchro.SyncObject)
                    {
                        // The row with the highest workTimeID counts as the latest event; an empty
                        // table gives 0.
                        maxID = DbSynchro.db.Table<WorkTime>().Any() ? (from s in DbSynchro.db.Table<WorkTime>() select s.workTimeID).Max() : 0;
                    }
                    if (maxID != 0)
                    {
                        WorkTime wt = new WorkTime();
                        lock (DbSynchro.SyncObject)
                        {
                            wt = (from z in DbSynchro.db.Table<WorkTime>() where z.workTimeID == maxID select z).FirstOrDefault();
                        }
                        // After start of work or end of break, the visible choices are start break
                        // and end work. During a break, only end break is visible, and after end
                        // of day, only start work.
                        if (wt.status == (int)StatusPraca.poczatekDnia)
                        {
                            startWork.Visibility = ViewStates.Gone;
                            startBreak.Visibility = ViewStates.Visible;
                            endBreak.Visibility = ViewStates.Gone;
                            endWork.Visibility = ViewStates.Visible;
                            checksum = wt.CheckSum;
                        }
                        if (wt.status == (int)StatusPraca.poczatekPrzerwy)
                        {
                            startWork.Visibility = ViewStates.Gone;
                            startBreak.Visibility = ViewStates.Gone;
                            endBreak.Visibility = ViewStates.Visible;
                            endWork.Visibility = ViewStates.Gone;
                            checksum = wt.CheckSum;
                        }
                        if (wt.status == (int)StatusPraca.koniecPrzerwy)
                        {
                            startWork.Visibility = ViewStates.Gone;
                            startBreak.Visibility = ViewStates.Visible;
                            endBreak.Visibility = ViewStates.Gone;
                            endWork.Visibility = ViewStates.Visible;
                            checksum = wt.CheckSum;
                        }
                        if (wt.status == (int)StatusPraca.koniecDnia)
                        {
                            startWork.Visibility = ViewStates.Visible;
                            startBreak.Visibility = ViewStates.Gone;
                            endBreak.Visibility = ViewStates.Gone;
                            endWork.Visibility = ViewStates.Gone;
                            // A Guid string has 36 characters; removing 28 from index 7 keeps the
                            // first seven and the last one, giving an 8-character checksum.
                            checksum = Guid.NewGuid().ToString().Remove(7, 28);
                        }
                    }
                    else
                    {
                        // With no rows at all, only start work is made visible, and a new checksum
                        // begins the first day.
                        startWork.Visibility = ViewStates.Visible;
                        checksum = Guid.NewGuid().ToString().Remove(7, 28);
                    }

                }           

            }
            catch(Exception)
            {

            }
        }

        public override void OnBackPressed()
        {
            Finish();
        }
        /// <summary>
        /// Re-running the check on resume refreshes the buttons after returning from the location
        /// settings or from another screen.
        /// </summary>
        protected override void OnResume()
        {
            sprawdzStatus();
            base.OnResume();
        }
        /// <summary>
        /// Appends one WorkTime row with the given status (0 start work, 1 start break, 2 end
        /// break, 3 end work) and the current checksum, then triggers a sheet sync inside the same
        /// lock so the sync sees the new row. With a location provider the sheet service records
        /// the event instead, with the position; without one the row has none and the technician
        /// is told to turn GPS on.
        /// </summary>
        public void SaveData(int status)
        {
            // Must run first, because it sets _locationProvider, which decides the path below, and
            // it hides the buttons when no provider is enabled.
            InitializeLocationManager();
            if (_locationProvider != string.Empty)
            {
                // The event goes to WorkSheetService as the Status extra, and this method writes
                // no row itself on this path.
                StartService(new Intent(this, typeof(WorkSheetService)).PutExtra("Status", status));
                return;
            }
            powiadomienieGPS();
            WorkTime wt = new WorkTime()
            {
                firmaID = firmaID,
                startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, 0),
                status = status,
                GPSdesc = "",
                latid = "",
                longt = "",
                userID = serwisantID,
                CheckSum = checksum
            };
            // The row is inserted and WorkTimeSheetSync is called while the lock is held, so no
            // other locked database access can run between the two.
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Insert(wt);
                DbSynchro.WorkTimeSheetSync(kontekst);
            }
            
        }
    }
}
