/*
 * Shows a finished job's summary screen: its products, per-visit work and travel times, a
 * signature-and-notes dialog and, for one company id, an extra paid-parts protocol form. OnCreate
 * reads the job id from the Intent and stops at once if it is missing. It then loads the job and
 * builds the views, choosing between two product lists by whether any non-deleted mobile storage
 * exists. Every database read and most writes run inside lock on Klasy.DbSynchro.SyncObject. The
 * statistics list is rebuilt after event times are edited, and saving a signature closes the
 * activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FW_Android.Activities;
using FW_Android.AdapterTowary;
using FW_Android.Activities.Adapter;


namespace FW_Android.Activities
{
    /// <summary>
    /// Listing screen size and orientation as handled config changes means rotating the device does
    /// not recreate the activity, so OnCreate, with its queries and the possible Ralvolix insert,
    /// is not rerun for a rotation.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class Podsumowanie : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Set to the activity itself in OnCreate and used as the Context for dialogs, views and
        /// resource lookups.
        /// </summary>
        Context kontekst;
        ListView listaTowary;
        Button TowaryButton;

        ListView listaStaty;
        Button StatystykiButton;


        Button DodajPodpis;
        Button protokol;
        /// <summary>
        /// Job id from the "ZlecenieID" Intent extra; 0 means the extra was absent, and the
        /// activity finishes before any view is built.
        /// </summary>
        int zlecenieID;
        Bitmap podpis;
        CheckBox towary, pozostale, dopuszcza;
        EditText miejsce, sposob;
        ScrollView protokolView;
        com.refractored.fab.FloatingActionButton fabStaty;
        com.refractored.fab.FloatingActionButton fabTowar;
        com.refractored.fab.FloatingActionButton fabMenu;
        /// <summary>
        /// Reloaded from the database each time the add-product button is tapped, so the
        /// sumaKontrolna sent to the storage screen is current at that moment.
        /// </summary>
        FW_Android.Klasy.Baza.Zlecenia GlowneZlecenie;
        /// <summary>
        /// Static, so every instance shares it; OnCreate resets it to false, and
        /// FabAnimatorListener reads it to decide whether to hide the mini buttons once the closing
        /// animation ends.
        /// </summary>
        private static bool isFabOpen;
        /// <summary>
        /// The job row loaded once in OnCreate; the statistics list and both edit dialogs read it,
        /// and the kilometre dialog writes it back.
        /// </summary>
        FW_Android.Klasy.Baza.Zlecenia zlecenie;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            kontekst = this;
            // GetIntExtra returns the default 0 when the extra is missing, and the check below
            // treats that as no job.
            zlecenieID = Intent.GetIntExtra("ZlecenieID", 0);
            Android.Util.Log.Debug("ZLECENIE!!!", zlecenieID.ToString());
            // Returning right after Finish matters, because the rest of OnCreate would otherwise
            // query and inflate views for job id 0.
            if (zlecenieID == 0)
            {
                this.Finish();
                return;
            }
            // Every access to the shared db object in this class goes through this lock so that
            // reads do not overlap with other threads using the same connection.
            lock (Klasy.DbSynchro.SyncObject)
            {
                zlecenie = Klasy.DbSynchro.db.Table<Klasy.Baza.Zlecenia>().Where(z => z.zlecenieID == zlecenieID).FirstOrDefault();
            }

            Typeface tf = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            // Create your application here
            SetContentView(Resource.Layout.podsumowanie);
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            ImageView logo = FindViewById<ImageView>(Resource.Id.LogoBar);
            logo.SetImageResource(Constans.logoBar);
            listaTowary = FindViewById<ListView>(Resource.Id.listaTowary);
            listaStaty = FindViewById<ListView>(Resource.Id.listaStaty);

            listaStaty.ItemClick += ListaStaty_ItemClick;

            TowaryButton = FindViewById<Button>(Resource.Id.TowaryButton);
            TowaryButton.SetTypeface(tf, TypefaceStyle.Bold);
            // Each section button toggles its own list; the list is captured by the delegate, so
            // one toggleCollaps serves both sections.
            TowaryButton.Click += delegate (object IntentSender, EventArgs arg) { toggleCollaps(IntentSender, arg, listaTowary); };

            // One down-arrow drawable is placed on the products, statistics and protocol buttons;
            // toggleCollaps later swaps in new drawables per button, so the buttons diverge after
            // the first toggle.
            Drawable image = kontekst.Resources.GetDrawable(Android.Resource.Drawable.ArrowDownFloat);
            image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
            TowaryButton.SetCompoundDrawables(null, null, image, null);

            // Shared preferences file "Fieldworker" holds the logged-in company id; 0 is the
            // default when no value is stored, which fails the company check below.
            ISharedPreferences shEdit = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            int firma = shEdit.GetInt("firmaid", 0);


            StatystykiButton = FindViewById<Button>(Resource.Id.StatystykiButton);
            StatystykiButton.SetTypeface(tf, TypefaceStyle.Bold);
            StatystykiButton.Click += delegate (object IntentSender, EventArgs arg) { toggleCollaps(IntentSender, arg, listaStaty); };
            StatystykiButton.SetCompoundDrawables(null, null, image, null);


            DodajPodpis = FindViewById<Button>(Resource.Id.DodajPodpis);
            DodajPodpis.SetTypeface(tf, TypefaceStyle.Bold);
            Drawable image2 = kontekst.Resources.GetDrawable(FW_Android.Resource.Drawable.sign);
            // The signature icon is drawn at 45 percent of its natural size; for a 100 by 80 pixel
            // drawable the bounds become 45 by 36 after the int casts.
            image2.SetBounds(0, 0, (int)(image2.IntrinsicWidth * 0.45), (int)(image2.IntrinsicHeight * 0.45));
            DodajPodpis.SetCompoundDrawables(image2, null, null, null);

            DodajPodpis.Click += DodajPodpis_Click;
            // A non-empty set of non-deleted storage rows switches the screen into storage mode:
            // products come from the per-job storage table instead of ZlecenieTowary, and
            // FabTowar_Click opens the storage add screen.
            List<Klasy.Baza.MobileStorage> magazyny = new List<Klasy.Baza.MobileStorage>();
            lock (Klasy.DbSynchro.SyncObject)
            {
                magazyny = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileStorage>().Where(m => m.deleted == false).ToList();
            }
            if (magazyny.Count > 0)
            {
                ladujTowaryStorage();
            }
            else
            {
                ladujTowary();
            }
            // Statistics load regardless of product mode; if the job has no events, the call fails
            // inside its try block and leaves the list without an adapter.
            ladujStatystyki();
            // FloatingActionButtons

            fabMenu = FindViewById<com.refractored.fab.FloatingActionButton>(Resource.Id.fabMenu);
            fabMenu.Click += FabMenu_Click;
            fabStaty = FindViewById<com.refractored.fab.FloatingActionButton>(Resource.Id.fabStaty);
            fabStaty.Click += FabStaty_Click;
            fabTowar = FindViewById<com.refractored.fab.FloatingActionButton>(Resource.Id.fabTowar);
            fabTowar.Click += FabTowar_Click;
            // The mini buttons start hidden, so the menu starts closed.
            isFabOpen = false;
            Klasy.Baza.ustawienia us;
            lock (Klasy.DbSynchro.SyncObject)
            {
                us = Klasy.DbSynchro.db.Table<Klasy.Baza.ustawienia>().FirstOrDefault();
            }
            // The floating menu starts hidden in the layout and is shown only when the first
            // settings row enables adding statistics.
            if (us.dodajStaty)
            {
                fabMenu.Visibility = ViewStates.Visible;
            }
            // The protocol section and its form exist only when the stored company id equals 1746;
            // for every other company the protocol button keeps its layout visibility, hydro stays
            // a blank object and no Ralvolix row is written.
            if (firma == 1746)
            {
                lock (Klasy.DbSynchro.SyncObject)
                {
                    // An existing protocol row for this job is reused; otherwise the blank
                    // field-initialised object gets a fresh guid, the job id and a timestamp and
                    // is inserted, so later Update calls have a row to change.
                    if (Klasy.DbSynchro.db.Table<Klasy.Baza.Ralvolix>().Where(h => h.zlecenieID == zlecenieID).Any())
                    {
                        hydro = Klasy.DbSynchro.db.Table<Klasy.Baza.Ralvolix>().Where(h => h.zlecenieID == zlecenieID).FirstOrDefault();
                    }
                    else
                    {
                        hydro.guid = Guid.NewGuid();
                        hydro.zlecenieID = zlecenieID;
                        hydro.modified = DateTime.Now;
                        Klasy.DbSynchro.db.Insert(hydro);
                    }
                }
                hydro.zlecenieID = zlecenie.zlecenieID;



                protokolView = FindViewById<ScrollView>(Resource.Id.scrollView);
                protokol = FindViewById<Button>(Resource.Id.protokolButton);
                protokol.Visibility = ViewStates.Visible;
                protokol.SetTypeface(tf, TypefaceStyle.Bold);
                protokol.SetCompoundDrawables(null, null, image, null);
                // The protocol section toggles instantly, with no height animation, and the arrow
                // icon follows the state. The delegate assigns to the captured local image, not to
                // a new variable.
                protokol.Click += delegate (object intentSender, EventArgs arg)
                {
                    if (protokolView.Visibility == ViewStates.Gone)
                    {
                        image = kontekst.Resources.GetDrawable(Android.Resource.Drawable.ArrowUpFloat);
                        image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
                        protokol.SetCompoundDrawables(null, null, image, null);
                        protokolView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        image = kontekst.Resources.GetDrawable(Android.Resource.Drawable.ArrowDownFloat);
                        image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
                        protokol.SetCompoundDrawables(null, null, image, null);
                        protokolView.Visibility = ViewStates.Gone;
                    }
                };




                // Each protocol field is filled from hydro first and then wired to write back.
                // Every keystroke or tick sets modified to now and updates the whole Ralvolix row
                // at once, so no separate save step exists.
                sposob = FindViewById<EditText>(Resource.Id.editText1);
                sposob.Text = hydro.sposob;
                sposob.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs e)
                {
                    hydro.sposob = sposob.Text;
                    hydro.modified = DateTime.Now;
                    Klasy.DbSynchro.db.Update(hydro);
                };


                miejsce = FindViewById<EditText>(Resource.Id.editText2);
                miejsce.Text = hydro.miejsce;
                miejsce.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs e)
                {
                    hydro.miejsce = miejsce.Text;
                    hydro.modified = DateTime.Now;
                    Klasy.DbSynchro.db.Update(hydro);
                };

                // Three checkboxes map one to one onto the boolean columns czesciPlatne,
                // pozostalePlatne and dopuszcza of the protocol row.
                towary = FindViewById<CheckBox>(Resource.Id.towary);
                towary.Checked = hydro.czesciPlatne;
                towary.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
                {
                    hydro.czesciPlatne = towary.Checked;
                    hydro.modified = DateTime.Now;
                    Klasy.DbSynchro.db.Update(hydro);
                };


                pozostale = FindViewById<CheckBox>(Resource.Id.pozostale);
                pozostale.Checked = hydro.pozostalePlatne;
                pozostale.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
                {
                    hydro.pozostalePlatne = pozostale.Checked;
                    hydro.modified = DateTime.Now;
                    Klasy.DbSynchro.db.Update(hydro);
                };

                dopuszcza = FindViewById<CheckBox>(Resource.Id.dopuszcza);
                dopuszcza.Checked = hydro.dopuszcza;
                dopuszcza.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
                {
                    hydro.dopuszcza = dopuszcza.Checked;
                    hydro.modified = DateTime.Now;
                    Klasy.DbSynchro.db.Update(hydro);
                };
            }
        }

        /// <summary>
        /// Handles a tap on a statistics row. The summary row opens a kilometre editor, and any
        /// other row opens an editor for that visit's travel and work timestamps.
        /// </summary>
        private void ListaStaty_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {



            // The summary row is recognised by its date text, which ladujStatystyki sets to
            // "RAZEM"; lower-casing both sides makes the test case-insensitive.
            if (e.View.FindViewById<TextView>(Resource.Id.dataStatWin).Text.ToLower() == "razem")
            {

                AlertDialog.Builder builder = new AlertDialog.Builder(kontekst);
                builder.SetTitle(GetString(FW_Android.Resource.String.km));
                EditText edit = new EditText(kontekst);
                // Number class with the decimal flag gives a numeric keyboard that accepts a
                // decimal separator.
                edit.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
                edit.Text = zlecenie.kilometry.ToString();
                builder.SetView(edit);
                builder.SetPositiveButton(kontekst.Resources.GetString(FW_Android.Resource.String.ok), delegate
                {
                    // Commas become dots before an invariant-culture parse, so "12,5" and "12.5"
                    // both give 12.5; an empty or non-numeric text changes neither the label nor
                    // the job row.
                    decimal kilometry;
                    if (!decimal.TryParse(edit.Text.Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out kilometry))
                        return;
                    // The label shows the text as typed, for example "12,5", while the job stores
                    // the parsed value 12.5.
                    e.View.FindViewById<TextView>(Resource.Id.razemStat).Text = edit.Text;
                    zlecenie.kilometry = kilometry;
                    Klasy.DbSynchro.db.Update(zlecenie);
                });
                builder.Show();

            }
            else
            {
                // All events of the tapped visit are loaded once here; the dialog fields and the
                // save handler both pick from this list by status.
                List<Klasy.Baza.zdarzenie> zdarzenie = new List<Klasy.Baza.zdarzenie>();
                // The hidden IDstatwin text carries the visit number that ladujStatystyki stored
                // as statystykiID, which is the events' sumaKontrolna, so int.Parse turns it back
                // into the key.
                int sumaKontrolna = int.Parse(e.View.FindViewById<TextView>(Resource.Id.IDstatwin).Text);
                lock (Klasy.DbSynchro.SyncObject)
                {
                    zdarzenie = Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenie.zlecenieID && z.sumaKontrolna == sumaKontrolna).ToList();
                }

                AlertDialog.Builder builder = new AlertDialog.Builder(kontekst);
                builder.SetTitle(GetString(FW_Android.Resource.String.Dojazd));
                EditText dataOD = new EditText(kontekst);
                EditText dataDO = new EditText(kontekst);

                EditText czasOD = new EditText(kontekst);
                EditText czasDO = new EditText(kontekst);

                EditText dataODDojazd = new EditText(kontekst);
                EditText dataDODojazd = new EditText(kontekst);

                EditText czasODDojazd = new EditText(kontekst);
                EditText czasDODojazd = new EditText(kontekst);
                List<String> Wybor = new List<string>();
                Wybor.Add(GetString(FW_Android.Resource.String.normal));
                // The travel choice is offered only when the visit has a status 2 event, the one
                // statistics treat as the start of travel; without it, only the work fields can be
                // shown.
                if (zdarzenie.Where(z => z.status == 2).Select(z => z.data).Any())
                {
                    Wybor.Add(GetString(FW_Android.Resource.String.Dojazd));
                }
                // Spinner position 0 is always the work entry and position 1 the travel entry,
                // which is the order the ItemSelected handler relies on.
                ArrayAdapter<string> adapter = new ArrayAdapter<string>(kontekst, Android.Resource.Layout.SimpleSpinnerItem, Wybor);
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                Spinner mySpinner = new Spinner(kontekst);
                mySpinner.Adapter = adapter;
                // Only one pair of date and time fields per row is visible at a time; the other
                // pair stays in the row but is Gone.
                mySpinner.ItemSelected += delegate (object objSender, AdapterView.ItemSelectedEventArgs ev)
                {
                    if (ev.Position == 0)
                    {
                        czasODDojazd.Visibility = Android.Views.ViewStates.Gone;
                        czasDODojazd.Visibility = Android.Views.ViewStates.Gone;
                        dataODDojazd.Visibility = Android.Views.ViewStates.Gone;
                        dataDODojazd.Visibility = Android.Views.ViewStates.Gone;
                        czasOD.Visibility = Android.Views.ViewStates.Visible;
                        czasDO.Visibility = Android.Views.ViewStates.Visible;
                        dataOD.Visibility = Android.Views.ViewStates.Visible;
                        dataDO.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else
                    {
                        czasODDojazd.Visibility = Android.Views.ViewStates.Visible;
                        czasDODojazd.Visibility = Android.Views.ViewStates.Visible;
                        dataODDojazd.Visibility = Android.Views.ViewStates.Visible;
                        dataDODojazd.Visibility = Android.Views.ViewStates.Visible;
                        czasOD.Visibility = Android.Views.ViewStates.Gone;
                        czasDO.Visibility = Android.Views.ViewStates.Gone;
                        dataOD.Visibility = Android.Views.ViewStates.Gone;
                        dataDO.Visibility = Android.Views.ViewStates.Gone;
                    }
                };
                dataOD.Focusable = false;
                // FirstOrDefault on DateTime values returns DateTime.MinValue when the visit has
                // no status 4 event, so the field then shows that minimum date rather than staying
                // empty.
                dataOD.Text = zdarzenie.Where(z => z.status == 4).Select(z => z.data).FirstOrDefault().ToShortDateString();
                dataOD.Click += delegate (object ObjSender, EventArgs ev)
                {
                    // The field text, written with the current culture's short date format, is
                    // parsed back with the same culture to seed the picker.
                    DateTime tempDate = DateTime.Parse(dataOD.Text);
                    // DatePickerDialog takes a zero-based month, hence Month - 1; for 15 March the
                    // picker opens with month index 2.
                    DatePickerDialog datePickerDlg = new DatePickerDialog(kontekst, delegate (object send, DatePickerDialog.DateSetEventArgs args) { dataOD.Text = new DateTime(args.Year, args.Date.Month, args.Date.Day).ToShortDateString(); }, tempDate.Year, tempDate.Month - 1, tempDate.Day);
                    datePickerDlg.Show();
                };

                czasOD.Focusable = false;
                czasOD.Text = zdarzenie.Where(z => z.status == 4).Select(z => z.data).FirstOrDefault().ToShortTimeString();
                czasOD.Click += delegate (object ObjSender, EventArgs ev)
                {
                    // A fixed date is prepended so that only the time part of the field text
                    // matters; "2010-01-01 14:30" yields hour 14 and minute 30.
                    DateTime tempDate = DateTime.Parse("2010-01-01 " + czasOD.Text);
                    // The picker shows 24-hour mode unless the culture's short time pattern
                    // contains "tt", the AM/PM designator. The picked hour and minute are joined
                    // to a fixed date and re-formatted, so the field always holds a
                    // culture-formatted short time.
                    TimePickerDialog Time = new TimePickerDialog(kontekst, delegate (object send, TimePickerDialog.TimeSetEventArgs args) { czasOD.Text = DateTime.Parse(("2011-01-01 " + args.HourOfDay.ToString() + ":" + args.Minute.ToString())).ToShortTimeString(); }, tempDate.Hour, tempDate.Minute, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt") ? false : true);
                    Time.Show();
                };

                czasDO.Focusable = false;
                czasDO.Text = zdarzenie.Where(z => z.status == 5).Select(z => z.data).FirstOrDefault().ToShortTimeString();
                czasDO.Click += delegate (object ObjSender, EventArgs ev)
                {
                    DateTime tempDate = DateTime.Parse("2010-01-01 " + czasDO.Text);
                    TimePickerDialog Time = new TimePickerDialog(kontekst, delegate (object send, TimePickerDialog.TimeSetEventArgs args) { czasDO.Text = DateTime.Parse(("2011-01-01 " + args.HourOfDay.ToString() + ":" + args.Minute.ToString())).ToShortTimeString(); }, tempDate.Hour, tempDate.Minute, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt") ? false : true);
                    Time.Show();
                };

                dataDO.Focusable = false;
                dataDO.Text = zdarzenie.Where(z => z.status == 5).Select(z => z.data).FirstOrDefault().ToShortDateString();
                dataDO.Click += delegate (object ObjSender, EventArgs ev)
                {
                    DateTime tempDate = DateTime.Parse(dataDO.Text);
                    DatePickerDialog datePickerDlg = new DatePickerDialog(kontekst, delegate (object send, DatePickerDialog.DateSetEventArgs args) { dataDO.Text = new DateTime(args.Year, args.Date.Month, args.Date.Day).ToShortDateString(); }, tempDate.Year, tempDate.Month - 1, tempDate.Day);
                    datePickerDlg.Show();
                };

                dataODDojazd.Focusable = false;
                // The four travel fields start hidden to match the spinner's initial position 0,
                // the work entry.
                dataODDojazd.Visibility = Android.Views.ViewStates.Gone;
                dataODDojazd.Text = zdarzenie.Where(z => z.status == 2).Select(z => z.data).FirstOrDefault().ToShortDateString();
                dataODDojazd.Click += delegate (object ObjSender, EventArgs ev)
                {
                    DateTime tempDate = DateTime.Parse(dataODDojazd.Text);
                    DatePickerDialog datePickerDlg = new DatePickerDialog(kontekst, delegate (object send, DatePickerDialog.DateSetEventArgs args) { dataODDojazd.Text = new DateTime(args.Year, args.Date.Month, args.Date.Day).ToShortDateString(); }, tempDate.Year, tempDate.Month - 1, tempDate.Day);
                    datePickerDlg.Show();
                };

                czasODDojazd.Focusable = false;
                czasODDojazd.Visibility = Android.Views.ViewStates.Gone;
                czasODDojazd.Text = zdarzenie.Where(z => z.status == 2).Select(z => z.data).FirstOrDefault().ToShortTimeString();
                czasODDojazd.Click += delegate (object ObjSender, EventArgs ev)
                {
                    DateTime tempDate = DateTime.Parse("2010-01-01 " + czasODDojazd.Text);
                    TimePickerDialog Time = new TimePickerDialog(kontekst, delegate (object send, TimePickerDialog.TimeSetEventArgs args) { czasODDojazd.Text = DateTime.Parse(("2011-01-01 " + args.HourOfDay.ToString() + ":" + args.Minute.ToString())).ToShortTimeString(); }, tempDate.Hour, tempDate.Minute, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt") ? false : true);
                    Time.Show();
                };

                czasDODojazd.Focusable = false;
                czasDODojazd.Visibility = Android.Views.ViewStates.Gone;
                czasDODojazd.Text = zdarzenie.Where(z => z.status == 3).Select(z => z.data).FirstOrDefault().ToShortTimeString();
                czasDODojazd.Click += delegate (object ObjSender, EventArgs ev)
                {
                    DateTime tempDate = DateTime.Parse("2010-01-01 " + czasDODojazd.Text);
                    TimePickerDialog Time = new TimePickerDialog(kontekst, delegate (object send, TimePickerDialog.TimeSetEventArgs args) { czasDODojazd.Text = DateTime.Parse(("2011-01-01 " + args.HourOfDay.ToString() + ":" + args.Minute.ToString())).ToShortTimeString(); }, tempDate.Hour, tempDate.Minute, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt") ? false : true);
                    Time.Show();
                };

                dataDODojazd.Focusable = false;
                dataDODojazd.Visibility = Android.Views.ViewStates.Gone;
                dataDODojazd.Text = zdarzenie.Where(z => z.status == 3).Select(z => z.data).FirstOrDefault().ToShortDateString();
                dataDODojazd.Click += delegate (object ObjSender, EventArgs ev)
                {
                    DateTime tempDate = DateTime.Parse(dataDODojazd.Text);
                    DatePickerDialog datePickerDlg = new DatePickerDialog(kontekst, delegate (object send, DatePickerDialog.DateSetEventArgs args) { dataDODojazd.Text = new DateTime(args.Year, args.Date.Month, args.Date.Day).ToShortDateString(); }, tempDate.Year, tempDate.Month - 1, tempDate.Day);
                    datePickerDlg.Show();
                };

                // Row 1 holds the outbound label with its work and travel fields, row 2 the return
                // label with its pair; both pairs sit in the same cells and the spinner decides
                // which pair is visible.
                TableLayout ll = new TableLayout(kontekst);
                TableRow row0 = new TableRow(kontekst);
                row0.AddView(mySpinner);

                TableRow row1 = new TableRow(kontekst);

                TableRow row2 = new TableRow(kontekst);
                TextView tv = new TextView(kontekst);
                tv.Text = GetString(Resource.String.trasaDoKienta);
                TextView tv1 = new TextView(kontekst);
                tv1.Text = GetString(Resource.String.powrotDoFirmy);
                row1.AddView(tv);
                row1.AddView(dataOD);
                row1.AddView(czasOD);
                row2.AddView(tv1);
                row2.AddView(dataDO);
                row2.AddView(czasDO);

                row1.AddView(dataODDojazd);
                row1.AddView(czasODDojazd);
                row2.AddView(dataDODojazd);
                row2.AddView(czasDODojazd);

                ll.AddView(row0);
                ll.AddView(row1);
                ll.AddView(row2);

                builder.SetView(ll);

                // The positive button gets a null handler here and a real one after Show. A click
                // handler attached through the built button stops the dialog from closing on its
                // own, so a failed check can keep it open.
                builder.SetPositiveButton(kontekst.Resources.GetString(FW_Android.Resource.String.ok), (EventHandler<DialogClickEventArgs>)null);

                builder.SetNegativeButton(kontekst.Resources.GetString(FW_Android.Resource.String.Cancel), delegate { return; });
                var dialogA = builder.Create();
                dialogA.Show();
                // GetButton returns the button only after Show has run, which is why the dialog is
                // created and shown before this line.
                var Button1 = dialogA.GetButton((int)DialogButtonType.Positive);
                Button1.Click += delegate (object sender2, EventArgs e2)
                {
                    // Both pairs are checked even when one is hidden. A start later than its end
                    // shows a toast and returns without closing the dialog, so nothing is saved.
                    if (DateTime.Parse(dataOD.Text + " " + czasOD.Text) > DateTime.Parse(dataDO.Text + " " + czasDO.Text) || DateTime.Parse(dataODDojazd.Text + " " + czasODDojazd.Text) > DateTime.Parse(dataDODojazd.Text + " " + czasDODojazd.Text))
                    {
                        RunOnUiThread(() => { Toast.MakeText(kontekst, "Data do nie może być mniejsza od dataty od", ToastLength.Long).Show(); });
                        return;
                    }
                    // The events are picked by status: 2 and 3 are the start and end of travel, 4
                    // and 5 the start and end of work. ladujStatystyki computes its durations from
                    // the same pairs.
                    Klasy.Baza.zdarzenie dojazdOD = zdarzenie.Where(z => z.status == 2).FirstOrDefault();
                    Klasy.Baza.zdarzenie dojazdDo = zdarzenie.Where(z => z.status == 3).FirstOrDefault();
                    Klasy.Baza.zdarzenie pracaOD = zdarzenie.Where(z => z.status == 4).FirstOrDefault();
                    Klasy.Baza.zdarzenie pracaDo = zdarzenie.Where(z => z.status == 5).FirstOrDefault();
                    // Travel timestamps are written only when a status 2 event exists, the same
                    // condition that decides whether the travel choice is offered.
                    if (zdarzenie.Where(z => z.status == 2).Select(z => z.data).Any())
                    {
                        dojazdOD.data = DateTime.Parse(dataODDojazd.Text + " " + czasODDojazd.Text);
                        dojazdOD.modified = DateTime.Now;
                        if (dojazdDo != null)
                        {
                            dojazdDo.data = DateTime.Parse(dataDODojazd.Text + " " + czasDODojazd.Text);
                            dojazdDo.modified = DateTime.Now;
                        }
                    }


                    // A visit may have no work events yet (travel only); only the events it has
                    // get new timestamps.
                    if (pracaOD != null)
                    {
                        pracaOD.data = DateTime.Parse(dataOD.Text + " " + czasOD.Text);
                        pracaOD.modified = DateTime.Now;
                    }

                    if (pracaDo != null)
                    {
                        pracaDo.data = DateTime.Parse(dataDO.Text + " " + czasDO.Text);
                        pracaDo.modified = DateTime.Now;
                    }

                    // ladujStatystyki takes the same lock again; C# lock is re-entrant for the
                    // owning thread, so the nested lock does not block, and the list is rebuilt
                    // from the updated rows.
                    lock (Klasy.DbSynchro.SyncObject)
                    {
                        Klasy.DbSynchro.db.Update(dojazdOD);
                        Klasy.DbSynchro.db.Update(dojazdDo);
                        Klasy.DbSynchro.db.Update(pracaOD);
                        Klasy.DbSynchro.db.Update(pracaDo);
                        ladujStatystyki();
                    }
                    dialogA.Dismiss();
                };

            }
        }

        private void FabStaty_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Toggles between the open and closed states of the floating menu by the shared isFabOpen
        /// flag.
        /// </summary>
        private void FabMenu_Click(object sender, EventArgs e)
        {
            if (isFabOpen)
                CloseFabMenu();
            else
                ShowFabMenu();
        }

        /// <summary>
        /// Returns both mini buttons to their resting offset and rotates them by 90 degrees. The
        /// flag is cleared first so the listener sees the menu as closed.
        /// </summary>
        private void CloseFabMenu()
        {
            isFabOpen = false;
            fabMenu.Animate().Rotation(0.0f);
            fabStaty.Animate().TranslationY(0).Rotation(90);
            // The listener hangs on the fabTowar animation but hides both mini buttons, and only
            // if isFabOpen is still false when it ends; reopening before the end keeps them
            // visible.
            fabTowar.Animate().TranslationY(0).Rotation(90).SetListener(new FabAnimatorListener(fabStaty, fabTowar));
        }

        /// <summary>
        /// The mini buttons are made visible before they move, so the slide upward can be seen; the
        /// main button turns 135 degrees.
        /// </summary>
        private void ShowFabMenu()
        {
            isFabOpen = true;
            fabTowar.Visibility = ViewStates.Visible;
            fabStaty.Visibility = ViewStates.Visible;
            fabMenu.Animate().Rotation(135);
            // A negative translation moves a button up; the two dimension resources stack the
            // buttons at different heights above the main button.
            fabTowar.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_65)).Rotation(0);
            fabStaty.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_145)).Rotation(0);
        }

        /// <summary>
        /// Opens the add-products screen for this job, using the same storage check as OnCreate to
        /// choose between the storage screen and the plain one.
        /// </summary>
        private void FabTowar_Click(object sender, EventArgs e)
        {

            List<Klasy.Baza.MobileStorage> magazyny = new List<Klasy.Baza.MobileStorage>();
            lock (Klasy.DbSynchro.SyncObject)
            {
                magazyny = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileStorage>().Where(m => m.deleted == false).ToList();
                GlowneZlecenie = Klasy.DbSynchro.db.Table<Klasy.Baza.Zlecenia>().Where(z => z.zlecenieID == zlecenieID).FirstOrDefault();
            }
            if (magazyny.Count > 0)
            {
                Intent itemCall = new Intent(this, typeof(FW_Android.Activities.TowaryDodaneStorage));
                itemCall.PutExtra("ZlecenieID", zlecenieID);
                // The storage screen also receives the job's current sumaKontrolna, read from the
                // row reloaded just above.
                itemCall.PutExtra("sumakontrolna", GlowneZlecenie.sumaKontrolna);
                StartActivity(itemCall);
            }
            else
            {
                Intent itemCall = new Intent(this, typeof(FW_Android.Activities.Towarydodane));
                itemCall.PutExtra("ZlecenieID", zlecenieID);
                StartActivity(itemCall);
            }
        }

        /// <summary>
        /// Shows a dialog with the customer's notes and a signature pad. Confirming saves the
        /// notes, stores the signature as a JPEG file, records it as a photo of the job and closes
        /// the activity.
        /// </summary>
        private void DodajPodpis_Click(object sender, EventArgs e)
        {

            AlertDialog.Builder builder = new AlertDialog.Builder(kontekst);
            builder.SetTitle("");
            LinearLayout ll = new LinearLayout(kontekst);
            ll.Orientation = Orientation.Vertical;
            // The pad and the notes box are stacked vertically, notes first.
            SignaturePad.SignaturePadView signature = new SignaturePad.SignaturePadView(kontekst);
            var uwagiTXT = new EditText(kontekst);
            lock (Klasy.DbSynchro.SyncObject)
            {
                uwagiTXT.Text = Klasy.DbSynchro.db.Table<Klasy.Baza.Zlecenia>().Where(z => z.zlecenieID == zlecenieID).Select(z => z.uwagkiKlienta).FirstOrDefault();
            }
            // Any key press in the notes box clears the pad, so a typed change to the notes wipes
            // a signature already drawn.
            uwagiTXT.KeyPress += (s, ea) =>
            {
                signature.Clear();
            };
            signature.ClearLabel.Text = kontekst.Resources.GetString(Resource.String.SignatureClear);
            signature.Caption.Text = kontekst.Resources.GetString(FW_Android.Resource.String.SignatureAcceptanceSignature);
            signature.BackgroundColor = Android.Graphics.Color.White;
            signature.StrokeColor = Android.Graphics.Color.Black;
            signature.StrokeWidth = 2;
            signature.SignatureLineColor = Android.Graphics.Color.Black;
            signature.SignaturePrompt.Text = "\u270D";
            ll.AddView(uwagiTXT);

            ll.AddView(signature);






            builder.SetView(ll);

            // The notes are saved before the signature is written to disk; First throws if the job
            // row is gone, so the null check below never sees a missing row.
            builder.SetPositiveButton(kontekst.Resources.GetString(FW_Android.Resource.String.ok), delegate
            {

                //zapisuje UWAGI od klienta
                Klasy.Baza.Zlecenia z = new Klasy.Baza.Zlecenia();
                lock (Klasy.DbSynchro.SyncObject)
                {
                    z = Klasy.DbSynchro.db.Table<Klasy.Baza.Zlecenia>().Where(t => t.zlecenieID == zlecenieID).First();
                }
                if (z != null)
                {
                    z.uwagkiKlienta = uwagiTXT.Text;
                    lock (Klasy.DbSynchro.SyncObject)
                    {
                        Klasy.DbSynchro.db.Update(z);
                    }

                }
                //pobiera podpis
                podpis = signature.GetImage(Android.Graphics.Color.Black, Android.Graphics.Color.White, false, true);



                // The personal folder is app-private storage; a new Guid in each file name keeps
                // repeated signatures from overwriting one another.
                string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string imagePath = System.IO.Path.Combine(folderPath, "podpis_" + Guid.NewGuid() +
                                                                                                            ".jpg");
                using (var stream = new System.IO.FileStream(imagePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                {
                    // Quality 10 on a scale of 0 to 100 gives a small, heavily compressed file.
                    podpis.Compress(Bitmap.CompressFormat.Jpeg, 10, stream);
                    RunOnUiThread(() => { Toast.MakeText(this, kontekst.Resources.GetString(FW_Android.Resource.String.SignatureSaved), ToastLength.Long).Show(); });
                    // The signing serviceman is taken from the stored "serwisantid" preference; 0
                    // is written when none is stored.
                    ISharedPreferences shEdit = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                    int serwisant = shEdit.GetInt("serwisantid", 0);
                    FW_Android.Klasy.Baza.Zdjecia foto = new FW_Android.Klasy.Baza.Zdjecia()
                    {
                        sciezka = imagePath,
                        zlecenieID = zlecenieID,
                        serwisantID = serwisant
                    };
                    lock (Klasy.DbSynchro.SyncObject)
                    {
                        Klasy.DbSynchro.db.Insert(foto);
                    }
                    // Zapisuje w bazce podpis

                    GC.Collect();
                    // Closing the activity here means each confirmed signature ends the summary
                    // screen.
                    this.Finish();
                }

            });
            builder.SetNegativeButton(kontekst.Resources.GetString(FW_Android.Resource.String.Cancel), delegate { return; });

            Android.Util.Log.Debug("asd", "asd");
            builder.Show();

        }



        /// <summary>
        /// Protocol row used only in the company-specific branch of OnCreate; it starts as a blank
        /// object and is replaced by the loaded row when one exists.
        /// </summary>
        Klasy.Baza.Ralvolix hydro = new Klasy.Baza.Ralvolix();
        /// <summary>
        /// Rebuilt from scratch by ladujTowaryStorage each time and handed to the storage list
        /// adapter.
        /// </summary>
        List<Klasy.StorageProductsAdapter> produkty = new List<Klasy.StorageProductsAdapter>();

        // Tworzenie sekcji
        private void toggleCollaps(object sender, EventArgs e, ListView Lista)
        {
            // The sender is the tapped section button; its arrow icon is swapped when the
            // animation ends.
            Button Button = (Button)sender;
            // A Gone list is made visible at once with zero height through the animator, then
            // grows; a visible list shrinks and is set Gone only after the animation ends.
            if (Lista.Visibility == ViewStates.Gone)
            {
                Android.Util.Log.Debug("ListView", "set Visible");
                Lista.Visibility = ViewStates.Visible;

                //Ustawia animowanie rozwijanego listview
                int MeasureSpecWidth = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                int MeasureSpecHeight = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                // Measuring with unspecified specs sets the list's measured size before it is
                // shown.
                Lista.Measure(MeasureSpecWidth, MeasureSpecHeight);

                //Wysokość wysuwanego listView na 1200
                var valocityAnimator = slideAnimator(0, 1200, Lista);
                // Opening always animates the height from 0 to a fixed 1200 pixels, whatever the
                // content, and the list scrolls inside that height.
                valocityAnimator.Start();

                // The handler is attached after Start; it still runs because the animation ends on
                // a later frame.
                valocityAnimator.AnimationEnd += delegate (object IntentSender, EventArgs arg)
                {
                    Drawable image = kontekst.Resources.GetDrawable(Android.Resource.Drawable.ArrowUpFloat);
                    image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
                    Button.SetCompoundDrawables(null, null, image, null);
                };
            }
            else
            {
                // Closing starts from the current on-screen height, so a list shorter or taller
                // than 1200 shrinks smoothly from where it is.
                int finalHeight = Lista.Height;
                Android.Util.Log.Debug("ListView", "set gone");
                var heightAnimator = slideAnimator(finalHeight, 0, Lista);
                heightAnimator.Start();
                // Visibility turns Gone only at the end, so the list stays drawn while its height
                // falls to 0.
                heightAnimator.AnimationEnd += delegate (object IntentSender, EventArgs arg)
                {
                    Lista.Visibility = ViewStates.Gone;
                    Drawable image = kontekst.Resources.GetDrawable(Android.Resource.Drawable.ArrowDownFloat);
                    image.SetBounds(0, 0, image.IntrinsicWidth, image.IntrinsicHeight);
                    Button.SetCompoundDrawables(null, null, image, null);
                };
            }
        }

        /// <summary>
        /// Builds, without starting, an integer animator whose every frame writes the current value
        /// into the list's layout height, which makes the list grow or shrink.
        /// </summary>
        private ValueAnimator slideAnimator(int start, int end, ListView lista)
        {

            ValueAnimator animator = ValueAnimator.OfInt(start, end);

            animator.Update += delegate (object sender, ValueAnimator.AnimatorUpdateEventArgs e)
            {
                //Ustawia wysokość listview z wartości animatora
                int value = (int)animator.AnimatedValue;
                // Reassigning LayoutParameters, not only changing Height, makes the view request a
                // new layout for each frame.
                ViewGroup.LayoutParams layoutParams = lista.LayoutParameters;
                layoutParams.Height = value;
                lista.LayoutParameters = layoutParams;
            };
            return animator;
        }
        //Ustawia rozwijalny listView towary
        public void ladujTowary()
        {
            // Builds the product list used when no mobile storage exists, from the job's rows in
            // ZlecenieTowary.
            List<Klasy.Baza.ZlecenieTowary> towary = new List<Klasy.Baza.ZlecenieTowary>();
            lock (Klasy.DbSynchro.SyncObject)
            {
                towary = Klasy.DbSynchro.db.Table<Klasy.Baza.ZlecenieTowary>().Where(z => z.ZlecenieId == zlecenieID).ToList();
            }
            // With no product rows the adapter is set to null, so a previously shown list is
            // cleared.
            if (towary.Count > 0)
            {
                List<Klasy.Baza.TowaryWidok> lista = new List<Klasy.Baza.TowaryWidok>();
                foreach (Klasy.Baza.ZlecenieTowary item in towary)
                {
                    Klasy.Baza.Towary towar = new Klasy.Baza.Towary();
                    lock (Klasy.DbSynchro.SyncObject)
                    {
                        // The catalogue row is matched on magazynID equal to the job row's
                        // TowarID; First throws when no catalogue row matches.
                        towar = Klasy.DbSynchro.db.Table<Klasy.Baza.Towary>().Where(t => t.magazynID == item.TowarID).First();
                    }
                    lista.Add(new Klasy.Baza.TowaryWidok { ile = item.ile, imgUrl = towar.imgUrl, kod = towar.kod, nazwa = towar.nazwa, twoarID = item.TowarID, ean = item.ean });
                }
                // Quantity descending, then name ascending; items with quantities 5, 2 and 2 named
                // "B" and "A" show as 5, then A (2), then B (2).
                AdapterTowary.AdapterTowary adapter = new AdapterTowary.AdapterTowary(this, lista.OrderByDescending(z => z.ile).ThenBy(z => z.nazwa).ToList());
                listaTowary.Adapter = adapter;
                return;
            }
            listaTowary.Adapter = null;
        }

        /// <summary>
        /// Builds the product list used in storage mode: one entry per product assigned to the job,
        /// joined to the storage stock by productID.
        /// </summary>
        public void ladujTowaryStorage()
        {
            lock (Klasy.DbSynchro.SyncObject)
            {
                // Clearing and refilling run under one lock, so the shared list is not seen
                // half-built by another holder of the lock.
                produkty.Clear();
                List<Klasy.Baza.MobileProductsJobs> product = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileProductsJobs>().Where(p => p.zlecenieID == zlecenieID).ToList();
                foreach (var item in product)
                {
                    // Each field comes from its own query on MobileStorageProducts for the same
                    // productID; each First throws when the product has no storage row.
                    produkty.Add(new Klasy.StorageProductsAdapter
                    {
                        ilosc = item.ilosc,
                        iloscNaMagazynie = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => p.ilosc).First(),
                        imageURL = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => p.imageURL).First(),
                        ean = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => p.ean).First(),
                        nazwa = Klasy.DbSynchro.db.Table<Klasy.Baza.MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => p.nazwa).First(),
                        productID = item.productID
                    });
                }
            }
            // An empty result clears the adapter and shows a toast saying the job has no products.
            if (produkty != null && produkty.Count > 0)
            {
                listaTowary.Adapter = new FW_Android.Activities.Adapter.StorageProductList(this, produkty, false,true);
            }
            else
            {
                listaTowary.Adapter = null;
                RunOnUiThread(() => {
                    Toast.MakeText(this, Resource.String.LackOfProducts, ToastLength.Long).Show();
                });
            }



        }


        /// <summary>
        /// Builds one statistics row for each visit number from 0 to the highest sumaKontrolna of
        /// the job, plus a final total row. Any exception is caught and logged, leaving the
        /// previous adapter in place.
        /// </summary>
        public void ladujStatystyki()
        {
            try
            {
                List<Klasy.statystykiAdapter> statystyki = new List<Klasy.statystykiAdapter>();
                double miejsceTotal = 0, dojazdTotal = 0;
                int max;

                lock (Klasy.DbSynchro.SyncObject)
                {
                    // Max over an empty sequence of int throws, so a job with no events goes
                    // straight to the catch block.
                    max = Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID).Max(z => z.sumaKontrolna);

                    double miejsce = 0, dojazd = 0;
                    // Every number up to max is visited, gaps included; a number with no events
                    // gets zero durations and the minimum date.
                    for (int i = 0; i < max + 1; i++)
                    {
                        // Work time is the status 5 timestamp minus the status 4 one. A missing
                        // event reads as DateTime.MinValue, so if both are absent the span is 0;
                        // with 08:00 and 10:30 it is 150 minutes.
                        TimeSpan czasPracy = Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i && z.status == 5).Select(z => z.data).FirstOrDefault() - Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i && z.status == 4).Select(z => z.data).FirstOrDefault();
                        miejsce = czasPracy.TotalMinutes;
                        // Travel time is status 3 minus status 2, plus the return leg below; with
                        // 07:30 to 08:00 out and 10:30 to 11:15 back it totals 75 minutes.
                        TimeSpan czasDojazdu = Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i && z.status == 3).Select(z => z.data).FirstOrDefault() - Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i && z.status == 2).Select(z => z.data).FirstOrDefault();
                        dojazd = czasDojazdu.TotalMinutes;
                        TimeSpan czasPowrotu = Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i && z.status == 7).Select(z => z.data).FirstOrDefault() - Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i && z.status == 6).Select(z => z.data).FirstOrDefault();
                        dojazd += czasPowrotu.TotalMinutes;

                        miejsceTotal += miejsce;
                        dojazdTotal += dojazd;
                        // Durations are shown through TimeSpan custom formats; 150 minutes gives
                        // "02h 30min", since "hh" is the hour component with two digits and "mm"
                        // the minutes.
                        statystyki.Add(new Klasy.statystykiAdapter()
                        {
                            data = Klasy.DbSynchro.db.Table<Klasy.Baza.zdarzenie>().Where(z => z.ZlecenieID == zlecenieID && z.sumaKontrolna == i).Select(z => z.data).FirstOrDefault().ToShortDateString(),
                            dojazdTotal = TimeSpan.FromMinutes(dojazd).ToString("hh") + "h " + TimeSpan.FromMinutes(dojazd).ToString("mm") + "min",
                            pracaTotal = TimeSpan.FromMinutes(miejsce).ToString("hh") + "h " + TimeSpan.FromMinutes(miejsce).ToString("mm") + "min",
                            statystykiID = i

                        });
                    }
                }

                Android.Util.Log.Debug("Statystyki", statystyki.Count.ToString());
                // The summary row is labelled "RAZEM", which ListaStaty_ItemClick uses to
                // recognise it, and it carries the job's kilometres. Its statystykiID is 0, the
                // same as the first visit.
                statystyki.Add(new Klasy.statystykiAdapter
                {
                    data = "RAZEM",
                    dojazdTotal = TimeSpan.FromMinutes(dojazdTotal).ToString("hh") + "h " + TimeSpan.FromMinutes(dojazdTotal).ToString("mm") + "min" + " kilometry:",
                    pracaTotal = TimeSpan.FromMinutes(miejsceTotal).ToString("hh") + "h " + TimeSpan.FromMinutes(miejsceTotal).ToString("mm") + "min",
                    statystykiID = 0,
                    kilometry=zlecenie.kilometry,
                });
                Android.Util.Log.Debug("Statystyki", statystyki.Count.ToString());
                listaStaty.Adapter = new FW_Android.Activities.Adapter.adapterStatystyki(this, statystyki);



            }
            catch (Exception e)
            {
                // Only the message and the inner exception's message are logged; the list keeps
                // whatever adapter it had.
                Android.Util.Log.Debug("Error Statystyki", e.Message + System.Environment.NewLine + e.InnerException?.Message);
            }



        }
        /// <summary>
        /// Animator listener that hides the given views when an animation ends while the menu is
        /// closed.
        /// </summary>
        private class FabAnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
        {
            private View[] viewsToHide;

            /// <summary>
            /// The params array lets CloseFabMenu pass both mini buttons in one call.
            /// </summary>
            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }
            /// <summary>
            /// The interface requires the cancel, repeat and start callbacks; only the end of an
            /// animation needs action here.
            /// </summary>
            public void OnAnimationCancel(Animator animation)
            {

            }

            public void OnAnimationEnd(Animator animation)
            {
                // Reading the shared static flag at the end, not at the start, means a menu
                // reopened during the closing animation keeps its buttons visible.
                if (isFabOpen == false)
                {
                    foreach (View view in viewsToHide)
                    {
                        view.Visibility = ViewStates.Gone;
                    }
                }
            }

            public void OnAnimationRepeat(Animator animation)
            {

            }

            public void OnAnimationStart(Animator animation)
            {

            }
        }

    }
}
