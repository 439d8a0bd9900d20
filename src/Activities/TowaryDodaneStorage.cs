/*
 * Shows the goods booked under one zlecenieid in the local database and lets the user change or
 * remove each booking. OnCreate reads the zlecenieid from the intent and loads the company's
 * release kinds once, keeping them beside a parallel list of names for the dialog spinner.
 * ladujTowary rebuilds the list by joining each MobileProductsJobs row to its
 * MobileStorageProducts row, both on create and on every resume. Tapping a row opens a dialog
 * whose save handler updates the booking and moves the change in quantity into or out of storage
 * stock, with every database step under DbSynchro.SyncObject. The floating button opens either the
 * storage picker or, with one storage, its product list.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using System.Collections.Generic;
using Android.OS;
using Android.Graphics;
using FW_Android.Klasy;
using FW_Android.Activities.Adapter;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Text;
using FW_Android.Klasy.Baza;
using System.Linq;
using Android.Text.Method;
using FW_Android.Klasy.Bardcode;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme")]
    public class TowaryDodaneStorage : AppCompatActivity
    {
        /// <summary>
        /// Read from the "ZlecenieID" extra, 0 when absent; every MobileProductsJobs query here
        /// filters by it.
        /// </summary>
        public int zlecenieid;
        public int storageid;
        Android.Content.Context kontekst;
        ListView _listView;
        /// <summary>
        /// The rows behind the list view; ladujTowary clears and refills it in place, and the
        /// dialog edits these same objects through the adapter.
        /// </summary>
        List<StorageProductsAdapter> produkty = new List<StorageProductsAdapter>();
        /// <summary>
        /// Loaded from the app assets when the instance is created; used for the labels in the edit
        /// dialog.
        /// </summary>
        Typeface font = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");
        TextView dodajTowary;
        int firmaID;
        int serwisantID;
        /// <summary>
        /// Read from the intent and only passed on unchanged to the activities started by the
        /// floating button.
        /// </summary>
        int sumakontrolna;
        com.refractored.fab.FloatingActionButton fab;
        /// <summary>
        /// TypeOfProRele and TypeOfProReleString share indices, so spinner position i names
        /// TypeOfProRele[i]; the save handler relies on this.
        /// </summary>
        List<TypeOfProRele> TypeOfProRele;
        List<string> TypeOfProReleString;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.logistyka_dodaj_towary);
            zlecenieid = Intent.GetIntExtra("ZlecenieID", 0);
            sumakontrolna = Intent.GetIntExtra("sumakontrolna", 0);
            kontekst = this;
            
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);


            ImageView logo_bar = FindViewById<ImageView>(Resource.Id.logo_bar);
            logo_bar.SetImageResource(Constans.logoBar);

            fab = FindViewById<com.refractored.fab.FloatingActionButton>(Resource.Id.fab);
            fab.Click += Fab_Click;

            _listView = FindViewById<ListView>(Resource.Id.produkty_dodane);

            _listView.ItemClick += _listView_ItemClick;


            dodajTowary = FindViewById<TextView>(Resource.Id.dodaj_towary);

            // The company and technician ids come from the "Fieldworker" preferences, 0 when
            // absent; only firmaID is used below, to filter release kinds.
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            firmaID = prefs.GetInt("firmaid", 0);
            serwisantID = prefs.GetInt("serwisantid", 0);


            lock (DbSynchro.SyncObject)
            {
                // Only the company's non-deleted kinds, sorted by releaseName, so the spinner
                // lists them alphabetically.
                TypeOfProRele = DbSynchro.db.Table<TypeOfProRele>().Where(f => f.firmaID == firmaID && f.deleted == false).OrderBy(f => f.releaseName).ToList();
                

            }
            TypeOfProReleString = TypeOfProRele.Select(f => { return f.releaseName; }).ToList();

            ladujTowary();
        }

        private void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(kontekst);

            alert.SetTitle("");

            LinearLayout linearLayout = new LinearLayout(kontekst);
            linearLayout.Orientation = Android.Widget.Orientation.Vertical;

            TextView labelIlosc = new TextView(kontekst);
            labelIlosc.Text = kontekst.Resources.GetString(Resource.String.pggi___ilosc);
            labelIlosc.SetTypeface(font, TypefaceStyle.Normal);

            EditText iloscEdit = new EditText(kontekst);
            iloscEdit.Text = "";
            iloscEdit.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            // The digits listener accepts digits and one decimal point with no sign, so the comma
            // in the shown amount becomes '.' before the field is prefilled.
            iloscEdit.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(false, true);
            iloscEdit.Text = e.View.FindViewById<TextView>(Resource.Id.productAmount).Text.Replace(',', '.');

            TextView labelSpinner = new TextView(kontekst);
            labelSpinner.Text = kontekst.Resources.GetString(Resource.String.edytuj_towar_spinner);
            labelSpinner.SetTypeface(font, TypefaceStyle.Normal);

            var spinner = new Spinner(kontekst);

            var adapter = new ArrayAdapter<string>(kontekst, Android.Resource.Layout.SimpleSpinnerItem, TypeOfProReleString);

            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            int towarID = Int32.Parse(e.View.FindViewById<TextView>(Resource.Id.productsID).Text);
            int spinnerSelection = 0;

            lock (DbSynchro.SyncObject)
            {
                // Reads the kind stored on this row's booking; First throws if no booking exists
                // for this zlecenieid and product.
                spinnerSelection = DbSynchro.db.Table<MobileProductsJobs>().Where(z=> z.zlecenieID == zlecenieid && z.productID == towarID).ToList().First().TypeOfProReleID;
            }
            // The selection is set after the adapter, as setting an adapter selects its first entry.
            spinner.Adapter = adapter;
            spinner.SetSelection(TypeOfProRele.FindIndex(z => z.TypeOfProReleID == spinnerSelection));

            linearLayout.AddView(labelIlosc);
            linearLayout.AddView(iloscEdit);
            linearLayout.AddView(labelSpinner);
            linearLayout.AddView(spinner);
            alert.SetView(linearLayout);
            // The empty handler makes the dialog create the button; the real save logic is
            // attached to it after Show.
            alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.dialogi_zapisz), (senderAlert, args) => { });

            alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.dialogi_nie), delegate
                {

                });

            Android.App.AlertDialog dialog = alert.Create();
            dialog.Show();

            // GetButton returns the button only once the dialog is shown; subscribing to Click
            // replaces the dialog's own listener, so the dialog closes only through the explicit
            // Dismiss calls below.
            Button theButton = dialog.GetButton((int)DialogButtonType.Positive);

            theButton.Click += (sender2, e2) =>
            {
                // The upper limit comes from the row's productAmountMax text, with '/' removed and
                // '.' turned into ',' before decimal.Parse reads it in the current culture.
                decimal ilosc = decimal.Parse(e.View.FindViewById<TextView>(Resource.Id.productAmountMax).Text.Replace('.', ',').Replace("/", ""));

                var produkt = ObjectTypeHelper.Cast<StorageProductsAdapter>(_listView.GetItemAtPosition(e.Position));
                // The booked quantity before the edit, used to work out the stock change and to
                // restore the row object when nothing is saved.
                decimal staraIlosc = produkt.ilosc;

                // With no kind of release selected (none stored, or the company has none) the
                // stored kind stays.
                produkt.TypeOfProReleID = spinner.SelectedItemPosition >= 0 && spinner.SelectedItemPosition < TypeOfProRele.Count ? TypeOfProRele[spinner.SelectedItemPosition].TypeOfProReleID : spinnerSelection;

                // The typed value uses '.', so it is switched back to ',' before parsing, matching
                // the parse of the stock text; an empty or non-numeric text keeps the dialog open.
                decimal nowaIlosc;
                if (!decimal.TryParse(iloscEdit.Text.Replace('.', ','), out nowaIlosc))
                    return;
                produkt.ilosc = nowaIlosc;

                // A new amount is saved when it is positive and below the limit, or not above the
                // old booking. With limit 10 and old 3: 5 saves, 0 saves and deletes the booking,
                // 10 closes without saving, and 12 shows the low-stock message.
                if (((ilosc > produkt.ilosc) && produkt.ilosc > 0) || staraIlosc >= produkt.ilosc)
                {
                    e.View.FindViewById<TextView>(Resource.Id.productAmount).Text = iloscEdit.Text;
                    e.View.FindViewById<TextView>(Resource.Id.productAmount).SetBackgroundColor(Color.LightGreen);

                    if (produkt.ilosc > 0)
                    {
                        lock (DbSynchro.SyncObject)
                        {
                            // First throws when no booking matches; the storage lookup below
                            // behaves the same way.
                            var rezerwacja = DbSynchro.db.Table<MobileProductsJobs>().Where(p => p.zlecenieID == zlecenieid && p.productID == produkt.productID).First();

                            rezerwacja.ilosc = produkt.ilosc;
                            rezerwacja.TypeOfProReleID = produkt.TypeOfProReleID;
                            // Stored as local time in text form "yyyy-MM-dd HH:mm".
                            rezerwacja.modified = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                            DbSynchro.db.Update(rezerwacja);

                            var stanMagazynu = DbSynchro.db.Table<MobileStorageProducts>().Where(p=> p.productID == produkt.productID).First();

                            // Stock gets back the old booking and loses the new one: stock 7, old
                            // 3 and new 5 give 7 + 3 - 5 = 5.
                            stanMagazynu.ilosc = stanMagazynu.ilosc + staraIlosc - rezerwacja.ilosc;

                            DbSynchro.db.Update(stanMagazynu);

                        }
                    }
                    else
                    {
                        lock (DbSynchro.SyncObject)
                        {
                            // An amount of zero or less removes the booking entirely instead of
                            // storing it.
                            MobileProductsJobs rezerwacja = DbSynchro.db.Table<MobileProductsJobs>().Where(p=> p.zlecenieID == zlecenieid && p.productID == produkt.productID).First();

                            DbSynchro.db.Delete(rezerwacja);

                            var stanMagazynu = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.productID == produkt.productID).First();
                            // The whole old booking returns to stock: stock 7 with old 3 becomes
                            // 10.
                            stanMagazynu.ilosc = stanMagazynu.ilosc + staraIlosc;

                            DbSynchro.db.Update(stanMagazynu);


                        }
                    }

                    dialog.Dismiss();
                    dialog.Dispose();
                    alert.Dispose();
                    // Reloading builds a new adapter, so the stock figures shown come from the
                    // updated storage rows.
                    ladujTowary();
                }
                else if (ilosc == produkt.ilosc)
                {
                    // Nothing is saved, so the row keeps the booked quantity for the next edit.
                    produkt.ilosc = staraIlosc;
                    dialog.Dismiss();
                    dialog.Dispose();
                    alert.Dispose();
                }
                else
                {
                    // Restores the row object so the rejected amount does not stay in the list
                    // data.
                    produkt.ilosc = staraIlosc;
                    ((Activity)kontekst).RunOnUiThread(() => { Toast.MakeText(kontekst, "Za mały stan magazynowy!", ToastLength.Long).Show(); });
                }
            };

        }

        /// <summary>
        /// Rebuilds produkty from every MobileProductsJobs row of this zlecenieid, taking stock,
        /// image, EAN and name from the matching MobileStorageProducts row; First throws when a
        /// booked product has no storage row.
        /// </summary>
        public void ladujTowary()
        {
           
            // The lock spans the clear and all lookups, so other code locking DbSynchro.SyncObject
            // cannot write in between.
            lock (DbSynchro.SyncObject)
            {
                produkty.Clear();
                var produktyZlecenia = DbSynchro.db.Table<MobileProductsJobs>().Where(p => p.zlecenieID == zlecenieid).ToList();

                foreach (var item in produktyZlecenia)
                {
                    produkty.Add(new StorageProductsAdapter {
                        ilosc = item.ilosc,
                        iloscNaMagazynie = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => { return p.ilosc; }).First(),
                        imageURL = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => { return p.imageURL; }).First(),
                        ean = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => { return p.ean; }).First(),
                        nazwa = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.productID == item.productID).Select(p => { return p.nazwa; }).First(),
                        productID = item.productID,
                    });
                }
            }

            if (produkty != null)
            {
                _listView.Adapter = new StorageProductList(this, produkty, false, true);
            }
            else
            {
                _listView.Adapter = null;

                RunOnUiThread(() => { Toast.MakeText(this, Resource.String.magazyn_nie_zeskanowano, ToastLength.Short).Show(); });
                this.Finish();
            }
        }

        /// <summary>
        /// Reloading on every resume shows bookings added by the activities started from the
        /// floating button once the user returns; on first start it repeats the load done in
        /// OnCreate.
        /// </summary>
        protected override void OnResume()
        {
            ladujTowary();
            base.OnResume();
        }

        /// <summary>
        /// Reads the non-deleted storages. With more than one, the user picks a storage in
        /// StorageZlecenie; otherwise StorageProductListActivity opens for the only one. Both
        /// receive zlecenieid and sumakontrolna under "zlecenieID" and "sumakontrolna".
        /// </summary>
        private void Fab_Click(object sender, System.EventArgs e)
        {

            List<MobileStorage> mags = new List<MobileStorage>();
            
            lock(DbSynchro.SyncObject)
            {
               mags = DbSynchro.db.Table<MobileStorage>().Where(m => !m.deleted).ToList();
            }

            // Adding goods is offered only when Magazyny.Shared holds at least one entry.
            if (Magazyny.Shared.Count > 0)
            {
                if (mags.Count > 1)
                {
                    var intent = new Intent(this, typeof(StorageZlecenie));
                    intent.PutExtra("zlecenieID", zlecenieid);
                    intent.PutExtra("sumakontrolna", sumakontrolna);

                    this.StartActivity(intent);
                }
                else
                {
                    var intent = new Intent(this, typeof(StorageProductListActivity));
                    intent.PutExtra("zlecenieID", zlecenieid);
                    // With no non-deleted storage, First throws here.
                    intent.PutExtra("storageID", mags.First().StorageID);
                    intent.PutExtra("sumakontrolna", sumakontrolna);

                    this.StartActivity(intent);
                }
            }
        }
    }
}
