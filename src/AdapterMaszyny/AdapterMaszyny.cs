/*
 * Backs a list of a customer's devices with the list it is handed. Each row is inflated once and
 * then reused as Android passes it back, and it is refilled every time with the device's name and
 * fields. The row id is the device's urzadzenieID rather than its position, so a click handler
 * that reads the id gets the device itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy.API;

namespace FW_Android.AdapterMaszyny
{
    /// <summary>
    /// Rows of a customer's devices: the name and, below it, the device's fields as
    /// "name: value" lines.
    /// </summary>
    public class AdapterMaszyny : BaseAdapter<maszynyLista>
    {
        List<maszynyLista> items;
        Activity context;

        public AdapterMaszyny(Activity context, List<maszynyLista> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return items[position].urzadzenieID;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            // A recycled row already holds both text views, so the layout is inflated only for a
            // fresh row.
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.maszynaItem, null);
            }
            view.FindViewById<TextView>(Resource.Id.maszynaNazwa).Text = item.nazwa;
            // Each field becomes one line, and the lines are joined by the platform newline. For
            // example, ("Model", "X1") and ("Rok", "2019") give "Model: X1" then "Rok: 2019". A
            // null field list sets empty text, so a reused row never keeps the previous device's
            // fields.
            view.FindViewById<TextView>(Resource.Id.maszynaPola).Text = item.pola == null ? "" :
                string.Join(Environment.NewLine, item.pola.Select(p => p.nazwa + ": " + p.wartosc));
            return view;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override maszynyLista this[int position]
        {
            get { return items[position]; }
        }
    }
}
