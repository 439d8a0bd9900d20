/*
 * Feeds a RecyclerView with photos from ZdjeciaAdapter items, loading each local file with Picasso
 * and captioning it with the item's id. Row clicks raise ItemClick with the holder's position at
 * click time. CropSquareTransformation is a Picasso transformation that cuts a bitmap down to its
 * centred square.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using System.IO;
using FW_Android.Klasy.Baza;
using Square.Picasso;
using Android.App;


namespace FW_Android.Activities.Adapter
{

    public class adapterZdjeciaRV : RecyclerView.Adapter
    {
        public List<ZdjeciaAdapter> mPhotoAlbum;
        Activity activity;

        public event EventHandler<int> ItemClick;

        public adapterZdjeciaRV(List<ZdjeciaAdapter> photoAlbum, Activity activity)
        {
            mPhotoAlbum = photoAlbum;
            this.activity = activity;
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ZdjecieAdapter, parent, false);
            return new PhotoViewHolder(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            PhotoViewHolder vh = holder as PhotoViewHolder;
            // Unlike the FFImageLoading adapter, the caption here shows the item's id, not its
            // position.
            vh.Caption.Text = mPhotoAlbum[position].id.ToString();

            // Resize takes the target size in pixels.
            Picasso.With(activity).Load(new Java.IO.File(mPhotoAlbum[position].sciezka)).Resize(200, 200).Into(vh.Image);
        }

        /// <summary>
        /// mPhotoAlbum must not be null, because its Count is read directly.
        /// </summary>
        public override int ItemCount
        {
            get { return mPhotoAlbum.Count; }
        }

        /// <summary>
        /// ItemClick is raised only when a handler is attached; the sender is this adapter.
        /// </summary>
        void OnClick(int position)
        {
            if (ItemClick != null)
                ItemClick(this, position);
        }
        public class PhotoViewHolder : RecyclerView.ViewHolder
        {
            public ImageView Image { get; private set; }
            public TextView Caption { get; private set; }
            public PhotoViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                Caption = itemView.FindViewById<TextView>(Resource.Id.zdjecieID);
                Image = itemView.FindViewById<ImageView>(Resource.Id.zdjecieZdjeciaFF);

                itemView.Click += (sender, e) => listener(base.Position);
            }
        }

        /// <summary>
        /// Crops a bitmap to its largest centred square. Picasso uses Key to tell results of this
        /// transformation apart in its cache.
        /// </summary>
        public class CropSquareTransformation : Java.Lang.Object, ITransformation
        {
            public Bitmap Transform(Bitmap source)
            {
                // For a 400 by 300 bitmap, size is 300, x is 50 and y is 0, so the middle 300 by
                // 300 is kept.
                int size = Math.Min(source.Width, source.Height);
                int x = (source.Width - size) / 2;
                int y = (source.Height - size) / 2;

                Bitmap result = Bitmap.CreateBitmap(source, x, y, size, size);

                // Picasso requires the source to be recycled when a new bitmap is returned.
                // CreateBitmap may return the source itself when the crop covers it whole, and in
                // that case the source must stay.
                if (result != source)
                {
                    source.Recycle();
                }
                return result;
            }

            public string Key
            {
                get { return "square()"; }
            }
        }
    }
}
