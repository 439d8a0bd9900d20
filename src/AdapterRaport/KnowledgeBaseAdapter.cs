/*
 * Shows each knowledge base entry by its name in a reused or freshly inflated row. The item id is
 * only the position, so a click handler has to look the entry up through the indexer.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy.API;

namespace FW_Android.AdapterRaport
{
    /// <summary>
    /// Rows of the knowledge base: the entry's name.
    /// </summary>
    public class KnowledgeBaseAdapter : BaseAdapter<knowledgeBaseAPI>
    {
        readonly Activity context;
        readonly List<knowledgeBaseAPI> items;

        public KnowledgeBaseAdapter(Activity context, List<knowledgeBaseAPI> items)
        {
            this.context = context;
            this.items = items;
        }

        public override knowledgeBaseAPI this[int position] => items[position];
        public override int Count => items.Count;
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is refilled in place, and the layout is inflated only when Android
            // has no row to give back.
            View view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.knowledgebase_item, null);
            view.FindViewById<TextView>(Resource.Id.nazwaWiedzy).Text = items[position].name;
            return view;
        }
    }
}
