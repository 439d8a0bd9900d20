/*
 * Binds a list of JobsToAccept to rows of the AcceptJobsItem layout. GetView fills each row with
 * the client name, the address, the job id, and the start date with the description. On narrow
 * screens it shortens the name and address. The adapter is also the click listener of every row's
 * pin button: OnClick reads the id back from the txtViewalarmnr text in the same row and opens
 * DokumentZlecenie with it.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using FW_Android.Klasy.API;
using FW_Android.Klasy.Baza;
using System;
using System.Collections.Generic;

namespace FW_Android.Activities.Adapter
{
    public class AdapterAcceptJobs : BaseAdapter<JobsToAccept>, View.IOnClickListener
    {
        /// <summary>
        /// The caller's list is kept by reference, not copied; Count and the indexer read it
        /// directly.
        /// </summary>
        List<JobsToAccept> items;
        Android.App.Activity context;
        /// <summary>
        /// Overwritten on each GetView call, so it holds the full address of the row bound last,
        /// not of any particular row.
        /// </summary>
        string adresCalosc;
        public AdapterAcceptJobs(Android.App.Activity context, List<JobsToAccept> items) 
        {
            this.context = context;
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            Android.Graphics.Typeface face = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");         

            DisplayMetrics metrics =
        parent.Resources.DisplayMetrics;

            // Width in dp: for example 1080 px at density 3 gives 360, which is below 400, so the
            // shortening below applies.
            int screenwidth = (int)
                (metrics.WidthPixels / parent.Resources.DisplayMetrics.Density);

            int screenheight = (int)
                (metrics.HeightPixels / parent.Resources.DisplayMetrics.Density);

            string dlugiOpis;
            string dlugiAdres;
            // A recycled row is reused as is; every field is set below on both paths, so reused
            // rows show no stale text.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.AcceptJobsItem, null);
            }
            dlugiOpis = item.ClientName;
            dlugiAdres = item.ClientStreet + " " + item.ClientCity + " " + item.ClientProvince;
            adresCalosc = dlugiAdres;

            if(screenwidth < 400)
            {
                // Only texts longer than 30 characters are cut, to 25 characters plus "...": a
                // 40-character name becomes 28 characters, while one of 26 to 30 characters is
                // left whole.
                if (dlugiOpis.Length > 30)
                {
                    dlugiOpis = dlugiOpis.Substring(0, 25) + "...";
                }
                if (dlugiAdres.Length > 30)
                {
                    dlugiAdres = dlugiAdres.Substring(0, 25) + "...";
                }
            }


            convertView.FindViewById<TextView>(Resource.Id.tvNazwaKlienta).Text = dlugiOpis;
            // OnClick parses this text with Guid.Parse, so the Id must print in a Guid format.
            convertView.FindViewById<TextView>(Resource.Id.txtViewalarmnr).Text = item.Id.ToString();
            convertView.FindViewById<TextView>(Resource.Id.tvNazwaKlienta).SetTypeface(face, TypefaceStyle.Bold);
            convertView.FindViewById<TextView>(Resource.Id.tvAdres).Text = dlugiAdres;
              convertView.FindViewById<TextView>(Resource.Id.tvAdres).SetTypeface(face, TypefaceStyle.Normal);
            convertView.FindViewById<TextView>(Resource.Id.tvAlarmInfo).Text = item.StartDate.ToString("yyyy-MM-dd HH:mm") + System.Environment.NewLine + item.Description;
            convertView.FindViewById<ImageButton>(Resource.Id.imgViewPinClient).SetOnClickListener(this);

            return convertView;
        }
        public void OnClick(View v)
        {
            if(v.Id == Resource.Id.imgViewPinClient)
            {
                // Relies on the pin button and txtViewalarmnr having the same direct parent in the
                // row layout.
                View  parent = (View)v.Parent;

                Guid guid = Guid.Parse(parent.FindViewById<TextView>(Resource.Id.txtViewalarmnr).Text);

                Intent intenttodok = new Intent(context, typeof(DokumentZlecenie));
                intenttodok.PutExtra("zlecGuid", guid.ToString());
                context.StartActivity(intenttodok);
            }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override JobsToAccept this[int index]
        {
            get { return items[index]; }
        }
    }


}
