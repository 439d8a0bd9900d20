/*
 * Gets the technician a new job, either by taking one from the company's buffer or by sending a
 * hand-entered job to the server. OnCreate reads the first ustawienia row to decide whether to
 * show the buffer section, the manual section, both or neither, and loads the buffer only when its
 * section is shown. Taking a buffer job runs from the row tap through a confirmation dialog to
 * PobierzZBuffora, which posts GrabBufforJob, downloads the jobs on success and reloads the
 * buffer. The manual form picks a device through UrzadzeniaPrzypisz for the typed customer number
 * and keeps the returned id in urzadzenieID. DodajZlecenie_Click then sends AddNewJob, downloads
 * the jobs and closes the screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Klasy;
using FW_Android.Klasy.API;
using FW_Android.Klasy.Baza;
using AlertDialog = Android.App.AlertDialog;

namespace FW_Android.Activities
{
    /// <summary>
    /// A job for the technician: taken from the company's buffer (where ustawienia.czyBuffor) or
    /// added by hand with the customer's data, description and one of the customer's devices
    /// (where ustawienia.dodawanieZlecen). The job then comes down with the technician's jobs.
    /// </summary>
    [Activity(Label = "", Theme = "@style/AppTheme")]
    public class NewJob : AppCompatActivity
    {
        /// <summary>
        /// The request code OnActivityResult checks to know that a result came from the device
        /// picker.
        /// </summary>
        const int WybierzUrzadzenieRequest = 1;
        ListView listaBuffor;
        Button wybierzUrzadzenie;
        List<Buffor> buffor = new List<Buffor>();
        ISharedPreferences prefs;
        /// <summary>
        /// Stays 0 until a device is picked and is sent as deviceID, so a job added without picking
        /// a device carries 0.
        /// </summary>
        int urzadzenieID;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.NewJob);
            prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);

            // Only the first ustawienia row counts. With no row, both features count as off and
            // both sections are hidden.
            ustawienia ust;
            lock (DbSynchro.SyncObject)
                ust = DbSynchro.db.Table<ustawienia>().FirstOrDefault();
            bool czyBuffor = ust != null && ust.czyBuffor;
            bool dodawanieZlecen = ust != null && ust.dodawanieZlecen;

            FindViewById<LinearLayout>(Resource.Id.bufforLayout).Visibility = czyBuffor ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.noweZlecenieLayout).Visibility = dodawanieZlecen ? ViewStates.Visible : ViewStates.Gone;

            listaBuffor = FindViewById<ListView>(Resource.Id.listaBuffor);
            listaBuffor.ItemClick += ListaBuffor_ItemClick;
            wybierzUrzadzenie = FindViewById<Button>(Resource.Id.wybierzUrzadzenie);
            wybierzUrzadzenie.Click += WybierzUrzadzenie_Click;
            FindViewById<Button>(Resource.Id.dodajZlecenie).Click += DodajZlecenie_Click;

            // Without the buffer feature, the server is never asked for the buffer.
            if (czyBuffor)
                ladujBuffor();
        }

        /// <summary>
        /// Lists the jobs waiting in the company's buffer.
        /// </summary>
        async void ladujBuffor()
        {
            List<Buffor> lista = await DbSynchro.GetBuffor(this);
            // Null marks a failed fetch: a toast is shown and an empty list replaces the old rows.
            if (lista == null)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.brak_polaczenia_serwer), ToastLength.Long).Show();
                lista = new List<Buffor>();
            }
            buffor = lista;
            listaBuffor.Adapter = new BufforAdapter(this, buffor);
        }

        void ListaBuffor_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row is read from buffor at tap time and captured by the confirm lambda, so a
            // reload meanwhile does not change which job is taken.
            Buffor zlecenie = buffor[e.Position];
            new AlertDialog.Builder(this)
                .SetTitle(Resource.String.buffor_pytanie)
                .SetMessage(zlecenie.nazwa + System.Environment.NewLine + zlecenie.OpisZlecenia)
                .SetPositiveButton(Resource.String.buffor_pobierz, (s, a) => PobierzZBuffora(zlecenie))
                .SetNegativeButton(Resource.String.cancel, (s, a) => { })
                .Show();
        }

        async void PobierzZBuffora(Buffor zlecenie)
        {
            // The time is sent as text in the "yyyy-MM-dd HH:mm:ss" format from the phone's clock;
            // a missing "serwisantid" sends 0.
            bool pobrane = await DbSynchro.GrabBufforJob(new GrabBufforJob
            {
                fieldworkerID = prefs.GetInt("serwisantid", 0),
                bufforID = zlecenie.bufforID,
                data = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
            if (pobrane)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.buffor_pobrane), ToastLength.Short).Show();
                // Awaited, so the taken job is in the local jobs before the buffer is reloaded.
                await DbSynchro.PobierzZlecenia(this);
            }
            else
                Toast.MakeText(this, Resources.GetString(Resource.String.buffor_blad), ToastLength.Long).Show();
            // Reloaded after both success and failure, so the list shows what the server holds
            // now.
            ladujBuffor();
        }

        /// <summary>
        /// The devices of the customer whose number is given (UrzadzeniaPrzypisz).
        /// </summary>
        void WybierzUrzadzenie_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(UrzadzeniaPrzypisz));
            // Passes the customer number from the text field; text that is not a whole number
            // sends 0.
            intent.PutExtra("kontrahentID", NumerKlienta());
            StartActivityForResult(intent, WybierzUrzadzenieRequest);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only a confirmed pick that returns data changes the device; backing out keeps the
            // previous choice.
            if (requestCode == WybierzUrzadzenieRequest && resultCode == Result.Ok && data != null)
            {
                urzadzenieID = data.GetIntExtra("urzadzenieID", 0);
                // The button then shows the picked device's name.
                wybierzUrzadzenie.Text = data.GetStringExtra("nazwa");
            }
        }

        int NumerKlienta()
        {
            int numer;
            // The TryParse result is ignored, so empty or non-numeric text leaves numer at 0.
            int.TryParse(FindViewById<EditText>(Resource.Id.numerKlienta).Text, out numer);
            return numer;
        }

        async void DodajZlecenie_Click(object sender, EventArgs e)
        {
            string nazwaKlienta = FindViewById<EditText>(Resource.Id.nazwaKlienta).Text.Trim();
            string opis = FindViewById<EditText>(Resource.Id.opisZlecenia).Text.Trim();
            // Only the customer name and the description are required. The address, phone and
            // contact fields are sent as typed, even if empty.
            if (nazwaKlienta.Length == 0 || opis.Length == 0)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.nowe_uzupelnij), ToastLength.Short).Show();
                return;
            }
            // klientID and deviceID may be 0 when no customer number was typed or no device was
            // picked.
            bool dodane = await DbSynchro.AddNewJob(new AddNewJob
            {
                nazwaKlienta = nazwaKlienta,
                ulica = FindViewById<EditText>(Resource.Id.ulica).Text,
                kod = FindViewById<EditText>(Resource.Id.kod).Text,
                miasto = FindViewById<EditText>(Resource.Id.miasto).Text,
                telefon = FindViewById<EditText>(Resource.Id.telefon).Text,
                osoba = FindViewById<EditText>(Resource.Id.osoba).Text,
                opis = opis,
                serwisantID = prefs.GetInt("serwisantid", 0),
                firmaID = prefs.GetInt("firmaid", 0),
                klientID = NumerKlienta(),
                deviceID = urzadzenieID,
                data = DateTime.Now
            });
            // On failure the form stays open with its content, so the job can be sent again.
            if (!dodane)
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.nowe_blad), ToastLength.Long).Show();
                return;
            }
            Toast.MakeText(this, Resources.GetString(Resource.String.nowe_dodane), ToastLength.Short).Show();
            // Awaited, so the new job is in the local jobs before the screen closes.
            await DbSynchro.PobierzZlecenia(this);
            Finish();
        }

        /// <summary>
        /// Buffer rows: the customer, the address and what is to be done by when.
        /// </summary>
        class BufforAdapter : BaseAdapter<Buffor>
        {
            readonly Activity context;
            readonly List<Buffor> items;

            public BufforAdapter(Activity context, List<Buffor> items)
            {
                this.context = context;
                this.items = items;
            }

            public override Buffor this[int position] => items[position];
            public override int Count => items.Count;
            /// <summary>
            /// The item id is the buffer id, not the row position.
            /// </summary>
            public override long GetItemId(int position) => items[position].bufforID;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = items[position];
                // Reuses the recycled row when the list offers one. Every field is set again
                // below, so no text from an earlier row remains.
                View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.bufforItem, null);
                view.FindViewById<TextView>(Resource.Id.bufforNazwa).Text = item.nazwa;
                // For example, street "A 1", code "11-111" and city "B" show as "A 1, 11-111 B".
                view.FindViewById<TextView>(Resource.Id.bufforAdres).Text = item.ulica + ", " + item.kod + " " + item.miasto;
                // The buffer date goes on the first line as "yyyy-MM-dd HH:mm", with the job
                // description beneath it.
                view.FindViewById<TextView>(Resource.Id.bufforOpis).Text = item.dataBuffor.ToString("yyyy-MM-dd HH:mm") + System.Environment.NewLine + item.OpisZlecenia;
                return view;
            }
        }
    }
}
