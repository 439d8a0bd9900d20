/*
 * Shows a map of GPS positions fetched from the API, gated by a local setting. OnCreate reads the
 * first ustawienia row and asks the map fragment for its map only when checkUserGPS is true. The
 * OnMapReady callback stores the map, installs the custom info-window adapter and then starts
 * GpsCords. GpsCords picks a key, downloads a JSON list of positions and adds one marker per
 * entry, centring the camera on the first one. Errors in either stage end in a toast rather than a
 * crash.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using FW_Android.Klasy;
using FW_Android.Klasy.API;
using FW_Android.Klasy.Baza;
using Firebase.Iid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace FW_Android.Activities
{
    /// <summary>
    /// Declaring orientation and screen-size changes stops rotation from recreating the activity,
    /// so the map and its markers stay.
    /// </summary>
    [Activity(Label = "", Theme = "@style/AppTheme", Icon = "@drawable/logo_small", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class GoogleMaps : AppCompatActivity, IOnMapReadyCallback
    {
        /// <summary>
        /// Acts as a flag: it is null until the first position is placed and is never reset, so
        /// only one entry ever moves the camera.
        /// </summary>
        private CameraPosition.Builder builder;
        private GoogleMap mMap;

        public void OnMapReady(GoogleMap googleMap)
        {
            mMap = googleMap;

            // Set before GpsCords adds markers, so every marker's info window uses the custom
            // layout.
            mMap.SetInfoWindowAdapter(new CustomMarkerPopupAdapter(LayoutInflater));

            GpsCords();
        }

        private async void GpsCords()
        {
            ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
            string key = prefs.GetString("tokenSend", "");
            // A current Firebase token takes precedence over the stored tokenSend value. With
            // neither, key stays empty and no request is made.
            if (FirebaseInstanceId.Instance.Token != null)
            {
                key = FirebaseInstanceId.Instance.Token;
            }

            if (key != "")
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        // One MarkerOptions is reused for every entry; its position and title are
                        // overwritten before each AddMarker call.
                        MarkerOptions marker = new MarkerOptions();

                        client.BaseAddress = new Uri(Constans.APIAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        HttpResponseMessage response = await client.GetAsync("api/mobileapi/gpscords?key=" + key);

                        // Any status other than 200 is ignored without a message, which leaves the
                        // map without markers.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var apiResponse = await response.Content.ReadAsStringAsync();

                            List<GoogleMapAPI> googleMapAPIList = JsonConvert.DeserializeObject<List<GoogleMapAPI>>(apiResponse);

                            foreach (var googleMapAPI in googleMapAPIList)
                            {
                                if (builder == null)
                                {
                                    builder = CameraPosition.InvokeBuilder();
                                    LatLng coords = new LatLng(googleMapAPI.lat, googleMapAPI.lng);
                                    builder.Target(coords);
                                    builder.Zoom(8);
                                    CameraPosition cameraPosition = builder.Build();
                                    CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
                                    mMap.MoveCamera(cameraUpdate);
                                }

                                marker.SetPosition(new LatLng(googleMapAPI.lat, googleMapAPI.lng));
                                // The title holds two lines, the name and then the short date and
                                // time. The adapter shows it in its MyView text view.
                                marker.SetTitle(googleMapAPI.name + System.Environment.NewLine + googleMapAPI.data.ToShortDateString() + " " + googleMapAPI.data.ToShortTimeString());
                                mMap.AddMarker(marker);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The office could not be reached or its answer read: the map stays empty.
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                }
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.googlemaps);

                // FirstOrDefault returns null when the table is empty, so reading checkUserGPS
                // then throws and the catch shows its message over a blank map.
                ustawienia ustawienia = new ustawienia();
                lock (DbSynchro.SyncObject)
                {
                    ustawienia = DbSynchro.db.Table<ustawienia>().FirstOrDefault();
                }
                bool status = ustawienia.checkUserGPS;
                if (status != true)
                {
                    // The return inside the lambda only ends the lambda. SetUpMap is skipped
                    // because it sits in the else branch.
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Brak uprawnień", ToastLength.Long).Show();
                        return;
                    });
                }
                else
                {
                    SetUpMap();
                }
            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        private void SetUpMap()
        {
            // Stops the map from being requested again once OnMapReady has stored it.
            if (mMap == null)
            {
                // The fragment is looked up through the framework FragmentManager, so confirmMap
                // must be a framework MapFragment; otherwise the cast throws into OnCreate's
                // catch.
                MapFragment mapFragment = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.confirmMap);
                mapFragment.GetMapAsync(this);
            }
        }
    }
}
