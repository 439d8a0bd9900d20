/*
 * Feeds a RecyclerView with photo thumbnails from ZdjeciaAdapter items. Each one is loaded with
 * FFImageLoading, from a URL or a local file depending on item.url. Clicks on a row's root view
 * pass through the holder's listener to OnClick, which raises ItemClick with the position. Items
 * is public, and a null Items makes the list empty.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using FFImageLoading;
using FW_Android.Klasy.Baza;

    namespace FW_Android.Activities.Adapter
    {
    public class adapterZdjeciaFF : RecyclerView.Adapter
    {
        Android.App.Activity context;
        public List<ZdjeciaAdapter> Items;

        public adapterZdjeciaFF(List<ZdjeciaAdapter> photoAlbum, Android.App.Activity context)
        {
            this.context = context;
            Items = photoAlbum;
        }

        public override int ItemCount
        {
            get
            {
                if (Items == null)
                    return 0;

                return Items.Count;
            }
        }

        public event EventHandler<int> ItemClick;
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup viewGroup, int viewType)
        {
            var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.ZdjecieAdapter, viewGroup, false);
            return new ViewHolder(view, OnClick);
        }

        void OnClick(int position)
        {
            if (ItemClick != null)
                ItemClick(this, position);
        }
        /// <summary>
        /// Only items with a URL or an existing local file are bound. Any exception while binding
        /// is ignored, and the row is left as it was.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            try
            {
                ZdjeciaAdapter item = Items[position];
                if (System.IO.File.Exists(item.sciezka) || item.url)
                {
                    var holder = viewHolder as ViewHolder;
                    // The caption shows the position, for example 0 for the first photo, rather
                    // than a photo id. The tag holds the same position.
                    holder.Title.Text = position.ToString();
                    holder.ItemView.Tag = position;
                    
                    if (item.url)
                    {
                        // Retry(3, 200) allows up to three retries 200 ms apart. DownSample(100,
                        // 100) decodes the image to about 100 by 100.
                        FFImageLoading.ImageService.Instance.LoadUrl(item.sciezka).Retry(3, 200).DownSample(100, 100).Into(holder.Image);
                    }
                    else
                    {
                        FFImageLoading.ImageService.Instance.LoadFile(item.sciezka).Retry(3, 200).DownSample(100, 100).Into(holder.Image);
                    }
                }
            }
            catch (Exception) { }
        }


        public class ViewHolder : RecyclerView.ViewHolder
        {
            public FFImageLoading.Views.ImageViewAsync Image { get; set; }

            public TextView Title { get; set; }

            public ViewHolder(View rootView, Action<int> listener) : base(rootView)
            {
                Image = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.zdjecieZdjeciaFF);
                Title = rootView.FindViewById<TextView>(Resource.Id.zdjecieID);

                // base.Position is read at click time, so the listener gets the holder's position
                // at that moment.
                rootView.Click += (sender, e) => listener(base.Position);
            }
        }
    }
}
