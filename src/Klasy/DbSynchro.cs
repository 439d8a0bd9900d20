using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Android.Content;
using FW_Android.Klasy.ConnTest;
using FW_Android.Klasy.Baza;
using Java.Lang;
using Newtonsoft.Json;
using SQLite;

namespace FW_Android.Klasy
{
    static partial class DbSynchro
    {

        /// <summary>
        /// Downloads jobs for the current serwisantID and merges them into the local database. Only
        /// items with wyslijRaport true are processed. An item whose zlecenieID is already stored
        /// is overwritten only when the server copy is newer; any other item is inserted as a new
        /// job unless its status is 99. Nothing is thrown to the caller, because every exception,
        /// including a network failure or a bad response, is swallowed by the outer catch.
        /// </summary>
        public static async Task PobierzZlecenia(Context kontekst)
        {
            try
            {
                Console.WriteLine("Pobierz zlecenie " + DateTime.Now.ToString());
                // With no connection the method only logs its start and end lines and returns.
                if (Connectivity.IsConnected(kontekst))
                {
                    // createDB runs before any table is read, so the db and SyncObject used below
                    // are set up first.
                    createDB(kontekst);

                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(Constans.APIAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        // serwisantID is added to the query string as it stands, with no encoding.
                        HttpResponseMessage response = await client.GetAsync("api/mobileapi/getnewjobs3?serwisantid=" + serwisantID);


                        // Only a 200 reply is parsed; any other status, including another 2xx
                        // code, leaves the database unchanged.
                        if ((int)response.StatusCode == 200)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            // If the body is the JSON literal null, this returns null and the
                            // Count check below throws into the outer catch, so nothing is
                            // written.
                            List<ZleceniaOdbierz> zleceniaOdbierz = JsonConvert.DeserializeObject<List<ZleceniaOdbierz>>(responseBody);

                            if (zleceniaOdbierz.Count > 0)
                            {
                                // The whole merge runs under this one lock, so the nested locks on
                                // SyncObject below re-enter the monitor already held by this
                                // thread and add no extra exclusion.
                                lock (SyncObject)
                                {
                                    // Jobs with wyslijRaport false are skipped entirely, whether
                                    // or not they exist locally.
                                    foreach (var item in zleceniaOdbierz.Where(w => w.wyslijRaport == true))
                                    {
                                        List<Zlecenia> zlecenia = new List<Zlecenia>();
                                        lock (SyncObject)
                                        {
                                            zlecenia = db.Table<Zlecenia>().Where(z => z.zlecenieID == item.zlecenieID).ToList();
                                        }
                                        // If several rows share the zlecenieID, only the first one
                                        // is compared and updated.
                                        if (zlecenia.Count > 0)
                                        {
                                            Zlecenia zlecenieLokalne = zlecenia.First();
                                            // Both modified strings are parsed with DateTime.Parse
                                            // under the device culture; a value that will not
                                            // parse throws and ends the whole sync through the
                                            // outer catch. An equal or older server timestamp
                                            // leaves the local job and all its child rows
                                            // untouched.
                                            if (DateTime.Parse(item.modified) > DateTime.Parse(zlecenieLokalne.modified))
                                            {
                                                zlecenieLokalne.kod = item.kod;
                                                zlecenieLokalne.miasto = item.miasto;
                                                zlecenieLokalne.modified = item.modified;
                                                zlecenieLokalne.nazwaFirmy = item.nazwaFirmy;
                                                zlecenieLokalne.opis = item.opis;
                                                zlecenieLokalne.osoba = item.osoba;
                                                // The collected amount is reset to "0" on every
                                                // refresh rather than copied from the server, unlike
                                                // the insert path, which takes item.pobranaKwota.
                                                // FirmaID, uwagiSerwisanta and uwagkiKlienta are
                                                // also not copied here, so the stored values stay.
                                                zlecenieLokalne.pobranaKwota = "0";
                                                zlecenieLokalne.przelew = item.przelew;
                                                zlecenieLokalne.serwisantID = item.serwisantID;
                                                zlecenieLokalne.status = item.status;
                                                zlecenieLokalne.telefon = item.telefon;
                                                zlecenieLokalne.ulica = item.ulica;
                                                zlecenieLokalne.wyslijRaport = item.wyslijRaport;
                                                zlecenieLokalne.wystawFV = item.wystawFV;
                                                zlecenieLokalne.guid = item.guid;
                                                zlecenieLokalne.sumaKontrolna = item.sumaKontrolna;
                                                zlecenieLokalne.numerZlecenia = item.numerZlecenia;
                                                zlecenieLokalne.lokalizacjaID = item.lokalizacjaID;
                                                zlecenieLokalne.data = item.data;
                                                zlecenieLokalne.rodzaj = item.rodzaj;
                                                zlecenieLokalne.dataDo = item.dataDo;
                                                zlecenieLokalne.lat = item.lat;
                                                zlecenieLokalne.lng = item.lng;
                                                zlecenieLokalne.tasksOpened = item.tasksOpened;
                                                zlecenieLokalne.locationDescryption = item.locationDescryption;
                                                zlecenieLokalne.paymentMethodID = item.paymentMethodID;
                                                zlecenieLokalne.typDokumentu = item.typDokumentu;
                                                zlecenieLokalne.sposobnaliczaniaWartosci = item.sposobnaliczaniaWartosci;
                                                zlecenieLokalne.rabat = item.rabat;
                                                zlecenieLokalne.mechanikID = item.mechanikID;

                                                lock (SyncObject)
                                                {
                                                    // SQLite-net's Update matches the row by its primary
                                                    // key, so zlecenieLokalne must be the row read above and
                                                    // not a new object.
                                                    db.Update(zlecenieLokalne);
                                                }

                                                // For status 50 the existing devices and their extra
                                                // fields are kept, so the server's devices below
                                                // are not inserted again.
                                                if (item.status != 50)
                                                {
                                                    lock (SyncObject)
                                                    {
                                                        // Rows are deleted while the table query is being
                                                        // enumerated; both run on the same connection inside
                                                        // the held lock.
                                                        foreach (var urz in db.Table<UrzadzenieZlecenie>().Where(u => u.zlecenieID == item.zlecenieID))
                                                        {
                                                            db.Delete(urz);
                                                        }
                                                    }
                                                    lock (SyncObject)
                                                    {
                                                        foreach (var ud in db.Table<urzadzeniePolaDodatkowe>().Where(ud => ud.zlecenieID == item.zlecenieID))
                                                        {
                                                            db.Delete(ud);
                                                        }
                                                    }
                                                }


                                                // Devices are stored with the job's zlecenieID and
                                                // guid, not the values on the server device record.
                                                if (item.status != 50 && item.urzadzenieZlecenie != null && item.urzadzenieZlecenie.Count > 0)
                                                {
                                                    foreach (var serervurz in item.urzadzenieZlecenie)
                                                    {

                                                        var urzadzenie = new UrzadzenieZlecenie
                                                        {
                                                            nazwa = serervurz.nazwa,
                                                            opis = serervurz.opis,
                                                            zlecenieID = item.zlecenieID,
                                                            urzadzeniaKlienciID = serervurz.urzadzeniaKlienciID,
                                                            guid = item.guid
                                                        };

                                                        lock (SyncObject)
                                                        {
                                                            // After Insert, SQLite-net writes the generated key
                                                            // back into urzadzenie when the key is
                                                            // auto-increment, so the fields inserted next can
                                                            // point to this device through urzadzenieZlecenieID.
                                                            db.Insert(urzadzenie);
                                                        }

                                                        // A null urzadzeniePolaDodatkowe means no fields.
                                                        // Fields are matched to a device only by
                                                        // urzadzeniaKlienciID, so two devices with the same
                                                        // customer-device ID both receive the same fields.
                                                        if (item.urzadzeniePolaDodatkowe != null && item.urzadzeniePolaDodatkowe.Where(w => w.urzadzeniaKlienciID == serervurz.urzadzeniaKlienciID).ToList().Count > 0)
                                                        {
                                                            foreach (var serverPole in item.urzadzeniePolaDodatkowe.Where(w => w.urzadzeniaKlienciID == serervurz.urzadzeniaKlienciID).ToList())
                                                            {
                                                                var pdod = new urzadzeniePolaDodatkowe
                                                                {
                                                                    edytowalne = serverPole.edytowalne,
                                                                    zlecenieID = serverPole.zlecenieID,
                                                                    modified = serverPole.modified,
                                                                    nazwa = serverPole.nazwa,
                                                                    opis = serverPole.opis,
                                                                    poleId = serverPole.poleId,
                                                                    urzadzeniaKlienciID = serverPole.urzadzeniaKlienciID,
                                                                    urzadzenieZlecenieID = urzadzenie.urzadzenieZlecenieID,
                                                                    wartosc = serverPole.wartosc,
                                                                    rodzaj = serverPole.rodzaj,
                                                                    groupName = serverPole.groupName
                                                                };

                                                                lock (SyncObject)
                                                                {
                                                                    db.Insert(pdod);
                                                                }
                                                            }
                                                        }
                                                    }

                                                }

                                                // Checklists are always cleared for a refreshed job,
                                                // even for status 50, which discards the
                                                // technician's local progress (wykonane,
                                                // opisSerwisanta).
                                                lock (SyncObject)
                                                {
                                                    foreach (var chegClist in db.Table<CheckList>().Where(c => c.zlecenieID == item.zlecenieID))
                                                    {
                                                        db.Delete(chegClist);
                                                    }
                                                }



                                                // A null checkList means no checklists.
                                                if (item.checkList != null && item.checkList.Count > 0)
                                                {
                                                    foreach (var chklst in item.checkList)
                                                    {
                                                        int c = 0;
                                                        lock (SyncObject)
                                                        {
                                                            // The duplicate check looks at checkListID across
                                                            // all jobs, not only this one, so an ID still stored
                                                            // under another job is never inserted here.
                                                            c = db.Table<CheckList>().Where(ch => ch.checkListID == chklst.checkListID).Count();
                                                        }

                                                        if (c == 0)
                                                        {
                                                            // A refreshed checklist always starts undone with an
                                                            // empty technician note.
                                                            CheckList chk = new CheckList
                                                            {
                                                                checkListID = chklst.checkListID,
                                                                guid = chklst.guid,
                                                                modified = chklst.modified,
                                                                nazwa = chklst.nazwa,
                                                                opis = chklst.opis,
                                                                opisSerwisanta = "",
                                                                wykonane = false,
                                                                zlecenieID = item.zlecenieID,
                                                                urzadzenieID = chklst.urzadzenieID,
                                                                required = chklst.required,
                                                                picture = chklst.picture
                                                            };
                                                            lock (SyncObject)
                                                            {
                                                                db.Insert(chk);
                                                            }
                                                        }
                                                    }
                                                }



                                            }

                                        }
                                        else
                                        {
                                            // An unknown job with status 99 is never inserted.
                                            if (item.status != 99)
                                            {
                                                // Any failure while inserting a new job is swallowed
                                                // and the loop moves on to the next item. Rows
                                                // inserted before the failure stay, because there is
                                                // no transaction, so a job can be stored without
                                                // some of its devices or checklists.
                                                try
                                                {
                                                    var noweZlecenie = new Zlecenia
                                                    {
                                                        data = item.data,
                                                        FirmaID = item.FirmaID,
                                                        guid = item.guid,
                                                        kod = item.kod,
                                                        miasto = item.miasto,
                                                        modified = item.modified,
                                                        nazwaFirmy = item.nazwaFirmy,
                                                        numerZlecenia = item.numerZlecenia,
                                                        opis = item.opis,
                                                        osoba = item.osoba,
                                                        pobranaKwota = item.pobranaKwota,
                                                        przelew = item.przelew,
                                                        serwisantID = item.serwisantID,
                                                        status = item.status,
                                                        sumaKontrolna = item.sumaKontrolna,
                                                        telefon = item.telefon,
                                                        ulica = item.ulica,
                                                        uwagiSerwisanta = item.uwagiSerwisanta,
                                                        uwagkiKlienta = item.uwagkiKlienta,
                                                        wyslijRaport = item.wyslijRaport,
                                                        wystawFV = item.wystawFV,
                                                        zlecenieID = item.zlecenieID,
                                                        lokalizacjaID = item.lokalizacjaID,
                                                        rodzaj = item.rodzaj,
                                                        dataDo = item.dataDo,
                                                        lat = item.lat,
                                                        lng = item.lng,
                                                        tasksOpened = item.tasksOpened,
                                                        locationDescryption = item.locationDescryption,
                                                        paymentMethodID = item.paymentMethodID,
                                                        typDokumentu = item.typDokumentu,
                                                        sposobnaliczaniaWartosci = item.sposobnaliczaniaWartosci,
                                                        rabat = item.rabat,
                                                        mechanikID = item.mechanikID
                                                    };
                                                    lock (SyncObject)
                                                    {
                                                        // The job keeps the server's zlecenieID, which later
                                                        // syncs use to find it.
                                                        db.Insert(noweZlecenie);
                                                    }
                                                    // Alerts are inserted without taking the lock; the
                                                    // outer lock already held covers them. A null
                                                    // jobAlerts list means no alerts.
                                                    foreach (var jobMobileAlerts in item.jobAlerts ?? new List<jobsMobileAlerts>())
                                                    {
                                                        db.Insert(new jobsMobileAlerts
                                                        {
                                                            message = jobMobileAlerts.message,
                                                            jobID = jobMobileAlerts.jobID,
                                                        });
                                                    }
                                                    if (item.urzadzenieZlecenie != null && item.urzadzenieZlecenie.Count > 0)
                                                    {
                                                        foreach (var serervurz in item.urzadzenieZlecenie)
                                                        {
                                                            // Unlike the update path, a new device takes
                                                            // zlecenieID and guid from the server device record.
                                                            var urzadzenie = new UrzadzenieZlecenie
                                                            {
                                                                nazwa = serervurz.nazwa,
                                                                opis = serervurz.opis,
                                                                zlecenieID = serervurz.zlecenieID,
                                                                urzadzeniaKlienciID = serervurz.urzadzeniaKlienciID,
                                                                guid = serervurz.guid
                                                            };
                                                            lock (SyncObject)
                                                            {
                                                                db.Insert(urzadzenie);
                                                            }
                                                            // Field lookup is the same as on the update path,
                                                            // but without the Count guard. A null
                                                            // urzadzeniePolaDodatkowe means no fields.
                                                            foreach (var itemPole in (item.urzadzeniePolaDodatkowe ?? new List<urzadzeniePolaDodatkowe>()).Where(w => w.urzadzeniaKlienciID == serervurz.urzadzeniaKlienciID).ToList())
                                                            {
                                                                var Uzadzeniepole = new urzadzeniePolaDodatkowe
                                                                {
                                                                    edytowalne = itemPole.edytowalne,
                                                                    zlecenieID = itemPole.zlecenieID,
                                                                    modified = itemPole.modified,
                                                                    nazwa = itemPole.nazwa,
                                                                    opis = itemPole.opis,
                                                                    poleId = itemPole.poleId,
                                                                    urzadzeniaKlienciID = itemPole.urzadzeniaKlienciID,
                                                                    urzadzenieZlecenieID = urzadzenie.urzadzenieZlecenieID,
                                                                    wartosc = itemPole.wartosc,
                                                                    rodzaj = itemPole.rodzaj,
                                                                    groupName = itemPole.groupName
                                                                };
                                                                lock (SyncObject)
                                                                {
                                                                    db.Insert(Uzadzeniepole);
                                                                }

                                                            }
                                                        }

                                                    }

                                                    // New checklists are not checked for duplicate
                                                    // checkListID, and they keep the server's
                                                    // opisSerwisanta while wykonane is forced to false.
                                                    foreach (var itemCheckList in item.checkList ?? new List<CheckList>())
                                                    {
                                                        CheckList chk = new CheckList
                                                        {
                                                            guid = itemCheckList.guid,
                                                            checkListID = itemCheckList.checkListID,
                                                            modified = itemCheckList.modified,
                                                            nazwa = itemCheckList.nazwa,
                                                            opis = itemCheckList.opis,
                                                            opisSerwisanta = itemCheckList.opisSerwisanta,
                                                            wykonane = false,
                                                            zlecenieID = itemCheckList.zlecenieID,
                                                            urzadzenieID = itemCheckList.urzadzenieID,
                                                            required = itemCheckList.required,
                                                            picture = itemCheckList.picture
                                                        };
                                                        lock (SyncObject)
                                                        {
                                                            db.Insert(chk);
                                                        }
                                                    }
                                                }
                                                catch (System.Exception)
                                                {

                                                }
                                            }
                                        }
                                    }
                                }




                            }

                        }


                    }
                }
                // Reached only when nothing threw, including the offline case.
                Console.WriteLine("Pobierz zlecenie koniec" + DateTime.Now.ToString());
            }
            catch (System.Exception)
            {


            }


        }

