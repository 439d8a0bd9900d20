/*
 * Lists past visits, one ListaDzienHistoria per row, showing date, company, address, phone and
 * notes. The adapter is itself the click listener for each row's phone and map buttons. A click
 * finds its row through the button's parent and reads the phone number or full address from text
 * views that GetView filled. On narrow screens the company and address are shortened for display.
 * The full address is kept in a separate text view, so the map search always uses all of it.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using FW_Android.Klasy;
using Android.Graphics;

namespace FW_Android.Activities.Adapter
{
    class adapterHistoria : BaseAdapter<ListaDzienHistoria>, View.IOnClickListener
    {
        List<ListaDzienHistoria> items;
        Activity context;
        /// <summary>
        /// Overwritten with each row's address as rows are drawn. Button clicks take the address
        /// from the row's own view instead.
        /// </summary>
        private String adresCalosc;
        public adapterHistoria(Activity context, List<ListaDzienHistoria> items) 
        {
            this.context = context;
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Width is the screen width in dp, found as pixels divided by density. For example, 1080
        /// px at density 3 gives 360 dp, which triggers the shortening below.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            Typeface roboto2 = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            DisplayMetrics displayInfo = parent.Resources.DisplayMetrics;
            int width = (int)(displayInfo.WidthPixels / parent.Resources.DisplayMetrics.Density);
            int height = (int)(displayInfo.HeightPixels / parent.Resources.DisplayMetrics.Density);

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.HistoryAdapter, null);
            }

            DateTime data = item.data;
            string firma = item.Firma;
            string adres = item.adres;
            adresCalosc = item.adres;
            // Below 400 dp, a company or address longer than 25 characters keeps its first 25 and
            // gains "...", so a 30-character address becomes 28 characters.
            if (width < 400)
            {
                if (firma.Length > 25)
                {
                    firma = firma.Substring(0, 25) + "...";
                }
                if (adres.Length > 25)
                {
                    adres = adres.Substring(0, 25) + "...";
                }
            }

            // Date and time use the current culture's short date and short time patterns, joined
            // by a space.
            view.FindViewById<TextView>(Resource.Id.dataText).Text = data.ToString("d") + " " + data.ToString("t");
            view.FindViewById<TextView>(Resource.Id.dataText).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Bold);
            view.FindViewById<TextView>(Resource.Id.textHistoria).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Bold);
            view.FindViewById<TextView>(Resource.Id.textHistoria).Text = firma;
            view.FindViewById<TextView>(Resource.Id.textHistoria).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Bold);
            view.FindViewById<TextView>(Resource.Id.adresHistorii).Text = adres;
            view.FindViewById<TextView>(Resource.Id.adresHistorii).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextView>(Resource.Id.telefonHistorii).Text = item.telefon;
            // The uncut address is stored here for the map button, so shortening never changes
            // what is searched.
            view.FindViewById<TextView>(Resource.Id.adresCalosc).Text = item.adres;

            // Listeners are set on every call; on a recycled row this simply replaces the same
            // listener again.
            view.FindViewById<ImageButton>(Resource.Id.phoneButton).SetOnClickListener(this);
            view.FindViewById<ImageButton>(Resource.Id.button1).SetOnClickListener(this);
            view.FindViewById<TextView>(Resource.Id.textUwagiSerwisanta).Text = item.uwagiSerwisanta;
            view.FindViewById<TextView>(Resource.Id.opisHistoria).Text = item.opis;

            return view;
        }

        /// <summary>
        /// Both buttons must be direct children of the row view that holds the text views, because
        /// Parent is searched for them.
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.button1:
                    try
                    {
                        View parent1 = (View)v.Parent;
                        TextView adres = parent1.FindViewById<TextView>(Resource.Id.adresCalosc);
                        // The geo URI with a 0,0 centre and a query makes the map app search for
                        // the address text, encoded so that a #, & or ? stays part of it.
                        var geoUri = Android.Net.Uri.Parse("geo:0,0?q=" + System.Uri.EscapeDataString(adres.Text));
                        var mapIntent = new Intent(Intent.ActionView, geoUri);
                        mapIntent.SetFlags(ActivityFlags.ClearTop);
                        context.StartActivity(mapIntent);
                    }
                    catch (Exception ex)
                    {
                        // No map app, or the launch failed: the technician is told so.
                        Toast.MakeText(context, ex.Message, ToastLength.Long).Show();
                    }
                    break;
                case Resource.Id.phoneButton:
                    View parent = (View)v.Parent;
                    TextView telefon = parent.FindViewById<TextView>(Resource.Id.telefonHistorii);
                    // ActionView with a tel: URI opens the dialer with the number filled in; it
                    // does not place the call.
                    var callIntent = new Intent(Intent.ActionView);
                    callIntent.SetFlags(ActivityFlags.ClearTop);
                    // The phone text goes into the URI exactly as shown, without encoding.
                    string number = "tel:" + telefon.Text;
                    callIntent.SetData(Android.Net.Uri.Parse(number));
                    context.StartActivity(callIntent);
                    break;
            }
        }

        public override int Count => items.Count;

        public override ListaDzienHistoria this[int index]
        {
            get { return items[index]; }
        }
    }
}
