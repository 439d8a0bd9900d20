using System;
using System.Globalization;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Text.Method;
using Android.Widget;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;

namespace FW_Android.Activities
{
    /// <summary>
    /// Adds parts to the part order phoneOrderID: each saved part is stored as an OrderPartList
    /// line of the order. JobPartOrder sends them when it comes back.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class JobAddPartOrder : AndroidX.AppCompat.App.AppCompatActivity
    {
        public int phoneOrderID;
        private EditText nazwa, ilosc;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.JobAddPartOrder);
            phoneOrderID = Intent.GetIntExtra("phoneOrderID", 0);

            nazwa = FindViewById<EditText>(Resource.Id.partName);
            ilosc = FindViewById<EditText>(Resource.Id.partQty);
            ilosc.KeyListener = DigitsKeyListener.GetInstance(false, true);
            FindViewById<Button>(Resource.Id.partAdd).Click += Dodaj_Click;
        }

        /// <summary>
        /// Stores the typed part as a line of the order and marks the order as changed; the
        /// fields are cleared for the next part. A quantity may be written with a comma or a dot.
        /// </summary>
        private void Dodaj_Click(object sender, EventArgs e)
        {
            decimal qnty;
            if (nazwa.Text.Trim() == "" || !decimal.TryParse(ilosc.Text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out qnty) || qnty <= 0)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.partEmpty), ToastLength.Short).Show();
                return;
            }
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Insert(new OrderPartList() { phoneOrderID = phoneOrderID, name = nazwa.Text.Trim(), qnty = qnty, modified = DateTime.Now });
                Order order = DbSynchro.db.Table<Order>().Where(o => o.phoneOrderID == phoneOrderID).FirstOrDefault();
                order.modified = DateTime.Now;
                DbSynchro.db.Update(order);
            }
            nazwa.Text = "";
            ilosc.Text = "";
            Toast.MakeText(this, Resources.GetString(Resource.String.partAdded), ToastLength.Short).Show();
        }
    }
}
