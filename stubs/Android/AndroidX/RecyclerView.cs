// Stand-in for AndroidX RecyclerView (Xamarin.AndroidX.RecyclerView): the list asks its adapter
// for a view holder per position and binds it; the device reads the row views from Rows.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// Unlike the AndroidX list, which binds only the rows on screen and recycles holders among
    /// them, this stub keeps one holder per position and binds every position each time Rows is
    /// read after SetAdapter, SetLayoutManager or a change in ItemCount; layout managers only hold
    /// their settings and lay nothing out.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context) { }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> observers = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// A null item view throws System.ArgumentException here, where AndroidX throws
            /// Java.Lang.IllegalArgumentException with the same message.
            /// </summary>
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentException("itemView may not be null"); }
            public View ItemView { get; }
            /// <summary>The position the holder was last bound to (NoPosition when it shows none).</summary>
            public int Position { get; internal set; } = NoPosition;
            internal int viewType;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        Adapter adapter;
        LayoutManager layout;
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        bool dirty = true;

        public void SetLayoutManager(LayoutManager layout) { this.layout = layout; dirty = true; }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null) lock (this.adapter.observers) this.adapter.observers.Remove(this);
            this.adapter = adapter;
            if (adapter != null) lock (adapter.observers) adapter.observers.Add(this);
            foreach (var h in holders) { h.Position = NoPosition; h.ItemView.Parent = null; }
            holders.Clear();
            dirty = true;
        }

        /// <summary>The row views: a holder per position, made by OnCreateViewHolder (or kept from the last
        /// pass when its view type is the same) and bound by OnBindViewHolder; made again after a change.</summary>
        public IReadOnlyList<View> Rows
        {
            get
            {
                if (adapter == null) return new List<View>();
                if (dirty || holders.Count != adapter.ItemCount)
                {
                    dirty = false;
                    int count = adapter.ItemCount;
                    for (int i = 0; i < count; i++)
                    {
                        int type = adapter.GetItemViewType(i);
                        if (i >= holders.Count || holders[i].viewType != type)
                        {
                            var h = adapter.OnCreateViewHolder(this, type);
                            h.viewType = type;
                            if (i < holders.Count) { holders[i].Position = NoPosition; holders[i].ItemView.Parent = null; holders[i] = h; }
                            else holders.Add(h);
                        }
                        holders[i].Position = i;
                        holders[i].ItemView.Parent = this;
                        adapter.OnBindViewHolder(holders[i], i);
                    }
                    for (int i = holders.Count - 1; i >= count; i--) { holders[i].Position = NoPosition; holders[i].ItemView.Parent = null; holders.RemoveAt(i); }
                }
                var rows = new List<View>();
                foreach (var h in holders) rows.Add(h.ItemView);
                return rows;
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; ReverseLayout = reverseLayout; }
        public int Orientation { get; }
        public bool ReverseLayout { get; }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : this(context, spanCount, Vertical, false) { }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }
        public int SpanCount { get; }
    }
}
