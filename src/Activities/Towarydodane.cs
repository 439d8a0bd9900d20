using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;

namespace FW_Android.Activities
{
    /// <summary>
    /// The products used on a job when the technician books from no storage: the job's
    /// ZlecenieTowary named from Towary. The button opens the catalogue TowaryLista, where they are
    /// added, changed and removed; the list is read again on return.
    /// </summary>
    [Activity(Label = "", Icon = "@drawable/logo_small", Theme = "@style/AppTheme")]
    public class Towarydodane : AppCompatActivity
    {
        int zlecenieid;
        ListView _listView;
        com.refractored.fab.FloatingActionButton fab;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.towary_dodane);
            zlecenieid = Intent.GetIntExtra("ZlecenieID", 0);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            _listView = FindViewById<ListView>(Resource.Id.listaTowaryZlecenia);
            fab = FindViewById<com.refractored.fab.FloatingActionButton>(Resource.Id.fab);
            fab.Click += Fab_Click;
        }

        protected override void OnResume()
        {
            ladujTowary();
            base.OnResume();
        }

        public void ladujTowary()
        {
            List<TowaryWidok> lista = new List<TowaryWidok>();
            lock (DbSynchro.SyncObject)
            {
                foreach (ZlecenieTowary item in DbSynchro.db.Table<ZlecenieTowary>().Where(z => z.ZlecenieId == zlecenieid).ToList())
                {
                    // A job's product is the catalogue row whose magazynID is its TowarID.
                    Towary towar = DbSynchro.db.Table<Towary>().Where(t => t.magazynID == item.TowarID).FirstOrDefault();
                    if (towar != null)
                        lista.Add(new TowaryWidok { ile = item.ile, imgUrl = towar.imgUrl, kod = towar.kod, nazwa = towar.nazwa, twoarID = item.TowarID, ean = towar.ean, TypeOfProReleID = item.TypeOfProReleID });
                }
            }
            _listView.Adapter = new AdapterTowary.AdapterTowary(this, lista.OrderBy(z => z.nazwa).ToList());
        }

        private void Fab_Click(object sender, System.EventArgs e)
        {
            var intent = new Intent(this, typeof(TowaryLista));
            intent.PutExtra("zlecenieID", zlecenieid);
            StartActivity(intent);
        }
    }
}
