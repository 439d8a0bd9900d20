/*
 * Shows device extra fields in an expandable list. Each group is a name from listGroup, and its
 * children are the urzadzeniePolaDodatkowe entries that lstChild maps that name to. Positions are
 * resolved by looking up listGroup[groupPosition] in the dictionary, so every group name must be a
 * key there. Otherwise TryGetValue leaves the list null and the Count or indexer call throws.
 * Child rows show each field's name, description and value, together with its editable flag and
 * IDs as text.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy.Baza;
using Java.Lang;

namespace FW_Android.Activities.Adapter
{
    public class DeviceExtraFieldExpAdapter : BaseExpandableListAdapter
    {
        private Context context;
        private List<string> listGroup;
        /// <summary>
        /// Keyed by the names in listGroup. Both collections are the caller's own rather than
        /// copies.
        /// </summary>
        private Dictionary<string, List<urzadzeniePolaDodatkowe>> lstChild;

        public DeviceExtraFieldExpAdapter(Context context, List<string> listGroup, Dictionary<string, List<urzadzeniePolaDodatkowe>> lstChild)
        {
            this.context = context;
            this.listGroup = listGroup;
            this.lstChild = lstChild;
        }

        public override int GroupCount
        {
            get { return listGroup.Count; }
        }

        /// <summary>
        /// IDs are positions rather than values tied to the data, so they are reported as unstable
        /// across changes.
        /// </summary>
        public override bool HasStableIds
        {
            get { return false; }
        }

        /// <summary>
        /// Gives no child object. Child data is read directly from lstChild in GetChildView and
        /// GetChildrenCount.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // The child count is the length of the list stored under this group's name.
            lstChild.TryGetValue(listGroup[groupPosition], out List<urzadzeniePolaDodatkowe> list);
            return list.Count;
        }

        /// <summary>
        /// DeviceExtraFieldAdatper is inflated only when no recycled row is passed in. Every field
        /// is set on each call, so recycled rows are fully refilled.
        /// </summary>
        public override View GetChildView(int groupPosition, int childPosition,
                    bool isLastChild, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                var inflater = (LayoutInflater)context.GetSystemService(global::Android.Content.Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.DeviceExtraFieldAdatper, null);
            }

            lstChild.TryGetValue(listGroup[groupPosition], out List<urzadzeniePolaDodatkowe> list);
            urzadzeniePolaDodatkowe item = list[childPosition];


            Typeface roboto2 = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");
            convertView.FindViewById<TextView>(Resource.Id.extraFieldDevice).Text = item.nazwa;
            convertView.FindViewById<TextView>(Resource.Id.extraFieldOpis).Text = item.opis;
            // The flag and both IDs are written as their ToString text, so a bool shows as True or
            // False and an ID of 12 shows as 12.
            convertView.FindViewById<TextView>(Resource.Id.edytowalne).Text = item.edytowalne.ToString();
            convertView.FindViewById<TextView>(Resource.Id.urzadzenieZlecenieID_extraField).Text = item.urzadzenieZlecenieID.ToString();
            convertView.FindViewById<TextView>(Resource.Id.poleid_extraField).Text = item.poleId.ToString();
            convertView.FindViewById<TextView>(Resource.Id.valueDeviceExtra).Text = item.wartosc;
            // Description and name are both drawn in bold Roboto Medium, loaded from assets on
            // each call.
            convertView.FindViewById<TextView>(Resource.Id.extraFieldOpis).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Bold);
            convertView.FindViewById<TextView>(Resource.Id.extraFieldDevice).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Bold);
            return convertView;
        }


        /// <summary>
        /// The C# string is converted implicitly to a Java.Lang object for the Java-side return
        /// type.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return listGroup[groupPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded,
                    View convertView, ViewGroup parent)
        {

            if (convertView == null)
            {
                var inflater = (LayoutInflater)context.GetSystemService(global::Android.Content.Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.DeviceExtraFieldExpand, null);
            }
            // Casting back yields the group name, which becomes the header text.
            string headerTitle = (string)GetGroup(groupPosition);
            convertView.FindViewById<TextView>(Resource.Id.extraFieldDevice_group).Text = headerTitle;
            return convertView;
        }

        /// <summary>
        /// Every child reports itself as selectable, so child clicks are delivered to the list's
        /// listener.
        /// </summary>
        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }
    }
}
