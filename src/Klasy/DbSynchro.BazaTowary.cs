/*
 * Keeps a local SQLite copy of products, notes and jobs in step with a web API. createDB, through
 * pathToDB and createServerDB, first copies a seeded database from the app's assets into private
 * storage when no large enough copy is there, then opens the static db connection that the other
 * methods use. pobierzTowary and updateZleceniaAsync each call createDB before touching db, query
 * the API over HttpClient and merge the returned rows, while zapiszUwagi merges a note list it is
 * given. Most reads and writes of db are wrapped in a lock on SyncObject. The products sync moves
 * a lastTowaryUpdate watermark in the ustawienia table forward so the next request asks only for
 * newer changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android;
using Android.Content;
using SQLite;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using FFImageLoading;
using Java.Nio.Channels;
using Xamarin.Essentials;

namespace FW_Android.Klasy
{
    static partial class DbSynchro
    {
        /// <summary>
        /// Filters which jobs updateZleceniaAsync reports to the server; only local jobs whose
        /// serwisantID equals this value are sent.
        /// </summary>
        static int serwisantID;
        /// <summary>
        /// Company id sent as the firmaid query parameter of the products request.
        /// </summary>
        static int firmaid = 1;
        public static async void createDB(Context kontekst)
        {
            lock (SyncObject)
            {
                System.Console.WriteLine("SERWISANT");
                
            }
            // pathToDB also copies the bundled database into place when needed, so the file is
            // ready before SQLiteConnection opens it.
            string dbPath = pathToDB(Constans.DBFileName, kontekst);
            bool createTables = false;
            // The first call opens the shared connection and later calls keep it, so callers
            // must use db only after createDB has run.
            if (db == null)
                db = new SQLiteConnection(dbPath);
            // An empty table list for "serwisant" means the opened file has no such table. When
            // the table exists, the method returns with db set to the shared connection.
            if (db.GetTableInfo("serwisant").Count == 0)
            {
                createTables = true;
            }
            if (!createTables)
                return;
           
        }
        static string pathToDB(string filename, Context kontekst)
        {
            // The database lives in the app's private files directory, the same folder
            // DoesFileExist2 checks.
            string folder = kontekst.FilesDir.AbsolutePath;
            string path = System.IO.Path.Combine(folder, filename);
            createServerDB(filename, path, kontekst);
            return path;
        }
        static private void createServerDB(string filename, string path, Context kontekst)
        {
            // Copying happens only when DoesFileExist2 reports no usable file; a copy that is
            // already present and large enough is left as is, so local changes survive restarts.
            if (!DoesFileExist2(filename, kontekst)) //nie ma w lokazicacji osobistej appki
            {
                using (System.IO.BinaryReader br = new System.IO.BinaryReader(kontekst.Assets.Open(filename)))
                {
                    try
                    {
                        // File.Create truncates any existing file at path, so an undersized
                        // leftover is replaced by the full asset.
                        using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(File.Create(path)))
                        {
                            byte[] buffer = new byte[2048];
                            int length = 0;
                            // Reads in 2048-byte chunks and writes only the bytes actually read,
                            // so a 5000-byte asset goes out as 2048, 2048 and 904 bytes with no
                            // stale buffer data at the end.
                            while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                bw.Write(buffer, 0, length);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Treats the file as present only when it exists and is at least 40000 bytes. A missing
        /// file and, for example, a 0-byte file both return false, which makes createServerDB copy
        /// the asset again.
        /// </summary>
        public static bool DoesFileExist2(string file, Context kontekst) //sprawdzanie czy istnieje plik w pamieci telefonu
        {
            bool IsFileExist = false;
            System.IO.FileInfo info = new System.IO.FileInfo(kontekst.FilesDir.AbsolutePath + "/" + file);
            if (info.Exists)
            {
                if (info.Length >= 40000)
                {
                    IsFileExist = true;
                }
            }
            return IsFileExist;
        }
        /// <summary>
        /// Shared connection opened by createDB; it stays null until createDB has run.
        /// </summary>
        public static SQLiteConnection db;
        /// <summary>
        /// Lock object that serialises access to db between the sync methods.
        /// </summary>
        public static readonly object SyncObject = new Object();
        public static async Task wylaczanie(Android.Content.Context kontekst)
        {

            // Only waits 100 ms; the context argument is not used.
            await System.Threading.Tasks.Task.Delay(100);

        }
        public static async Task pobierzTowary(Android.Content.Context kontekst)
        {
            // Without a network connection the method returns at once and the database is not
            // touched.
            if (!ConnTest.Connectivity.IsConnected(kontekst))
                return;
            try
            {
                System.Console.WriteLine("WSZEDŁEM W POBIERZTOWARY!!!!!!" + DateTime.Now.ToString());
                createDB(kontekst);
                using (var client = new HttpClient())
                {
                    string data = "1900-01-01 00:00:00";
                    lock (SyncObject)
                    {
                        // The request date is the newest lastTowaryUpdate in ustawienia, formatted
                        // to the minute. A stamp that was never set is DateTime.MinValue, which
                        // formats with year 0001, so it is swapped for the fixed fallback date and
                        // the server is asked for everything.
                        data = db.Table<FW_Android.Klasy.Baza.ustawienia>().Max(t => t.lastTowaryUpdate).ToString("yyyy-MM-dd HH:mm");
                        if (data.Contains("0001"))
                            data = "1900-01-01 01:00";
                    }
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new
                         System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // The request carries firmaid and the watermark date. Only an HTTP 200
                    // response is processed, and any other status leaves the database as it was.
                    HttpResponseMessage response = await client.GetAsync("api/mobileapi/pobierztowary2?firmaid=" + firmaid.ToString() + "&data=" + data);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        System.Console.WriteLine(content);
                        // Each returned product is matched to local rows by magazynID, and only
                        // the first match is used.
                        List<FW_Android.Klasy.Baza.Towary> deserialized = JsonConvert.DeserializeObject<List<FW_Android.Klasy.Baza.Towary>>(content);
                        foreach (var towar in deserialized)
                        {
                            List<FW_Android.Klasy.Baza.Towary> dane = new List<FW_Android.Klasy.Baza.Towary>();
                            lock (SyncObject)
                                dane = db.Table<FW_Android.Klasy.Baza.Towary>().Where(t => t.magazynID == towar.magazynID).ToList();
                            if (dane.Count > 0)
                            {
                                // Server data wins only when its modified stamp is strictly newer.
                                // Equal or older stamps skip the field copy and only move the
                                // watermark forward.
                                if (DateTime.Parse(dane.First().modified) < DateTime.Parse(towar.modified))
                                {
                                    if (!towar.deleted)
                                    {
                                        FW_Android.Klasy.Baza.Towary istniejacy = dane.First();
                                        // Only these six fields are copied onto the stored row, so
                                        // its other local columns keep their values.
                                        istniejacy.imgUrl = towar.imgUrl;
                                        istniejacy.cena = towar.cena;
                                        istniejacy.kod = towar.kod;
                                        istniejacy.modified = towar.modified;
                                        istniejacy.nazwa = towar.nazwa;
                                        istniejacy.ean = towar.ean;
                                        lock (SyncObject)
                                        {
                                            db.Update(istniejacy);
                                            // The break after the first pass means only the first
                                            // ustawienia row is read. If its stamp is older than
                                            // the product's modified value it is raised to that
                                            // value, and the other rows are never changed.
                                            foreach (var ustawienie in db.Table<FW_Android.Klasy.Baza.ustawienia>().ToList())
                                            {
                                                if (ustawienie.lastTowaryUpdate < DateTime.Parse(towar.modified))
                                                {
                                                    ustawienie.lastTowaryUpdate = DateTime.Parse(towar.modified);
                                                    db.Update(ustawienie);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Deleting removes the stored row and leaves
                                        // lastTowaryUpdate unchanged.
                                        db.Delete(dane.FirstOrDefault());
                                    }
                                }
                                else
                                {
                                    lock (SyncObject)
                                    {
                                        foreach (var ustawienie in db.Table<FW_Android.Klasy.Baza.ustawienia>().ToList())
                                        {
                                            System.Console.WriteLine("PRODUKTY DATA: " + ustawienie.lastTowaryUpdate.ToString());
                                            if (ustawienie.lastTowaryUpdate < DateTime.Parse(towar.modified))
                                            {
                                                ustawienie.lastTowaryUpdate = DateTime.Parse(towar.modified);
                                                db.Update(ustawienie);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (SyncObject)
                                {
                                    // A product with no local row is inserted as received, after
                                    // the same first-row watermark step as above.
                                    foreach (var ustawienie in db.Table<FW_Android.Klasy.Baza.ustawienia>().ToList())
                                    {
                                        if (ustawienie.lastTowaryUpdate < DateTime.Parse(towar.modified))
                                        {
                                            ustawienie.lastTowaryUpdate = DateTime.Parse(towar.modified);
                                            db.Update(ustawienie);
                                        }
                                        break;
                                    }
                                    db.Insert(towar);
                                }
                            }
                        }
                        System.Console.WriteLine("Koniec POBIERZ TOWARY!!!! " + DateTime.Now.ToString());
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Sets publiceClass.uwagiPobrane to true without contacting the server or touching the
        /// database; the context is unused.
        /// </summary>
        public static async void pobierzUwagi(Android.Content.Context kontext)
        {
            publiceClass.uwagiPobrane = true;
        }
        /// <summary>
        /// Merges a note list supplied by the caller into the Uwagi table. Unknown notes are
        /// inserted, changed ones are updated or deleted according to their deleted flag, and
        /// unchanged ones are skipped.
        /// </summary>
        public static void zapiszUwagi(List<FW_Android.Klasy.Baza.Uwagi> lista)
        {
            foreach (var item in lista)
            {
                List<FW_Android.Klasy.Baza.Uwagi> dane=new List<FW_Android.Klasy.Baza.Uwagi>();
                lock (SyncObject)
                {
                    // Notes are matched by uwagiGuid, and only the first local match is used.
                    dane = db.Table<FW_Android.Klasy.Baza.Uwagi>().Where(z => z.uwagiGuid == item.uwagiGuid).ToList();
                }
                if (dane.Count > 0)
                {
                    bool exists = false;
                       
                    // A local note whose modified stamp differs from the server copy counts as changed.
                    if (dane.First().modified == item.modified)
                        {
                            exists = true;
                        }
                    if (exists == false)
                    {
                        System.Console.WriteLine("ZLECENIEDATE" + item.uwagiGuid);
                        if (!item.deleted)
                        {
                            lock (SyncObject) {
                                // The incoming note takes the stored row's uwagiID before it is
                                // passed to Update.
                                item.uwagiID = dane.First().uwagiID;
                                db.Update(item);
                            }
                        }
                        else
                        {
                            lock (SyncObject)
                            {
                                db.Delete(dane.FirstOrDefault());
                            }
                        }
                    }
                }
                else
                {
                    lock (SyncObject)
                    {
                        db.Insert(item);
                    }
                }
            }
        }
        /// <summary>
        /// Returns straight away; no devices are fetched.
        /// </summary>
        public static async Task pobierzUrzadzeniaAsync(Android.Content.Context kontekst)
        {
            return;
        }
        public static async void updateZleceniaAsync(Android.Content.Context kontekst)
        {
            if (!ConnTest.Connectivity.IsConnected(kontekst))
                return;
            try
            {

                createDB(kontekst);
                List<JobsToModified> parafki = new List<JobsToModified>();
                lock (SyncObject)
                {
                    // Builds the list of open jobs to check: those with status below 2 that belong
                    // to serwisantID, each reduced to its id and modified stamp. An empty list is
                    // still posted.
                    parafki = db.Table<FW_Android.Klasy.Baza.Zlecenia>().Where(z =>  (z.status < 2) && ( z.serwisantID == serwisantID)).Select(z => new JobsToModified
                    {
                        id = z.zlecenieID,
                        modified = z.modified
                    }).ToList();
                }
                using (var client = new HttpClient())
                {

                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new
                         System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // The id and modified pairs go as a JSON array in the POST body, and the
                    // response is read as a list of Zlecenia.
                    string data = JsonConvert.SerializeObject(parafki);
                    HttpContent stringContent = new StringContent(data, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync("api/mobileapi/getmodifiedjobs", stringContent);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        List<FW_Android.Klasy.Baza.Zlecenia> deserialized = JsonConvert.DeserializeObject<List<FW_Android.Klasy.Baza.Zlecenia>>(content);
                        foreach (var item in deserialized)
                        {
                            List<FW_Android.Klasy.Baza.Zlecenia> zlec = new List<FW_Android.Klasy.Baza.Zlecenia>();
                            lock (SyncObject)
                                zlec = db.Table<FW_Android.Klasy.Baza.Zlecenia>().Where(z => z.zlecenieID == item.zlecenieID).ToList();
                            // Returned jobs with no local row are ignored. For a match only the
                            // data field is copied, and every other local column stays as it was.
                            if (zlec.Count > 0)
                            {
                                zlec.First().data = item.data;
                                lock (SyncObject)
                                    db.Update(zlec.First());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
