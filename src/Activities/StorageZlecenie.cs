/*
 * Lists every local storage not marked deleted, sorted by name, and hands the tapped one to
 * StorageProductListActivity along with the job id and sumakontrolna from this screen's extras.
 * The storages are read once in OnCreate under DbSynchro.SyncObject. Because this screen finishes
 * after starting the product list, going back from there skips this picker.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Activities.Adapter;

namespace FW_Android.Activities
{
    /// <summary>
    /// Picks the storage to book a job's goods from when the technician has more than one; the
    /// tapped storage's product list replaces this screen.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme")]
    public class StorageZlecenie : AppCompatActivity
    {
        int zlecenieid;
        /// <summary>
        /// Not used here; it is only passed on to the product list.
        /// </summary>
        int sumakontrolna;
        ListView _listView;
        List<MobileStorage> magazyny = new List<MobileStorage>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.storage_zlecenie);
            zlecenieid = Intent.GetIntExtra("zlecenieID", 0);
            sumakontrolna = Intent.GetIntExtra("sumakontrolna", 0);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            lock (DbSynchro.SyncObject)
            {
                // Reads the storages once; the list does not change while this screen is open.
                magazyny = DbSynchro.db.Table<MobileStorage>().Where(m => !m.deleted).OrderBy(m => m.nazwa).ToList();
            }
            _listView = FindViewById<ListView>(Resource.Id.listaMagazynow);
            _listView.Adapter = new StorageListAdapter(this, magazyny);
            _listView.ItemClick += _listView_ItemClick;
        }

        private void _listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The tapped storage, as held by the adapter.
            MobileStorage magazyn = ObjectTypeHelper.Cast<MobileStorage>(_listView.GetItemAtPosition(e.Position));

            var intent = new Intent(this, typeof(StorageProductListActivity));
            intent.PutExtra("zlecenieID", zlecenieid);
            intent.PutExtra("storageID", magazyn.StorageID);
            intent.PutExtra("sumakontrolna", sumakontrolna);
            StartActivity(intent);
            // Removes this picker from the back stack once the product list is started.
            Finish();
        }
    }
}