        /// <summary>
        /// True while a job synchronization runs, so that only one runs at a time.
        /// </summary>
        public static bool idzieSynchro;

        /// <summary>
        /// Asks the server for the current version of the app; the answer is the JSON string of
        /// the version number.
        /// </summary>
        public static async Task<string> VersionCheck(Context kontekst)
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Constans.APIAddress);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await client.GetAsync("api/mobileapi/versioncheck");
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Fetches the logged-in technician's data, sets serwisantID and firmaid for the sync calls
        /// and keeps the technician's name in the "daneSerwisanta" preference.
        /// </summary>
        public static async Task PobierzDaneSerwisanta(Context kontekst, int serwisantid)
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            serwisantID = serwisantid;
            firmaid = prefs.GetInt("firmaid", firmaid);
            var dane = await PobierzZSerwera<Dictionary<string, object>>("api/mobileapi/pobierzdaneserwisanta?serwisantid=" + serwisantid);
            if (dane != null)
            {
                firmaid = Convert.ToInt32(dane["firmaid"]);
                prefs.Edit().PutString("daneSerwisanta", dane["ImieNazwisko"].ToString()).Commit();
            }
        }

        /// <summary>
        /// The job part of the sync: new and changed jobs from the server, then the jobs the
        /// office deleted.
        /// </summary>
        public static async Task synchronizujZlecenia(Context kontekst)
        {
            await PobierzZlecenia(kontekst);
            updateZleceniaAsync(kontekst);
            await SynchroDeleted(kontekst);
            await UsunZlecenia(kontekst);
        }

        /// <summary>
        /// Full sync: jobs, notes, products, the company's settings and the lookup tables the
        /// screens read. With komunikat the end is told with a toast.
        /// </summary>
        public static async Task SynchronizacjaPelna(Context kontekst, bool komunikat)
        {
            await synchronizujZlecenia(kontekst);
            SynchroUwag(kontekst);
            await pobierzTowary(kontekst);
            await PobierzUstawienia(kontekst);
            await PobierzMagazynProducts(kontekst);
            if (komunikat)
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Android.Widget.Toast.MakeText(kontekst, kontekst.Resources.GetString(Resource.String.synchronizacja_koniec), Android.Widget.ToastLength.Short).Show());
        }

        /// <summary>
        /// The company's settings row and its payment methods, kinds of material release and
        /// leave reasons. The local products watermark of the settings row is kept.
        /// </summary>
        public static async Task PobierzUstawienia(Context kontekst)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            createDB(kontekst);
            ustawienia serwer = await PobierzZSerwera<ustawienia>("api/mobileapi/pobierzustawienia?firmaid=" + firmaid);
            if (serwer != null)
                lock (SyncObject)
                {
                    ustawienia lokalne = db.Table<ustawienia>().FirstOrDefault();
                    if (lokalne != null)
                    {
                        serwer.id = lokalne.id;
                        serwer.lastTowaryUpdate = lokalne.lastTowaryUpdate;
                        serwer.prdouctAddLastSync = lokalne.prdouctAddLastSync;
                        db.Update(serwer);
                    }
                    else
                        db.Insert(serwer);
                }
            ZastapTabele(await PobierzZSerwera<List<PaymentMethods>>("api/mobileapi/pobierzpaymentmethods?firmaid=" + firmaid));
            ZastapTabele(await PobierzZSerwera<List<TypeOfProRele>>("api/mobileapi/pobierztypeofprorele?firmaid=" + firmaid));
            ZastapTabele(await PobierzZSerwera<List<LeaveOfAbsenceReasons>>("api/mobileapi/pobierzleaveofabsencereasons?firmaid=" + firmaid));
        }

        /// <summary>
        /// The technician's storages and what they hold.
        /// </summary>
        public static async Task PobierzMagazynProducts(Context kontekst)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            createDB(kontekst);
            var magazyny = await PobierzZSerwera<Dictionary<string, Newtonsoft.Json.Linq.JArray>>("api/mobileapi/pobierzmagazynproducts?serwisantid=" + serwisantID);
            if (magazyny == null)
                return;
            ZastapTabele(magazyny["MobileStorage"].ToObject<List<MobileStorage>>());
            ZastapTabele(magazyny["MobileStorageProducts"].ToObject<List<MobileStorageProducts>>());
        }

        /// <summary>
        /// GET of a server call, read as T; the default of T when the server does not answer 200
        /// or cannot be reached.
        /// </summary>
        static async Task<T> PobierzZSerwera<T>(string adres)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpResponseMessage response = await client.GetAsync(adres);
                    if ((int)response.StatusCode != 200)
                        return default(T);
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (System.Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Replaces a lookup table with the server's rows; nothing changes when the server gave none.
        /// </summary>
        static void ZastapTabele<T>(List<T> wiersze)
        {
            if (wiersze == null)
                return;
            lock (SyncObject)
            {
                db.DeleteAll<T>();
                db.InsertAll(wiersze);
            }
        }

        /// <summary>
        /// Sends a note of a job that was already sent; true when the server took it.
        /// </summary>
        public static async Task<bool> AddComment(Context kontekst, Uwagi uwaga)
        {
            return await WyslijDoSerwera("api/mobileapi/addcomment", uwaga);
        }

        /// <summary>
        /// The catalogue for a job: the company's products as TowaryWidok with the job's quantity
        /// ("0" for those not on the job), those on the job first, then by name. A filter keeps the
        /// products whose name, code or EAN contains it (any case). Never null.
        /// </summary>
        public static List<TowaryWidok> LadujTowary(Context kontekst, int zlecenieID, string filter)
        {
            int firma = kontekst.GetSharedPreferences("Fieldworker", FileCreationMode.Private).GetInt("firmaid", firmaid);
            List<Towary> towary;
            List<ZlecenieTowary> naZleceniu;
            lock (SyncObject)
            {
                towary = db.Table<Towary>().Where(t => t.FirmaID == firma && !t.deleted).ToList();
                naZleceniu = db.Table<ZlecenieTowary>().Where(z => z.ZlecenieId == zlecenieID).ToList();
            }
            if (!string.IsNullOrEmpty(filter))
                towary = towary.Where(t => new[] { t.nazwa, t.kod, t.ean }.Any(p => p != null && p.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            return towary.Select(t =>
            {
                ZlecenieTowary zt = naZleceniu.FirstOrDefault(z => z.TowarID == t.magazynID);
                return new TowaryWidok { nazwa = t.nazwa, imgUrl = t.imgUrl, kod = t.kod, ean = t.ean, twoarID = t.magazynID, ile = zt != null ? zt.ile : "0", TypeOfProReleID = zt != null ? zt.TypeOfProReleID : 0 };
            }).OrderBy(w => naZleceniu.Any(z => z.TowarID == w.twoarID) ? 0 : 1).ThenBy(w => w.nazwa).ToList();
        }

        /// <summary>
        /// The jobs the office offers the technician to accept or refuse; null when offline or
        /// when the server does not answer.
        /// </summary>
        public static async Task<List<API.JobsToAccept>> GetJobsToAccept(Context kontekst)
        {
            if (!Connectivity.IsConnected(kontekst))
                return null;
            return await PobierzZSerwera<List<API.JobsToAccept>>("api/mobileapi/getjobstoaccept?serwisantid=" + serwisantID);
        }

        /// <summary>
        /// The technician's answer to an offer; true when the server took it. An accepted job
        /// comes down with the next job download.
        /// </summary>
        public static async Task<bool> AcceptJob(API.AcceptJobInfo odpowiedz)
        {
            return await WyslijDoSerwera("api/mobileapi/acceptjob", odpowiedz);
        }

        /// <summary>
        /// The jobs waiting in the company's buffer; null when offline or when the server does not
        /// answer.
        /// </summary>
        public static async Task<List<API.Buffor>> GetBuffor(Context kontekst)
        {
            if (!Connectivity.IsConnected(kontekst))
                return null;
            return await PobierzZSerwera<List<API.Buffor>>("api/mobileapi/getbuffor?firmaid=" + firmaid);
        }

        /// <summary>
        /// Takes a job from the buffer; false when the server did not give it (taken by someone
        /// else, or not reached).
        /// </summary>
        public static async Task<bool> GrabBufforJob(API.GrabBufforJob zlecenie)
        {
            return await WyslijDoSerwera("api/mobileapi/grabbufforjob", zlecenie);
        }

        /// <summary>
        /// Sends a job the technician made on the phone; true when the server took it.
        /// </summary>
        public static async Task<bool> AddNewJob(API.AddNewJob zlecenie)
        {
            return await WyslijDoSerwera("api/mobileapi/addnewjob", zlecenie);
        }

        /// <summary>
        /// The devices of a customer; null when offline or when the server does not answer.
        /// </summary>
        public static async Task<List<API.maszynyLista>> PobierzUrzadzenia(Context kontekst, int kontrahentID)
        {
            if (!Connectivity.IsConnected(kontekst))
                return null;
            return await PobierzZSerwera<List<API.maszynyLista>>("api/mobileapi/pobierzurzadzenia?kontrahentid=" + kontrahentID);
        }

        /// <summary>
        /// The documents the office keeps for a job (by its guid); empty when there are none or the
        /// server does not answer.
        /// </summary>
        public static async Task<List<API.DokumentyWidok>> GetDocs(string zlecenieGuid)
        {
            return await PobierzZSerwera<List<API.DokumentyWidok>>("api/mobileapi/getdocs?zlecenieGuid=" + zlecenieGuid) ?? new List<API.DokumentyWidok>();
        }

        /// <summary>
        /// Registers a file the technician uploaded to the job's container; true when the server
        /// took it.
        /// </summary>
        public static async Task<bool> AddFileToJob(API.AddJobFileAPI plik)
        {
            return await WyslijDoSerwera("api/mobileapi/addfiletojob", plik);
        }

        /// <summary>
        /// POST of an object as JSON to a server call; true when the server answered 200.
        /// </summary>
        static async Task<bool> WyslijDoSerwera(string adres, object obiekt)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(obiekt), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(adres, content);
                    return (int)response.StatusCode == 200;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one position of the technician at once; the office keeps it for the map.
        /// </summary>
        public static async Task WyslijPozycjeGPS(Context kontekst, FW_Android.Klasy.GPS.PozycjaGPS pozycja)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Constans.APIAddress);
                HttpContent content = new StringContent(JsonConvert.SerializeObject(pozycja), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync("api/mobileapi/wyslijpozycjegps", content);
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Reports an error of the phone to the office, with where it happened.
        /// </summary>
        public static async void LogowanieError(Context kontekst, System.Exception blad, string miejsce)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            var wpis = new { serwisantID = serwisantID, firmaID = firmaid, miejsce = miejsce, blad = blad.Message, data = DateTime.Now };
            await WyslijDoSerwera("api/mobileapi/logowanieerror", wpis);
        }

        /// <summary>
        /// Tells the office that the technician's GPS is off.
        /// </summary>
        public static void powiadomienieGPS(Context kontekst)
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            // Kind 1 of the office's notifications: the technician's location is switched off.
            new Powiadomienia().Wyslij(prefs.GetInt("firmaid", 0), 1, prefs.GetInt("serwisantid", 0), kontekst);
        }

        /// <summary>
        /// Sends the finished (98) and interrupted (49) jobs with WyslijPozycje, waits until it is
        /// done, then downloads the jobs.
        /// </summary>
        public static async Task SynchroTryb(Context kontekst)
        {
            WyslijPozycje(kontekst);
            while (idzieSynchro)
                await Task.Delay(100);
            await PobierzZlecenia(kontekst);
        }

        /// <summary>
        /// The company's extra statuses of a job (Text to show, Value = the status's Guid); empty
        /// when the server cannot be reached.
        /// </summary>
        public static async Task<List<API.SelectList>> PobierzExtraStatusy(Context kontekst)
        {
            return await PobierzZSerwera<List<API.SelectList>>("api/mobileapi/pobierzextrastatusy?firmaid=" + firmaid) ?? new List<API.SelectList>();
        }

        /// <summary>
        /// Gives a job one of the company's extra statuses; true when the server took it.
        /// </summary>
        public static async Task<bool> changeExtraStatus(Context kontekst, API.changeStatusModel change)
        {
            return await WyslijDoSerwera("api/mobileapi/changeextrastatus", change);
        }

        /// <summary>
        /// The customers and departments of the company, as dajUzytkownikow lists them.
        /// </summary>
        public static List<string> listaUzytkownikow = new List<string>();

        /// <summary>
        /// Downloads the company's customers and departments into Klient and Departament before it
        /// returns (the request runs off the calling thread); the tables stay as they were when
        /// the server cannot be reached.
        /// </summary>
        public static void DownloadUsers()
        {
            var dane = Task.Run(() => PobierzZSerwera<Dictionary<string, Newtonsoft.Json.Linq.JArray>>("api/mobileapi/downloadusers?firmaid=" + firmaid)).Result;
            if (dane == null)
                return;
            ZastapTabele(dane["Klienci"].ToObject<List<Klient>>());
            ZastapTabele(dane["Departamenty"].ToObject<List<Departament>>());
        }

        /// <summary>
        /// Fills listaUzytkownikow from the local tables: "name (ID: n)" for a customer,
        /// "name (n)" for a department.
        /// </summary>
        public static void dajUzytkownikow()
        {
            lock (SyncObject)
            {
                listaUzytkownikow = db.Table<Klient>().OrderBy(k => k.ID).ToList().Select(k => k.nazwa + " (ID: " + k.ID + ")")
                    .Concat(db.Table<Departament>().OrderBy(d => d.ID).ToList().Select(d => d.nazwa + " (" + d.ID + ")")).ToList();
            }
        }

        /// <summary>
        /// Downloads one customer again, before it returns.
        /// </summary>
        public static void DownloadKlientID(int id)
        {
            Klient klient = Task.Run(() => PobierzZSerwera<Klient>("api/mobileapi/downloadklientid?id=" + id)).Result;
            if (klient == null)
                return;
            lock (SyncObject)
                db.InsertOrReplace(klient);
        }

        /// <summary>
        /// Downloads the system names the office keeps for the job's company; names not stored
        /// yet are added.
        /// </summary>
        public static async Task DownloadZlecenieName(Context kontekst, int zlecenieID)
        {
            List<NazwaWpisana> nazwy = await PobierzZSerwera<List<NazwaWpisana>>("api/mobileapi/downloadzleceniename?zlecenieid=" + zlecenieID);
            if (nazwy == null)
                return;
            lock (SyncObject)
            {
                foreach (NazwaWpisana nazwa in nazwy)
                    if (!db.Table<NazwaWpisana>().Where(n => n.nazwa == nazwa.nazwa).Any())
                        db.InsertOrReplace(nazwa);
            }
        }

        /// <summary>
        /// The helpers of the company (Pomoc).
        /// </summary>
        public static async Task PobierzPomocnikow(Context kontekst)
        {
            ZastapTabele(await PobierzZSerwera<List<Pomoc>>("api/mobileapi/pobierzpomocnikow?firmaid=" + firmaid));
        }

        /// <summary>
        /// A text made fit for a file name: every character other than a letter, a digit, '-' or
        /// '_' becomes '_' ("13.12.2026 19:05:18" gives "13_12_2026_19_05_18").
        /// </summary>
        public static string FileNameCheck(string nazwa)
        {
            return new string(nazwa.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_').ToArray());
        }

        /// <summary>
        /// Sends the handover protocols (Ralvolix) kept on the phone; the server keeps each by its
        /// guid, so a protocol sent again replaces the one sent before.
        /// </summary>
        public static async Task RalvoLix(Context kontekst)
        {
            List<Ralvolix> protokoly;
            lock (SyncObject)
                protokoly = db.Table<Ralvolix>().ToList();
            if (protokoly.Count > 0)
                await WyslijDoSerwera("api/mobileapi/ralvolix", protokoly);
        }

        /// <summary>
        /// Sends the work time rows kept on the phone (as WorkTimeAPI) and the leave requests (as
        /// LoaAPI); the server keeps each row once, so rows sent before may go again.
        /// </summary>
        public static async Task WorkTimeSheetSync(Context kontekst)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            createDB(kontekst);
            var kultura = System.Globalization.CultureInfo.InvariantCulture;
            List<WorkTimeAPI> workTime;
            List<LoaAPI> loa;
            lock (SyncObject)
            {
                workTime = db.Table<WorkTime>().ToList().Select(w => new WorkTimeAPI
                {
                    firmaID = w.firmaID,
                    userID = w.userID,
                    startDate = w.startDate.ToString("yyyy-MM-dd HH:mm:ss", kultura),
                    latid = w.latid,
                    longt = w.longt,
                    GPSdesc = w.GPSdesc,
                    status = w.status,
                    CheckSum = w.CheckSum
                }).ToList();
                loa = db.Table<LeaveOfAbsence>().ToList().Select(l => new LoaAPI
                {
                    userID = l.userID,
                    dateF = l.dateF.ToString("yyyy-MM-dd", kultura),
                    dateT = l.dateT.ToString("yyyy-MM-dd", kultura),
                    reeasonID = l.loarID,
                    modified = l.modified.ToString("yyyy-MM-dd HH:mm:ss", kultura)
                }).ToList();
            }
            await WyslijDoSerwera("api/mobileapi/worktimesheetsync", new { WorkTimeAPI = workTime, LoaAPI = loa });
        }

        /// <summary>
        /// Sends the job's part orders not sent yet, each with its parts, to the office. The
        /// server answers with the orders as it stored them, numbered; each is then stored as sent
        /// with its number and the server's lines.
        /// </summary>
        public static async Task SendPartOrders(Context kontekst, int zlecenieID)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            List<ApiOrder> zamowienia = new List<ApiOrder>();
            lock (SyncObject)
            {
                foreach (Order order in db.Table<Order>().Where(o => o.zlecenieID == zlecenieID && !o.send).ToList())
                {
                    zamowienia.Add(new ApiOrder()
                    {
                        date = order.date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                        delivery = order.delivery,
                        zlecenieID = order.zlecenieID,
                        send = order.send,
                        modified = order.modified.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                        orderID = order.orderID,
                        partOrderID = order.partOrderID,
                        phoneOrderID = order.phoneOrderID,
                        ApiOrderProductList = db.Table<OrderPartList>().Where(p => p.phoneOrderID == order.phoneOrderID).ToList()
                            .Select(p => new ApiOrderProductList() { qnty = p.qnty, name = p.name, modified = p.modified, partOrderListID = p.partOrderListID, partOrderID = p.partOrderID }).ToList()
                    });
                }
            }
            if (zamowienia.Count == 0)
                return;
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(zamowienia), System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync("api/mobileapi/sendpartorders", content);
                    if ((int)response.StatusCode != 200)
                        return;
                    List<ApiOrder> zapisane = JsonConvert.DeserializeObject<List<ApiOrder>>(await response.Content.ReadAsStringAsync());
                    lock (SyncObject)
                    {
                        foreach (ApiOrder zapisaneZamowienie in zapisane)
                            ZapiszZamowienie(zapisaneZamowienie, db.Table<Order>().Where(o => o.phoneOrderID == zapisaneZamowienie.phoneOrderID).FirstOrDefault());
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Downloads the technician's part orders as the office holds them (number, delivery
        /// date, parts) and updates the stored orders, matched on the office's partOrderID; an
        /// order the phone does not hold is added.
        /// </summary>
        public static async Task GetPartOrdersList(Context kontekst)
        {
            if (!Connectivity.IsConnected(kontekst))
                return;
            createDB(kontekst);
            List<ApiOrder> zamowienia = await PobierzZSerwera<List<ApiOrder>>("api/mobileapi/getpartorderslist?serwisantid=" + serwisantID);
            if (zamowienia == null)
                return;
            lock (SyncObject)
            {
                foreach (ApiOrder zamowienie in zamowienia)
                    ZapiszZamowienie(zamowienie, db.Table<Order>().Where(o => o.partOrderID == zamowienie.partOrderID).FirstOrDefault());
            }
        }

        /// <summary>
        /// Writes an order as the office holds it over the stored one (a new row when order is
        /// null) and replaces the stored lines with the office's when it gave them. Call under
        /// SyncObject.
        /// </summary>
        static void ZapiszZamowienie(ApiOrder zamowienie, Order order)
        {
            if (order == null)
                order = new Order();
            order.date = Convert.ToDateTime(zamowienie.date, System.Globalization.CultureInfo.InvariantCulture);
            order.delivery = zamowienie.delivery;
            order.zlecenieID = zamowienie.zlecenieID;
            order.send = zamowienie.send;
            order.modified = Convert.ToDateTime(zamowienie.modified, System.Globalization.CultureInfo.InvariantCulture);
            order.partOrderID = zamowienie.partOrderID;
            order.orderID = zamowienie.orderID;
            if (order.phoneOrderID == 0)
                db.Insert(order);
            else
                db.Update(order);
            if (zamowienie.ApiOrderProductList == null)
                return;
            db.Table<OrderPartList>().Delete(p => p.phoneOrderID == order.phoneOrderID);
            foreach (ApiOrderProductList p in zamowienie.ApiOrderProductList)
                db.Insert(new OrderPartList() { phoneOrderID = order.phoneOrderID, qnty = p.qnty, name = p.name, modified = p.modified, partOrderListID = p.partOrderListID, partOrderID = p.partOrderID });
        }

        /// <summary>
        /// The past visits of the job's customer, newest first; null when the server does not
        /// answer.
        /// </summary>
        public static async Task<List<ListaDzienHistoria>> PobierzHistorie(Context kontekst, int zlecenieID)
        {
            return await PobierzZSerwera<List<ListaDzienHistoria>>("api/mobileapi/pobierzhistorie?zlecenieID=" + zlecenieID);
        }
    }
}
