/*
 * Sends the current technician's finished orders and any queued text messages to the mobile API.
 * WyslijPozycje copies each qualifying order and its related rows out of the shared local database
 * and turns the order's picture files into compressed byte arrays. It then posts the bundle as a
 * compressed JSON string wrapped in a Content object, and on success advances the order's status
 * and deletes its picture rows. Before each order it calls WyslijWiadomosciTekstowe, which posts
 * and deletes messages one at a time. Every database access here runs inside a lock on SyncObject,
 * and toasts go through PokazToast to reach the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Widget;
using FW_Android.Klasy.API;
using FW_Android.Klasy.Baza;
using Java.IO;
using Java.Util;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;

namespace FW_Android.Klasy
{
    static partial class DbSynchro
    {

        /// <summary>
        /// Sends every order of the current technician whose status is 98 or 49, one POST per
        /// order, with all of its related rows and pictures. Being async void, callers cannot await
        /// it or see its exceptions; every failure ends in the catch blocks below, which stop the
        /// remaining orders and show the error's message as a toast.
        /// </summary>
        async public static void WyslijPozycje(Context kontekst)
        {

            try
            {
                // The flag is set inside the try, so the finally clears it on every exit path,
                // including a missing connection or an exception.
                DbSynchro.idzieSynchro = true;

                if (ConnTest.Connectivity.IsConnected(kontekst))
                {
                    var dane = new List<Zlecenia>();
                    lock (DbSynchro.SyncObject)
                    {
                        // ToList materializes the rows while the lock is held, because C# does not
                        // allow an await inside a lock and the loop below awaits network calls.
                        dane = DbSynchro.db.Table<Zlecenia>().Where(z => (z.status == 98 || z.status == 49) && z.serwisantID == DbSynchro.serwisantID).ToList();
                    }

                    foreach (Zlecenia z in dane)
                    {
                        int id_zlecenia = z.zlecenieID;
                        GlowneSynchro sync = new GlowneSynchro();
                        sync.zlecenie = z;

                        // This runs once per order, so with three orders the message queue is
                        // checked three times. Messages already sent were deleted, so later calls
                        // only post what is left or what failed before. An exception here also
                        // ends the whole loop.
                        await DbSynchro.WyslijWiadomosciTekstowe(kontekst);

                        List<Zdjecia> zdjToDel = new List<Zdjecia>();
                        lock (DbSynchro.SyncObject)
                        {
                            sync.zdarzenia = DbSynchro.db.Table<zdarzenie>().Where(z1 => z1.ZlecenieID == id_zlecenia).ToList();
                            sync.uwagi = DbSynchro.db.Table<Uwagi>().Where(z1 => z1.zlecenieID == id_zlecenia).ToList();
                            // These picture rows serve both as the upload source and as the list
                            // deleted after a successful post.
                            zdjToDel = DbSynchro.db.Table<Zdjecia>().Where(z2 => z2.zlecenieID == id_zlecenia).ToList();
                            sync.ZlecenieTowary = DbSynchro.db.Table<ZlecenieTowary>().Where(t => t.ZlecenieId == id_zlecenia).ToList();
                            sync.MobileProductsJobs = DbSynchro.db.Table<MobileProductsJobs>().Where(z1 => z1.zlecenieID == id_zlecenia).ToList();
                            sync.Costs = DbSynchro.db.Table<Costs>().Where(c => c.zlecenieID == id_zlecenia).ToList();
                            sync.zadania = DbSynchro.db.Table<CheckList>().Where(c => c.zlecenieID == id_zlecenia).ToList();
                            // Only extra device fields marked editable are sent.
                            sync.urzadzeniePolaDodatkowe = DbSynchro.db.Table<urzadzeniePolaDodatkowe>().Where(u => u.zlecenieID == id_zlecenia && u.edytowalne == true).ToList();
                            sync.pozycjaGPS = DbSynchro.db.Table<GPS.PozycjaGpsZlecenie>().Where(p => p.zlecenieid == id_zlecenia).ToList();

                        }

                        sync.zlecenie = z;
                        List<ZdjeciaUpload> LuploadZdj = new List<ZdjeciaUpload>();

                        foreach (Zdjecia jt in zdjToDel)
                        {
                            

                            // A row whose file no longer exists adds nothing to the upload, but
                            // the row is still in zdjToDel and is deleted on success.
                            Java.IO.File file = new Java.IO.File(jt.sciezka);
                            if (file.Exists())
                            {
                                string opis = "";
                                var selectedImage = BitmapFactory.DecodeFile(file.Path);
                                MemoryStream stream = new MemoryStream();
                          
                                // The format and quality are chosen from the lower-cased file
                                // name. "Podpis_1.PNG" becomes "podpis_1.png", which gives PNG at
                                // quality 100. "img_7.jpg" matches neither test and gives JPEG at
                                // quality 50 with an EXIF model description. Android ignores the
                                // quality setting for lossless PNG.
                                if (file.Name.ToLower().Contains("podpis"))
                                {
                                    if (file.Name.ToLower().Contains("png"))
                                    {
                                        selectedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
                                    }
                                    else
                                    {
                                        selectedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
                                    }
                                }
                                else
                                {
                                    if (file.Name.ToLower().Contains("png"))
                                    {
                                        selectedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 50, stream);
                                    }
                                    else
                                    {
                                        // The EXIF model tag is read only for non-signature,
                                        // non-PNG files. Every other picture sends an empty
                                        // description, and this one may be null when the tag is
                                        // absent.
                                        ExifInterface exifInterface = new ExifInterface(jt.sciezka);
                                        opis = exifInterface.GetAttribute(ExifInterface.TagModel);
                                        selectedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, stream);
                                    }
                                    
                                }
                                selectedImage.Dispose();
                                stream.Position = 0;
                                stream.Seek(0, System.IO.SeekOrigin.Begin);
                                
                                // ToArray returns every byte written to the stream, whatever its
                                // position.
                                LuploadZdj.Add(
                                    new ZdjeciaUpload() { fotoName = file.Name, stream = stream.ToArray(), opis = opis });
                            }
                        }

                        // Checklist pictures are always re-encoded as JPEG at quality 50. Their
                        // bytes are stored on the task objects themselves, so they travel inside
                        // sync.zadania rather than in zdjecia.
                        foreach(CheckList l  in sync.zadania.Where(x => x.picture &&  !string.IsNullOrEmpty(x.picURL)))
                        {
                            Java.IO.File file = new Java.IO.File(l.picURL);
                            if (file.Exists())
                            {
                                var selectedImage = BitmapFactory.DecodeFile(file.Path);
                                MemoryStream stream = new MemoryStream();
                                selectedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, stream);
                                selectedImage.Dispose();
                                stream.Position = 0;
                                stream.Seek(0, System.IO.SeekOrigin.Begin);
                                l.picStream= stream.ToArray();
                            }
                        }


                        sync.zdjecia = LuploadZdj;

                        using (var client = new HttpClient())
                        {

                            // A new client is built for each order and disposed at the end of the
                            // using block.
                            client.BaseAddress = new Uri(Constans.APIAddress);
                            client.DefaultRequestHeaders.Accept.Clear();
                            client.DefaultRequestHeaders.Accept.Add(
                                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                            HttpResponseMessage response = null;
                            Content obj = new Content();
                            // The bundle is serialized, passed through Functions.Compress, and
                            // then serialized again inside the Content wrapper, so the server
                            // receives a JSON object whose value holds the compressed payload.
                            obj.value = Functions.Compress(JsonConvert.SerializeObject(sync));
                            string syncstring = JsonConvert.SerializeObject(obj);
                            HttpContent content = new StringContent(syncstring, System.Text.Encoding.UTF8,
                                "application/json");

                            response = await client.PostAsync("api/mobileapi/synchrozlecenia7", content);

                            // Only status 200 counts as success. Any other code, even another 2xx,
                            // leaves the order and its pictures untouched for a later call.
                            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                // Status 49 moves to 50 and status 98 moves to 99. Neither new
                                // value matches the query at the top, so the order is not sent
                                // again.
                                if (z.status == 49)
                                {
                                    z.status = 50;
                                }
                                else
                                {
                                    z.status = 99;
                                }

                                // The counter grows by one on each successful send of this order.
                                z.sumaKontrolna += 1;
                                lock (DbSynchro.SyncObject)
                                {
                                    // The status change and the picture-row deletions happen under
                                    // one lock. Only the database rows are removed here; the image
                                    // files on disk are not touched.
                                    db.Update(z);

                                    foreach (Zdjecia jt in zdjToDel)
                                    {
                                        db.Delete(jt);
                                    }
                                }

                            }
                            else
                            {
                                // The server's response body is shown as it is, on the main thread,
                                // as this runs off it. The loop then goes on to the next order.
                                string message = await response.Content.ReadAsStringAsync();
                                PokazToast(kontekst, message);
                            }

                        }


                    }
                }
                else
                {
                    // This message is shown and no order or text message is sent; the finally
                    // still clears the flag.
                    PokazToast(kontekst, "No internet connection");
                }
            }
            catch (StorageException px)
            {
                // The specific catches only show the message, exactly as the general one does. Any
                // exception ends the loop, so later orders wait for the next call.
                PokazToast(kontekst, px.Message);
            }
            catch (ProtocolViolationException pv)
            {
                PokazToast(kontekst, pv.Message);
            }

            catch (Exception ss)
            {
                PokazToast(kontekst, ss.Message);
            }
            finally
            {
                DbSynchro.idzieSynchro = false;
            }



        }

        /// <summary>
        /// Shows a long toast on the main thread, as the sending runs off it.
        /// </summary>
        static void PokazToast(Context kontekst, string tekst)
        {
            // Posting through a Handler bound to the main looper lets the toast appear even though
            // the caller runs off the UI thread.
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Toast.MakeText(kontekst, tekst, ToastLength.Long).Show());
        }

        /// <summary>
        /// Uploads every queued text message and deletes each row the server took (status 200); a
        /// row the server answers otherwise stays queued for the next call.
        /// </summary>
        public static async Task WyslijWiadomosciTekstowe(Context kontekst)
        {
            // The queue is copied under the lock so the HTTP calls below run without holding it.
            List<TextMessages> all = new List<TextMessages>();
            lock (DbSynchro.SyncObject)
            {
                all = DbSynchro.db.Table<TextMessages>().ToList();
            }

            foreach(TextMessages item in all)
            {
                // The flag is set before serializing, so the posted JSON always carries true. The
                // row is never updated locally; it is only deleted on success.
                item.sended = true;

                // Each message gets its own client and its own POST, so one rejected message does
                // not stop the rest.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    HttpResponseMessage response = null;

                    Content obj = new Content();
                    // This uses the same double encoding as the order upload: the item's JSON is
                    // compressed and wrapped in a Content object.
                    obj.value = Functions.Compress(JsonConvert.SerializeObject(item));
                    string syncstring = JsonConvert.SerializeObject(obj);
                    HttpContent content = new StringContent(syncstring, System.Text.Encoding.UTF8,
                                "application/json");

                    response = await client.PostAsync("api/mobileapi/uploadtextmessage", content);
                    // Skipping to the next item bypasses the delete below, so the message stays in
                    // the table.
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        continue;
                }

                lock (DbSynchro.SyncObject)
                {
                    // The delete runs only when the server answered 200. If the POST throws, this
                    // row and the ones after it stay queued for the next call.
                    DbSynchro.db.Delete(item);
                }
            }

        }
    }
}
