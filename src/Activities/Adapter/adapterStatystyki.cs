/*
 * Shows statistics rows, one per statystykiAdapter item, with work and travel totals, the data
 * text and the item's ID. Kilometres are shown only on the totals row. The caller's list is used
 * directly for both Count and the indexer.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy;

namespace FW_Android.Activities.Adapter
{
    public class adapterStatystyki : BaseAdapter<statystykiAdapter>
    {
        List<statystykiAdapter> items;
        Activity context;
        public adapterStatystyki(Activity context, List<statystykiAdapter> items) 
        {
            this.context = context;
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// A recycled row is reused and every text is set again, so values from the previous item
        /// do not linger. The typeface is loaded on each call but never applied.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            Typeface roboto2 = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.StatisticsAdapter, null);
            }
            view.FindViewById<TextView>(Resource.Id.praceText).Text = item.pracaTotal;
            view.FindViewById<TextView>(Resource.Id.dojazdyText).Text = item.dojazdTotal;
            view.FindViewById<TextView>(Resource.Id.dojazdyText).Text = item.dojazdTotal;
            // data is shown through its ToString text, which is the same text the totals check
            // below compares.
            view.FindViewById<TextView>(Resource.Id.dataStatWin).Text = item.data.ToString();
            view.FindViewById<TextView>(Resource.Id.IDstatwin).Text = item.statystykiID.ToString();
            // A row whose data text is "razem", case-insensitive, is the totals row and shows its
            // kilometres; any other row hides them, also in a recycled view.
            if (item.data.ToString().ToLower() == "razem")
            {
                view.FindViewById<TextView>(Resource.Id.razemStat).Visibility = ViewStates.Visible;
                // The kilometres figure is shown as its ToString text.
                view.FindViewById<TextView>(Resource.Id.razemStat).Text = item.kilometry.ToString();
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.razemStat).Visibility = ViewStates.Gone;
            }
            return view;
        }

        public override int Count => items.Count;

        public override statystykiAdapter this[int index]
        {
            get { return items[index]; }
        }
    }
}
