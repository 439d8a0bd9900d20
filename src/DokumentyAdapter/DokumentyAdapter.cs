using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy.API;

namespace FW_Android.DokumentyAdapter
{
    /// <summary>
    /// Rows of a job's documents: the name, and hidden in the row for the row click to read back:
    /// the address, whether the file is kept in the company's own file store ("true") rather than
    /// at its address, its MIME type and its file name.
    /// </summary>
    public class DokumentyAdapter : BaseAdapter<DokumentyWidok>
    {
        List<DokumentyWidok> items;
        Activity context;

        public DokumentyAdapter(Activity context, List<DokumentyWidok> items) : base()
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
            View view = convertView;
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.dokumentyItem, null);
            }
            view.FindViewById<TextView>(Resource.Id.TVnazwa).Text = item.nazwa;
            view.FindViewById<TextView>(Resource.Id.TVurl).Text = item.url;
            view.FindViewById<TextView>(Resource.Id.TVexistLocal).Text = item.existLocal ? "true" : "false";
            view.FindViewById<TextView>(Resource.Id.TVMIMEType).Text = item.MIMEType;
            view.FindViewById<TextView>(Resource.Id.TVfileName).Text = item.fileName;
            return view;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override DokumentyWidok this[int position]
        {
            get { return items[position]; }
        }
    }
}
