/*
 * Sends this order's local changes to the server. One handler takes the checked entry of the
 * status list and posts it as an extra status change, with a progress dialog around the call. The
 * other handler sends the whole order, guarded by the static flag DbSynchro.idzieSynchro. It sends
 * queued text messages, reads the order's rows from DbSynchro.db under DbSynchro.SyncObject, sends
 * part orders and turns photos into byte arrays, then posts one compressed JSON payload. On an OK
 * reply it moves the order to a new status and deletes the sent photo rows, and it always resets
 * the flag and refreshes the buttons at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy;
using FW_Android.Klasy.API;
using FW_Android.Klasy.Baza;
using Java.IO;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using FW_Android.Klasy.ConnTest;
using FW_Android;
using Android.Gms.Maps;
using System.Diagnostics;
using Android.Util;
using Java.Security;
using Javax.Net.Ssl;
using System.Net;
using System.Net.Http;
using Android.Content.Res;
using Android.Preferences;
using Telerik.XamarinForms.Input;
using System.Runtime.CompilerServices;
using Refractored.FabControl;
using Telerik.XamarinForms.DataControls;
using SQLite;
using System.Net.Mime;

namespace FW_Android.Activities
{
    public partial class Zlecenie : AppCompatActivity
    {
        /// <summary>
        /// Takes the status picked in listaStatusow and sends it as the extra status of this order
        /// for the order's worker. Guid.Parse throws a FormatException if the chosen entry's Value
        /// is not a GUID.
        /// </summary>
        private async void select_singe_choice(object sender, EventArgs e)
        {
            SparseBooleanArray selectedItems = this.listaStatusow.CheckedItemPositions;
            if (selectedItems.Size() > 0)
            {
                var change = new changeStatusModel();
                change.workerID = this.GlowneZlecenie.serwisantID;
                change.jobID = this.GlowneZlecenie.zlecenieID;
                // KeyAt(0) is the lowest list position held in the checked array. That position
                // indexes statuses, so position 2 picks statuses[2].
                change.extraID = Guid.Parse(statuses[selectedItems.KeyAt(0)].Value);
                this.RunOnUiThread(() =>
                {
                    this.progressDialog.Show();
                });
                // changeExtraStatus returns a bool, and the toast shows "Ok" or "Error" from it.
                // The dialog is hidden after either outcome.
                var changeRes = await FW_Android.Klasy.DbSynchro.changeExtraStatus(this.kontekst, change);
                if (changeRes) Toast.MakeText(this.kontekst, "Ok", ToastLength.Long).Show();
                else Toast.MakeText(this.kontekst, "Error", ToastLength.Long).Show();
                this.RunOnUiThread(() =>
                {
                    this.progressDialog.Hide();
                });
            }
            else Toast.MakeText(this.kontekst, "Empty", ToastLength.Long).Show();
        }
        
        
        
        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions. The
        /// idzieSynchro flag is what stops two sends from overlapping, and every exception is
        /// handled inside.
        /// </summary>
        public async void WyslijZmianyPrzezTask()
        {
            if (!FW_Android.Klasy.DbSynchro.idzieSynchro)
            {
                // The flag is set before the try, so the finally block clears it on every path,
                // including exceptions and the offline branch.
                FW_Android.Klasy.DbSynchro.idzieSynchro = true;
                try
                {
                    if (Connectivity.IsConnected(this.kontekst))
                    {
                        // synchro collects everything for this order and is serialized as a whole
                        // into the request body.
                        var synchro = new GlowneSynchro();
                        { 
                            synchro.zlecenie = this.GlowneZlecenie;
                            

                            var zdjecia = new List<FW_Android.Klasy.Baza.Zdjecia>();
                            // Queued text messages are sent before this order's rows are read. That
                            // way a failure in that step surfaces before anything of this order is
                            // sent.
                            await DbSynchro.WyslijWiadomosciTekstowe(kontekst);

                            var zdjeciaUploadList = new List<ZdjeciaUpload>();

                            //Pobierz i ustaw zdarzenia - wszystkie
                            lock (DbSynchro.SyncObject)
                            {
                                // All reads happen inside one lock on SyncObject, so other code
                                // that locks it cannot write to the database while this snapshot
                                // is taken.
                                synchro.zdarzenia = DbSynchro.db.Table<zdarzenie>().Where(z => z.ZlecenieID == this.id_zlecenia).ToList();

                                synchro.uwagi = DbSynchro.db.Table<FW_Android.Klasy.Baza.Uwagi>().Where(u => u.zlecenieID == this.id_zlecenia).ToList();

                                // Only photos not yet marked synchronized and having a file path
                                // are picked. The same list decides which rows are deleted after
                                // an OK reply.
                                zdjecia = DbSynchro.db.Table<FW_Android.Klasy.Baza.Zdjecia>().Where(z => z.zlecenieID == this.id_zlecenia && !z.synchronized && z.sciezka != null).ToList();

                                synchro.ZlecenieTowary = DbSynchro.db.Table<FW_Android.Klasy.Baza.ZlecenieTowary>().Where(t => t.ZlecenieId == this.id_zlecenia).ToList();

                                synchro.zadania = DbSynchro.db.Table<CheckList>().Where(c => c.zlecenieID == this.id_zlecenia).ToList();

                                synchro.Costs = DbSynchro.db.Table<Costs>().Where(c => c.zlecenieID == this.id_zlecenia).ToList();
                                // Only extra device fields flagged as editable are sent.
                                synchro.urzadzeniePolaDodatkowe = DbSynchro.db.Table<urzadzeniePolaDodatkowe>().Where(u => u.zlecenieID == this.id_zlecenia && u.edytowalne).ToList();
                                synchro.MobileProductsJobs = DbSynchro.db.Table<MobileProductsJobs>().Where(z => z.zlecenieID == this.id_zlecenia).ToList();
                                synchro.pozycjaGPS = DbSynchro.db.Table<FW_Android.Klasy.GPS.PozycjaGpsZlecenie>().Where(p => p.zlecenieid == this.id_zlecenia).ToList();
                            }
                            synchro.zlecenie = GlowneZlecenie;
                            // The modified stamp is local time to the minute, in the format
                            // "yyyy-MM-dd HH:mm", with no seconds.
                            synchro.zlecenie.modified = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                            // Part orders go out before the main post. If this call throws,
                            // control jumps to the catch blocks and the order itself is not
                            // posted.
                            await DbSynchro.SendPartOrders(kontekst, GlowneZlecenie.zlecenieID);
                            foreach (var fotka in zdjecia)
                            {
                                var fotoFile = new Java.IO.File(fotka.sciezka);
                                // A photo whose file no longer exists is left out of the upload.
                                // Its row is still in zdjecia, so it is deleted after an OK reply
                                // like the others.
                                if (fotoFile.Exists())
                                {
                                    var image = BitmapFactory.DecodeFile(fotoFile.Path);
                                    var stream = new MemoryStream();
                                    var opisZdjecia = "";
                                    // Names are matched as lowercase substrings. A name containing
                                    // "podpis" is kept at quality 100, as PNG if the name contains
                                    // "png" and as JPEG otherwise. Any other name with "png" is
                                    // saved as PNG at 50, and the rest become JPEG at 50. For
                                    // example, "podpis_1.png" gives a PNG at quality 100.
                                    if (fotoFile.Name.ToLower().Contains("podpis"))
                                    {
                                        if (fotoFile.Name.ToLower().Contains("png")) image.Compress(Bitmap.CompressFormat.Png, 100, stream);
                                        else image.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                                    }
                                    else if (fotoFile.Name.ToLower().Contains("png")) image.Compress(Bitmap.CompressFormat.Png, 50, stream);
                                    else
                                    {
                                        var exif = new ExifInterface(fotka.sciezka);
                                        // Only this JPEG branch sends a description, taken from
                                        // the EXIF "Model" tag. GetAttribute returns null when the
                                        // tag is absent, so opis can be null.
                                        opisZdjecia = exif.GetAttribute("Model");
                                        image.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                                    }
                                    // The bitmap is freed as soon as it has been compressed. Only
                                    // the encoded bytes from the stream go into the upload entry.
                                    image.Dispose();
                                    stream.Position = 0;
                                    stream.Seek(0, SeekOrigin.Begin);
                                    zdjeciaUploadList.Add(new ZdjeciaUpload()
                                    {
                                        fotoName = fotoFile.Name,
                                        stream = stream.ToArray(),
                                        opis = opisZdjecia
                                    });
                                }
                            }
                            // Only checklist tasks with a picture and a non-empty picURL are
                            // looked at. URLs that contain "http" are left as they are. A local
                            // file that exists is re-encoded as JPEG at 50 into picStream, which
                            // is then sent with zadania.
                            foreach (var zadanie in synchro.zadania.Where(x => x.picture && !string.IsNullOrEmpty(x.picURL)))
                            {
                                if (!zadanie.picURL.Contains("http"))
                                {
                                    var picFile = new Java.IO.File(zadanie.picURL);
                                    if (picFile.Exists())
                                    {
                                        var image = BitmapFactory.DecodeFile(picFile.Path);
                                        var stream = new MemoryStream();
                                        image.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                                        image.Dispose();
                                        stream.Position = 0;
                                        stream.Seek(0, SeekOrigin.Begin);
                                        zadanie.picStream = stream.ToArray();
                                    }
                                }
                            }
                            synchro.zdjecia = zdjeciaUploadList;
                            // When firmaid equals 1746, DbSynchro.RalvoLix runs with the context
                            // before the request is built.
                            if (firmaid == 1746)
                            {
                                FW_Android.Klasy.DbSynchro.RalvoLix(kontekst);
                            }

                            // A new HttpClient is created for each send and disposed when the
                            // using block ends.
                            using (var client = new HttpClient())
                            {
                                client.BaseAddress = new Uri(Constans.APIAddress);
                                client.DefaultRequestHeaders.Accept.Clear();
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                HttpResponseMessage response = null;

                                var content = new Content();
                                // The order payload is serialized to JSON and passed through
                                // Functions.Compress. The result goes into Content.value, which is
                                // serialized again, so the body is JSON that wraps the compressed
                                // inner JSON. The full text is written to the log twice.
                                content.value = Functions.Compress(JsonConvert.SerializeObject(synchro));
                                var text = JsonConvert.SerializeObject(content);
                                Android.Util.Log.Info("JSON SYNCHRO", text);

                                var jsonString = new StringContent(text, System.Text.Encoding.UTF8, "application/json");
                                Android.Util.Log.WriteLine(LogPriority.Info, "SYNC", text);
                                // The relative path is joined to Constans.APIAddress through
                                // BaseAddress.
                                response = await client.PostAsync("api/mobileapi/synchrozlecenia7", jsonString);


                                // Only status 200 counts as success. Any other code, including
                                // other 2xx codes, goes to the error branch.
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    
                                    // An order with status 49 moves to 50, and any other status
                                    // moves to 99; for example, 10 becomes 99. Both the activity's
                                    // status field and the order object are changed, and the
                                    // button refresh in the finally block reads them.
                                    if (GlowneZlecenie.status == 49)
                                    {
                                        status = 50;
                                        GlowneZlecenie.status = 50;
                                    }
                                    else
                                    {
                                        status = 99;
                                        GlowneZlecenie.status = 99;
                                    }
                                    // The checksum goes up by one on each successful send, and the
                                    // order is saved together with its new status and modified
                                    // stamp.
                                    GlowneZlecenie.sumaKontrolna++;
                                    lock (DbSynchro.SyncObject)
                                    {
                                        DbSynchro.db.Update(GlowneZlecenie);
                                    }
                                    foreach (var zdjecie in zdjecia)
                                    {
                                        // Each photo row is deleted under its own lock. Other
                                        // database users can therefore run between deletes.
                                        lock (DbSynchro.SyncObject)
                                        {
                                            DbSynchro.db.Delete(zdjecie);
                                        }
                                    }
                                }
                                else
                                {
                                    // On a response other than OK, nothing local changes. The
                                    // order status and the photo rows stay as they were, so a
                                    // later sync resends everything. The user is told it failed.
                                    var errorJson = await response.Content.ReadAsStringAsync();
                                    // Newtonsoft throws on a body that is not valid JSON, and the
                                    // general catch below then shows that error. If the JSON holds
                                    // no message, the toast falls back to the ErrorWidok string.
                                    var message = JsonConvert.DeserializeObject<Exception>(errorJson);
                                    this.RunOnUiThread(() =>
                                    {
                                        Toast.MakeText(this, message?.Message ?? GetString(Resource.String.ErrorWidok), ToastLength.Long).Show();
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            // With no connection nothing is read or sent, and the finally block
                            // still clears the flag.
                            Toast.MakeText(this, this.kontekst.Resources.GetString(Resource.String.Toast_NoInternetConnectionSend), ToastLength.Long)
                                .Show();
                        });
                    }
                }

                catch (StorageException e)
                {
                    // Each catch shows the exception text in a toast on the UI thread. The flag,
                    // the dialog and the buttons are handled in finally.
                    RunOnUiThread(() => Toast.MakeText(kontekst, e.Message, ToastLength.Long).Show());
                }
                catch (ProtocolViolationException e)
                {
                    RunOnUiThread(() => Toast.MakeText(kontekst, e.Message, ToastLength.Long).Show());
                }
                catch (Exception e)
                {
                    var message = e.Message + "\n numer lini:" + new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(kontekst, e.Message, ToastLength.Long)
                            .Show();
                    });
                }
                finally
                {
                    // Clearing the flag lets the next send start. UstawPrzyciski runs last so the
                    // buttons match the status written on success.
                    FW_Android.Klasy.DbSynchro.idzieSynchro = false;
                    if (progressDialog.IsShowing)
                    {
                        progressDialog.Dismiss();
                    }
                    RunOnUiThread(() => UstawPrzyciski());
                }
            }
            else
            {
                // When another send is running, this call only shows a toast and changes nothing.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, this.kontekst.Resources.GetString(Resource.String.Toast_SynchroIsWorking),
                            ToastLength.Long)
                        .Show();
                });
            }
        }
        }
}
