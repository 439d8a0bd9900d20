/*
 * Builds the main screen in OnCreate. It sets up a single-day calendar with inline events, swipes
 * that move the day, and a side menu whose labels and actions sit in two parallel lists. It then
 * opens the database, starts position tracking, shows the stored jobs, and only afterwards syncs
 * and reloads. Jobs come from the local database through ladujZlecenia, each packed as ListaDzien
 * JSON into a calendar event; tapping an event decodes it and opens the job screen. OnResume
 * reloads, so changes made on other screens show on return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Com.Telerik.Widget.Calendar;
using Com.Telerik.Widget.Calendar.Events;
using FW_Android.Activities.Adapter;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using ListViewSwipeItem;
using Newtonsoft.Json;

namespace FW_Android
{
    /// <summary>
    /// The main screen: the technician's jobs of the chosen day on a calendar, and the side menu
    /// with the screens that start from here.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class Start : AppCompatActivity
    {
        RadCalendarView calendarView;
        TextView dzien;
        ListView sideMenu;
        /// <summary>
        /// This is the day the swipes step from. The selection handler keeps it equal to the
        /// calendar's selected date.
        /// </summary>
        DateTime wybranyDzien = DateTime.Today;
        ISharedPreferences prefs;
        /// <summary>
        /// menu and akcjeMenu are parallel: the row at position n runs the action at index n, so
        /// they are only filled together, through DodajDoMenu.
        /// </summary>
        readonly List<SideMenuClass> menu = new List<SideMenuClass>();
        readonly List<Action> akcjeMenu = new List<Action>();

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Start);
            // This is the same "Fieldworker" preferences file that Opcje.user reads; serwisantid
            // reads as 0 when none is stored.
            prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);

            dzien = FindViewById<TextView>(Resource.Id.dzien);
            calendarView = FindViewById<RadCalendarView>(Resource.Id.calendarView);
            calendarView.SelectionMode = CalendarSelectionMode.Single;
            calendarView.EventsDisplayMode = EventsDisplayMode.Inline;
            calendarView.EventsManager.Adapter = new MyInlineEventsAdapter(this);
            calendarView.SelectedDatesChanged += (s, e) =>
            {
                // A deselection brings no new date, so the current day is kept.
                if (e.P0.NewSelection.Count == 0) return;
                // The calendar reports dates as Unix milliseconds. Converting to local time before
                // taking .Date keeps the day the user tapped rather than the UTC day.
                wybranyDzien = DateTimeOffset.FromUnixTimeMilliseconds((long)e.P0.NewSelection[0]).ToLocalTime().Date;
                dzien.Text = wybranyDzien.ToString("D");
            };
            calendarView.InlineEventSelected += (s, e) =>
            {
                // Details holds the JSON written in ladujZlecenia; only ZlecenieId is used to open
                // the job.
                ListaDzien zlecenie = JsonConvert.DeserializeObject<ListaDzien>(e.P0.OriginalEvent().Details);
                Intent intent = new Intent(this, typeof(Activities.Zlecenie));
                intent.PutExtra("ZlecenieID", zlecenie.ZlecenieId);
                StartActivity(intent);
            };

            // A fling to the left shows the next day, to the right the day before.
            var gestureListener = new GestureListener();
            gestureListener.LeftEvent += () => PokazDzien(wybranyDzien.AddDays(1));
            gestureListener.RightEvent += () => PokazDzien(wybranyDzien.AddDays(-1));
            var gestureDetector = new GestureDetector(this, gestureListener);
            // Handled takes the detector's result, so a recognised fling is consumed and other
            // touches still reach the calendar.
            calendarView.Touch += (s, e) => e.Handled = gestureDetector.OnTouchEvent(e.Event);

            sideMenu = FindViewById<ListView>(Resource.Id.sideMenu);
            DodajDoMenu(Resource.String.menu_synchronizacja, Resource.Drawable.menu_synchro, Synchronizuj);
            DodajDoMenu(Resource.String.menu_wyloguj, Resource.Drawable.menu_wyloguj, Wyloguj);
            DodajDoMenu(Resource.String.menu_oferty, Resource.Drawable.menu_oferty, () => StartActivity(new Intent(this, typeof(Activities.AcceptJobsView))));
            DodajDoMenu(Resource.String.menu_nowe_zlecenie, Resource.Drawable.menu_nowe_zlecenie, () => StartActivity(new Intent(this, typeof(Activities.NewJob))));
            DodajDoMenu(Resource.String.menu_czas_pracy, Resource.Drawable.menu_czaspracy, () => StartActivity(new Intent(this, typeof(Activities.WorkTimeView))));
            DodajDoMenu(Resource.String.menu_podpis, Resource.Drawable.menu_podpis, () => StartActivity(new Intent(this, typeof(Podpis)).PutExtra("techSignature", true)));
            DodajDoMenu(Resource.String.menu_mapa, Resource.Drawable.menu_mapa, () => StartActivity(new Intent(this, typeof(Activities.GoogleMaps))));
            DodajDoMenu(Resource.String.menu_baza_wiedzy, Resource.Drawable.menu_baza_wiedzy, () => StartActivity(new Intent(this, typeof(Activities.KnowledgeBase))));
            sideMenu.Adapter = new SideMenuAdapter(this, menu);
            sideMenu.ItemClick += (s, e) =>
            {
                // The menu is hidden before the action runs, so the screen shows it closed when
                // the user comes back.
                sideMenu.Visibility = ViewStates.Gone;
                akcjeMenu[e.Position]();
            };
            FindViewById<ImageButton>(Resource.Id.menuButton).Click += (s, e) =>
                sideMenu.Visibility = sideMenu.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;

            // This must run before ladujZlecenia, which queries DbSynchro.db.
            DbSynchro.createDB(this);
            // The technician's position is tracked from login on, as the boot receiver does after a restart.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                StartForegroundService(new Intent(this, typeof(Activities.Services.PozycjaSerwisant)));
            else
                StartService(new Intent(this, typeof(Activities.Services.PozycjaSerwisant)));
            ladujZlecenia();
            // Today is selected so the stored jobs and the day label show before the network sync
            // finishes.
            PokazDzien(wybranyDzien);
            // After a login the phone gets all the screens read (settings, lookups, products), as the
            // side menu's sync does; offline every part keeps what is stored.
            await DbSynchro.PobierzDaneSerwisanta(this, prefs.GetInt("serwisantid", 0));
            await DbSynchro.SynchronizacjaPelna(this, false);
            // The calendar is reloaded so that jobs the sync downloaded appear.
            ladujZlecenia();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The reload happens only once the database has been opened.
            if (DbSynchro.db != null)
                ladujZlecenia();
        }

        void DodajDoMenu(int nazwa, int ikona, Action akcja)
        {
            menu.Add(new SideMenuClass { itemName = GetString(nazwa), imageResource = ikona });
            akcjeMenu.Add(akcja);
        }

        void PokazDzien(DateTime dzien)
        {
            calendarView.SelectDate(dzien);
        }

        /// <summary>
        /// Puts the technician's jobs from the local database on the calendar; each event carries
        /// its job as JSON for the row adapter.
        /// </summary>
        void ladujZlecenia()
        {
            int serwisantid = prefs.GetInt("serwisantid", 0);
            List<Zlecenia> zlecenia;
            lock (DbSynchro.SyncObject)
                zlecenia = DbSynchro.db.Table<Zlecenia>().Where(z => z.serwisantID == serwisantid).ToList();
            var wydarzenia = new List<Event>();
            foreach (var z in zlecenia)
            {
                DateTime od, doKiedy;
                // A job whose start date does not parse is left off the calendar. An unparsable
                // dataDo leaves doKiedy at DateTime.MinValue.
                if (!DateTime.TryParse(z.data, out od)) continue;
                DateTime.TryParse(z.dataDo, out doKiedy);
                // The address trim drops separators left by missing parts. For example, a null
                // street and code with city "Kraków" build ",  Kraków", which becomes "Kraków".
                var item = new ListaDzien
                {
                    ZlecenieId = z.zlecenieID,
                    numerZlecenia = z.numerZlecenia,
                    Firma = z.nazwaFirmy ?? "",
                    adres = (z.ulica + ", " + z.kod + " " + z.miasto).Trim(' ', ','),
                    osoba = z.osoba,
                    telefon = z.telefon,
                    data = od,
                    dataDo = doKiedy,
                    status = z.status,
                    additional = z.additional,
                    firmaID = z.FirmaID,
                    serwisantID = z.serwisantID,
                    lat = z.lat,
                    lng = z.lng
                };
                // A missing end (Year 1, from a failed parse) gives a two-hour event; for example,
                // a job starting at 9:00 ends at 11:00.
                var koniec = doKiedy.Year == 1 ? od.AddHours(2) : doKiedy;
                // The parsed times are taken as local when converted to Unix milliseconds,
                // matching how the selection handler converts back.
                wydarzenia.Add(new Event(item.Firma, new DateTimeOffset(od).ToUnixTimeMilliseconds(), new DateTimeOffset(koniec).ToUnixTimeMilliseconds())
                {
                    Details = JsonConvert.SerializeObject(item)
                });
            }
            // Events are sorted by start so the day's list reads in time order.
            calendarView.EventAdapter.Events = wydarzenia.OrderBy(w => w.StartDate).ToList();
        }

        async void Synchronizuj()
        {
            await DbSynchro.SynchronizacjaPelna(this, true);
            ladujZlecenia();
        }

        /// <summary>
        /// Forgets the session the way the "wyloguj" push does and goes back to the login screen.
        /// </summary>
        void Wyloguj()
        {
            // Commit writes synchronously, so the login screen started next already reads the
            // reset values; serwisantid is left as it is.
            prefs.Edit().PutString("ostatnieLogowanie", "1900-01-01 0:0:0").PutBoolean("ZapamietajMnie", false).Commit();
            StartActivity(new Intent(this, typeof(MainActivity)));
            // Finish removes the main screen so that Back from the login screen does not return to
            // it.
            Finish();
        }

        /// <summary>
        /// Side menu rows: the entry's icon and label.
        /// </summary>
        class SideMenuAdapter : BaseAdapter<SideMenuClass>
        {
            readonly Activity context;
            readonly List<SideMenuClass> items;

            public SideMenuAdapter(Activity context, List<SideMenuClass> items)
            {
                this.context = context;
                this.items = items;
            }

            public override SideMenuClass this[int position] => items[position];
            public override int Count => items.Count;
            public override long GetItemId(int position) => position;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A recycled row is refilled with the icon and label at its position; the layout
                // is inflated only for a fresh row.
                View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.side_menu_item, null);
                view.FindViewById<ImageView>(Resource.Id.sideMenuIcon).SetImageResource(items[position].imageResource);
                view.FindViewById<TextView>(Resource.Id.sideMenuText).Text = items[position].itemName;
                return view;
            }
        }
    }
}
