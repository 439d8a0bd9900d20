/*
 * Shows the goods list for one job and lets the user give a row a quantity and a category, then
 * writes those choices into the ZlecenieTowary table. OnCreate reads the firm and worker ids from
 * the "Fieldworker" shared preferences and the job id from the intent. It then loads the firm's
 * TypeOfProRele rows for the dialog spinner and fills the list through DbSynchro.LadujTowary.
 * Tapping a row opens a dialog, and an accepted value is written to the row and queued in
 * TowaryDodane. zapisz_Click, reached from the button or the zap menu item, walks that queue and
 * updates, deletes or inserts rows. The search box and the barcode scan both refill the list
 * through ladujSzukajTowar, and each direct table access here runs under a lock on
 * DbSynchro.SyncObject.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using FW_Android.AdapterTowary;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using Java.Lang.Reflect;
using AndroidX.AppCompat.App;
using Android.Views;
using ZXing;
using ZXing.Mobile;
using System.Diagnostics;
using AndroidX.Core.View;
using AndroidX.AppCompat.Widget;

namespace FW_Android.Activities
{
    [Activity(Label = "", Theme = "@style/AppTheme", Icon = "@drawable/logo_small")]
    public class TowaryLista : AndroidX.AppCompat.App.AppCompatActivity
    {
        ListView _listView;
        /// <summary>
        /// Kept index-aligned with TypeOfProReleString, which is built from this list in the same
        /// order, so spinner position i in the dialog maps to TypeOfProRele[i].
        /// </summary>
        List<TypeOfProRele> TypeOfProRele;
        List<string> TypeOfProReleString;
        AndroidX.AppCompat.Widget.SearchView _searchView;
        Button zapisz;
        Context kontekst;
        /// <summary>
        /// A value of 0 for any of these three ids means it was not found, and OnCreate treats that
        /// as an error.
        /// </summary>
        int firmaid;
        int serwisantID;
        int zlecenieid;
        TextView searchText;
        protected override void OnCreate(Bundle bundle)
        {

            try
            {

                base.OnCreate(bundle);

                SetContentView(Resource.Layout.layout_towarlist);


                kontekst = this;

                OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_left);

                var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
                var logo = FindViewById<ImageView>(Resource.Id.imageView1);
                logo.SetImageResource(Constans.logoBar);





                _listView = FindViewById<ListView>(Resource.Id.listView1);
                _listView.ItemClick += _listView_ItemClick;
                _listView.ItemLongClick += _listView_ItemLongClick;

                searchText = FindViewById<TextView>(Resource.Id.searchText);
                zapisz = FindViewById<Button>(Resource.Id.zapiszTowar);
                zapisz.Click += zapisz_Click;
                // firmaid and serwisantID come from app-wide private preferences, while the job id
                // arrives as the "zlecenieID" intent extra; each defaults to 0 when absent.
                ISharedPreferences prefInstall = global::Android.App.Application.Context.GetSharedPreferences("Fieldworker", Android.Content.FileCreationMode.Private);
                firmaid = (prefInstall.GetInt("firmaid", 0));
                serwisantID = (prefInstall.GetInt("serwisantid", 0));
                zlecenieid = Intent.GetIntExtra("zlecenieID", 0);

                lock (DbSynchro.SyncObject)
                {
                    // Only the current firm's categories are loaded, sorted by releaseName, so the
                    // spinner shows them alphabetically.
                    TypeOfProRele = DbSynchro.db.Table<TypeOfProRele>().Where(f => f.firmaID == firmaid).OrderBy(f => f.releaseName).ToList();
                }
                TypeOfProReleString = (from f in TypeOfProRele select f.releaseName).ToList();



                // Any missing id shows a toast and closes the activity.
                if (firmaid == 0 || serwisantID == 0 || zlecenieid == 0)
                {


                    RunOnUiThread(() =>
                    {

                        Toast.MakeText(kontekst, "Error - 0 ", ToastLength.Long).Show();
                    });

                    Finish();
                }


                ladujTowar();



            }
            catch (Exception ex)
            {
                // A failure anywhere in setup is shown to the user as a long toast with the
                // exception message.
                Toast.MakeText(kontekst, ex.Message, ToastLength.Long).Show();
                string b = ex.Message;

            }
        }

        /// <summary>
        /// A long press shows the row's nazwa in a toast.
        /// </summary>
        private void _listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            TowaryWidok item1 = ObjectTypeHelper.Cast<TowaryWidok>(_listView.GetItemAtPosition(e.Position));
            Toast.MakeText(kontekst, item1.nazwa, ToastLength.Long).Show();
        }

        /// <summary>
        /// For each queued item, looks up the existing ZlecenieTowary row by TowarID and job id. A
        /// found row gets the new quantity and category and is updated if the quantity is above
        /// zero, or deleted otherwise. When no row is found, a new one is inserted only for a
        /// positive quantity. For example, "0" on an existing row deletes it, "0" on a new item
        /// stores nothing, and "2,5" inserts a row whose ile is the text "2,5".
        /// </summary>
        private void zapisz_Click(object sender, EventArgs e)
        {
            try
            {

                foreach (TowaryWidok item in TowaryDodane)
                {


                    List<ZlecenieTowary> znalezione = new List<ZlecenieTowary>();
                    lock (DbSynchro.SyncObject)
                    {
                        znalezione = DbSynchro.db.Table<ZlecenieTowary>().Where(zt => zt.TowarID == item.twoarID && zt.ZlecenieId == zlecenieid).ToList();
                       
                    }
                    if (znalezione.Count > 0)
                    {
                        ZlecenieTowary zt1 = znalezione.First();
                        zt1.ile = item.ile;
                        zt1.TypeOfProReleID = item.TypeOfProReleID;
                        // Commas are turned into dots before an invariant-culture parse, so "1,5"
                        // and "1.5" both give 1.5; the dialog takes only a quantity this parse
                        // reads.
                        if (decimal.Parse(zt1.ile.Replace(',', '.'), CultureInfo.InvariantCulture) > 0)
                        {
                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Update(zt1);
                            }
                        }
                        else
                        {
                            lock (DbSynchro.SyncObject)
                            {
                               
                                DbSynchro.db.Delete(zt1);
                            }
                        }
                    }
                    else
                    {

                        // A new row is stored only for a positive quantity, because a non-positive
                        // quantity for an item with no row has nothing to record.
                        if (decimal.Parse(item.ile.Replace(',', '.'), CultureInfo.InvariantCulture) > 0)
                        {
                            var zt = new ZlecenieTowary();
                            zt.TowarID = item.twoarID;
                            zt.FirmaID = firmaid;
                            zt.serwisantID = serwisantID;
                            zt.ile = item.ile;
                            zt.ZlecenieId = zlecenieid;
                        // The timestamp is stored as text in the device's current culture format.
                        zt.dodane = DateTime.Now.ToString();
                            zt.TypeOfProReleID = item.TypeOfProReleID;
                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Insert(zt);
                            }

                        }
                    }


                }
                // The activity closes only after every queued item has been written.
                RunOnUiThread(() =>
                {

                    Toast.MakeText(this, Resource.String.zapisano, ToastLength.Long).Show();
                });
                Finish();
            }
            catch (Exception ex)
            {
                // Frame 0 of the exception's stack trace gives the throwing line;
                // GetFileLineNumber returns 0 when no file information is available.
                var st = new StackTrace(ex, true);
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();

                string b = ex.Message + "\n numer lini:" + line;
            }
        }




        /// <summary>
        /// Items accepted in the row dialog, in the order they were tapped; zapisz_Click reads
        /// them.
        /// </summary>
        List<TowaryWidok> TowaryDodane = new List<TowaryWidok>();

        /// <summary>
        /// Closes the activity without writing the queued items.
        /// </summary>
        private void anuluj_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Loaded from app assets once per activity instance and used for the dialog labels.
        /// </summary>
        Android.Graphics.Typeface font = Android.Graphics.Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");
        /// <summary>
        /// Builds the quantity and category dialog in code: a vertical layout with a label, a
        /// number field, a second label and a spinner of category names.
        /// </summary>
        private void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {


            Android.App.AlertDialog.Builder alertt = new Android.App.AlertDialog.Builder(kontekst);


            alertt.SetTitle("");
            LinearLayout linear = new LinearLayout(kontekst);
            linear.Orientation = Orientation.Vertical;

            TextView text1 = new TextView(kontekst);
            text1.Text = kontekst.Resources.GetString(Resource.String.iloscszt);
            text1.SetTypeface(font, Android.Graphics.TypefaceStyle.Normal);
            EditText iloscEdit = new EditText(kontekst);
            iloscEdit.Text = "";
            iloscEdit.InputType = Android.Text.InputTypes.NumberFlagDecimal;
            // DigitsKeyListener.GetInstance(false, true) accepts digits and a decimal separator
            // but no sign, so a negative quantity cannot be typed.
            iloscEdit.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(false, true);




            TextView text = new TextView(kontekst);
            text.Text = kontekst.Resources.GetString(Resource.String.rodzajmaterialu);
            text.SetTypeface(font, Android.Graphics.TypefaceStyle.Normal);
            Spinner spinner = new Spinner(kontekst);
            // The spinner is bound to TypeOfProReleString, so its selected position also indexes
            // TypeOfProRele.
            ArrayAdapter<string> adapter1 = new ArrayAdapter<string>(kontekst, Android.Resource.Layout.SimpleSpinnerItem, TypeOfProReleString);
            adapter1.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter1;







            linear.AddView(text1);
            linear.AddView(iloscEdit);
            linear.AddView(text);
            linear.AddView(spinner);


            alertt.SetView(linear);

            alertt.SetPositiveButton(kontekst.Resources.GetString(Resource.String.pobierz), (c, r) =>
            {
                // An empty or non-numeric quantity is not taken, as saving could not read it.
                decimal ile;
                if (!decimal.TryParse(iloscEdit.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out ile))
                    return;
                // The typed text is also written straight into the tapped row's quantity view, so
                // the list shows the value without a reload.
                EditText iloscWiersza = e.View.FindViewById<EditText>(Resource.Id.tv_Towr_ile);
                iloscWiersza.Text = iloscEdit.Text;
                TowaryWidok item1 = ObjectTypeHelper.Cast<TowaryWidok>(_listView.GetItemAtPosition(e.Position));
                // If the company has no categories the spinner position is -1 and no category
                // (0) is stored.
                item1.TypeOfProReleID = spinner.SelectedItemPosition >= 0 && spinner.SelectedItemPosition < TypeOfProRele.Count ? TypeOfProRele[spinner.SelectedItemPosition].TypeOfProReleID : 0;
                item1.ile = iloscEdit.Text;
                // The item is queued here, and nothing is written to the database until
                // zapisz_Click runs.
                TowaryDodane.Add(item1);
            });
            // Cancel only dismisses the dialog, leaving the row and the queue unchanged.
            alertt.SetNegativeButton(kontekst.Resources.GetString(Resource.String.anuluj), (c, r) =>
            {


                return;
            });

            alertt.Show();

        }

        /// <summary>
        /// Loads every item for the job (a null filter) and orders it by ile descending, then by
        /// nazwa. A null result clears the list, shows the bzadan message and closes the activity.
        /// </summary>
        public void ladujTowar()
        {
            try
            {
                List<TowaryWidok> twor = DbSynchro.LadujTowary(kontekst, zlecenieid, null);
                if (twor != null)
                {
                    _listView.Adapter = new AdapterTowary.AdapterTowary(this, (from z in twor orderby z.ile descending, z.nazwa select z).ToList());
                }
                else
                {
                    _listView.Adapter = null;
                    RunOnUiThread(() =>
                    {

                        Toast.MakeText(this, Resource.String.bzadan, ToastLength.Long).Show();
                    });

                    Finish();
                }

            }
            catch (Exception ex)
            {
                string b = ex.Message;
            }
        }

        /// <summary>
        /// Reloads the list with the search text as the filter, keeping the order LadujTowary
        /// returns. An empty result clears the list and shows bzadan, but the activity stays open
        /// so the user can change the query.
        /// </summary>
        public void ladujSzukajTowar(string filter)
        {
            try
            {
                List<TowaryWidok> twor = DbSynchro.LadujTowary(kontekst, zlecenieid, filter);
                if (twor.Count > 0)
                {
                    _listView.Adapter = new AdapterTowary.AdapterTowary(this, twor);

                }
                else
                {
                    _listView.Adapter = null;
                    RunOnUiThread(() =>
                    {

                        Toast.MakeText(this, Resource.String.bzadan, ToastLength.Long).Show();
                    });

                }

            }
            catch (Exception ex)
            {
                string b = ex.Message;
            }
        }

        /// <summary>
        /// Inflates the searchtowar menu and hides the zap item when there is no job id. It also
        /// hooks the toolbar search view so each change of query text reloads the list.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.searchtowar, menu);
                var searchItem = menu.FindItem(Resource.Id.action_search);
                var mSearchView = MenuItemCompat.GetActionView(searchItem);

                if (zlecenieid == 0)
                    menu.FindItem(Resource.Id.zap).SetVisible(false);



                _searchView = mSearchView.JavaCast<AndroidX.AppCompat.Widget.SearchView>();

                int id = mSearchView.Context.Resources.GetIdentifier("android:id/search_plate", null,null);

                // Fires on every keystroke and when the query is cleared, so each change reloads
                // from the database.
                _searchView.QueryTextChange +=  (s, e) => ladujSzukajTowar(e.NewText);

            }
            catch (Exception ex)
            {
                string b = ex.Message;
            }
            return true;
        }

        /// <summary>
        /// Opens the ZXing scanner with auto-rotation. A background thread calls AutoFocus every 2
        /// seconds for as long as kod is still empty. A scanned code is put into the search view,
        /// which filters the list, and is shown in searchText and a toast. A cancelled scan, with a
        /// null result, sets kod to "Koniec" so the focus loop stops.
        /// </summary>
        public async void SkanowanieTwoaru()
        {

            var kod = "";
            try
            {

                MobileBarcodeScanner scanner = new MobileBarcodeScanner();


                var options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = true
                };
                scanner.TopText = "Ptrzytrzymaj aparat nad kodem.";
                scanner.BottomText = "Poczekaj chwilę aż kod zostanie zeskanowany";

                // This loop ends only once kod is given a value below, whether a code was read,
                // the scan was cancelled or it failed.
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    while (kod == "")
                    {
                        scanner.AutoFocus();
                        System.Threading.Thread.Sleep(2000);
                    }
                })).Start();
                var result = await scanner.Scan(kontekst,options);


                if (result != null)
                {
                    kod = result.Text;
                    // Setting the query raises QueryTextChange, which runs ladujSzukajTowar with
                    // the scanned code.
                    _searchView.SetQuery(kod, true);
                    searchText.Text = kod;
                    Toast.MakeText(kontekst, kod, ToastLength.Long).Show();

                }
                else
                    kod = "Koniec";


            }
            catch (Exception ex)
            {
                // A failed scan also ends the autofocus loop.
                kod = "Koniec";
            }
        }

        /// <summary>
        /// Home closes the activity. zap clicks the button so it takes the same path as
        /// zapisz_Click, and action_scan starts a scan; the base handler is then called for every
        /// item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
            }
            if(item.ItemId == Resource.Id.zap)
            {
                zapisz.PerformClick();
            }
            if (item.ItemId == Resource.Id.action_scan)
            {
                SkanowanieTwoaru();
            }
            return base.OnOptionsItemSelected(item);
        }


    }
}
