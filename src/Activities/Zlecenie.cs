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
        async void dalejClick(object sender)
        {
            if (!DbSynchro.idzieSynchro)
            {
                progressDialog = ProgressDialog.Show(kontekst, kontekst.Resources.GetString(Resource.String.poczekaj), mainSyncLabel, indeterminate: true, cancelable: false);
                if (Connectivity.IsConnected(kontekst))
                {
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
                            for (int i = 0; i < listaZdjec.Count; i++)
                            {
                                progressDialog.SetMessage("Synchronizacja zdjęć zadań "+ (i+1) + "/" + listaZdjec.Count);

                                Java.IO.File plik = new Java.IO.File(listaZdjec[i].picURL);

                                if (plik.Exists())
                                {
                                    Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(plik.Path);


                                    MemoryStream memoryStream = new MemoryStream();
                                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, memoryStream);
                                    bitmap.Dispose();
                                    memoryStream.Position = 0;

                                    memoryStream.Seek(0, SeekOrigin.Begin);
                                    listaZdjec[i].picStream = memoryStream.ToArray();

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

                    if (DbSynchro.db.Table<Zdjecia>().Count(c => c.zlecenieID == this.id_zlecenia && !c.synchronized) > 0)
                    {
                        List<Zdjecia> listaZdjec;
                        lock (DbSynchro.SyncObject)
                        {
                            listaZdjec = DbSynchro.db.Table<Zdjecia>().Where(c => c.zlecenieID == this.id_zlecenia && !c.synchronized && c.sciezka !=null).ToList();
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
                    if (progressDialog.IsShowing) progressDialog.Dismiss();


                    new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                    {
                        await DbSynchro.SynchroTryb(this);
                    })).Start();
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.brakpolaczenia), ToastLength.Long).Show();
                    });
                    Dispose();
                }
            }
            else
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.synchroniczacjajuztrwa), ToastLength.Long).Show();
                });
            }
            this.Finish();
        }


        /// <summary>
        /// Returns the order value from ListaPozycjiZlecenia, using the order's rabat and its value
        /// method (net or gross). Lines whose towarData.vat is null are skipped entirely and add
        /// nothing.
        /// </summary>
        decimal obliczKwote()
        {
            decimal kwota = 0, rabat = 0;
            try
            {
                // A negative rabat is taken as it stands, rounded to 2 places. A positive rabat is
                // read as a percent and divided by 100. For example, rabat 15 gives 0.15, and
                // rabat -0.1 stays -0.1, so the later factor 1 - rabat becomes 1.1.
                if (GlowneZlecenie.rabat < 0)
                {
                    rabat = System.Math.Round((decimal)GlowneZlecenie.rabat, 2);
                }
                else if (GlowneZlecenie.rabat > 0)
                {
                    // Rounding happens after the division, so a rabat of 12.345 becomes 0.12 and
                    // not 0.12345.
                    rabat = System.Math.Round(((decimal)GlowneZlecenie.rabat / 100), 2);
                }
            }
            catch (System.Exception e)
            {

            }

            foreach (var item in ListaPozycjiZlecenia)
            {
                if (item.towarData.vat != null)
                {
                    // This is the multiplier for lines that get the discount. For example, with
                    // rabat 0.15 a line worth 200 adds 200 * 0.85 = 170.
                    decimal roznicaRabatu = 1 - rabat;
                    if ((GlowneZlecenie.sposobnaliczaniaWartosci == (int)EdycjaPrzyjecieWZ_sposobNaliczaniaWartosci.CenaNetto))
                    {
                        // RW documents never get the discount, in either value method.
                        if (GlowneZlecenie.typDokumentu == (int)EdycjaPrzyjecieWZ_typDokumentu.RW)
                        {
                            kwota += (item.Wartosc);
                        }
                        else
                            kwota += (item.Wartosc * roznicaRabatu);
                    }
                    else if ((GlowneZlecenie.sposobnaliczaniaWartosci == (int)EdycjaPrzyjecieWZ_sposobNaliczaniaWartosci.CenaBrutto))
                    {
                        // If the lookup or the parse fails, vat stays 0 and the gross branch adds
                        // 0 for this line. A parsed rate of 0 also stays 0, so a 0% line adds
                        // nothing either.
                        decimal vat = 0;
                        try
                        {
                            List<FW_Android.Klasy.Baza.Towary> zm = DbSynchro.db.Query<FW_Android.Klasy.Baza.Towary>("select * from Towary where id_towary=?", item.towarData.id_towary);
                            // Every character other than a digit or a dot is removed before the
                            // parse, so "23%" becomes 23. The parse goes through
                            // Convert.ToDecimal, which uses the current culture.
                            vat = Convert.ToDecimal(Regex.Replace(zm.First().vat, "[^0-9.]", ""));
                            // This turns a percent into a multiplier. For example, 23 becomes
                            // 1.23, so a net value of 100 contributes 123 before any discount.
                            if (vat > 0)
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
            ((Activity)this).RunOnUiThread(async () =>
            {
                if (W_typDokumentu.paragon)
                {
                    ChangeActiveFragment(fragmentParagon);
                }
                else if (W_typDokumentu.dokKsiegowy)
                {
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
                        List<ustawienia> czyKwotaLista = DbSynchro.db.Query<ustawienia>("select * from ustawienia");

                        decimal _pobranaKwota;
                        try
                        {
                            _pobranaKwota = Decimal.Parse(GlowneZlecenie.pobranaKwota);
                        }
                        catch (System.Exception ex)
                        {
                            _pobranaKwota = -1;
                        }

                        // -1 marks that no amount has been collected yet. It is used when
                        // pobranaKwota is null, empty, unparsable, or actually "-1", and in that
                        // case the user is asked for the payment method.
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
                            // The last payment method in the table is preselected. An empty
                            // PaymentMethods table leaves nothing to choose, and the index lookup
                            // in the Choose handler then fails.
                            spinner.SetSelection(spinner.Adapter.Count-1);
                 
                            layout.AddView(spinner);

                            alert.SetView(layout);

                            alert.SetPositiveButton(kontekst.Resources.GetString(Resource.String.wybierz), (c, de) =>
                            {
                                // The order counts as a transfer exactly when the chosen method is
                                // not cash.
                                this.GlowneZlecenie.przelew = !paymentMethods[spinner.SelectedItemPosition].cash;
                                this.GlowneZlecenie.paymentMethodID = paymentMethods[spinner.SelectedItemPosition].paymentMethodID;
                                DbSynchro.db.Update(this.GlowneZlecenie);
                                DbSynchro.db.Commit();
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
                                    EditText uwagi = new EditText(this.kontekst);
                                    // The comma is replaced with a dot because the
                                    // DigitsKeyListener below accepts only digits and a dot. A
                                    // culture-formatted amount with a comma could not be edited
                                    // otherwise.
                                    uwagi.Text = Kwota.ToString().Replace(',', '.');
                                    uwagi.InputType = Android.Text.InputTypes.NumberFlagDecimal;
                                    // GetInstance(false, true) means no sign and a decimal point
                                    // allowed, so the amount can never be typed as negative.
                                    uwagi.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(false, true);

                                    LinearLayout linear = new LinearLayout(this.kontekst);
                                    linear.Orientation = Orientation.Vertical;
                                    linear.AddView(uwagi);

                                    CheckBox checkReceipt = new CheckBox(this.kontekst);
                                    EditText email = new EditText(this.kontekst);

                                    // This assumes the ustawienia table has at least one row. With
                                    // no rows, FirstOrDefault returns null and reading .receipt
                                    // throws.
                                    if (czyKwotaLista.FirstOrDefault().receipt)
                                    {
                                        checkReceipt.Text = "Paragon";
                                        email.Hint = "E-mail";
                                        linear.AddView(checkReceipt);
                                        linear.AddView(email);
                                    }

                                    alert3.SetView(linear);

                                    alert3.SetPositiveButton(kontekst.Resources.GetString(Resource.String.ok), (cc, dedc) =>
                                    {
                                        // The amount is stored as raw text. Later code parses it
                                        // with Decimal.Parse, where "-1" or an unparsable value
                                        // means "not collected".
                                        this.GlowneZlecenie.pobranaKwota = uwagi.Text;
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
                            // This branch is reached when an amount was already collected. Labels
                            // are handled only for ordinary orders, not for unusual returns or
                            // transfers.
                            if (NietypoweZwrotyIPrzekazania)
                            {
                                this.przekazaniezwrot(2);
                            }
                            else
                            {
                                // The copied label is named from the order's zlecenieID followed
                                // by its ID, with no separator, plus ".png".
                                string idName = this.GlowneZlecenie.zlecenieID + this.GlowneZlecenie.ID + ".png";
                                try
                                {
                                    Android.Net.Uri uri = Android.Net.Uri.Parse(this.GlowneZlecenie.adresEtykiety);
                                    Java.IO.File file = new Java.IO.File(uri.Path);

                                    // Mkdirs runs on the label path itself before the Exists
                                    // check. The copy below is attempted only when that path
                                    // exists afterwards.
                                    file.Mkdirs();

                                    if (file.Exists())
                                    {
                                        try
                                        {
                                            Android.Net.Uri uriSource = Android.Net.Uri.Parse(file.AbsolutePath);
                                            ContentResolver cr = kontekst.ContentResolver;
                                            System.IO.Stream Input = cr.OpenInputStream(uriSource);

                                            Android.Net.Uri uriDestination = Android.Net.Uri.Parse(K.sciezkaDokumnetyAdresEtykiety + '/' + idName);
                                            cr = kontekst.ContentResolver;
                                            System.IO.Stream Output = cr.OpenOutputStream(uriDestination);

                                            // The stream is copied in 10000-byte chunks until Read
                                            // returns 0. Each pass writes only the bytes actually
                                            // read.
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
                                // The order closes whether or not the label copy succeeded. Copy
                                // errors only show a toast, and errors while parsing the path are
                                // ignored.
                                this.ZakonczZlecenieDialog();
                            }
                        }
                    }
                }
            });
        }

        public async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        async void uslugaDialogFunction(AndroidX.Fragment.App.DialogFragment myFragment)
        {
            bool kategoria = false, poziom1 = false, poziom2 = false;

            if (!DbSynchro.idzieSynchro)
            {
                // If the fragment carries idDodanejUslugi, the order id is switched to it and no
                // new item is built.
                if (myFragment.Arguments.ContainsKey("idDodanejUslugi"))
                {
                    this.id_zlecenia = myFragment.Arguments.GetInt("idDodanejUslugi");
                }
                else
                {
                    try
                    {

                        ZlecenieTowary tmp = new ZlecenieTowary();
                        tmp.typStanowiskaUzytkownika = this.GlowneZlecenie.typStanowiskaUzytkownika;


                        tmp.towarID = myFragment.Arguments.GetInt("towarID");
                        // When the product is a category, no item row is inserted. Instead the
                        // warehouse from the arguments is saved on the order.
                        if (tmp.towarData.kategoria)
                        {
                            tmp.Ilosc = 1;
                            kategoria = true;
                        }
                        else
                        {
                            tmp.Nazwa = myFragment.Arguments.GetString("nazwa");
                            tmp.CenaNetto = myFragment.Arguments.GetFloat("cenaNetto");
                            tmp.CenaBrutto = myFragment.Arguments.GetFloat("cenaBrutto");
                            tmp.Wartosc = myFragment.Arguments.GetFloat("wartosc");
                            tmp.Ilosc = myFragment.Arguments.GetFloat("ilosc");
                            if (myFragment.Arguments.GetBoolean("from1"))
                            {
                                tmp.poziom1 = myFragment.Arguments.GetString("poziom1");
                                poziom1 = true;
                            }
                            if (myFragment.Arguments.GetBoolean("from2"))
                            {
                                tmp.poziom2 = myFragment.Arguments.GetString("poziom2");
                                poziom2 = true;
                            }
                            if (myFragment.Arguments.GetBoolean("from3"))
                            {
                                tmp.poziom3 = myFragment.Arguments.GetString("poziom3");
                                // from3 sets poziom2, not a separate flag, so it leads to the same
                                // poziom2 follow-up as from2.
                                poziom2 = true;
                            }
                            tmp.Pobrano = 0;
                            tmp.ZamowionoWMagazynie = 0;
                            // This id combines the generated value with towarID. The exact result
                            // depends on what K.generateID returns.
                            tmp.pozycjaZleceniaID = K.generateID()+tmp.towarID;
                            tmp.zlecenieID = this.GlowneZlecenie.zlecenieID;
                        }

                        updateProces(1);

                        if (kategoria)
                        {
                            // The warehouse comes in as a float argument and is cast to int.
                            this.GlowneZlecenie.magazynID = (int)myFragment.Arguments.GetFloat("magazyn");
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
                                DbSynchro.db.Insert(tmp);
                                // The list is re-read inside the same lock as the insert, so it
                                // already includes the new row.
                                OdczytajUslugi();
                            }
                        }
                        updateProces(0);
                    }
                    catch (System.Exception e)
                    {
                        var cos = e.ToString();
                        updateProces(0);
                    }
                }
                // After an item insert, the next level's list reopens the dialog while poziom
                // flags are set. With no flags set, the available list is reset back to the
                // parameters header.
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

                        ((Activity)this).RunOnUiThread(() =>
                        {
                            uslugaAdapter.NotifyDataSetChanged();
                        });
                        updateProces(0);
                    }
                }
            }
            else
            {
                ((Activity)this).RunOnUiThread(new System.Action(() =>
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
                // document is not a warehouse one. Every other order is closed straight away
                // below.
                if (K.o.czyObslugujePobranie && GlowneZlecenie.mechanikID.HasValue && this.GlowneZlecenie.pobranaKwota != null && this.GlowneZlecenie.pobranaKwota != "" && this.GlowneZlecenie.pobranaKwota != "-1" && this.GlowneZlecenie.typDokumentu != (int)EdycjaPrzyjecieWZ_typDokumentu.magazyn)
                {
                    // With nothing collected, the user must confirm. On OK the method calls itself
                    // again after saving. Since PobranyTowar is empty here, the reset loop does
                    // nothing.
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

                            await this.zakonczCalkowicie();

                        });

                        alert.SetNeutralButton(kontekst.Resources.GetString(Resource.String.anuluj), (cs, esc) => { });
                        alert.Show();
                    }
                    else
                    {
                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(GlowneZlecenie);
                        }
                        popupPobrany();
                    }
                }
                else
                {

                    // Warehouse documents never get an end date set here.
                    if (GlowneZlecenie.typDokumentu != (int)EdycjaPrzyjecieWZ_typDokumentu.magazyn)
                    {
                        GlowneZlecenie.dataZakonczenia = DateTime.Now;
                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(GlowneZlecenie);
                        }

                    }
                    switch (GlowneZlecenie.typDokumentu)
                    {
                        case (int)FW_Android.Klasy.ClassHelpers.EdycjaPrzyjecieWZ_typDokumentu.PZ:
                            {
                                // The notification id is offset by the order ID: +100 for PZ and
                                // +200 for WZ. These two ranges must stay apart.
                                notificationManager.Cancel(GlowneZlecenie.ID + 100);
                                // Printing is skipped if an output file for this order and suffix
                                // already exists, so a note is printed only once.
                                if (!fileExist(kontekst, firmaid, GlowneZlecenie.ID, "pzOut"))
                                {
                                    WydrukPrzyjeciaWydania print = new WydrukPrzyjeciaWydania();
                                    GlowneZlecenieLocal = GlowneZlecenie;

                                    // The matching note is either the synchronized one with this
                                    // PZ number or the one with this order's pzwzID, whichever
                                    // comes first.
                                    PrzyjecieWydanieZewnetrzny = DbSynchro.db.Table<PrzyjecieWydanieZewnetrzny>().Where(i => (i.pzID == GlowneZlecenie.pzwzPZ && i.synchronized) || i.ID == GlowneZlecenie.pzwzID).FirstOrDefault();

                                    //pobranie towarów na potrzeby wydruku
                                    ListaPozycjiZlecenia = DbSynchro.db.Table<ZlecenieTowary>().Where(i => i.zlecenieID == id_zlecenia).ToList();
                                    ZlecenieWagaPobrana = GlowneZlecenie.waga;

                                    // These paths are relative to the process working directory.
                                    // The file holds a URI as text. When it is missing, an empty
                                    // URI is used.
                                    if (System.IO.File.Exists(GlowneZlecenieLocal.ID + "_picture.png"))
                                        WagaObrazPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(GlowneZlecenieLocal.ID + "_picture.png"));
                                    else
                                    {
                                        string adres = "";
                                        WagaObrazPobrany = Android.Net.Uri.Parse(adres);
                                    }
                                    if (System.IO.File.Exists(GlowneZlecenieLocal.ID + "_signature.png"))
                                        SignatureWPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(GlowneZlecenieLocal.ID + "_signature.png"));
                                    else
                                    {
                                        string adres2 = "";
                                        SignatureWPobrany = Android.Net.Uri.Parse(adres2);
                                    }

                                    try
                                    {
                                        // globalneNazwyPlikow[0] is the PZ file name prefix, and
                                        // [1] is used for WZ.
                                        string nazwaPlik = globalneNazwyPlikow[0] + GlowneZlecenie.ID + ".png";
                                        var printJob = print.DrukujPZzewn(kontekst, nazwaPlik, GlowneZlecenie.ID.ToString(), firmaid);

                                        if (printJob != null)
                                        {
                                            // The generic notification is replaced only when the
                                            // print call returned a job.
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
                                notificationManager.Cancel(GlowneZlecenie.ID + 200);
                                if (!fileExist(kontekst, firmaid, GlowneZlecenie.ID, "wzOut"))
                                {
                                    WydrukPrzyjeciaWydania print = new WydrukPrzyjeciaWydania();
                                    GlowneZlecenieLocal = GlowneZlecenie;

                                    PrzyjecieWydanieZewnetrzny = DbSynchro.db.Table<PrzyjecieWydanieZewnetrzny>().Where(i => (i.wzID == GlowneZlecenie.pzwzWZ && i.synchronized) || i.ID == GlowneZlecenie.pzwzID).FirstOrDefault();

                                    //pobranie towarów na potrzeby wydruku
                                    ListaPozycjiZlecenia = DbSynchro.db.Table<ZlecenieTowary>().Where(i => i.zlecenieID == id_zlecenia).ToList();

                                    ZlecenieWagaPobrana = GlowneZlecenie.waga;

                                    if (System.IO.File.Exists(GlowneZlecenieLocal.ID + "_picture.png"))
                                        WagaObrazPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(GlowneZlecenieLocal.ID + "_picture.png"));
                                    else
                                    {
                                        string adres = "";
                                        WagaObrazPobrany = Android.Net.Uri.Parse(adres);
                                    }
                                    if (System.IO.File.Exists(GlowneZlecenieLocal.ID + "_signature.png"))
                                        SignatureWPobrany = Android.Net.Uri.Parse(System.IO.File.ReadAllText(GlowneZlecenieLocal.ID + "_signature.png"));
                                    else
                                    {
                                        string adres2 = "";
                                        SignatureWPobrany = Android.Net.Uri.Parse(adres2);
                                    }

                                    //Pliki zapisywane w bazie w celach wydruku są kasowane z opuszczeniem zadania

                                    if (System.IO.File.Exists(this.W_zlecenieIDName.sciezka))
                                        System.IO.File.Delete(this.W_zlecenieIDName.sciezka);

                                    try
                                    {
                                        string nazwaPlik = globalneNazwyPlikow[1] + GlowneZlecenie.ID + ".png";
                                        var printJob = print.DrukujWZzewn(kontekst, nazwaPlik, GlowneZlecenie.ID.ToString(), firmaid);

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
                }
                this.ZakonczZlecenieDialog();
            }
            else
            {
                ((Activity)this).RunOnUiThread(new System.Action(() =>
                {
                    Toast.MakeText(this, kontekst.Resources.GetString(Resource.String.synchroniczacjajuztrwa), ToastLength.Long).Show();
                }));
            }
        }

        /// <summary>
        /// Returns true only if
        /// ExternalStorage/FormWork/WL_&lt;firma&gt;/ZAD_&lt;id&gt;_&lt;suf&gt; exists. For
        /// example, firma "7", id 12 and suf "pzOut" looks for WL_7/ZAD_12_pzOut. A missing folder
        /// at any level gives false.
        /// </summary>
        bool fileExist(Context context, string firma, int id, string suf)
        {
            const string appFolderName = "FormWork";
            string firmaStr = "WL_" + firma;
            string zlecenieStr = "ZAD_" + id + "_" + suf;

            // Get external storage
            Java.IO.File docsFolder = Android.OS.Environment.ExternalStorageDirectory;

            // Get app folder
            var result = docsFolder.EnumerateFiles(appFolderName);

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
            // The end date is set in memory now, but it is saved only by the chosen button.
            GlowneZlecenie.dataZakonczenia = DateTime.Now;

            if (GlowneZlecenie.pobranaKwota != null)
            {
                decimal _pobranaKwota;
                try
                {
                    _pobranaKwota = Decimal.Parse(GlowneZlecenie.pobranaKwota);
                }
                catch (System.Exception ex)
                {
                    _pobranaKwota = -1;
                }
                if (GlowneZlecenie.przelew)
                    pobraniePopup.SetMessage(kontekst.Resources.GetString(Resource.String.przelew));
                else
                {
                    // An unparsable amount shows no message and leaves the popup text empty.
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

            pobraniePopup.SetPositiveButton(kontekst.Resources.GetString(Resource.String.kontynuuj), async (c, de) =>
          {
              // Continue does nothing when nothing was collected. The popup then closes without
              // finishing the order.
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


            // Decimal.Parse here has no guard. A non-empty, unparsable amount throws here, even
            // though the code above tolerated it.
            if (this.GlowneZlecenie.pobranaKwota == null || this.GlowneZlecenie.pobranaKwota == "" || Decimal.Parse(this.GlowneZlecenie.pobranaKwota) <= 0)
            {
                pobraniePopup.SetNeutralButton(kontekst.Resources.GetString(Resource.String.wydajrezerwacje), async (c, ds) =>
              {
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
                      // "-1" stores the "no amount collected" marker, which the checks above read
                      // as unset.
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
        private void productSelectListener(string column, int value)
        {
            this.kategoria = true;
            View vv = null;
            uslugaDialog(vv);
        }



        void ZrobMoiPomocnicy(View view)
        {
            AndroidX.AppCompat.App.AlertDialog typDialog = null;
            var pickTypeDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(view.Context);
            pickTypeDialog.SetTitle("Wybierz osobę odpowiedzialną za wykonanie:");

            pickTypeDialog.SetSingleChoiceItems(typPomocniczyArray, -1, async (object o, DialogClickEventArgs args) =>
            {
                // The last type entry opens the helper picker. Any other entry is stored directly
                // as the helper name.
                if (args.Which == typPomocniczyArray.Length - 1)
                {
                    typDialog.Dismiss();

                    var pomocnicyDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(view.Context);
                    pomocnicyDialog.SetTitle("Wybierz pomocnika");

                    if (DbSynchro.db.Table<Pomoc>().Count() > 0)
                    {
                        List<string> stringDb = new List<string>();

                        foreach (Pomoc item in DbSynchro.db.Table<Pomoc>())
                        {
                            stringDb.Add(item.imieNazwisko);
                        }

                        AndroidX.AppCompat.App.AlertDialog dialog = null;
                        // A choice list is shown only when there is more than one helper. A single
                        // helper gets the "none available" message.
                        if (stringDb.Count > 1)
                        {
                            pomocnicyDialog.SetSingleChoiceItems(stringDb.ToArray(), -1, async (object o2, DialogClickEventArgs args2) =>
                            {
                                Pomoc pomoc = DbSynchro.db.Table<Pomoc>().Where(i => i.imieNazwisko == stringDb[args2.Which]).FirstOrDefault();

                                // K.czyPomoc blocks adding once the helper limit is reached.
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
                                    if (GlowneZlecenie.imieNazwiskoPomocnika == null)
                                    {
                                        GlowneZlecenie.imieNazwiskoPomocnika = pomoc.imieNazwisko;
                                    }
                                    else
                                        GlowneZlecenie.imieNazwiskoPomocnika += ", " + pomoc.imieNazwisko;

                                    lock (DbSynchro.SyncObject)
                                    {
                                        DbSynchro.db.Insert(GlowneZlecenie);
                                    }
                                }

                                dialog.Dismiss();
                                SzczegolyZlecenia(view);

                            });
                            pomocnicyDialog.SetNegativeButton(Resources.GetString(Resource.String.wszyscy), async (d, args3) =>
                            {
                                foreach (Pomoc item in DbSynchro.db.Table<Pomoc>())
                                {
                                    // If no helper was set before, the string starts with ", "
                                    // because null plus text yields just the text.
                                    GlowneZlecenie.imieNazwiskoPomocnika += ", " + item.imieNazwisko;
                                }

                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Insert(GlowneZlecenie);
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
                        DbSynchro.db.Insert(GlowneZlecenie);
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
            if (((EditText)NazwaWyszukiwaneju).Text.Length > 0)
            {
                // Text with ">" is not saved as a name. In that case the special_column item just
                // gets Wartosc 1.
                if (!NazwaWyszukiwaneju.Text.Contains(">"))
                {
                    NazwaWpisana zmiennaWpisana;

                    nazwaWpisana = ((EditText)NazwaWyszukiwaneju).Text;

                    zmiennaWpisana = DbSynchro.db.Table<NazwaWpisana>().Where(i => i.nazwa == nazwaWpisana).FirstOrDefault();


                    // An existing name with the same text is reused, so each entered text is
                    // stored only once.
                    if (zmiennaWpisana == null)
                    {
                        zmiennaWpisana = new NazwaWpisana();
                        zmiennaWpisana.nazwa = nazwaWpisana;

                        zmiennaWpisana.id = K.generateID();

                        zmiennaWpisana.firma = this.firmaid;

                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Insert(zmiennaWpisana);
                        }
                    }


                    WybranaNazwa = zmiennaWpisana;
                    try
                    {
                        // This targets the first item with special_column 1. If there is none,
                        // FindIndex returns -1, ElementAtOrDefault gives null, and the catch
                        // swallows the error.
                        ListaPozycjiZlecenia.ElementAtOrDefault(ListaPozycjiZlecenia.FindIndex(i => i.towarData.special_column == 1)).towarID = zmiennaWpisana.id;
                        ListaPozycjiZlecenia.ElementAtOrDefault(ListaPozycjiZlecenia.FindIndex(i => i.towarData.special_column == 1)).Nazwa = zmiennaWpisana.nazwa;
                    }
                    catch (System.Exception ex)
                    {
                        var message = ex.Message;
                    }

                    NazwaWyszukiwaneju.RequestFocus();

                    NazwaWyszukiwaneju.ClearFocus();
                    InputMethodManager manager2 = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                    manager2.HideSoftInputFromWindow(inicjalizujNumerSeryjny.WindowToken, HideSoftInputFlags.None);

                    // An id of -555 stops the function before any download or list reset.
                    if (zmiennaWpisana.id == -555)
                        return;
                    if (!Connectivity.IsConnected(kontekst))
                        return;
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
            Window window = ((Activity)this).Window;
            WindowManagerLayoutParams attributes = window.Attributes;
            // The screen stays on for as long as this window is attached.
            attributes.Flags |= WindowManagerFlags.KeepScreenOn;
            window.Attributes = attributes;
        }


        void uzytkownikOnClick(View view)
        {
            DbSynchro.DownloadUsers();                        
            DbSynchro.dajUzytkownikow();

            AndroidX.AppCompat.App.AlertDialog pickoOkno = null;
            var pickoDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(view.Context) { };
            pickoDialog.SetTitle("Klient");

            pickoDialog.SetSingleChoiceItems(DbSynchro.listaUzytkownikow.ToArray(), -1, (object o, DialogClickEventArgs args) =>
            {
                string stringKlient;

                if (true)
                {
                    pChecked = args.Which;

                    stringKlient = DbSynchro.listaUzytkownikow[args.Which];

                    string kontrahent = stringKlient;

                    int test = 0;

                    // The customer id is taken from the display text. For "Name (ID: 42)"
                    // everything up to two characters past the first ':' is cut off, giving 42.
                    // Otherwise the text after the first '(' is used, for example "Name (42)"
                    // gives 42. Convert.ToInt32 throws when the rest is not a number.
                    if (kontrahent.Contains("(ID:"))
                    {
                        test = Convert.ToInt32(kontrahent.Remove(0, stringKlient.IndexOf(':') + 2).Replace(")", string.Empty));
                    }
                    else
                    {
                        test = Convert.ToInt32(kontrahent.Remove(0, stringKlient.IndexOf('(') + 1).Replace(")", string.Empty));
                    }
                        

                    // -3 is the starting marker. It becomes -1 once a recipient is set, and -2
                    // after the data is cleared.
                    GlowneZlecenie.firmaID = -3;

                    GlowneZlecenie.imieNazwiskoPomocnika = null;

                    // Entries containing this number map to the customer with ID 0.
                    if(kontrahent.Contains("29.999.999"))
                    {
                        Klient klient = DbSynchro.db.Table<Klient>().Where(g => g.ID == 0).FirstOrDefault();

                        if (klient != null)
                        {
                            GlowneZlecenie.firmaID = -1;

                            GlowneZlecenie.HandlowiecID = null;
                            GlowneZlecenie.SpecjalistaID = null;
                            GlowneZlecenie.userHandlowiecData = null;
                            GlowneZlecenie.userspecData = null;
                            GlowneZlecenie.glownyAutorIDUzytkownikData = null;

                            GlowneZlecenie.odbiorcaID = klient.ID;
                            GlowneZlecenie.domyslnyAutorUzytkownika = K.o.user.ToUserCache();
                            GlowneZlecenie.odbiorcaData = klient;


                            pickoDialog.SetNegativeButton(Resource.String.WyczyscDaneButton, (v, k) =>
                            {
                                GlowneZlecenie.odbiorcaData = new Klient();
                                GlowneZlecenie.firmaID = -2;
                                lock (DbSynchro.SyncObject)
                                {
                                    DbSynchro.db.Insert(GlowneZlecenie);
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
                        DbSynchro.DownloadKlientID(test);
                        // A departament with this id takes priority over a customer with the same
                        // id.
                        Departament departament = DbSynchro.db.Table<Departament>().Where(d => d.ID == test).FirstOrDefault();
                        if (departament != null)
                        {
                            GlowneZlecenie.firmaID = -1;

                            GlowneZlecenie.HandlowiecID = null;
                            GlowneZlecenie.SpecjalistaID = null;
                            GlowneZlecenie.userHandlowiecData = null;
                            GlowneZlecenie.userspecData = null;
                            GlowneZlecenie.glownyAutorIDUzytkownikData = null;

                            GlowneZlecenie.odbiorcaID = test;
                            GlowneZlecenie.domyslnyAutorUzytkownika = K.o.user.ToUserCache();
                        }
                        else
                        {
                            Klient klient = DbSynchro.db.Table<Klient>().Where(k => k.ID == test).FirstOrDefault();
                            if (klient != null)
                            {

                                // Customers whose userID is in PaczkomatyIodbioryOsobiste go to
                                // the parcel locker flow instead.
                                if (klient.userID.HasValue && PaczkomatyIodbioryOsobiste.Contains((int)klient.userID)
                                   )
                                {
                                    dodajPaczkomat();

                                    pickoOkno.Dismiss();
                                }
                                else
                                {
                                    // pChecked holds the index just tapped. It is compared against
                                    // klient.ID + 1.
                                    if (pChecked == klient.ID + 1)
                                    {
                                        pChecked = -1;
                                        acceptNext = true;
                                        pickoOkno.Dismiss();
                                    }
                                    else
                                    {
                                        GlowneZlecenie.firmaID = -1;

                                        GlowneZlecenie.HandlowiecID = null;
                                        GlowneZlecenie.SpecjalistaID = null;
                                        GlowneZlecenie.userHandlowiecData = null;
                                        GlowneZlecenie.userspecData = null;
                                        GlowneZlecenie.glownyAutorIDUzytkownikData = null;

                                        GlowneZlecenie.odbiorcaID = test;
                                        GlowneZlecenie.domyslnyAutorUzytkownika = K.o.user.ToUserCache();
                                        GlowneZlecenie.odbiorcaData = klient;


                                        pickoDialog.SetNegativeButton(Resource.String.WyczyscDaneButton, (v, k) =>
                                        {
                                            GlowneZlecenie.odbiorcaData = new Klient();
                                            GlowneZlecenie.firmaID = -2;
                                            lock (DbSynchro.SyncObject)
                                            {
                                                DbSynchro.db.Insert(GlowneZlecenie);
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
                            GlowneZlecenie.imieNazwiskoPomocnika = null;
                        }
                    }

                    // The button shows the recipient's name only if no path above asked to go on
                    // to the next step.
                    if (acceptNext == false)
                    {
                            uzytkownikButton.Text = GlowneZlecenie.odbiorcaData.nazwa;
                            Listener.toggle(MFABuzytkownik);
                    }
                }

            });
            pickoDialog.SetPositiveButton(GetString(Resource.String.WybierzIdalej), (c, v) => {
                novi.uzytkownikDialogFunction(pickoDialog);
            });
            pickoOkno = pickoDialog.Show();
        }
    }
}
