/*
 * Lists the goods of one local storage, with how much of each the job already holds, and books
 * more onto the job. OnCreate reads the extras and the company and technician ids, loads the
 * company's release types for the dialog's spinner, and calls ladujProdukty. ladujProdukty
 * rebuilds produkty from MobileStorageProducts and totals the job's MobileProductsJobs for each
 * product. A tap opens a dialog for the quantity and type. A valid quantity within the stock goes
 * to zarezerwuj, which adds or updates the job's row and lowers the storage row inside one lock,
 * and then the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Activities.Adapter;

namespace FW_Android.Activities
{
    /// <summary>
    /// The goods of one storage ("storageID"), each as "booked on the job/in stock". Tapping one
    /// books a quantity of it on the job ("zlecenieID"): a MobileProductsJobs row (added to the
    /// job's row of that product when there is one) and that much less in the storage's stock.
    /// More than the stock is refused.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme")]
    public class StorageProductListActivity : AppCompatActivity
    {
        int zlecenieid;
        int storageid;
        /// <summary>
        /// Passed on from the caller and written only on new MobileProductsJobs rows.
        /// </summary>
        int sumakontrolna;
        int firmaID;
        int serwisantID;
        Context kontekst;
        ListView _listView;
        List<StorageProductsAdapter> produkty = new List<StorageProductsAdapter>();
        /// <summary>
        /// Release types in releaseName order. The spinner lists them in the same order, so its
        /// selected position indexes into this list.
        /// </summary>
        List<TypeOfProRele> TypeOfProRele;
        List<string> TypeOfProReleString;
        /// <summary>
        /// Loaded from the app's assets once per activity instance, for the dialog labels.
        /// </summary>
        Typeface font = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.storage_product_list);
            kontekst = this;
            zlecenieid = Intent.GetIntExtra("zlecenieID", 0);
            storageid = Intent.GetIntExtra("storageID", 0);
            sumakontrolna = Intent.GetIntExtra("sumakontrolna", 0);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            firmaID = prefs.GetInt("firmaid", 0);
            serwisantID = prefs.GetInt("serwisantid", 0);

            lock (DbSynchro.SyncObject)
            {
                // Only this company's types that are not deleted, sorted by name.
                TypeOfProRele = DbSynchro.db.Table<TypeOfProRele>().Where(f => f.firmaID == firmaID && f.deleted == false).OrderBy(f => f.releaseName).ToList();
            }
            TypeOfProReleString = TypeOfProRele.Select(f => f.releaseName).ToList();

            _listView = FindViewById<ListView>(Resource.Id.listaProduktowMagazynu);
            _listView.ItemClick += _listView_ItemClick;

            ladujProdukty();
        }

        public void ladujProdukty()
        {
            lock (DbSynchro.SyncObject)
            {
                // Cleared and refilled in place under the lock, so the adapter set below shows the
                // current stock.
                produkty.Clear();
                foreach (var p in DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.stroageID == storageid && !p.deleted).OrderBy(p => p.nazwa).ToList())
                {
                    // ilosc is the job's total of this product over all its MobileProductsJobs
                    // rows; iloscNaMagazynie is the storage row's current stock.
                    produkty.Add(new StorageProductsAdapter
                    {
                        productID = p.productID,
                        nazwa = p.nazwa,
                        imageURL = p.imageURL,
                        ean = p.ean,
                        cena = p.cena,
                        iloscNaMagazynie = p.ilosc,
                        ilosc = DbSynchro.db.Table<MobileProductsJobs>().Where(j => j.zlecenieID == zlecenieid && j.productID == p.productID).ToList().Sum(j => j.ilosc),
                    });
                }
            }
            // A new adapter is built on every reload.
            _listView.Adapter = new StorageProductList(this, produkty);
        }

        private void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Takes the tapped row's item as held by the adapter and converts it back to
            // StorageProductsAdapter.
            StorageProductsAdapter produkt = ObjectTypeHelper.Cast<StorageProductsAdapter>(_listView.GetItemAtPosition(e.Position));

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(kontekst);
            alert.SetTitle(produkt.nazwa);

            LinearLayout linearLayout = new LinearLayout(kontekst);
            linearLayout.Orientation = Android.Widget.Orientation.Vertical;

            TextView iloscText = new TextView(kontekst);
            iloscText.Text = kontekst.Resources.GetString(Resource.String.pggi___ilosc);
            iloscText.SetTypeface(font, TypefaceStyle.Normal);

            EditText ilosc = new EditText(kontekst);
            ilosc.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            // The key listener allows no sign and a decimal point, along with the digits.
            ilosc.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(false, true);

            TextView labelSpinner = new TextView(kontekst);
            labelSpinner.Text = kontekst.Resources.GetString(Resource.String.edytuj_towar_spinner);
            labelSpinner.SetTypeface(font, TypefaceStyle.Normal);

            var spinner = new Spinner(kontekst);
            // Shows the TypeOfProRele names in list order, so a spinner position maps back to a
            // type id.
            var adapter = new ArrayAdapter<string>(kontekst, Android.Resource.Layout.SimpleSpinnerItem, TypeOfProReleString);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;

            linearLayout.AddView(iloscText);
            linearLayout.AddView(ilosc);
            linearLayout.AddView(labelSpinner);
            linearLayout.AddView(spinner);
            alert.SetView(linearLayout);

            alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.dialogi_zapisz), (s, a) =>
            {
                // The quantity field takes digits and '.'; the phone's culture reads ',' as the separator.
                decimal ile;
                // A quantity that does not parse, or that is zero or less, closes the dialog
                // without booking anything or showing a message.
                if (!decimal.TryParse(ilosc.Text.Replace('.', ','), out ile) || ile <= 0)
                    return;
                // Checked against the stock as read at the last reload. For example, with 5 in
                // stock, 5 is booked but 5.5 is refused with a toast.
                if (ile > produkt.iloscNaMagazynie)
                {
                    Toast.MakeText(kontekst, Resource.String.towary_za_maly_stan, ToastLength.Long).Show();
                    return;
                }
                // With no types or no selection, the type sent is 0.
                int typ = spinner.SelectedItemPosition >= 0 && spinner.SelectedItemPosition < TypeOfProRele.Count ? TypeOfProRele[spinner.SelectedItemPosition].TypeOfProReleID : 0;
                zarezerwuj(produkt, ile, typ);
                // Rebuilt so that both the new booked total and the lowered stock show.
                ladujProdukty();
                Toast.MakeText(kontekst, Resource.String.zapisano, ToastLength.Short).Show();
            });
            alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.dialogi_nie), (s, a) => { });
            alert.Show();
        }

        /// <summary>
        /// Books ile of the product on the job and takes it off the storage's stock.
        /// </summary>
        void zarezerwuj(StorageProductsAdapter produkt, decimal ile, int typ)
        {
            lock (DbSynchro.SyncObject)
            {
                // Only one row per job and product is used: the first match receives the extra
                // quantity.
                MobileProductsJobs pozycja = DbSynchro.db.Table<MobileProductsJobs>().Where(p => p.zlecenieID == zlecenieid && p.productID == produkt.productID).FirstOrDefault();
                if (pozycja == null)
                {
                    // A new row records the storage, the technician, the current price, and the
                    // time as "yyyy-MM-dd HH:mm" text.
                    DbSynchro.db.Insert(new MobileProductsJobs
                    {
                        productID = produkt.productID,
                        firmaID = firmaID,
                        zlecenieID = zlecenieid,
                        modified = DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                        ilosc = ile,
                        storageID = storageid,
                        TypeOfProReleID = typ,
                        serwisantID = serwisantID,
                        sumakontrolna = sumakontrolna,
                        cena = produkt.cena,
                    });
                }
                else
                {
                    pozycja.ilosc += ile;
                    // An existing row takes the newly chosen type, replacing its old one, and gets
                    // a fresh modified time; its price stays the same.
                    pozycja.TypeOfProReleID = typ;
                    pozycja.modified = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    DbSynchro.db.Update(pozycja);
                }

                // The storage's row for the product loses the booked quantity under the same lock
                // as the booking. For example, stock 8 and a booking of 3 leave 5.
                MobileStorageProducts stan = DbSynchro.db.Table<MobileStorageProducts>().Where(p => p.stroageID == storageid && p.productID == produkt.productID).First();
                stan.ilosc -= ile;
                DbSynchro.db.Update(stan);
            }
        }
    }
}
