/*
 * Shows orders as rows built from OrderClass items. Each label starts with a localized string
 * resource, followed by the order's value. Two status-like fields each pick one of two resource
 * texts, upper-cased. The row also carries the phone order ID as plain text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy;
namespace FW_Android.Activities.Adapter
{
    public class adapterOrders : BaseAdapter<OrderClass>
    {
        List<OrderClass> items;
        Activity context;
        public adapterOrders(Activity context, List<OrderClass> items) : base()
        {
            this.context = context;
            this.items = items;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;

            if (view == null) 
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.OrdersLayout, null);
            }
            if (item.delivery != null)
            {
                // With a delivery date, the date is added after the termin label in the current
                // culture's short date format. Without one, only the label is shown.
                view.FindViewById<TextView>(Resource.Id.dateV).Text = context.Resources.GetString(Resource.String.termin) + item.delivery.Value.ToShortDateString();
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.dateV).Text = context.Resources.GetString(Resource.String.termin);
            }
            // partOrderID 0 picks uslugaCzlonek and any other value picks zakonczony. The sendV
            // line below uses the same two texts, giving zakonczony for a sent order and
            // uslugaCzlonek for an unsent one.
            view.FindViewById<TextView>(Resource.Id.statusV).Text = context.Resources.GetString(Resource.String.status) + (item.partOrderID == 0 ? context.Resources.GetString(Resource.String.uslugaCzlonek).ToUpper() : context.Resources.GetString(Resource.String.zakonczony).ToUpper());
            view.FindViewById<TextView>(Resource.Id.numberV).Text = context.Resources.GetString(Resource.String.numerZleceniaDo) + item.orderNo;
            view.FindViewById<TextView>(Resource.Id.sendV).Text = context.Resources.GetString(Resource.String.wyslane) + (item.send ? context.Resources.GetString(Resource.String.zakonczony).ToUpper() : context.Resources.GetString(Resource.String.uslugaCzlonek).ToUpper());
            // phoneOrderID is written as its ToString text into the row.
            view.FindViewById<TextView>(Resource.Id.orderPhoneId).Text = item.phoneOrderID.ToString();
            view.FindViewById<TextView>(Resource.Id.date).Text = context.Resources.GetString(Resource.String.data) + item.orderDate.ToShortDateString();
            return view;

        }

        /// <summary>
        /// The position serves as the ID, so IDs shift when the list changes.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override OrderClass this[int index]
        {
            get { return items[index]; }
        }

        public override int Count => items.Count;
    }
}
