/*
 * Shows the parts ordered for one phone-side order and lets the user edit or add them.
 * ladujZamowienie reads the Order and its OrderPartList rows from the local SQLite database under
 * DbSynchro.SyncObject. It fills the list and the header fields, and sets send, which decides
 * whether rows can still be edited and whether the add button is shown. The add button sets
 * byloDodane and opens JobAddPartOrder; when this screen resumes, the flag makes it push part
 * orders through DbSynchro.SendPartOrders before reloading. Editing a row writes straight to the
 * database and stamps the order as modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using System.Collections.Generic;
using Android.Views.InputMethods;

using Android.Graphics;
using Android.Util;
using System.Security.Cryptography;
using com.refractored.fab;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;
using System.Security.Permissions;
using Android.Text.Method;
using ZXing.Mobile;
using ZXing;
using ZXing.Common;
using Microsoft.WindowsAzure.Storage.Auth;
using Newtonsoft.Json;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.AdapterTowary;
using Java.IO;
using System.Net.Http;
using SQLite;
using Gcm.Client;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class JobPartOrder : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Both come from the launching intent. phoneOrderID keys the local Order and OrderPartList
        /// rows, while zlecenieID is passed to SendPartOrders and to JobAddPartOrder.
        /// </summary>
        public int zlecenieID, phoneOrderID;
        private ListView _listView;
        private FloatingActionButton fab;
        private Context kontekst;
        private TextView dodajTowary, dataDostawy, nrZamowienia, wyslano, przyjete;
        private ProgressDialog dialog;
        private RelativeLayout layoutDane;
        /// <summary>
        /// send mirrors Order.send after each load and blocks editing once true. byloDodane is set
        /// when the add screen is opened, so the next OnResume sends part orders once.
        /// </summary>
        private bool send, byloDodane;
        private TextView searchText;
        private AndroidX.AppCompat.Widget.SearchView _searchView;
        /// <summary>
        /// Used for the labels in the edit dialog.
        /// </summary>
        Typeface font = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Roboto-Medium.ttf");
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Typeface font = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            // Create your application here
            SetContentView(Resource.Layout.JobDetailLayout);
            AndroidX.AppCompat.Widget.Toolbar _toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar1);
            SetSupportActionBar(_toolbar);
            Android.Widget.ImageView _imageView = FindViewById<Android.Widget.ImageView>(Resource.Id.imageView2);
            _imageView.SetImageResource(Constans.logoBar);
            kontekst = this;
            // Missing extras read as 0, which the check below treats as an error.
            zlecenieID = Intent.GetIntExtra("zlecenieID", 0);
            phoneOrderID = Intent.GetIntExtra("phoneOrderID", 0);

            if (zlecenieID == 0 || phoneOrderID == 0)
            {
                Toast.MakeText(this, "Error", ToastLength.Long).Show();
                Finish();
            }

            _listView = FindViewById<ListView>(Resource.Id.listOrders);
            layoutDane = FindViewById<RelativeLayout>(Resource.Id.relativeLayout1);
            dodajTowary = FindViewById<TextView>(Resource.Id.textViewDodajTowary);
            dataDostawy = FindViewById<TextView>(Resource.Id.tvPartDate);
            nrZamowienia = FindViewById<TextView>(Resource.Id.tvNrParts);
            wyslano = FindViewById<TextView>(Resource.Id.tvSend);
            przyjete = FindViewById<TextView>(Resource.Id.tvReceived);
            fab = FindViewById<FloatingActionButton>(Resource.Id.fabEkspert);
            fab.Click += Fab_Click;

            // send still holds its default false here, since only ladujZamowienie, run from
            // OnResume, sets it. The click handler is therefore attached, and it checks send again
            // on each tap.
            if (send)
            {
                fab.Visibility = ViewStates.Gone;
            }
            else
            {
                _listView.ItemClick += _listView_ItemClick;
            }
        }

        /// <summary>
        /// Opens a dialog to edit the tapped part. Saving writes the new name and quantity to the
        /// row's view, to the bound TowaryWidok and to the stored OrderPartList row, then updates
        /// the order's modified time.
        /// </summary>
        private void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (!send)
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(kontekst);
                builder.SetTitle("");
                LinearLayout lv = new LinearLayout(kontekst);
                lv.Orientation = Android.Widget.Orientation.Vertical;
                var iloscT = new TextView(kontekst);
                iloscT.Text = kontekst.Resources.GetString(Resource.String.quantity);
                iloscT.SetTypeface(font, TypefaceStyle.Normal);
                var ilosc = new EditText(kontekst);
                // The row shows the quantity as decimal.ToString() in the current culture, so a
                // comma is turned into a dot for the invariant parse below; for example "2,5"
                // becomes "2.5" and parses to 2.5.
                ilosc.Text = e.View.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text.Replace(',', '.');
                ilosc.InputType = InputTypes.NumberFlagDecimal;
                // Accepts digits and one decimal point, with no sign.
                ilosc.KeyListener = DigitsKeyListener.GetInstance(false, true); ;
                var nazwaT = new TextView(kontekst);
                nazwaT.Text = kontekst.Resources.GetString(Resource.String.namePart);
                nazwaT.SetTypeface(font, TypefaceStyle.Normal);
                var nazwa = new EditText(kontekst);
                nazwa.Text = e.View.FindViewById<TextView>(Resource.Id.tv_zamownienie_nazwa).Text.Trim();


                var id = Int32.Parse(e.View.FindViewById<TextView>(Resource.Id.tv_Twoar_Id).Text);
                lv.AddView(nazwaT);
                lv.AddView(nazwa);
                lv.AddView(iloscT);
                lv.AddView(ilosc);
                builder.SetView(lv);
                builder.SetPositiveButton(kontekst.Resources.GetString(Resource.String.save), (c, t) =>
                {
                    // An empty or unreadable quantity changes nothing.
                    decimal qnty;
                    if (!decimal.TryParse(ilosc.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out qnty))
                        return;
                    // The row keeps the typed text while the database gets the parsed decimal; the
                    // next reload shows the decimal formatted again.
                    e.View.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text = ilosc.Text;
                    e.View.FindViewById<TextView>(Resource.Id.tv_zamownienie_nazwa).Text = nazwa.Text;
                    var sprzet = _listView.GetItemAtPosition(e.Position).Cast<TowaryWidok>();
                    sprzet.ile = ilosc.Text;
                    sprzet.nazwa = nazwa.Text;
                    // The lock serialises this access to DbSynchro.db with the other code that
                    // locks the same object.
                    lock (DbSynchro.SyncObject)
                    {
                        // twoarID was filled from partListPhoneID in ladujZamowienie, so this
                        // finds the stored row behind the tapped item.
                        OrderPartList orderPartList = DbSynchro.db.Table<OrderPartList>().Where(o => o.partListPhoneID == sprzet.twoarID).FirstOrDefault();
                        orderPartList.name = sprzet.nazwa;
                        orderPartList.qnty = qnty;
                        DbSynchro.db.Update(orderPartList);

                        Order order = DbSynchro.db.Table<Order>().Where(o => o.phoneOrderID == phoneOrderID).FirstOrDefault();
                        // Marks the parent order as changed.
                        order.modified = DateTime.Now;
                        DbSynchro.db.Update(order);
                    }
                });
                builder.SetNegativeButton(kontekst.Resources.GetString(Resource.String.cancel), (c, t) => { return; });
                builder.Show();
            }
        }

        /// <summary>
        /// async void, so the lifecycle does not wait for the send. The flag is cleared before
        /// sending so a later resume does not send again. A non-cancelable progress dialog covers
        /// the send of part orders for zlecenieID and is closed before the list is rebuilt.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            try
            {
                if (byloDodane)
                {
                    byloDodane = false;
                    RunOnUiThread(() =>
                    {
                        dialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.load), kontekst.Resources.GetString(Resource.String.sending), true, false);
                    });
                    await DbSynchro.SendPartOrders(kontekst, zlecenieID);
                    RunOnUiThread(() =>
                    {
                        dialog.Hide();
                        dialog.Dispose();
                    });
                }
                ladujZamowienie();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Errror !!!!" + e.Message);
                base.OnResume();
            }


        }

        /// <summary>
        /// Sets the flag so that OnResume sends part orders once JobAddPartOrder returns.
        /// </summary>
        private void Fab_Click(object sender, EventArgs e)
        {
            byloDodane = true;
            var newForm = new Intent(this, typeof(JobAddPartOrder));
            newForm.PutExtra("zlecenieID", zlecenieID);
            newForm.PutExtra("phoneOrderID", phoneOrderID);
            this.StartActivity(newForm);
        }

        /// <summary>
        /// Rebuilds the list and the header from the database each time the screen resumes. The
        /// order is looked up by phoneOrderID; without it, the list is emptied and the header block
        /// hidden.
        /// </summary>
        public void ladujZamowienie()
        {
            lock (DbSynchro.SyncObject)
            {
                Order order = DbSynchro.db.Table<Order>().Where(o => o.phoneOrderID == phoneOrderID).FirstOrDefault();

                if (DbSynchro.db.Table<Order>().Where(o => o.phoneOrderID == phoneOrderID).Any())
                {
                    int orderID = order.phoneOrderID;
                    send = order.send;

                    List<OrderPartList> parts = DbSynchro.db.Table<OrderPartList>().Where(z => z.phoneOrderID == orderID).ToList();
                    // Writes every OrderPartList row of every order to the console.
                    foreach (var o in DbSynchro.db.Table<OrderPartList>().ToList())
                    {
                        System.Console.WriteLine(o.name + " " + o.qnty.ToString());
                    }
                    if (parts.Count>0)
                    {
                        System.Collections.Generic.List<FW_Android.Klasy.Baza.TowaryWidok> partsList = new List<FW_Android.Klasy.Baza.TowaryWidok>();
                        foreach (var part in parts)
                        {
                            partsList.Add(new FW_Android.Klasy.Baza.TowaryWidok()
                            {
                                ile = part.qnty.ToString(),
                                nazwa = part.name,
                                twoarID = part.partListPhoneID
                            });
                        }


                        // ile is a string, so rows are ordered by text, not by value: "9", "2",
                        // "10" is the descending order. Rows with equal text are then ordered by
                        // name.
                        _listView.Adapter = new FW_Android.AdapterTowary.AdapterTowary(this, partsList.OrderByDescending(z => z.ile).ThenBy(z => z.nazwa).ToList());
                        dodajTowary.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        // With no parts, the list is cleared and the hint to add parts is shown
                        // instead.
                        _listView.Adapter = null;

                        dodajTowary.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    order = null;
                    _listView.Adapter = null;
                    dodajTowary.Visibility = ViewStates.Visible;
                }
                if (order != null)
                {

                    if (order.send)
                    {
                        // Only hides the button; nothing here shows it again.
                        fab.Visibility = ViewStates.Gone;
                    }

                    // Without a delivery date the label is shown with nothing appended.
                    if (order.delivery != null)
                        dataDostawy.Text = kontekst.Resources.GetString(Resource.String.dPart) + order.delivery.Value.ToShortDateString();
                    else
                        dataDostawy.Text = kontekst.Resources.GetString(Resource.String.dPart);
                    // A non-zero partOrderID counts as received.
                    przyjete.Text = kontekst.Resources.GetString(Resource.String.rec) + (order.partOrderID != 0 ? kontekst.Resources.GetString(Resource.String.yes).ToUpper() : kontekst.Resources.GetString(Resource.String.no).ToUpper());
                    nrZamowienia.Text = kontekst.Resources.GetString(Resource.String.nPart) + order.orderID;
                    wyslano.Text = kontekst.Resources.GetString(Resource.String.send) + (order.send ? kontekst.Resources.GetString(Resource.String.yes).ToUpper() : kontekst.Resources.GetString(Resource.String.no).ToUpper());
                }
                else
                {
                    layoutDane.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
