/*
 * Posts a notification request to the API. Wyslij builds a Powiadomienie from its three ints,
 * serializes it with Json.NET and sends it to a fixed relative path under Constans.APIAddress. It
 * is async void, so callers cannot await it or learn whether the request succeeded.
 */
using Android.Content;
using Android.Widget;
using FW_Android.Klasy.ConnTest;
using FW_Android.Klasy.Baza;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace FW_Android.Klasy
{
    public class Powiadomienia
    {


        /// <summary>
        /// Asks the server to send custom notifications. When there is no connection or the server
        /// is not reached, nothing is sent and no message is shown.
        /// </summary>
        public async void Wyslij(int firmaid, int rodzaj, int workerid, Context kontekst)
        {
            if (Connectivity.IsConnected(kontekst))
            {

                using (var client = new HttpClient())
                {



                    var PowiadomienieObj = new Powiadomienie()
                    {
                        firmaID = firmaid,
                        rodzaj = rodzaj,
                        workerid = workerid
                        
                    };


                    // BaseAddress needs a trailing slash; otherwise the relative path below
                    // replaces its last segment instead of being appended.
                    client.BaseAddress = new Uri(Constans.APIAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var Powiadomienie = JsonConvert.SerializeObject(PowiadomienieObj);
                    HttpContent Cont = new StringContent(Powiadomienie, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = null;

                    try
                    {
                        // The catch also covers failures while reading the body or showing the
                        // toast for a non-200 reply, so those pass silently as well.
                        response = await client.PostAsync("api/mobileapi/sendcustomnotifications/", Cont);

                        // A 200 reply needs nothing more. Any other status shows the raw response
                        // body in a long toast.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {

                        }
                        else
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            Toast.MakeText(kontekst, result, ToastLength.Long).Show();

                        }
                    }
                    catch (Exception)
                    {
                    }

                }

            }

        }
    }

}
