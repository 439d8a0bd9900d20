/*
 * Keeps the local SQLite store in line with the server through three network routines that share
 * DbSynchro's static state: the db connection, SyncObject and serwisantID. Each routine does
 * nothing when the device is offline, calls createDB before touching db, and opens its own
 * HttpClient that asks for JSON. Each also swallows every exception. SynchroUwag pulls notes for
 * one active order and merges them by GUID and modified time. SynchroDeleted removes local orders
 * the server reports as deleted, and UsunZlecenia posts finished orders and deletes the ones the
 * server sends back. Each db read or write takes SyncObject in its own short lock, so the lock is
 * never held across an await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SQLite;
using FW_Android.Klasy.Baza;
using Android.Content;
using Android.Widget;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Android.Net;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Android.Util;
using FW_Android.Klasy.Baza.API;

namespace FW_Android.Klasy
{
    static partial class DbSynchro
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it or see when it ends, and every
        /// failure ends in the empty catch below.
        /// </summary>
        static public async void SynchroUwag(Context kontext)
        {
            try
            {
                if (!ConnTest.Connectivity.IsConnected(kontext)) return;
                createDB(kontext);
                   
                int zlecenieID = 0;
                List<int> zlecenieIDs = new List<int>();
                lock (SyncObject) 
                {
                    // Picks orders of the current serwisantID whose status is strictly between 1
                    // and 99, so statuses 2 through 98 qualify.
                    zlecenieIDs = db
                                    .Table<Zlecenia>()
                                    .Where(z => ((z.status>1) && (z.status<99)) 
                                        && (z.serwisantID == serwisantID))
                                    .Select(z => z.zlecenieID).ToList();
                }
                if (zlecenieIDs.Count > 0)
                {
                    // Only the first matching order is queried for notes in one call.
                    zlecenieID = zlecenieIDs.First();

                    using (var httpClient = new HttpClient())
                    {
                        httpClient.BaseAddress = new Uri(Constans.APIAddress);
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        // The order ID is appended to the query string as text; for example, order
                        // 15 gives pobierzuwagiserwisanta?zlecenieID=15.
                        HttpResponseMessage response = await httpClient.GetAsync("api/mobileapi/pobierzuwagiserwisanta?zlecenieID=" + zlecenieID.ToString());
                        // Any status other than 200 leaves the local notes unchanged, and nothing
                        // is reported.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var responseString = await response.Content.ReadAsStringAsync();
                            // If the body is the JSON literal null, this yields null and the
                            // foreach throws, which the outer catch absorbs.
                            List<Uwagi> response_uwagi = JsonConvert.DeserializeObject<List<Uwagi>>(responseString);
                            foreach (var item in response_uwagi)
                            {
                                List<Uwagi> uwagi = new List<Uwagi>();
                                lock (SyncObject)
                                {
                                    // Notes are matched by uwagiGuid, not by the local uwagiID,
                                    // because the two sides number rows independently.
                                    uwagi = db
                                                .Table<Uwagi>()
                                                .Where(u => u.uwagiGuid == item.uwagiGuid)
                                                .ToList();
                                }
                                if (uwagi.Count > 0)
                                {
                                    Uwagi obecna = uwagi.First();
                                    // The newer modified time wins: a local 10:00 against a server
                                    // 10:05 is overwritten, while equal or older server times
                                    // change nothing. Only the modified time, the deleted flag and
                                    // the text are copied, so the local key is kept.
                                    if (obecna.modified < item.modified)
                                    {
                                        obecna.modified = item.modified;
                                        obecna.deleted = item.deleted;
                                        obecna.uwagiText = item.uwagiText;
                                        lock (SyncObject)
                                        {
                                            db.Update(obecna);         
                                        }
                                    }
                                }
                                else
                                {
                                    // Resets the server's ID before inserting, so the new row does
                                    // not carry the server's value as its local uwagiID.
                                    item.uwagiID = 0;
                                    lock (SyncObject)
                                    {
                                        db.Insert(item);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Returns a Task, so unlike SynchroUwag it can be awaited, and it writes a console line at
        /// its start and end.
        /// </summary>
        static public async Task SynchroDeleted(Context kontekst)
        {
            Console.WriteLine("Usun zlecenie" + DateTime.Now.ToString());
            try
            {
                if (ConnTest.Connectivity.IsConnected(kontekst))
                {
                    createDB(kontekst);

                    using (var httpClient = new HttpClient())
                    {
                        httpClient.BaseAddress = new Uri(Constans.APIAddress);
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));



                        // The request covers every order of the current serwisantID, not one
                        // order.
                        HttpResponseMessage response = await httpClient.GetAsync("api/mobileapi/deletejobs?serwisantid=" + serwisantID.ToString());

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var responseString = await response.Content.ReadAsStringAsync();
                            List<DeletedJobs> deletedJobs = JsonConvert.DeserializeObject<List<DeletedJobs>>(responseString);
                            foreach (var item in deletedJobs)
                            {
                                List<Zlecenia> zlecenia = new List<Zlecenia>();
                                lock (SyncObject)
                                {
                                    // Looks up each reported zlecenieId locally, and IDs with no
                                    // local row are skipped.
                                    zlecenia = db
		                                .Table<Zlecenia>()
		                                .Where(z => z.zlecenieID == item.zlecenieId).ToList();
                                }
                                if (zlecenia.Count > 0)
                                {
                                    Zlecenia z_do_usuniecia = zlecenia.First();
                                    lock(SyncObject)
                                    {
                                        // The delete removes the row through the primary key of
                                        // the fetched object.
                                        db.Delete(z_do_usuniecia);
                                    }
                                }
                            }
                        }



                    
                    }
                }
                // Reached only when no exception was thrown, including the offline case, which
                // skips all the network work.
                Console.WriteLine("Usun zlecenie koniec" + DateTime.Now.ToString());

            }
            catch (Exception)
            {

            }
            
        }




        static public async Task UsunZlecenia(Context kontekst)
        {
            try
            {
                if (!ConnTest.Connectivity.IsConnected(kontekst)) return;
                createDB(kontekst);
                List<Zlecenia> zlecenia = new List<Zlecenia>();
                lock (SyncObject)
                {
                    // Selects orders with status below 2 or exactly 50 for the current
                    // serwisantID; for example, statuses 0, 1 and 50 qualify, while 2 through 49
                    // do not.
                    zlecenia = db.Table<Zlecenia>()
                        .Where(z => ((z.status < 2) || (z.status == 50)) && (z.serwisantID == serwisantID))
                        .ToList();
                }
                // Each order becomes a pair of serwisantID and zlecenieID. When no order matches,
                // the serialized list is [] and is still posted.
                List<DoUsuniecia> doUsuniecia = zlecenia.Select(z => new DoUsuniecia() { serwisantID = serwisantID, zlecenieID = z.zlecenieID }).ToList();
                
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(Constans.APIAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    string zlecenia_json = JsonConvert.SerializeObject(doUsuniecia);

                    HttpContent content = new StringContent(zlecenia_json, System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await httpClient.PostAsync("api2/mobileusunjobs", content);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string responseString =  await response.Content.ReadAsStringAsync();
                        // A body containing "error" in any letter case counts as failure, so
                        // nothing is deleted; for example, "Error: ..." skips the loop.
                        if(!responseString.ToLower().Contains("error"))
                        {
                            // The server answers with the order IDs it accepted, and only those
                            // are deleted locally; IDs that are not stored locally are ignored.
                            List<int> response_z = JsonConvert.DeserializeObject<List<int>>(responseString);
                            foreach (int id in response_z)
                            {
                                List<Zlecenia> z = new List<Zlecenia>();
                                lock (SyncObject)
                                {
                                    z = db.Table<Zlecenia>().Where(zl => zl.zlecenieID == id).ToList();
                                }
                                if (z.Count > 0)
                                {
                                    Zlecenia wersja_do_usuniecia = z.First();
                                    lock (SyncObject)
                                    {
                                        db.Delete(wersja_do_usuniecia);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any non-200 response shows its body to the user as a long toast.
                        string tekst = await response.Content.ReadAsStringAsync();
                        Toast.MakeText(kontekst, tekst, ToastLength.Long).Show();
                    }
                }

            }
            catch (Exception)
            {

            }

        }

    }
}
