/*
 * Shows one service job from the local database and drives it from travel to closing. OnCreate
 * takes the job number from the intent, loads the job row into GlowneZlecenie, wires the buttons
 * and lists, and fills the header, task, device, line and status views; OnResume reloads the row
 * and the part orders. The visit buttons go through zmienStatus, which stores an event and the
 * job's status, starts or stops the GPS and working-time services, and has UstawPrzyciski redraw
 * the buttons. The finish button runs okKwota_click, which by document type shows a closing panel,
 * asks for the payment, or goes through zakonczCalkowicie and popupPobrany (collection, PZ/WZ
 * print) to ZakonczZlecenieDialog and status 98. dalejClick uploads the job's local photos, starts
 * a background sync and closes the screen. Most database calls take the lock on
 * DbSynchro.SyncObject, and several static fields hand the job, its lines, weight and image URIs
 * to the print code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Android.Telephony;
using Android.Telephony.Gsm;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using FW_Android.Activities.Adapter;
using FW_Android.Activities.Services;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using FW_Android.Klasy.ClassHelpers;
using FW_Android.Klasy.ConnTest;
using Java.Interop;
using Java.IO;
using Java.Lang;
using Java.Math;
using Java.Text;
using Java.Util;
using Java.Util.Logging;
using Newtonsoft.Json;
using Refractored.FloatingActionButton;
using static Android.App.ActionBar;

namespace FW_Android.Activities
{
    [Activity(Label = "", Icon = "@drawable/logo_small",Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation)]
    public partial class Zlecenie : AppCompatActivity
    {
        /// <summary>
        /// The activity itself, kept as the context for dialogs, toasts, resources and the content
        /// resolver used in the closing steps.
        /// </summary>
        Context kontekst;
        /// <summary>The job's number on the server (Zlecenia.zlecenieID), which its rows carry.</summary>
        int id_zlecenia;
        /// <summary>
        /// The job row read in OnCreate and again in OnResume; methods change its fields in memory
        /// and persist them only through DbSynchro.db.Update, so a change not followed by an update
        /// is replaced on the next reload.
        /// </summary>
        Zlecenia GlowneZlecenie;
        /// <summary>
        /// Company id from the "Fieldworker" preferences, 0 when never stored; it goes into the
        /// report link, photo uploads, the product query, new system names and print notifications.
        /// </summary>
        int firmaid;
        /// <summary>
        /// Copy of the job's status that the visit buttons read to pick their next step;
        /// zmienStatus sets it together with GlowneZlecenie.status, while OnResume reloads the row
        /// without touching this copy.
        /// </summary>
        int status;
        /// <summary>
        /// Created in OnCreate with the wait message, then replaced in dalejClick by the dialog
        /// ProgressDialog.Show returns.
        /// </summary>
        ProgressDialog progressDialog;
        /// <summary>
        /// Text of the progress dialog opened by dalejClick; it is empty until an upload pass sets
        /// it to "0/n", and that value stays for the next call.
        /// </summary>
        string mainSyncLabel = "";
        /// <summary>
        /// Used by zakonczCalkowicie to cancel the job's PZ (local id + 100) and WZ (local id +
        /// 200) notifications, and the anonymous one before a print notification is created.
        /// </summary>
        NotificationManager notificationManager;
        /// <summary>
        /// Holds this activity and opens the dialogs that add a line or a customer.
        /// </summary>
        Novi novi;

        /// <summary>
        /// What the PZ/WZ print of the job being closed reads (WydrukPrzyjeciaWydania).
        /// </summary>
        public static Zlecenia GlowneZlecenieLocal;
        /// <summary>
        /// Set in zakonczCalkowicie just before a PZ or WZ print, together with
        /// GlowneZlecenieLocal, the lines, the weight and the two image URIs below; being static,
        /// these values outlive the screen and are shared by every instance of it.
        /// </summary>
        public static PrzyjecieWydanieZewnetrzny PrzyjecieWydanieZewnetrzny;
        /// <summary>
        /// The job's lines; OdczytajUslugi and the print branches replace it, obliczKwote sums it,
        /// and dodajSystemNazwaFunction edits the line whose product has special_column 1.
        /// </summary>
        public static List<ZlecenieTowary> ListaPozycjiZlecenia = new List<ZlecenieTowary>();
        /// <summary>
        /// The job's weight, copied from GlowneZlecenie.waga before a print.
        /// </summary>
        public static decimal ZlecenieWagaPobrana;
        /// <summary>
        /// URI read as text from "&lt;local id&gt;_picture.png" in the app's files folder, or an
        /// empty URI when that file is missing.
        /// </summary>
        public static Android.Net.Uri WagaObrazPobrany;
        /// <summary>
        /// The same for "&lt;local id&gt;_signature.png".
        /// </summary>
        public static Android.Net.Uri SignatureWPobrany;
        /// <summary>File name prefixes of the printed PZ and WZ pages.</summary>
        string[] globalneNazwyPlikow = { "PZ_", "WZ_" };
        /// <summary>
        /// The WZ branch of zakonczCalkowicie deletes the file at its sciezka when that file
        /// exists.
        /// </summary>
        FW_Android.Klasy.Baza.Zdjecia W_zlecenieIDName = new FW_Android.Klasy.Baza.Zdjecia();

        /// <summary>The job's lines whose goods were taken.</summary>
        List<ZlecenieTowary> PobranyTowar = new List<ZlecenieTowary>();
        /// <summary>
        /// Built from the job's typDokumentu in OnCreate; its flags choose the branch okKwota_click
        /// takes, checked in a fixed order with the receipt first.
        /// </summary>
        TypDokumentu W_typDokumentu;
        /// <summary>
        /// When set and an amount is already recorded, okKwota_click closes through
        /// przekazaniezwrot instead of copying the label.
        /// </summary>
        bool NietypoweZwrotyIPrzekazania;
        /// <summary>
        /// Set after the user accepts closing with no goods taken, so the call of zakonczCalkowicie
        /// that follows skips the collection branch.
        /// </summary>
        bool brakPobraniaPotwierdzony;
        /// <summary>
        /// The three closing panels; ZmienActive keeps one of them visible at a time.
        /// </summary>
        View fragmentParagon, fragmentKwota, W_skanQrCode;

        TextView numerZlecenia, nazwaFirmy, adres, osoba, telefon, opis, alerty, pomocnicy, statusZlecenia;
        Button dojazdButton, pracaButton, powrotButton, zakonczButton, przerwijButton, wyslijButton, dalejButton;
        ListView listaZadan, listaUrzadzen, listaPol, listaPozycji, listaStatusow, listaZamowien;
        AdapterZadania adapterZadania;
        ProgressBar procesBar;
        /// <summary>
        /// Extra statuses filled by ladujStatusy; their order matches the rows of listaStatusow, so
        /// a checked row's position indexes this list.
        /// </summary>
        List<FW_Android.Klasy.API.SelectList> statuses = new List<FW_Android.Klasy.API.SelectList>();

        /// <summary>Choosing a service or product line: the headers and the products offered.</summary>
        List<string> naglowekList = new List<string> { "Parametry" };
        /// <summary>
        /// Names of dostepneTowary in the same order, so a tapped row past the headers points at
        /// the same index in both lists.
        /// </summary>
        List<string> dostepneList = new List<string>();
        /// <summary>
        /// Null means the products are not loaded; uslugaDialog loads them then, and adding a line
        /// or a system name resets it to null so the next opening reads them again.
        /// </summary>
        List<FW_Android.Klasy.Baza.Towary> dostepneTowary;
        /// <summary>
        /// Reset to false together with the chooser's lists.
        /// </summary>
        bool parametrySchowane;
        /// <summary>
        /// Set by productSelectListener; uslugaDialogFunction declares a local of the same name, so
        /// its category check does not read this field.
        /// </summary>
        bool kategoria;
        /// <summary>
        /// Reads naglowekList and dostepneList live from this activity, so after changing them
        /// NotifyDataSetChanged must run on the UI thread.
        /// </summary>
        UslugaAdapter uslugaAdapter;

        /// <summary>Who did the job: the last entry opens the list of helpers.</summary>
        string[] typPomocniczyArray = { "Podwykonawca", "Firma zewnętrzna", "Pomocnik" };

        /// <summary>
        /// Field where the system name is typed, with earlier names offered by ladujNazwy; the
        /// keyboard action and MFABsystemname both hand its text to dodajSystemNazwaFunction.
        /// </summary>
        AutoCompleteTextView NazwaWyszukiwaneju;
        /// <summary>
        /// inicjalizujNumerSeryjny is set to the same view as NazwaWyszukiwaneju; its window token
        /// is used to hide the keyboard.
        /// </summary>
        View MFABsystemname, MFABuzytkownik, inicjalizujNumerSeryjny;
        /// <summary>
        /// The name last chosen or created in dodajSystemNazwaFunction.
        /// </summary>
        NazwaWpisana WybranaNazwa;
        Button uzytkownikButton;
        /// <summary>
        /// Position last tapped in the customer list, -1 after a choice is reset; the customer pick
        /// compares it with the client's ID + 1.
        /// </summary>
        int pChecked = -1;
        /// <summary>
        /// False once a customer is set, so the pick writes its name on uzytkownikButton; true
        /// after the dialog closes to clear the data, to add a customer, or on the repeat tap, so
        /// the button keeps its text.
        /// </summary>
        bool acceptNext;
        /// <summary>User ids of the parcel lockers and personal pick-up points.</summary>
        List<int> PaczkomatyIodbioryOsobiste = new List<int>();

        /// <summary>
        /// Runs once per creation: the job id check, the job row and its document type, then the
        /// layout, the view lookups and handlers, and last the loaders, which need the views found
        /// above.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            kontekst = this;
            id_zlecenia = Intent.GetIntExtra("ZlecenieID", 0);
            // Without the "ZlecenieID" extra the id is 0 and the screen closes before any layout
            // or query.
            if (id_zlecenia == 0)
            {
                this.Finish();
                return;
            }
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            firmaid = prefs.GetInt("firmaid", 0);
            lock (DbSynchro.SyncObject)
            {
                // The first job row with this id; the lines below read its status, serwisantID and
                // typDokumentu straight away, so the row has to be in the local table.
                GlowneZlecenie = DbSynchro.db.Table<Zlecenia>().Where(z => z.zlecenieID == id_zlecenia).FirstOrDefault();
            }
            // The job is also placed in K.opcje.zlecenie; OnResume sets it again after its reload.
            K.opcje.zlecenie = GlowneZlecenie;
            status = GlowneZlecenie.status;
            W_typDokumentu = new TypDokumentu(GlowneZlecenie.typDokumentu);
            notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            novi = new Novi(this);

            SetContentView(Resource.Layout.zlecenie);
            numerZlecenia = FindViewById<TextView>(Resource.Id.numerZlecenia);
            nazwaFirmy = FindViewById<TextView>(Resource.Id.nazwaFirmy);
            adres = FindViewById<TextView>(Resource.Id.adres);
            osoba = FindViewById<TextView>(Resource.Id.osoba);
            telefon = FindViewById<TextView>(Resource.Id.telefon);
            opis = FindViewById<TextView>(Resource.Id.opis);
            alerty = FindViewById<TextView>(Resource.Id.alerty);
            pomocnicy = FindViewById<TextView>(Resource.Id.pomocnicy);
            statusZlecenia = FindViewById<TextView>(Resource.Id.statusZlecenia);
            procesBar = FindViewById<ProgressBar>(Resource.Id.procesBar);
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage(GetString(Resource.String.poczekaj));

            dojazdButton = FindViewById<Button>(Resource.Id.dojazdButton);
            // Each visit button toggles between the start and end of its stage by the current
            // status: with status 2 the travel button stores 3, otherwise 2; work goes 4 then 5,
            // return 6 then 7.
            dojazdButton.Click += (s, e) => zmienStatus(status == 2 ? 3 : 2);
            pracaButton = FindViewById<Button>(Resource.Id.pracaButton);
            pracaButton.Click += (s, e) => zmienStatus(status == 4 ? 5 : 4);
            powrotButton = FindViewById<Button>(Resource.Id.powrotButton);
            powrotButton.Click += (s, e) => zmienStatus(status == 6 ? 7 : 6);
            zakonczButton = FindViewById<Button>(Resource.Id.zakonczButton);
            // Finishing does not change the status here; okKwota_click first runs the payment or
            // document steps, and status 98 is stored only at the final confirmation.
            zakonczButton.Click += okKwota_click;
            przerwijButton = FindViewById<Button>(Resource.Id.przerwijButton);
            // Interrupting stores status 49 directly, which hides the visit buttons and shows the
            // send button.
            przerwijButton.Click += (s, e) => zmienStatus(49);
            wyslijButton = FindViewById<Button>(Resource.Id.wyslijButton);
            wyslijButton.Click += (s, e) => WyslijZmianyPrzezTask();
            dalejButton = FindViewById<Button>(Resource.Id.dalejButton);
            // dalejClick uploads the job's pending photos, starts a sync and closes the screen.
            dalejButton.Click += (s, e) => dalejClick(s);
            FindViewById<Button>(Resource.Id.zdjeciaButton).Click += (s, e) => StartActivity(new Intent(this, typeof(Zdjecia)).PutExtra("zlecenieID", id_zlecenia).PutExtra("serwisantID", GlowneZlecenie.serwisantID));
            FindViewById<Button>(Resource.Id.lokalizacjaButton).Click += (s, e) => StartActivity(new Intent(this, typeof(Lokalizacja)).PutExtra("lokalizacjaID", GlowneZlecenie.lokalizacjaID));

            listaZadan = FindViewById<ListView>(Resource.Id.listaZadan);
            // A tap on a task ticks it (or takes its photo), a long tap adds the technician's note.
            listaZadan.ItemClick += (s, e) =>
            {
                // Tapping anywhere on a task row flips its switch first, so the adapter sees the
                // new state when it handles the switch.
                Switch przelacznik = e.View.FindViewById<Switch>(Resource.Id.switchZadanie);
                przelacznik.Checked = !przelacznik.Checked;
                adapterZadania.OnClick(przelacznik);
            };
            listaZadan.ItemLongClick += (s, e) => adapterZadania.OnClick(e.View.FindViewById<TextView>(Resource.Id.txtZadanieOpis));

            listaUrzadzen = FindViewById<ListView>(Resource.Id.listaUrzadzen);
            // The row's hidden id text is the device's urzadzenieZlecenieID; int.Parse needs it to
            // be a plain number.
            listaUrzadzen.ItemClick += (s, e) => ladujPola(int.Parse(e.View.FindViewById<TextView>(Resource.Id.hiddenId).Text));
            // A long tap on a device opens its photos (the customer's device number names its container).
            listaUrzadzen.ItemLongClick += (s, e) => StartActivity(new Intent(this, typeof(UrzadzenieZdjecia)).PutExtra("zlecenieID", id_zlecenia).PutExtra("deviceID", ((AdapterUrzadzenia)listaUrzadzen.Adapter)[e.Position].urzadzeniaKlienciID.ToString()));
            listaPol = FindViewById<ListView>(Resource.Id.listaPol);
            // edytujPole reads the field's ids from the tapped row's hidden texts.
            listaPol.ItemClick += (s, e) => edytujPole(e.View);

            listaPozycji = FindViewById<ListView>(Resource.Id.listaPozycji);
            uslugaAdapter = new UslugaAdapter(this);
            FindViewById<Button>(Resource.Id.dodajUslugeButton).Click += (s, e) => uslugaDialog((View)s);
            FindViewById<Button>(Resource.Id.kosztyButton).Click += (s, e) => StartActivity(new Intent(this, typeof(CostsActivity)).PutExtra("ZlecenieID", id_zlecenia));

            listaStatusow = FindViewById<ListView>(Resource.Id.listaStatusow);
            // Single choice, so one extra status at a time is checked.
            listaStatusow.ChoiceMode = ChoiceMode.Single;
            FindViewById<Button>(Resource.Id.statusButton).Click += select_singe_choice;

            FindViewById<Button>(Resource.Id.pomocnicyButton).Click += (s, e) => ZrobMoiPomocnicy((View)s);
            FindViewById<Button>(Resource.Id.uwagiButton).Click += (s, e) => StartActivity(new Intent(this, typeof(Uwagi)).PutExtra("ZlecenieID", id_zlecenia));

            listaZamowien = FindViewById<ListView>(Resource.Id.listaZamowien);
            // The row's hidden orderPhoneId text carries the local phoneOrderID of the order to
            // open.
            listaZamowien.ItemClick += (s, e) => otworzZamowienie(int.Parse(e.View.FindViewById<TextView>(Resource.Id.orderPhoneId).Text));
            FindViewById<Button>(Resource.Id.noweZamowienieButton).Click += (s, e) => noweZamowienie();

            NazwaWyszukiwaneju = FindViewById<AutoCompleteTextView>(Resource.Id.NazwaWyszukiwaneju);
            // The key event is handed on but dodajSystemNazwaFunction does not read it; any editor
            // action adds the typed name.
            NazwaWyszukiwaneju.EditorAction += (s, e) => dodajSystemNazwaFunction(e.Event);
            MFABsystemname = FindViewById(Resource.Id.MFABsystemname);
            MFABsystemname.Click += (s, e) => dodajSystemNazwaFunction(null);
            // Only its window token is used, to hide the keyboard after a name is added.
            inicjalizujNumerSeryjny = NazwaWyszukiwaneju;

            uzytkownikButton = FindViewById<Button>(Resource.Id.uzytkownikButton);
            uzytkownikButton.Click += (s, e) => uzytkownikOnClick((View)s);
            MFABuzytkownik = FindViewById(Resource.Id.MFABuzytkownik);
            MFABuzytkownik.Click += (s, e) => uzytkownikOnClick((View)s);
            FindViewById<Button>(Resource.Id.historiaButton).Click += (s, e) => StartActivity(new Intent(this, typeof(Historia)).PutExtra("ZlecenieID", id_zlecenia));

            // The job's summary, the customer's signature and the web report.
            FindViewById<Button>(Resource.Id.podsumowanieButton).Click += (s, e) => StartActivity(new Intent(this, typeof(Podsumowanie)).PutExtra("ZlecenieID", id_zlecenia));
            FindViewById<Button>(Resource.Id.podpisButton).Click += (s, e) => StartActivity(new Intent(this, typeof(Podpis)).PutExtra("zlecenieID", id_zlecenia).PutExtra("techSignature", false));
            // The report page is opened by URL with the job and company ids in the query string,
            // for example zlecenieID=42&firmaID=3; both ids also go along as extras.
            FindViewById<Button>(Resource.Id.raportButton).Click += (s, e) => StartActivity(new Intent(this, typeof(ReportGen)).PutExtra("www", Constans.APIAddress + "api/mobileapi/reportgen?zlecenieID=" + id_zlecenia + "&firmaID=" + firmaid).PutExtra("zlecenieID", id_zlecenia).PutExtra("firmaID", firmaid));

            fragmentParagon = FindViewById(Resource.Id.fragmentParagon);
            fragmentKwota = FindViewById(Resource.Id.fragmentKwota);
            W_skanQrCode = FindViewById(Resource.Id.W_skanQrCode);

            // Header first, then the buttons for the current status and the lists; ladujStatusy is
            // async void, so the statuses appear once its awaited call completes, after OnCreate
            // has returned.
            SzczegolyZlecenia(null);
            UstawPrzyciski();
            ladujZadania();
            ladujUrzadzenia();
            OdczytajUslugi();
            ladujNazwy();
            ladujStatusy();
            DbSynchro.PobierzPomocnikow(this);
        }

        /// <summary>
        /// Shows the job: company, address, person, phone, description, the office's alerts, the
        /// helpers, the customer and the status.
        /// </summary>
        void SzczegolyZlecenia(View view)
        {
            List<jobsMobileAlerts> alerts;
            lock (DbSynchro.SyncObject)
            {
                // Alerts are matched on jobID, the job's server number.
                alerts = DbSynchro.db.Table<jobsMobileAlerts>().Where(a => a.jobID == id_zlecenia).ToList();
                // A customer known only by odbiorcaID is filled from the Klient table; this sets
                // the in-memory object and is not written back.
                if (GlowneZlecenie.odbiorcaData == null && GlowneZlecenie.odbiorcaID.HasValue)
                    GlowneZlecenie.odbiorcaData = DbSynchro.db.Table<Klient>().Where(k => k.ID == GlowneZlecenie.odbiorcaID).FirstOrDefault();
            }
            numerZlecenia.Text = GlowneZlecenie.numerZlecenia;
            nazwaFirmy.Text = GlowneZlecenie.nazwaFirmy;
            // Street, then a comma, then postcode and city separated by a space; empty parts leave
            // their separators in place.
            adres.Text = GlowneZlecenie.ulica + ", " + GlowneZlecenie.kod + " " + GlowneZlecenie.miasto;
            osoba.Text = GlowneZlecenie.osoba;
            telefon.Text = GlowneZlecenie.telefon;
            opis.Text = GlowneZlecenie.opis;
            alerty.Text = string.Join("\n", alerts.Select(a => a.message));
            // With no alerts the alerts view is removed from the layout rather than left blank.
            alerty.Visibility = alerts.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
            // Helpers are one comma-separated text; null shows as empty.
            pomocnicy.Text = GlowneZlecenie.imieNazwiskoPomocnika ?? "";
            // Without a customer object the button keeps whatever text it had.
            if (GlowneZlecenie.odbiorcaData != null)
                uzytkownikButton.Text = GlowneZlecenie.odbiorcaData.nazwa;
        }

        /// <summary>
        /// A step of the visit: the event (status, time and the visit's sumaKontrolna) and the job's
        /// status are stored; work start/end starts/stops the working-time notification, travel and
        /// return start/end the route's positions.
        /// </summary>
        void zmienStatus(int nowyStatus)
        {
            // The event keeps the time twice, as a DateTime and as "yyyy-MM-dd HH:mm:ss" text, and
            // carries the job's sumaKontrolna so it can be matched to this visit.
            zdarzenie krok = new zdarzenie
            {
                FirmaID = firmaid,
                ZlecenieID = id_zlecenia,
                serwisantID = GlowneZlecenie.serwisantID,
                status = nowyStatus,
                data = DateTime.Now,
                data2 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                sumaKontrolna = GlowneZlecenie.sumaKontrolna,
                modified = DateTime.Now
            };
            // The field and the row are set before the writes so UstawPrzyciski, run at the end,
            // sees the new status.
            status = nowyStatus;
            GlowneZlecenie.status = nowyStatus;
            // The event insert and the job update share one lock, so no other locked database call
            // runs between them.
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Insert(krok);
                DbSynchro.db.Update(GlowneZlecenie);
            }

            Intent gps = new Intent(this, typeof(PozycjaGPS2));
            Intent praca = new Intent(this, typeof(JobNotifyService));
            // Six statuses touch services: 2 and 6 start GPS tracking (Powrot 1 for the return), 3
            // and 7 stop it, 4 starts the working-time notification and 5 stops it; 49 and 98
            // start or stop nothing.
            switch (nowyStatus)
            {
                case 2:
                case 6:
                    gps.PutExtra("AktualneZlecenieID", id_zlecenia);
                    gps.PutExtra("SumaKontrolna", GlowneZlecenie.sumaKontrolna);
                    gps.PutExtra("Powrot", nowyStatus == 6 ? 1 : 0);
                    StartService(gps);
                    break;
                case 3:
                case 7:
                    // A fresh intent naming the service class is enough for StopService to stop
                    // the running instance; its extras do not matter.
                    StopService(gps);
                    break;
                case 4:
                    praca.PutExtra("id_zlecenia", id_zlecenia);
                    StartService(praca);
                    break;
                case 5:
                    StopService(praca);
                    break;
            }
            UstawPrzyciski();
        }

        /// <summary>
        /// The buttons of the next steps: travel or work from a new job (or one to continue), arrival,
        /// work end, the return, then finish or interrupt; a finished or interrupted job is sent.
        /// </summary>
        void UstawPrzyciski()
        {
            // A status below 2 or equal to 50 counts as a visit not yet started, so both travel
            // and work can begin from it.
            bool nowaWizyta = status < 2 || status == 50;
            // Examples: status 3 hides travel and shows work as its start; status 5 shows the
            // return start plus finish and interrupt; status 6 shows only the return end; status 7
            // shows finish and interrupt; 49 and 98 show only send.
            dojazdButton.Text = GetString(status == 2 ? Resource.String.status_3 : Resource.String.status_2);
            dojazdButton.Visibility = nowaWizyta || status == 2 ? ViewStates.Visible : ViewStates.Gone;
            pracaButton.Text = GetString(status == 4 ? Resource.String.status_5 : Resource.String.status_4);
            pracaButton.Visibility = nowaWizyta || status == 3 || status == 4 ? ViewStates.Visible : ViewStates.Gone;
            powrotButton.Text = GetString(status == 6 ? Resource.String.status_7 : Resource.String.status_6);
            powrotButton.Visibility = status == 5 || status == 6 ? ViewStates.Visible : ViewStates.Gone;
            zakonczButton.Visibility = przerwijButton.Visibility = status == 5 || status == 7 ? ViewStates.Visible : ViewStates.Gone;
            wyslijButton.Visibility = status == 98 || status == 49 ? ViewStates.Visible : ViewStates.Gone;
            // The status is shown as its raw number after the label.
            statusZlecenia.Text = GetString(Resource.String.status) + " " + status;
        }

        void ladujZadania()
        {
            List<CheckList> zadania;
            lock (DbSynchro.SyncObject)
            {
                zadania = DbSynchro.db.Table<CheckList>().Where(c => c.zlecenieID == id_zlecenia).ToList();
            }
            // A new adapter on each load replaces adapterZadania, so OnActivityResult reads the
            // old adapter's _file before calling this.
            adapterZadania = new AdapterZadania(this, zadania);
            listaZadan.Adapter = adapterZadania;
        }

        void ladujUrzadzenia()
        {
            List<UrzadzenieZlecenie> urzadzenia;
            lock (DbSynchro.SyncObject)
            {
                urzadzenia = DbSynchro.db.Table<UrzadzenieZlecenie>().Where(u => u.zlecenieID == id_zlecenia).ToList();
            }
            // The long tap on a device reads this adapter's items back by position.
            listaUrzadzen.Adapter = new AdapterUrzadzenia(this, urzadzenia);
        }

        /// <summary>
        /// On every return the job is read again as stored (the summary and Podpis write its row),
        /// and the part orders, as their screen sends them.
        /// </summary>
        protected override void OnResume()
        {
            // It also runs right after OnCreate, so on first show the job is read twice; any
            // in-memory change to GlowneZlecenie not yet written, such as the locker code from
            // dodajPaczkomat, is replaced by the stored row.
            base.OnResume();
            lock (DbSynchro.SyncObject)
            {
                GlowneZlecenie = DbSynchro.db.Table<Zlecenia>().Where(z => z.zlecenieID == id_zlecenia).FirstOrDefault();
            }
            K.opcje.zlecenie = GlowneZlecenie;
            ladujZamowienia();
        }

        /// <summary>The job's part orders, newest first.</summary>
        void ladujZamowienia()
        {
            List<Order> zamowienia;
            lock (DbSynchro.SyncObject)
            {
                zamowienia = DbSynchro.db.Table<Order>().Where(o => o.zlecenieID == id_zlecenia).ToList();
            }
            // Orders are sorted newest first and numbered from 1 in that order, so with three
            // orders the latest gets lp 1 and the oldest lp 3.
            listaZamowien.Adapter = new FW_Android.Activities.Adapter.adapterOrders(this, zamowienia.OrderByDescending(o => o.date).Select((o, i) => new OrderClass
            {
                lp = i + 1,
                partOrderID = o.partOrderID,
                orderDate = o.date,
                orderNo = o.orderID,
                send = o.send,
                delivery = o.delivery,
                phoneOrderID = o.phoneOrderID,
                modified = o.modified
            }).ToList());
        }

        void otworzZamowienie(int phoneOrderID)
        {
            // The order screen gets the job's id and the order's local phoneOrderID as extras.
            Intent intent = new Intent(this, typeof(JobPartOrder));
            intent.PutExtra("zlecenieID", id_zlecenia);
            intent.PutExtra("phoneOrderID", phoneOrderID);
            StartActivity(intent);
        }

        /// <summary>A new part order of the job, opened to add its parts.</summary>
        void noweZamowienie()
        {
            Order order = new Order { zlecenieID = id_zlecenia, date = DateTime.Now, modified = DateTime.Now };
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Insert(order);
            }
            // phoneOrderID is read only after the insert, so the order opened is identified by the
            // key that insert left on the object.
            otworzZamowienie(order.phoneOrderID);
        }

        /// <summary>The extra fields of a device of the job.</summary>
        void ladujPola(int urzadzenieZlecenieID)
        {
            List<urzadzeniePolaDodatkowe> pola;
            lock (DbSynchro.SyncObject)
            {
                pola = DbSynchro.db.Table<urzadzeniePolaDodatkowe>().Where(p => p.urzadzenieZlecenieID == urzadzenieZlecenieID).ToList();
            }
            // The fields list becomes visible once a device is tapped.
            listaPol.Adapter = new AdapterPolaDodatkowe(this, pola);
            listaPol.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// An editable field of a device takes a new value; the row keeps the field's ids.
        /// </summary>
        void edytujPole(View wiersz)
        {
            // The hidden editField text must read as a bool for bool.Parse; read-only fields
            // return without a dialog.
            if (!bool.Parse(wiersz.FindViewById<TextView>(Resource.Id.editField).Text))
                return;
            int urzadzenieZlecenieID = int.Parse(wiersz.FindViewById<TextView>(Resource.Id.RachunekUrzadzenieId).Text);
            int poleId = int.Parse(wiersz.FindViewById<TextView>(Resource.Id.polefieldid).Text);
            urzadzeniePolaDodatkowe pole;
            lock (DbSynchro.SyncObject)
            {
                // A field is identified by the device's urzadzenieZlecenieID and its poleId
                // together.
                pole = DbSynchro.db.Table<urzadzeniePolaDodatkowe>().Where(p => p.urzadzenieZlecenieID == urzadzenieZlecenieID && p.poleId == poleId).FirstOrDefault();
            }
            EditText wartosc = new EditText(this) { Text = pole.wartosc };
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(pole.nazwa);
            alert.SetView(wartosc);
            alert.SetPositiveButton(GetString(Resource.String.zapisz), (c, e) =>
            {
                // Cancel leaves the row unchanged; saving stamps modified and reloads the list
                // from the database so the new value shows.
                pole.wartosc = wartosc.Text;
                pole.modified = DateTime.Now;
                lock (DbSynchro.SyncObject)
                {
                    DbSynchro.db.Update(pole);
                }
                ladujPola(urzadzenieZlecenieID);
            });
            alert.SetNegativeButton(GetString(Resource.String.anuluj), (c, e) => { });
            alert.Show();
        }

        /// <summary>
        /// Reads the job's service and product lines again and shows them.
        /// </summary>
        void OdczytajUslugi()
        {
            lock (DbSynchro.SyncObject)
            {
                // The static list is replaced by a fresh query of this job's lines, matched on the
                // server number.
                ListaPozycjiZlecenia = DbSynchro.db.Table<ZlecenieTowary>().Where(t => t.ZlecenieId == id_zlecenia).ToList();
            }
            // Taken goods are the lines with Pobrano above 0: lines with 0, 2 and 0 give one taken
            // line; zakonczCalkowicie and popupPobrany choose their path on this count.
            PobranyTowar = ListaPozycjiZlecenia.Where(t => t.Pobrano > 0).ToList();
            // RunOnUiThread runs at once when already on the UI thread, as it is when
            // uslugaDialogFunction calls this inside its lock.
            RunOnUiThread(() => UstawRozmiarListySystemNazwa());
        }

        /// <summary>Shows the job's lines as they are now.</summary>
        void UstawRozmiarListySystemNazwa()
        {
            // Each row reads name, two spaces, quantity x net price = value; 2 pieces at 10.5 with
            // value 21 give "2 x 10.5 = 21" after the name, with the current culture's decimal
            // separator; the value is shown as stored, not recomputed.
            listaPozycji.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                ListaPozycjiZlecenia.Select(t => t.Nazwa + "  " + t.Ilosc + " x " + t.CenaNetto + " = " + t.Wartosc).ToList());
        }

        /// <summary>The products offered for a new line, on the level asked for.</summary>
        void pokazDostepneToatry(string poziom)
        {
            lock (DbSynchro.SyncObject)
            {
                // The product query ignores the level: every non-deleted product of the company,
                // sorted by name.
                dostepneTowary = DbSynchro.db.Table<FW_Android.Klasy.Baza.Towary>().Where(t => t.FirmaID == firmaid && !t.deleted).OrderBy(t => t.nazwa).ToList();
            }
            dostepneList.Clear();
            dostepneList.AddRange(dostepneTowary.Select(t => t.nazwa));
            // The headers are rebuilt as "Parametry" plus the level when given, so with a level
            // the first product sits at position 2 and Novi.uslugaDialog subtracts two from the
            // tapped position.
            naglowekList.Clear();
            naglowekList.Add("Parametry");
            if (poziom != null)
                naglowekList.Add(poziom);
            // The adapter reads these lists live, so the refresh follows the changes, on the UI
            // thread.
            RunOnUiThread(() => uslugaAdapter.NotifyDataSetChanged());
        }

        /// <summary>Opens the choice of a new service or product line.</summary>
        void uslugaDialog(View view)
        {
            // Products are queried only when none are held, on the first opening or after a reset.
            if (dostepneTowary == null)
                pokazDostepneToatry(null);
            novi.uslugaDialog(this);
        }

        /// <summary>Shows that something is being stored (1) or that it is done (0).</summary>
        void updateProces(int proces)
        {
            // Any value other than 1 hides the bar.
            RunOnUiThread(() => procesBar.Visibility = proces == 1 ? ViewStates.Visible : ViewStates.Gone);
        }

        /// <summary>The system names typed before, offered while typing a new one.</summary>
        void ladujNazwy()
        {
            List<string> nazwy;
            lock (DbSynchro.SyncObject)
            {
                // Every stored name is offered, whatever its firma, read whole and then projected
                // in memory.
                nazwy = DbSynchro.db.Table<NazwaWpisana>().ToList().Select(n => n.nazwa).ToList();
            }
            NazwaWyszukiwaneju.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleDropDownItem1Line, nazwy);
        }

        async void ladujStatusy()
        {
            // The await resumes on the UI thread, where the adapter is set; row order follows
            // statuses.
            statuses = await DbSynchro.PobierzExtraStatusy(this);
            listaStatusow.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItemSingleChoice, statuses.Select(s => s.Text).ToList());
        }

        /// <summary>Shows one part of the closing (the receipt or the amount) with the job's amount.</summary>
        void ChangeActiveFragment(View fragment)
        {
            // The panel's first child must be a TextView; it gets the amount label followed by
            // obliczKwote's result.
            ZmienActive(fragment);
            ((TextView)((ViewGroup)fragment).GetChildAt(0)).Text = GetString(Resource.String.wartosc) + " " + obliczKwote();
        }

        /// <summary>Shows one part of the closing (receipt, amount or the customer's QR code) alone.</summary>
        void ZmienActive(View widok)
        {
            // Only the passed view stays visible; a view not among the three hides all of them.
            foreach (View czesc in new[] { fragmentParagon, fragmentKwota, W_skanQrCode })
                czesc.Visibility = czesc == widok ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The last step of the closing: on confirmation the job is finished (status 98) and waits
        /// to be sent.
        /// </summary>
        void ZakonczZlecenieDialog()
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(GetString(Resource.String.zakonczzlecenie));
            alert.SetMessage(GetString(Resource.String.czyzakonczyc));
            // OK stores status 98 through zmienStatus, which leaves only the send button; cancel
            // leaves the job as it was.
            alert.SetPositiveButton(GetString(Resource.String.ok), (c, e) => zmienStatus(98));
            alert.SetNegativeButton(GetString(Resource.String.anuluj), (c, e) => { });
            alert.Show();
        }

        /// <summary>
        /// Unusual returns and handovers close with the job's amount taken as collected.
        /// </summary>
        void przekazaniezwrot(int tryb)
        {
            // The computed amount is stored as text with the current culture's formatting, the row
            // written, and then the usual confirmation follows.
            GlowneZlecenie.pobranaKwota = obliczKwote().ToString();
            lock (DbSynchro.SyncObject)
            {
                DbSynchro.db.Update(GlowneZlecenie);
            }
            ZakonczZlecenieDialog();
        }

        /// <summary>
        /// A parcel locker or pick-up point as the customer: its code is typed and kept as the
        /// customer's name on the job.
        /// </summary>
        void dodajPaczkomat()
        {
            EditText kod = new EditText(this);
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(GetString(Resource.String.paczkomat));
            alert.SetView(kod);
            alert.SetPositiveButton(GetString(Resource.String.ok), (c, e) =>
            {
                // The locker customer keeps the job's odbiorcaID (0 when none) with the typed code
                // as its name; it is set only in memory and not written to the database here.
                GlowneZlecenie.odbiorcaData = new Klient { ID = GlowneZlecenie.odbiorcaID ?? 0, nazwa = kod.Text };
                uzytkownikButton.Text = kod.Text;
            });
            alert.Show();
        }

        /// <summary>
        /// The lists the choice of a new line shows: the headers, then the products offered.
        /// </summary>
        class UslugaAdapter : BaseAdapter<string>
        {
            readonly Zlecenie zlecenie;

            public UslugaAdapter(Zlecenie zlecenie)
            {
                this.zlecenie = zlecenie;
            }

            /// <summary>
            /// Positions below the header count return headers, the rest product names: with
            /// headers ["Parametry"] and names [A, B], Count is 3 and position 2 gives B.
            /// </summary>
            public override string this[int position] => position < zlecenie.naglowekList.Count ? zlecenie.naglowekList[position] : zlecenie.dostepneList[position - zlecenie.naglowekList.Count];
            public override int Count => zlecenie.naglowekList.Count + zlecenie.dostepneList.Count;
            public override long GetItemId(int position) => position;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A recycled row is reused, else a simple one-line text layout is inflated.
                TextView view = (TextView)(convertView ?? zlecenie.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null));
                view.Text = this[position];
                return view;
            }
        }

        /// <summary>
        /// The job screen's dialogs that add something new: a service or product line and a customer,
        /// and the step after a customer is chosen.
        /// </summary>
        class Novi
        {
            /// <summary>
            /// The activity passed at creation; uslugaDialog and dodajKlienta take the activity as
            /// a parameter instead.
            /// </summary>
            readonly Zlecenie zlecenie;

            public Novi(Zlecenie zlecenie)
            {
                this.zlecenie = zlecenie;
            }

            /// <summary>
            /// The products offered; the one tapped becomes a line of one piece at its price.
            /// </summary>
            public void uslugaDialog(Zlecenie z)
            {
                // The layout's root must be a ListView; it shares the activity's uslugaAdapter.
                ListView lista = (ListView)z.LayoutInflater.Inflate(Resource.Layout.uslugi_dostepne, null);
                lista.Adapter = z.uslugaAdapter;
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(z);
                alert.SetTitle(z.GetString(Resource.String.dodajusluge));
                alert.SetView(lista);
                alert.SetNegativeButton(z.GetString(Resource.String.anuluj), (c, e) => { });
                // Show returns the dialog, kept so a product tap can close it.
                Android.App.AlertDialog dialog = alert.Show();
                lista.ItemClick += (s, e) =>
                {
                    // Header rows give a negative index and are ignored; with one header a tap at
                    // position 3 picks dostepneTowary[2].
                    int i = e.Position - z.naglowekList.Count;
                    if (i < 0)
                        return;
                    FW_Android.Klasy.Baza.Towary towar = z.dostepneTowary[i];
                    float netto = (float)towar.cena;
                    // Gross is net times one plus the VAT rate over 100: 100 at a rate of 23 gives
                    // 123; a rate that cannot be read counts as 0, so gross equals net.
                    float brutto = netto * (1 + stawkaVat(towar.vat) / 100);
                    Bundle argumenty = new Bundle();
                    // The towarID extra carries the product's magazynID, and magazyn carries the
                    // same number as a float.
                    argumenty.PutInt("towarID", towar.magazynID);
                    argumenty.PutString("nazwa", towar.nazwa);
                    argumenty.PutFloat("cenaNetto", netto);
                    argumenty.PutFloat("cenaBrutto", brutto);
                    // Value equals the net price because the line starts at one piece.
                    argumenty.PutFloat("wartosc", netto);
                    argumenty.PutFloat("ilosc", 1);
                    argumenty.PutFloat("magazyn", towar.magazynID);
                    dialog.Dismiss();
                    // The DialogFragment is never shown; it only carries the bundle to
                    // uslugaDialogFunction.
                    z.uslugaDialogFunction(new AndroidX.Fragment.App.DialogFragment { Arguments = argumenty });
                };
            }

            /// <summary>
            /// Everything but digits and dots is removed and the rest parsed with the invariant
            /// culture: "23%" gives 23, "8.5 %" gives 8.5, and text with no digits gives 0.
            /// </summary>
            static float stawkaVat(string vat)
            {
                float stawka;
                return float.TryParse(Regex.Replace(vat ?? "", "[^0-9.]", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out stawka) ? stawka : 0;
            }

            /// <summary>
            /// A customer the office does not know yet: its name is typed and it becomes the job's
            /// customer.
            /// </summary>
            public void dodajKlienta(Zlecenie z)
            {
                EditText nazwa = new EditText(z);
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(z);
                alert.SetTitle(z.GetString(Resource.String.DodajKlButton));
                alert.SetView(nazwa);
                alert.SetPositiveButton(z.GetString(Resource.String.ok), (c, e) =>
                {
                    // The new client gets an id from K.generateID(); the job takes firmaID -1, as
                    // in the other customer choices.
                    Klient klient = new Klient { ID = K.generateID(), nazwa = nazwa.Text };
                    z.GlowneZlecenie.firmaID = -1;
                    z.GlowneZlecenie.odbiorcaID = klient.ID;
                    z.GlowneZlecenie.odbiorcaData = klient;
                    // The client insert and the job update share one lock.
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Insert(klient);
                        DbSynchro.db.Update(z.GlowneZlecenie);
                    }
                    // acceptNext false and a header redraw show the new client's name on
                    // uzytkownikButton.
                    z.acceptNext = false;
                    z.SzczegolyZlecenia(null);
                });
                alert.SetNegativeButton(z.GetString(Resource.String.anuluj), (c, e) => { });
                alert.Show();
            }

            /// <summary>
            /// "Choose and go on": the customer chosen is kept with the job, and the customer dialog
            /// comes back with the choices the pick set on it ("Wyczyść dane", "Dodaj klienta");
            /// its positive button then only closes it.
            /// </summary>
            public void uzytkownikDialogFunction(AndroidX.AppCompat.App.AlertDialog.Builder dialog)
            {
                // The job row, changed in memory by the pick, is written first.
                lock (DbSynchro.SyncObject)
                {
                    DbSynchro.db.Update(zlecenie.GlowneZlecenie);
                }
                zlecenie.acceptNext = false;
                zlecenie.SzczegolyZlecenia(null);
                // The positive button is replaced by one that only closes, and the same builder is
                // shown again, keeping its items and any clear or add buttons the pick set on it;
                // buttons set after the first Show appear only in this second dialog.
                dialog.SetPositiveButton(zlecenie.GetString(Resource.String.ok), (c, e) => { });
                dialog.Show();
            }
        }

        async void dalejClick(object sender)
        {
            // While a sync runs nothing is uploaded; a toast says so and the screen still closes
            // at the end.
            if (!DbSynchro.idzieSynchro)
            {
                // Not cancelable, so the user waits for the uploads; its message starts as
                // mainSyncLabel.
                progressDialog = ProgressDialog.Show(kontekst, kontekst.Resources.GetString(Resource.String.poczekaj), mainSyncLabel, indeterminate: true, cancelable: false);
                if (Connectivity.IsConnected(kontekst))
                {
                    // Checklist photos whose picURL has no "http" are still local paths waiting
                    // for upload.
                    if (DbSynchro.db.Table<CheckList>().Count(c => c.zlecenieID == this.id_zlecenia && !c.picURL.Contains("http")) > 0)
                    {
                        List<CheckList> listaZdjec;
                        lock (DbSynchro.SyncObject)
                        {
                            listaZdjec = DbSynchro.db.Table<CheckList>().Where(c => c.zlecenieID == this.id_zlecenia && !c.picURL.Contains("http")).ToList();
                        }

                        if (listaZdjec.Count > 0)
                        {
                            mainSyncLabel = "Synchronizacja zdjęć zadań 0/"+listaZdjec.Count;
                            // Each photo is decoded, recompressed to JPEG at quality 50 and
                            // uploaded; the second of three shows "2/3".
                            for (int i = 0; i < listaZdjec.Count; i++)
                            {
                                progressDialog.SetMessage("Synchronizacja zdjęć zadań "+ (i+1) + "/" + listaZdjec.Count);

                                Java.IO.File plik = new Java.IO.File(listaZdjec[i].picURL);

                                // A missing file is skipped and its row keeps the local path, so
                                // it is picked again next time.
                                if (plik.Exists())
                                {
                                    Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(plik.Path);


                                    MemoryStream memoryStream = new MemoryStream();
                                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, memoryStream);
                                    bitmap.Dispose();
                                    memoryStream.Position = 0;

                                    // Position and Seek both rewind the stream; ToArray copies the
                                    // whole buffer either way.
                                    memoryStream.Seek(0, SeekOrigin.Begin);
                                    listaZdjec[i].picStream = memoryStream.ToArray();

                                    // The upload's answer replaces picURL in memory; only an
                                    // answer containing "http" clears the bytes and writes the
                                    // row, so a failed upload leaves the stored local path for the
                                    // next attempt.
                                    listaZdjec[i].picURL = await BlobStorage.pictureUpload(kontekst, firmaid, this.GlowneZlecenie.zlecenieID, listaZdjec[i].picStream, listaZdjec[i].picURL);

                                    if (listaZdjec[i].picURL.Contains("http")) // Upload się udał
                                    {
                                        listaZdjec[i].picStream = null;
                                        lock (DbSynchro.SyncObject)
                                        {
                                            DbSynchro.db.Update(listaZdjec[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The second pass covers the job's photo rows not yet synchronized; the list
                    // adds the condition that a path is set, so the count may be above zero while
                    // the list is empty.
                    if (DbSynchro.db.Table<FW_Android.Klasy.Baza.Zdjecia>().Count(c => c.zlecenieID == this.id_zlecenia && !c.synchronized) > 0)
                    {
                        List<FW_Android.Klasy.Baza.Zdjecia> listaZdjec;
                        lock (DbSynchro.SyncObject)
                        {
                            listaZdjec = DbSynchro.db.Table<FW_Android.Klasy.Baza.Zdjecia>().Where(c => c.zlecenieID == this.id_zlecenia && !c.synchronized && c.sciezka !=null).ToList();
                        }
                        if (listaZdjec.Count > 0)
                        {
                            mainSyncLabel = "Synchronizacja zdjęć 0/" + listaZdjec.Count;

                            for (int i = 0; i < listaZdjec.Count; i++)
                            {
                                progressDialog.SetMessage("Synchronizacja zdjęć "+ (i+1) + "/" + listaZdjec.Count);
                                Java.IO.File plik = new Java.IO.File(listaZdjec[i].sciezka);

                                if (plik.Exists())
                                {
                                    Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(plik.Path);

                                    MemoryStream memoryStream = new MemoryStream();
                                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, memoryStream);
                                    bitmap.Dispose();
                                    memoryStream.Position = 0;

                                    memoryStream.Seek(0, SeekOrigin.Begin);
                                    byte[] picStream = memoryStream.ToArray();

                                    // The file's absolute path goes along with the bytes; only a
                                    // returned URL with "http" marks the row synchronized, so
                                    // failures stay pending.
                                    string url = await BlobStorage.pictureUpload(kontekst, firmaid, this.GlowneZlecenie.zlecenieID, picStream, plik.AbsolutePath);

                                    if (url.Contains("http")) // Upload się udał
                                    {
                                        lock (DbSynchro.SyncObject)
                                        {
                                            listaZdjec[i].synchronized = true;
                                            DbSynchro.db.Update(listaZdjec[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The dialog closes before the sync starts.
                    if (progressDialog.IsShowing) progressDialog.Dismiss();


                    // The sync starts on a new thread; the async lambda returns at its first
                    // await, so the thread ends early and the sync goes on in its continuations.
                    new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                    {
                        await DbSynchro.SynchroTryb(this);
                    })).Start();
                }
                else
                {
                    // Offline: a toast, the dialog closes and nothing is uploaded.
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.brakpolaczenia), ToastLength.Long).Show();
                    });
                    progressDialog.Dismiss();
                }
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.synchroniczacjajuztrwa), ToastLength.Long).Show();
                });
            }
            // Finish runs after the awaited uploads in every branch, so the screen closes whether
            // the uploads ran, were refused during a sync, or were skipped offline; the sync
            // itself may still be running.
            this.Finish();
        }


        /// <summary>
        /// The amount of the job's lines after discount and, in gross mode, VAT; it is read by the
        /// closing panels, the payment dialogs and popupPobrany.
        /// </summary>
        decimal obliczKwote()
        {
            decimal kwota = 0, rabat = 0;
            try
            {
                // A negative rabat is used as a fraction as it is, a positive one as a percent: 10
                // becomes 0.10 and the factor 0.9, while -0.05 stays and the factor becomes 1.05;
                // a failed conversion leaves 0, so no discount.
                if (GlowneZlecenie.rabat < 0)
                {
                    rabat = System.Math.Round((decimal)GlowneZlecenie.rabat, 2);
                }
                else if (GlowneZlecenie.rabat > 0)
                {
                    rabat = System.Math.Round(((decimal)GlowneZlecenie.rabat / 100), 2);
                }
            }
            catch (System.Exception e)
            {

            }

            foreach (var item in ListaPozycjiZlecenia)
            {
                // Lines whose product has no VAT text add nothing, in either mode.
                if (item.towarData.vat != null)
                {
                    decimal roznicaRabatu = 1 - rabat;
                    // Net mode adds each line's value times (1 - rabat), except RW documents,
                    // which add it undiscounted; a mode that is neither net nor gross adds
                    // nothing, so the amount stays 0.
                    if ((GlowneZlecenie.sposobnaliczaniaWartosci == (int)EdycjaPrzyjecieWZ_sposobNaliczaniaWartosci.CenaNetto))
                    {
                        if (GlowneZlecenie.typDokumentu == (int)EdycjaPrzyjecieWZ_typDokumentu.RW)
                        {
                            kwota += (item.Wartosc);
                        }
                        else
                            kwota += (item.Wartosc * roznicaRabatu);
                    }
                    else if ((GlowneZlecenie.sposobnaliczaniaWartosci == (int)EdycjaPrzyjecieWZ_sposobNaliczaniaWartosci.CenaBrutto))
                    {
                        // If the lookup or the parse fails, vat stays 1 and the gross branch adds
                        // the net value for this line, as it does for a 0% line.
                        decimal vat = 1;
                        try
                        {
                            // The VAT is read again from the Towary row with the line's id_towary;
                            // First throws when no row matches, which the catch absorbs.
                            List<FW_Android.Klasy.Baza.Towary> znalezione = DbSynchro.db.Query<FW_Android.Klasy.Baza.Towary>("select * from Towary where id_towary=?", item.towarData.id_towary);
                            vat = Convert.ToDecimal(Regex.Replace(znalezione.First().vat, "[^0-9.]", ""));
                            // A rate of 23 becomes the factor 1.23; a line worth 100 with discount
                            // 10 then adds 100 × 1.23 × 0.9 = 110.7, or 123 on an RW document.
                            vat = vat / 100 + 1;
                        }
                        catch (System.Exception ex)
                        {

                        }

                        if (GlowneZlecenie.typDokumentu == (int)EdycjaPrzyjecieWZ_typDokumentu.RW)
                        {
                            kwota += (item.Wartosc * vat);
                        }
                        else
                            kwota += (item.Wartosc * vat) * roznicaRabatu;
                    }


                }
            }
            return kwota;
        }

        void okKwota_click(object sender, EventArgs e)
        {
            // Posted with RunOnUiThread from the click, which runs it at once on the UI thread;
            // flags are checked in order, so a type with the receipt flag shows the receipt panel
            // even if other flags are set.
            this.RunOnUiThread(async () =>
            {
                if (W_typDokumentu.paragon)
                {
                    ChangeActiveFragment(fragmentParagon);
                }
                else if (W_typDokumentu.dokKsiegowy)
                {
                    // Accounting documents, advice notes and warranty cards all show the amount
                    // panel.
                    ChangeActiveFragment(fragmentKwota);
                }
                else if (W_typDokumentu.awizo || W_typDokumentu.listGwarancyjny)
                {
                    ChangeActiveFragment(fragmentKwota);
                }
                else if (W_typDokumentu.umowaServisowa)
                {
                    this.ZakonczZlecenieDialog();
                }
                else if (W_typDokumentu.przekazanieNieruchomosci)
                {
                    // The property handover writes the job row before asking for confirmation; a
                    // service contract and warehouse documents ask directly.
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Update(GlowneZlecenie);
                    }

                    this.ZakonczZlecenieDialog();
                }
                else if (W_typDokumentu.magazyn)
                {
                    this.ZakonczZlecenieDialog();
                }
                else
                {
                    if (true)
                    {
                        decimal Kwota = obliczKwote();
                        // Settings rows; the first row's receipt flag is read in the cash dialog
                        // below.
                        List<ustawienia> ustawieniaLista = DbSynchro.db.Query<ustawienia>("select * from ustawienia");

                        decimal _pobranaKwota;
                        try
                        {
                            // An amount that is null, empty or not an invariant number counts as
                            // -1, and so does a stored "-1"; in all these cases the payment method
                            // is asked for.
                            _pobranaKwota = Decimal.Parse(GlowneZlecenie.pobranaKwota, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch (System.Exception ex)
                        {
                            _pobranaKwota = -1;
                        }

                        if (_pobranaKwota == -1)
                        {
                            //jest UI  od wyboru formy platnosci
                            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this.kontekst);
                            alert.SetTitle(Resources.GetString(Resource.String.platnosc));

                            LinearLayout layout = new LinearLayout(this.kontekst);
                            layout.Orientation = Orientation.Vertical;

                            TextView spinnerLabel = new TextView(this.kontekst);
                            spinnerLabel.Text = Resources.GetString(Resource.String.metodaplatnosci);
                            spinnerLabel.TextSize = 15;

                            layout.AddView(spinnerLabel);

                            Spinner spinner = new Spinner(this.kontekst);

                            List<PaymentMethods> paymentMethods = DbSynchro.db.Query<PaymentMethods>("select * from PaymentMethods");
                            ArrayAdapter<PaymentMethods> paymentMethodsAdapter = new ArrayAdapter<PaymentMethods>(Application.Context, Resource.Layout.SupportSimpleSpinnerDropDownItem,paymentMethods);
                            spinner.Adapter = paymentMethodsAdapter;
                            // The last payment method is preselected.
                            spinner.SetSelection(spinner.Adapter.Count-1);
                 
                            layout.AddView(spinner);

                            alert.SetView(layout);

                            alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.wybierz), (c, de) =>
                            {
                                // Any method not marked cash counts as a transfer; the chosen
                                // method is written and committed before the next dialog.
                                this.GlowneZlecenie.przelew = !paymentMethods[spinner.SelectedItemPosition].cash;
                                this.GlowneZlecenie.paymentMethodID = paymentMethods[spinner.SelectedItemPosition].paymentMethodID;
                                DbSynchro.db.Update(this.GlowneZlecenie);
                                DbSynchro.db.Commit();
                                // Transfer: the amount is shown and OK goes on to
                                // zakonczCalkowicie, while cancel leaves the method stored; cash:
                                // the amount to collect is asked for.
                                if (this.GlowneZlecenie.przelew)
                                {
                                    //Przelew
                                    Android.App.AlertDialog.Builder alert2 = new Android.App.AlertDialog.Builder(this.kontekst);
                                    alert2.SetTitle(Resources.GetString(Resource.String.przelew));
                                    alert2.SetMessage(Resources.GetString(Resource.String.wartosc) + Kwota.ToString());
                                    alert2.SetPositiveButton(kontekst.Resources.GetString(Resource.String.ok), async (ccc, dedc) =>
                                    {
                                        this.zakonczCalkowicie();
                                    });
                                    alert2.SetNegativeButton(kontekst.Resources.GetString(Resource.String.anuluj), (ccv, defc) => { });
                                    alert2.Show();
                                }
                                else
                                {
                                    //pobranie
                                    Android.App.AlertDialog.Builder alert3 = new Android.App.AlertDialog.Builder(this.kontekst);
                                    alert3.SetTitle(kontekst.Resources.GetString(Resource.String.pobranie));
                                    alert3.SetMessage(kontekst.Resources.GetString(Resource.String.wpiszwartoscpobrania));
                                    EditText kwotaPobrania = new EditText(this.kontekst);
                                    // The computed amount is prefilled with a dot as separator, so
                                    // 110,70 becomes "110.70" and the later invariant parse reads
                                    // it.
                                    kwotaPobrania.Text = Kwota.ToString().Replace(',', '.');
                                    kwotaPobrania.InputType = Android.Text.InputTypes.NumberFlagDecimal;
                                    // Digits and a decimal point only, no sign.
                                    kwotaPobrania.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(false, true);

                                    LinearLayout linear = new LinearLayout(this.kontekst);
                                    linear.Orientation = Orientation.Vertical;
                                    linear.AddView(kwotaPobrania);

                                    CheckBox checkReceipt = new CheckBox(this.kontekst);
                                    EditText email = new EditText(this.kontekst);

                                    // The receipt checkbox and e-mail field are shown only when
                                    // the first settings row enables receipts; otherwise the job
                                    // gets an unchecked receipt and empty e-mail.
                                    if (ustawieniaLista.FirstOrDefault().receipt)
                                    {
                                        checkReceipt.Text = "Paragon";
                                        email.Hint = "E-mail";
                                        linear.AddView(checkReceipt);
                                        linear.AddView(email);
                                    }

                                    alert3.SetView(linear);

                                    alert3.SetPositiveButton(kontekst.Resources.GetString(Resource.String.ok), (cc, dedc) =>
                                    {
                                        // The typed amount is stored as text exactly as entered,
                                        // and zakonczCalkowicie reads it.
                                        this.GlowneZlecenie.pobranaKwota = kwotaPobrania.Text;
                                        this.GlowneZlecenie.receipt = checkReceipt.Checked;
                                        this.GlowneZlecenie.mail = email.Text;
                                        lock (DbSynchro.SyncObject)
                                        {
                                            DbSynchro.db.Update(this.GlowneZlecenie);
                                        }
                                        this.zakonczCalkowicie();
                                    });
                                    alert3.SetNegativeButton(kontekst.Resources.GetString(Resource.String.anuluj), (ca, deca) => { });
                                    alert3.Show();
                                }
                            });
                            alert.SetNegativeButton(kontekst.Resources.GetString(Resource.String.anuluj), (c, de) => { });
                            alert.Show();
                        }
                        else
                        {
                            // An amount is already recorded: unusual returns and handovers go
                            // through przekazaniezwrot; any other job copies its shipping label
                            // and asks to finish.
                            if (NietypoweZwrotyIPrzekazania)
                            {
                                this.przekazaniezwrot(2);
                            }
                            else
                            {
                                // Label file name: the job's server number followed by its local
                                // id, so 15 and 7 give "157.png".
                                string idName = this.GlowneZlecenie.zlecenieID.ToString() + this.GlowneZlecenie.id + ".png";
                                try
                                {
                                    // The label's stored address is parsed as a URI and its path
                                    // used as a local file; any failure here falls to the empty
                                    // catch and the finish dialog still follows.
                                    Android.Net.Uri uri = Android.Net.Uri.Parse(this.GlowneZlecenie.adresEtykiety);
                                    Java.IO.File file = new Java.IO.File(uri.Path);

                                    // Mkdirs makes the labels' folder before the Exists check.
                                    // The copy below is attempted only when the label exists.
                                    new Java.IO.File(K.sciezkaDokumnetyAdresEtykiety).Mkdirs();

                                    if (file.Exists())
                                    {
                                        try
                                        {
                                            Android.Net.Uri uriSource = Android.Net.Uri.FromFile(file);
                                            ContentResolver cr = kontekst.ContentResolver;
                                            System.IO.Stream Input = cr.OpenInputStream(uriSource);

                                            Android.Net.Uri uriDestination = Android.Net.Uri.FromFile(new Java.IO.File(K.sciezkaDokumnetyAdresEtykiety + '/' + idName));
                                            cr = kontekst.ContentResolver;
                                            System.IO.Stream Output = cr.OpenOutputStream(uriDestination);

                                            // Copied in 10000-byte blocks until Read returns 0; a
                                            // failure during the copy shows a toast about the
                                            // label.
                                            byte[] buffer = new byte[10000];
                                            int przeczytano;
                                            while ((przeczytano = Input.Read(buffer, 0, buffer.Length)) > 0)
                                                Output.Write(buffer, 0, przeczytano);
                                            Input.Close();
                                            Output.Close();
                                        }
                                        catch (System.Exception ex)
                                        {
                                            RunOnUiThread(() =>
                                            {
                                                Toast.MakeText(kontekst, Resources.GetString(Resource.String.bladzapisuetykietymagazyn), ToastLength.Long).Show();
                                            });
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {

                                }
                                // The finish dialog comes whether or not the label was copied.
                                this.ZakonczZlecenieDialog();
                            }
                        }
                    }
                }
            });
        }

        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The checklist's camera answers with the task's mobileCheckListID; its photo is the file
            // the adapter gave the camera.
            CheckList zadanie;
            lock (DbSynchro.SyncObject)
            {
                zadanie = DbSynchro.db.Table<CheckList>().Where(c => c.mobileCheckListID == requestCode && c.zlecenieID == id_zlecenia).FirstOrDefault();
            }
            // Request codes that match none of this job's tasks are ignored.
            if (zadanie == null)
                return;
            // Only a successful capture with an existing file marks the task done with that path;
            // otherwise the list is just reloaded.
            if (resultCode == Result.Ok && adapterZadania._file != null && adapterZadania._file.Exists())
            {
                zadanie.picURL = adapterZadania._file.AbsolutePath;
                zadanie.wykonane = true;
                zadanie.modified = DateTime.Now;
                lock (DbSynchro.SyncObject)
                {
                    DbSynchro.db.Update(zadanie);
                }
            }
            // The reload also rebuilds adapterZadania, which is why _file was read above first.
            ladujZadania();
        }

        async void uslugaDialogFunction(AndroidX.Fragment.App.DialogFragment myFragment)
        {
            bool kategoria = false, poziom1 = false, poziom2 = false;

            // Lines are not added during a sync; a toast says so.
            if (!DbSynchro.idzieSynchro)
            {
                // A bundle with "idDodanejUslugi" replaces this screen's job id with that value
                // and adds no line.
                if (myFragment.Arguments.ContainsKey("idDodanejUslugi"))
                {
                    this.id_zlecenia = myFragment.Arguments.GetInt("idDodanejUslugi");
                }
                else
                {
                    try
                    {

                        ZlecenieTowary pozycja = new ZlecenieTowary();
                        // The new line takes the job's typStanowiskaUzytkownika.
                        pozycja.typStanowiskaUzytkownika = this.GlowneZlecenie.typStanowiskaUzytkownika;


                        pozycja.TowarID = myFragment.Arguments.GetInt("towarID");
                        // For a category product only the quantity 1 is set and nothing is
                        // inserted; instead the job takes the bundle's magazyn as its magazynID.
                        if (pozycja.towarData.kategoria)
                        {
                            pozycja.Ilosc = 1;
                            kategoria = true;
                        }
                        else
                        {
                            pozycja.Nazwa = myFragment.Arguments.GetString("nazwa");
                            pozycja.CenaNetto = myFragment.Arguments.GetFloat("cenaNetto");
                            pozycja.CenaBrutto = myFragment.Arguments.GetFloat("cenaBrutto");
                            pozycja.Wartosc = (decimal)myFragment.Arguments.GetFloat("wartosc");
                            pozycja.Ilosc = myFragment.Arguments.GetFloat("ilosc");
                            // from1 keeps poziom1 and from2 poziom2; from3 keeps poziom3 but
                            // raises the poziom2 flag, so the chooser reopens at the poziom2
                            // level.
                            if (myFragment.Arguments.GetBoolean("from1"))
                            {
                                pozycja.poziom1 = myFragment.Arguments.GetString("poziom1");
                                poziom1 = true;
                            }
                            if (myFragment.Arguments.GetBoolean("from2"))
                            {
                                pozycja.poziom2 = myFragment.Arguments.GetString("poziom2");
                                poziom2 = true;
                            }
                            if (myFragment.Arguments.GetBoolean("from3"))
                            {
                                pozycja.poziom3 = myFragment.Arguments.GetString("poziom3");
                                poziom2 = true;
                            }
                            pozycja.Pobrano = 0;
                            pozycja.ZamowionoWMagazynie = 0;
                            // Line id: the value from K.generateID() plus the product's id.
                            pozycja.pozycjaZleceniaID = K.generateID()+pozycja.TowarID;
                            // The line points at the job's server number, the same id the lines
                            // are read back by.
                            pozycja.ZlecenieId = this.GlowneZlecenie.zlecenieID;
                        }

                        updateProces(1);

                        if (kategoria)
                        {
                            this.GlowneZlecenie.magazynID = (int)myFragment.Arguments.GetFloat("magazyn");
                            // The warehouse id is also put on the job's magazynData object before
                            // the row is written.
                            this.GlowneZlecenie.magazynData.magazynID = this.GlowneZlecenie.magazynID;
                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Update(GlowneZlecenie);
                            }
                        }
                        else
                        {
                            lock (DbSynchro.SyncObject)
                            {
                                // The insert and the re-read of the lines run under one lock; C#
                                // locks are re-entrant, so OdczytajUslugi's own lock on the same
                                // object does not block.
                                DbSynchro.db.Insert(pozycja);
                                OdczytajUslugi();
                            }
                        }
                        updateProces(0);
                    }
                    catch (System.Exception e)
                    {
                        // A failure hides the progress bar and is otherwise dropped; the level
                        // flags keep whatever was set before it.
                        var cos = e.ToString();
                        updateProces(0);
                    }
                }
                // After a plain line: a level flag reopens the chooser with that level header;
                // with none, the chooser's state is cleared so the next opening reloads the
                // products.
                if (!kategoria)
                {
                    if (poziom1)
                    {
                        pokazDostepneToatry("poziom1");
                        novi.uslugaDialog(this);
                    }
                    else if (poziom2)
                    {
                        pokazDostepneToatry("poziom2");
                        novi.uslugaDialog(this);
                    }
                    else
                    {

                        dostepneTowary = null;
                        naglowekList.Clear();
                        naglowekList.Add("Parametry");
                        parametrySchowane = false;
                        dostepneList.Clear();

                        this.RunOnUiThread(() =>
                        {
                            uslugaAdapter.NotifyDataSetChanged();
                        });
                        updateProces(0);
                    }
                }
            }
            else
            {
                this.RunOnUiThread(new System.Action(() =>
                {
                    Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.synchroniczacjajuztrwa), ToastLength.Long).Show();
                }));
            }
        }


        private async Task zakonczCalkowicie()
        {
            if (!DbSynchro.idzieSynchro)
            {
                // The collection and reservation flow runs only if collection is supported, the
                // order has a mechanic, an amount other than empty or "-1" is recorded, and the
                // document is not a warehouse one. Every other order, and one whose missing goods
                // the user confirmed, is closed straight away below.
                if (!brakPobraniaPotwierdzony && K.opcje.czyObslugujePobranie && GlowneZlecenie.mechanikID.HasValue && this.GlowneZlecenie.pobranaKwota != null && this.GlowneZlecenie.pobranaKwota != "" && this.GlowneZlecenie.pobranaKwota != "-1" && this.GlowneZlecenie.typDokumentu != (int)EdycjaPrzyjecieWZ_typDokumentu.magazyn)
                {
                    // With nothing collected, the user must confirm. On OK the method calls itself
                    // again after saving and closes the order. Since PobranyTowar is empty here, the
                    // reset loop does nothing.
                    if (this.PobranyTowar.Count == 0)
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this.kontekst);
                        alert.SetTitle(kontekst.Resources.GetString(Resource.String.brakpobranegotowaru));
                        alert.SetMessage(kontekst.Resources.GetString(Resource.String.czykontynuowac));
                        alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.ok), async (c, de) =>
                      {
                            for (int i = 0; i < PobranyTowar.Count; i++)
                            {
                                PobranyTowar[i].Pobrano = 0;
                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Update(PobranyTowar[i]);
                                }
                            }

                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Update(GlowneZlecenie);
                            }

                            brakPobraniaPotwierdzony = true;
                            // With the flag set, this second call takes the branch that closes the
                            // job.
                            await this.zakonczCalkowicie();

                        });

                        alert.SetNeutralButton(kontekst.Resources.GetString(Resource.String.anuluj), (cs, esc) => { });
                        alert.Show();
                    }
                    else
                    {
                        // With goods taken the row is written and popupPobrany asks how to finish.
                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(GlowneZlecenie);
                        }
                        popupPobrany();
                    }
                }
                else
                {

                    // Warehouse documents keep their end date; every other job gets the current
                    // time written.
                    if (GlowneZlecenie.typDokumentu != (int)EdycjaPrzyjecieWZ_typDokumentu.magazyn)
                    {
                        GlowneZlecenie.dataZakonczenia = DateTime.Now;
                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(GlowneZlecenie);
                        }

                    }
                    // Only PZ and WZ documents print; other types go straight to the finish
                    // dialog.
                    switch (GlowneZlecenie.typDokumentu)
                    {
                        case (int)FW_Android.Klasy.ClassHelpers.EdycjaPrzyjecieWZ_typDokumentu.PZ:
                            {
                                // PZ notifications use the job's local id plus 100.
                                notificationManager.Cancel(GlowneZlecenie.id + 100);
                                // The print runs only when fileExist finds no "pzOut" entry for
                                // this company and job.
                                if (!fileExist(kontekst, firmaid, GlowneZlecenie.id, "pzOut"))
                                {
                                    WydrukPrzyjeciaWydania print = new WydrukPrzyjeciaWydania();
                                    GlowneZlecenieLocal = GlowneZlecenie;

                                    // The PZ record is the first with the job's pzwzPZ that is
                                    // synchronized, or with the job's pzwzID.
                                    PrzyjecieWydanieZewnetrzny = DbSynchro.db.Table<PrzyjecieWydanieZewnetrzny>().Where(i => (i.pzID == GlowneZlecenie.pzwzPZ && i.synchronized) || i.ID == GlowneZlecenie.pzwzID).FirstOrDefault();

                                    //pobranie towarów na potrzeby wydruku
                                    ListaPozycjiZlecenia = DbSynchro.db.Table<ZlecenieTowary>().Where(i => i.ZlecenieId == id_zlecenia).ToList();
                                    ZlecenieWagaPobrana = GlowneZlecenie.waga;

                                    // These files are in the app's files folder. Each holds a URI
                                    // as text. When it is missing, an empty URI is used.
                                    if (System.IO.File.Exists(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_picture.png"))
                                        WagaObrazPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_picture.png"));
                                    else
                                    {
                                        WagaObrazPobrany = Android.Net.Uri.Parse("");
                                    }
                                    if (System.IO.File.Exists(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_signature.png"))
                                        SignatureWPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_signature.png"));
                                    else
                                    {
                                        SignatureWPobrany = Android.Net.Uri.Parse("");
                                    }

                                    try
                                    {
                                        // Job id 42 gives "PZ_42.png".
                                        string nazwaPlik = globalneNazwyPlikow[0] + GlowneZlecenie.id + ".png";
                                        var printJob = print.DrukujPZzewn(kontekst, nazwaPlik, GlowneZlecenie.id.ToString(), firmaid);

                                        // A non-null print job replaces the anonymous notification
                                        // with a PZ one; an exception shows a short no-printer
                                        // toast and the closing goes on.
                                        if (printJob != null)
                                        {
                                            notificationManager.Cancel(FormWorkTabletApp.NotificationCentre.NotificationManagerWidok.idPowiadomieniaAnnonymous);
                                            FormWorkTabletApp.NotificationCentre.NotificationManagerWidok.CreatePZ(nazwaPlik, kontekst, Resource.Mipmap.icon_pz, firmaid);
                                        }

                                    }
                                    catch (System.Exception e)
                                    {
                                        RunOnUiThread(() => { Toast.MakeText(kontekst, "Brak drukarki", ToastLength.Short).Show(); });
                                    }

                                }

                                break;
                            }
                        case (int)FW_Android.Klasy.ClassHelpers.EdycjaPrzyjecieWZ_typDokumentu.WZ:
                            {
                                // WZ notifications use the local id plus 200, and the check looks
                                // for "wzOut".
                                notificationManager.Cancel(GlowneZlecenie.id + 200);
                                if (!fileExist(kontekst, firmaid, GlowneZlecenie.id, "wzOut"))
                                {
                                    WydrukPrzyjeciaWydania print = new WydrukPrzyjeciaWydania();
                                    GlowneZlecenieLocal = GlowneZlecenie;

                                    // The WZ record matches pzwzWZ on wzID instead.
                                    PrzyjecieWydanieZewnetrzny = DbSynchro.db.Table<PrzyjecieWydanieZewnetrzny>().Where(i => (i.wzID == GlowneZlecenie.pzwzWZ && i.synchronized) || i.ID == GlowneZlecenie.pzwzID).FirstOrDefault();

                                    //pobranie towarów na potrzeby wydruku
                                    ListaPozycjiZlecenia = DbSynchro.db.Table<ZlecenieTowary>().Where(i => i.ZlecenieId == id_zlecenia).ToList();

                                    ZlecenieWagaPobrana = GlowneZlecenie.waga;

                                    if (System.IO.File.Exists(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_picture.png"))
                                        WagaObrazPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_picture.png"));
                                    else
                                    {
                                        WagaObrazPobrany = Android.Net.Uri.Parse("");
                                    }
                                    if (System.IO.File.Exists(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_signature.png"))
                                        SignatureWPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(kontekst.FilesDir.AbsolutePath + "/" + GlowneZlecenieLocal.id + "_signature.png"));
                                    else
                                    {
                                        SignatureWPobrany = Android.Net.Uri.Parse("");
                                    }

                                    //Pliki zapisywane w bazie w celach wydruku są kasowane z opuszczeniem zadania

                                    if (System.IO.File.Exists(this.W_zlecenieIDName.sciezka))
                                        System.IO.File.Delete(this.W_zlecenieIDName.sciezka);

                                    try
                                    {
                                        // Job id 42 gives "WZ_42.png".
                                        string nazwaPlik = globalneNazwyPlikow[1] + GlowneZlecenie.id + ".png";
                                        var printJob = print.DrukujWZzewn(kontekst, nazwaPlik, GlowneZlecenie.id.ToString(), firmaid);

                                        if (printJob != null)
                                        {
                                            notificationManager.Cancel(FormWorkTabletApp.NotificationCentre.NotificationManagerWidok.idPowiadomieniaAnnonymous);
                                            FormWorkTabletApp.NotificationCentre.NotificationManagerWidok.CreateWZ(nazwaPlik, kontekst, Resource.Mipmap.icon_wz, firmaid);
                                        }

                                    }
                                    catch (System.Exception e)
                                    {
                                        RunOnUiThread(() => { Toast.MakeText(kontekst, "Brak drukarki", ToastLength.Short).Show(); });
                                    }
                                }
                                break;
                            }
                    }
                    // Printed documents and all other types end at the finish dialog.
                    this.ZakonczZlecenieDialog();
                }
            }
            else
            {
                this.RunOnUiThread(new System.Action(() =>
                {
                    Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.synchroniczacjajuztrwa), ToastLength.Long).Show();
                }));
            }
        }

        bool fileExist(Context context, int firma, int id, string suf)
        {
            // Three nested lookups under the external storage root: the app folder, "WL_" plus the
            // company id, then "ZAD_" plus the job id, "_" and the suffix; company 3, job 42 and
            // "pzOut" give "WL_3" and "ZAD_42_pzOut", and each level goes on with the first entry
            // found.
            const string appFolderName = "FormWork";
            string firmaStr = "WL_" + firma;
            string zlecenieStr = "ZAD_" + id + "_" + suf;

            // Get external storage
            Java.IO.File docsFolder = Android.OS.Environment.ExternalStorageDirectory;

            // Get app folder
            var result = docsFolder.EnumerateFiles(appFolderName);

            // The result is true only when all three lookups return something; a missing level
            // gives false.
            if (result.Any())
            {
                Java.IO.File formWorkFolder = result.First();

                var result2 = formWorkFolder.EnumerateFiles(firmaStr);
                if (result2.Any())
                {
                    Java.IO.File firmaStrFolder = result2.First();

                    var result3 = firmaStrFolder.EnumerateFiles(zlecenieStr);
                    if (result3.Any())
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }


        async void popupPobrany()
        {
            Android.App.AlertDialog.Builder pobraniePopup = new Android.App.AlertDialog.Builder(this.kontekst);
            pobraniePopup.SetTitle("");
            // The end date is set in memory here; it is written only by a button that updates the
            // row.
            GlowneZlecenie.dataZakonczenia = DateTime.Now;

            // With a stored amount the message is the transfer note or, for cash, the amount as
            // parsed, so "25.00" shows 25.00; an amount that does not parse leaves no message;
            // without an amount obliczKwote is shown.
            if (GlowneZlecenie.pobranaKwota != null)
            {
                decimal _pobranaKwota;
                try
                {
                    _pobranaKwota = Decimal.Parse(GlowneZlecenie.pobranaKwota, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (System.Exception ex)
                {
                    _pobranaKwota = -1;
                }
                if (GlowneZlecenie.przelew)
                    pobraniePopup.SetMessage(kontekst.Resources.GetString(Resource.String.przelew));
                else
                {
                    if (_pobranaKwota != -1)
                        pobraniePopup.SetMessage(kontekst.Resources.GetString(Resource.String.pobranie) + ", " + kontekst.Resources.GetString(Resource.String.wartosc) + ": " + _pobranaKwota.ToString());
                }

            }
            else
            {
                decimal Kwota = obliczKwote();

                if (GlowneZlecenie.przelew)
                    pobraniePopup.SetMessage(kontekst.Resources.GetString(Resource.String.przelew));
                else
                    pobraniePopup.SetMessage(kontekst.Resources.GetString(Resource.String.pobranie) + ", " + kontekst.Resources.GetString(Resource.String.wartosc) + ": " + Kwota.ToString());

            }

            // Continue finishes only when some goods were taken; with none it just closes the
            // popup.
            pobraniePopup.SetPositiveButton(kontekst.Resources.GetString(Resource.String.kontynuuj), async (c, de) =>
          {
              if (PobranyTowar.Count != 0)
              {
                  GlowneZlecenie.dataZakonczenia = DateTime.Now;
                  lock (DbSynchro.SyncObject)
                  {
                      DbSynchro.db.Update(GlowneZlecenie);
                  }
                  this.ZakonczZlecenieDialog();
              }
          });


            // The neutral button depends on the amount: null, empty or at most 0 (such as "0" or
            // "-1") gets the reservation flow below; a positive amount such as "25.00" just stamps
            // the end date and asks to finish.
            if (this.GlowneZlecenie.pobranaKwota == null || this.GlowneZlecenie.pobranaKwota == "" || Decimal.Parse(this.GlowneZlecenie.pobranaKwota, System.Globalization.CultureInfo.InvariantCulture) <= 0)
            {
                pobraniePopup.SetNeutralButton(kontekst.Resources.GetString(Resource.String.wydajrezerwacje), async (c, ds) =>
              {
                  // With no goods taken the user confirms first; the loop then has nothing to
                  // reset, and the row is written before the finish dialog.
                  if (PobranyTowar.Count == 0)
                  {
                      Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this.kontekst);
                      alert.SetTitle(kontekst.Resources.GetString(Resource.String.brakpobranegotowaru));
                      alert.SetMessage(kontekst.Resources.GetString(Resource.String.czykontynuowac));
                      alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.ok), (cdc, des) =>
                    {
                        for (int i = 0; i < PobranyTowar.Count; i++)
                        {
                            PobranyTowar[i].Pobrano = 0;
                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Update(PobranyTowar[i]);
                            }
                        }

                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(GlowneZlecenie);
                        }

                        this.ZakonczZlecenieDialog();

                    });
                      alert.SetNeutralButton(kontekst.Resources.GetString(Resource.String.anuluj), (cs, esc) => { });
                      alert.Show();

                  }
                  else
                  {
                      // With goods taken the amount becomes "-1" and the end date is set before
                      // the row is written.
                      GlowneZlecenie.pobranaKwota = "-1"; //pobrano przelew
                      GlowneZlecenie.dataZakonczenia = DateTime.Now;
                      lock (DbSynchro.SyncObject)
                      {
                          DbSynchro.db.Update(GlowneZlecenie);
                      }

                      this.ZakonczZlecenieDialog();
                  }
              });
            }
            else
            {
                pobraniePopup.SetNeutralButton(kontekst.Resources.GetString(Resource.String.wydajrezerwacje), (c, dez) =>
                {
                    GlowneZlecenie.dataZakonczenia = DateTime.Now;
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Update(GlowneZlecenie);
                    }

                    this.ZakonczZlecenieDialog();
                });
            }
            pobraniePopup.Show();
        }




        private RadDataBoundListAdapter adapterProductList;
        /// <summary>
        /// The column and value are not read; the category flag is raised and the chooser opened.
        /// </summary>
        private void productSelectListener(string column, int value)
        {
            this.kategoria = true;
            uslugaDialog(null);
        }



        void ZrobMoiPomocnicy(View view)
        {
            // typDialog is assigned by Show at the end; the choice handlers run later, so they see
            // it set.
            AndroidX.AppCompat.App.AlertDialog typDialog = null;
            var pickTypeDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(view.Context);
            pickTypeDialog.SetTitle("Wybierz osobę odpowiedzialną za wykonanie:");

            pickTypeDialog.SetSingleChoiceItems(typPomocniczyArray, -1, async (object o, DialogClickEventArgs args) =>
            {
                // Picking the last type opens the helper list; any other type replaces the helper
                // text with the type's name.
                if (args.Which == typPomocniczyArray.Length - 1)
                {
                    typDialog.Dismiss();

                    var pomocnicyDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(view.Context);
                    pomocnicyDialog.SetTitle("Wybierz pomocnika");

                    // The helper list is read from the Pomoc table; with no rows a message with a
                    // Dalej button is shown instead.
                    if (DbSynchro.db.Table<Pomoc>().Count() > 0)
                    {
                        List<string> stringDb = new List<string>();

                        foreach (Pomoc item in DbSynchro.db.Table<Pomoc>())
                        {
                            stringDb.Add(item.imieNazwisko);
                        }

                        AndroidX.AppCompat.App.AlertDialog dialog = null;
                        // A choice list is shown whenever there is a helper, a single one too.
                        if (stringDb.Count > 0)
                        {
                            pomocnicyDialog.SetSingleChoiceItems(stringDb.ToArray(), -1, async (object o2, DialogClickEventArgs args2) =>
                            {
                                // The tapped name is matched back to the first Pomoc row with that
                                // name.
                                string wybrany = stringDb[args2.Which];
                                Pomoc pomoc = DbSynchro.db.Table<Pomoc>().Where(i => i.imieNazwisko == wybrany).FirstOrDefault();

                                // When K.czyPomoc() returns true a toast is shown and nothing is
                                // added; a name already contained in the helper text, even as part
                                // of a longer name, is refused too.
                                if (K.czyPomoc())
                                {
                                    Toast.MakeText(kontekst, Resources.GetString(Resource.String.maksympomocnikow), ToastLength.Long).Show();
                                }
                                else if (GlowneZlecenie.imieNazwiskoPomocnika != null && GlowneZlecenie.imieNazwiskoPomocnika.Contains(pomoc.imieNazwisko))
                                {
                                    Toast.MakeText(kontekst, kontekst.Resources.GetString(Resource.String.ztymsamympomocnikiem), ToastLength.Long).Show();
                                }
                                else
                                {
                                    // The first helper sets the text; later ones append ", " and
                                    // their name.
                                    if (GlowneZlecenie.imieNazwiskoPomocnika == null)
                                    {
                                        GlowneZlecenie.imieNazwiskoPomocnika = pomoc.imieNazwisko;
                                    }
                                    else
                                        GlowneZlecenie.imieNazwiskoPomocnika += ", " + pomoc.imieNazwisko;

                                    lock (DbSynchro.SyncObject)
                                    {
                                        DbSynchro.db.Update(GlowneZlecenie);
                                    }
                                }

                                // The helper list closes and the header is redrawn whether or not
                                // a helper was added.
                                dialog.Dismiss();
                                SzczegolyZlecenia(view);

                            });
                            // The all button appends every helper with ", " before each name,
                            // without the limit and duplicate checks, writes the row and closes
                            // the type dialog.
                            pomocnicyDialog.SetNegativeButton(Resources.GetString(Resource.String.wszyscy), async (d, args3) =>
                            {
                                foreach (Pomoc item in DbSynchro.db.Table<Pomoc>())
                                {
                                    GlowneZlecenie.imieNazwiskoPomocnika += ", " + item.imieNazwisko;
                                }

                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Update(GlowneZlecenie);
                                }

                                typDialog.Dismiss();
                                SzczegolyZlecenia(view);

                            });
                        }
                        else
                        {
                            pomocnicyDialog.SetMessage("Brak dostępnych pomocników");
                            pomocnicyDialog.SetPositiveButton("Dalej", (c, ev) => {

                            });
                            pomocnicyDialog.Show();
                            typDialog.Dismiss();

                        }

                        // The list dialog is created and shown here; the item handler closes it
                        // through this reference.
                        dialog = pomocnicyDialog.Create();
                        dialog.Show();
                    }
                    else
                    {
                        pomocnicyDialog.SetMessage("Brak dostępnych pomocników");
                        pomocnicyDialog.SetPositiveButton("Dalej", (c, ev) => {

                        });
                        pomocnicyDialog.Show();
                        typDialog.Dismiss();
                    }
                }
                else
                {
                    GlowneZlecenie.imieNazwiskoPomocnika = typPomocniczyArray[args.Which];
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Update(GlowneZlecenie);
                    }
                    typDialog.Dismiss();
                    SzczegolyZlecenia(view);
                }
            });

            typDialog = pickTypeDialog.Show();
        }


        void dodajSystemNazwaFunction(KeyEvent e)
        {
            string nazwaWpisana = "";
            // Empty text only redraws the lines.
            if (NazwaWyszukiwaneju.Text.Length > 0)
            {
                // Text without ">" adds or picks a system name; text with ">" sets the value of
                // the special line to 1 instead.
                if (!NazwaWyszukiwaneju.Text.Contains(">"))
                {
                    NazwaWpisana zapisanaNazwa;

                    nazwaWpisana = NazwaWyszukiwaneju.Text;

                    // The name is looked up by exact text across every stored name, regardless of
                    // company.
                    zapisanaNazwa = DbSynchro.db.Table<NazwaWpisana>().Where(i => i.nazwa == nazwaWpisana).FirstOrDefault();


                    if (zapisanaNazwa == null)
                    {
                        zapisanaNazwa = new NazwaWpisana();
                        zapisanaNazwa.nazwa = nazwaWpisana;

                        // A new name gets an id from K.generateID() and this company.
                        zapisanaNazwa.id = K.generateID();

                        zapisanaNazwa.firma = this.firmaid;

                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Insert(zapisanaNazwa);
                        }
                    }


                    WybranaNazwa = zapisanaNazwa;
                    try
                    {
                        // The line whose product has special_column 1 takes the name's id and text
                        // in memory; with no such line FindIndex gives -1, ElementAtOrDefault
                        // gives null and the catch absorbs the failure.
                        ListaPozycjiZlecenia.ElementAtOrDefault(ListaPozycjiZlecenia.FindIndex(i => i.towarData.special_column == 1)).TowarID = zapisanaNazwa.id;
                        ListaPozycjiZlecenia.ElementAtOrDefault(ListaPozycjiZlecenia.FindIndex(i => i.towarData.special_column == 1)).Nazwa = zapisanaNazwa.nazwa;
                    }
                    catch (System.Exception ex)
                    {
                        var message = ex.Message;
                    }

                    // Focus is taken and dropped, and the keyboard is hidden through the field's
                    // window token.
                    NazwaWyszukiwaneju.RequestFocus();

                    NazwaWyszukiwaneju.ClearFocus();
                    InputMethodManager manager2 = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                    manager2.HideSoftInputFromWindow(inicjalizujNumerSeryjny.WindowToken, HideSoftInputFlags.None);

                    // A name with id -555 stops here, before any download or chooser reset.
                    if (zapisanaNazwa.id == -555)
                        return;
                    // Offline the chooser is not reset either.
                    if (!Connectivity.IsConnected(kontekst))
                        return;
                    // During a sync only a toast is shown, yet the chooser is still reset below;
                    // otherwise the job's name data is downloaded.
                    if (DbSynchro.idzieSynchro)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.synchroniczacjajuztrwa), ToastLength.Long).Show();
                        });
                    }
                    else
                    {
                        DbSynchro.DownloadZlecenieName(this, this.GlowneZlecenie.zlecenieID);
                    }

                    // Clears the chooser so its next opening reloads the products.
                    dostepneTowary = null;
                    naglowekList.Clear();
                    naglowekList.Add("Parametry");
                    parametrySchowane = false;
                    dostepneList.Clear();
                    uslugaAdapter.NotifyDataSetChanged();

                    Listener.toggle(this.MFABsystemname);

                }
                else
                {
                    // The special line's value is set to 1 in the list and that line written back.
                    ListaPozycjiZlecenia[ListaPozycjiZlecenia.FindIndex(i => i.towarData.special_column == 1)].Wartosc = 1;
                    lock (DbSynchro.SyncObject)
                    {
                        DbSynchro.db.Update(ListaPozycjiZlecenia[ListaPozycjiZlecenia.FindIndex(i => i.towarData.special_column == 1)], typeof(ZlecenieTowary));
                    }

                }
            }
            UstawRozmiarListySystemNazwa();
        }

        public RxFormatter Formatter { get; private set; }
        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            Window window = this.Window;
            WindowManagerLayoutParams attributes = window.Attributes;
            // The screen is kept on while this window is attached.
            attributes.Flags |= WindowManagerFlags.KeepScreenOn;
            window.Attributes = attributes;
        }


        void uzytkownikOnClick(View view)
        {
            // The customer list is refreshed before the dialog lists DbSynchro.listaUzytkownikow.
            DbSynchro.DownloadUsers();                        
            DbSynchro.dajUzytkownikow();

            // pickoOkno is assigned by Show at the end and is used by the handlers later.
            AndroidX.AppCompat.App.AlertDialog pickoOkno = null;
            var pickoDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(view.Context) { };
            pickoDialog.SetTitle("Klient");

            pickoDialog.SetSingleChoiceItems(DbSynchro.listaUzytkownikow.ToArray(), -1, (object o, DialogClickEventArgs args) =>
            {
                string kontrahent;

                if (true)
                {
                    // pChecked takes the tapped position before the comparison further down.
                    pChecked = args.Which;

                    kontrahent = DbSynchro.listaUzytkownikow[args.Which];

                    int kontrahentID = 0;

                    // The id is the number in the entry's parentheses: an entry ending "(ID: 12)"
                    // is cut through ": " to "12)" and gives 12; one ending "(34)" is cut through
                    // "(" to "34)" and gives 34; any other leftover text makes Convert throw.
                    if (kontrahent.Contains("(ID:"))
                    {
                        kontrahentID = Convert.ToInt32(kontrahent.Remove(0, kontrahent.IndexOf(':') + 2).Replace(")", string.Empty));
                    }
                    else
                    {
                        kontrahentID = Convert.ToInt32(kontrahent.Remove(0, kontrahent.IndexOf('(') + 1).Replace(")", string.Empty));
                    }
                        

                    // firmaID -3 and cleared helpers are set before the branches; each branch that
                    // sets a customer changes firmaID to -1.
                    GlowneZlecenie.firmaID = -3;

                    GlowneZlecenie.imieNazwiskoPomocnika = null;

                    // An entry containing this marker uses the Klient with ID 0, if one is stored.
                    if(kontrahent.Contains("29.999.999"))
                    {
                        Klient klient = DbSynchro.db.Table<Klient>().Where(g => g.ID == 0).FirstOrDefault();

                        if (klient != null)
                        {
                            // The job loses its salesman, specialist and author data, takes the
                            // client as customer and the value from K.opcje.user.ToUserCache() as
                            // domyslnyAutorUzytkownika.
                            GlowneZlecenie.firmaID = -1;

                            GlowneZlecenie.HandlowiecID = null;
                            GlowneZlecenie.SpecjalistaID = null;
                            GlowneZlecenie.userHandlowiecData = null;
                            GlowneZlecenie.userspecData = null;
                            GlowneZlecenie.glownyAutorIDUzytkownikData = null;

                            GlowneZlecenie.odbiorcaID = klient.ID;
                            GlowneZlecenie.domyslnyAutorUzytkownika = K.opcje.user.ToUserCache();
                            GlowneZlecenie.odbiorcaData = klient;


                            // These buttons are added to the builder, not the open dialog; they
                            // appear when uzytkownikDialogFunction shows the builder again.
                            // Clearing stores an empty client with firmaID -2 and shows the QR
                            // panel; adding opens dodajKlienta.
                            pickoDialog.SetNegativeButton(Resource.String.WyczyscDaneButton, (v, k) =>
                            {
                                GlowneZlecenie.odbiorcaData = new Klient();
                                GlowneZlecenie.firmaID = -2;
                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Update(GlowneZlecenie);
                                }
                                acceptNext = true;
                                ZmienActive(W_skanQrCode);
                                pickoOkno.Dismiss();
                            });
                            pickoDialog.SetNeutralButton(Resource.String.DodajKlButton, (c, v) =>
                            {
                                novi.dodajKlienta(this);
                                pChecked = -1;
                                acceptNext = true;
                                pickoOkno.Dismiss();
                            });
                        }
                    }
                    else
                    { 
                        // Other entries are fetched by id; a department with that id becomes the
                        // customer by id alone, with odbiorcaData left as it was.
                        DbSynchro.DownloadKlientID(kontrahentID);
                        Departament departament = DbSynchro.db.Table<Departament>().Where(d => d.ID == kontrahentID).FirstOrDefault();
                        if (departament != null)
                        {
                            GlowneZlecenie.firmaID = -1;

                            GlowneZlecenie.HandlowiecID = null;
                            GlowneZlecenie.SpecjalistaID = null;
                            GlowneZlecenie.userHandlowiecData = null;
                            GlowneZlecenie.userspecData = null;
                            GlowneZlecenie.glownyAutorIDUzytkownikData = null;

                            GlowneZlecenie.odbiorcaID = kontrahentID;
                            GlowneZlecenie.domyslnyAutorUzytkownika = K.opcje.user.ToUserCache();
                        }
                        else
                        {
                            Klient klient = DbSynchro.db.Table<Klient>().Where(k => k.ID == kontrahentID).FirstOrDefault();
                            if (klient != null)
                            {

                                // A client whose userID is in PaczkomatyIodbioryOsobiste is a
                                // locker or pick-up point: its code is asked for and the list
                                // closed.
                                if (klient.userID.HasValue && PaczkomatyIodbioryOsobiste.Contains((int)klient.userID)
                                   )
                                {
                                    dodajPaczkomat();

                                    pickoOkno.Dismiss();
                                }
                                else
                                {
                                    // When the tapped position equals the client's ID + 1, such as
                                    // position 5 for client 4, the choice is reset and the list
                                    // closed without setting a customer.
                                    if (pChecked == klient.ID + 1)
                                    {
                                        pChecked = -1;
                                        acceptNext = true;
                                        pickoOkno.Dismiss();
                                    }
                                    else
                                    {
                                        // Otherwise the client becomes the job's customer, as in
                                        // the marker branch, with the same clear and add buttons.
                                        GlowneZlecenie.firmaID = -1;

                                        GlowneZlecenie.HandlowiecID = null;
                                        GlowneZlecenie.SpecjalistaID = null;
                                        GlowneZlecenie.userHandlowiecData = null;
                                        GlowneZlecenie.userspecData = null;
                                        GlowneZlecenie.glownyAutorIDUzytkownikData = null;

                                        GlowneZlecenie.odbiorcaID = kontrahentID;
                                        GlowneZlecenie.domyslnyAutorUzytkownika = K.opcje.user.ToUserCache();
                                        GlowneZlecenie.odbiorcaData = klient;


                                        pickoDialog.SetNegativeButton(Resource.String.WyczyscDaneButton, (v, k) =>
                                        {
                                            GlowneZlecenie.odbiorcaData = new Klient();
                                            GlowneZlecenie.firmaID = -2;
                                            lock (DbSynchro.SyncObject)
                                            {
                                                DbSynchro.db.Update(GlowneZlecenie);
                                            }
                                            acceptNext = true;
                                            ZmienActive(W_skanQrCode);
                                            pickoOkno.Dismiss();
                                        });
                                        pickoDialog.SetNeutralButton(Resource.String.DodajKlButton, (c, v) =>
                                        {
                                            novi.dodajKlienta(this);
                                            pChecked = -1;
                                            acceptNext = true;
                                            pickoOkno.Dismiss();
                                        });
                                    }                                    
                                }
                            }
                            // The helper text is cleared again after a department or client
                            // branch.
                            GlowneZlecenie.imieNazwiskoPomocnika = null;
                        }
                    }

                    // With acceptNext false the button shows the customer's name at once; the pick
                    // writes nothing itself, and the row is stored by "choose and go on".
                    if (acceptNext == false)
                    {
                            uzytkownikButton.Text = GlowneZlecenie.odbiorcaData.nazwa;
                            Listener.toggle(MFABuzytkownik);
                    }
                }

            });
            // "Choose and go on" writes the job and shows the builder again through
            // uzytkownikDialogFunction.
            pickoDialog.SetPositiveButton(GetString(Resource.String.WybierzIdalej), (c, v) => {
                novi.uzytkownikDialogFunction(pickoDialog);
            });
            pickoOkno = pickoDialog.Show();
        }
    }
}
