/*
 * Shows photos in a list view, one Zdjecia item per row. The image at item.sciezka is decoded into
 * the row's ImageView and the item's id is shown beside it.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using FW_Android.Klasy.Baza;

namespace FW_Android.Activities.Adapter
{
   
    public class adapterZdjecia : BaseAdapter<Klasy.Baza.Zdjecia>
    { 

        List<Klasy.Baza.Zdjecia> items;
        Activity context;
        Context c;
        MyViewHolder holder;
        Android.Views.LayoutInflater inflater;

        public adapterZdjecia(Activity context, List<Klasy.Baza.Zdjecia> items) : base()
        {
            this.context = context;
            this.items = items;

        }
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Inflating with the parent and false applies the layout's own parameters while leaving
        /// attachment to the list view. A new holder looks up both views on every call.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = context.LayoutInflater.Inflate(Resource.Layout.ZdjecieAdapter, parent, false);
            }
            Klasy.Baza.Zdjecia item = items[position];

                MyViewHolder holder = new MyViewHolder(convertView);
                // DecodeFile reads the whole image at full size and returns null when the file
                // cannot be decoded, which leaves the image view empty.
                holder.image.SetImageBitmap(BitmapFactory.DecodeFile(item.sciezka));
                holder.zdjecieID.Text = item.id.ToString();

            return convertView;
        }

        public override int Count => items.Count;

        public override Klasy.Baza.Zdjecia this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Holds the id text view and the image view found in one row layout.
        /// </summary>
        private class MyViewHolder : Java.Lang.Object
        {
            public TextView zdjecieID { get; set; }
            public ImageView image { get; set; }

            public MyViewHolder(Android.Views.View itemView)
            {
                zdjecieID = itemView.FindViewById<TextView>(Resource.Id.zdjecieID);
                image = itemView.FindViewById<ImageView>(Resource.Id.zdjecieZdjeciaFF);
            }
        }
    }
    
}
