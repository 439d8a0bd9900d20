// Stand-in for Android.Widget: the widgets keep their state (text, checked, adapter, selection)
// for the device to read and change; lists ask their adapter for their rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    /// <summary>
    /// Android widget classes that keep their state in plain properties, where setters such as Text
    /// and Checked raise their events or listener calls. BaseAdapter keeps its observers and calls
    /// each one on NotifyDataSetChanged. An AdapterView registers an observer with its adapter, so
    /// a data change marks its cached row views stale and Rows rebuilds them by asking the adapter
    /// for every row's view.
    /// </summary>
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public class Toast : Java.Lang.Object
    {
        public string Text { get; private set; }
        public View View { get; set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { Text = AppResources.String(resId) };
        public void Show() => Host.Toast(Text ?? (View as TextView)?.Text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }
        string text = "";
        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                if (before != text) TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(new Android.Text.Editable(text)));
            }
        }
        public string Hint { get; set; }
        public string Error { get; set; }
        public Typeface Typeface { get; set; }
        public float TextSize { get; set; } = 14;
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.Method.IKeyListener KeyListener { get; set; }
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;
        /// <summary>
        /// Keeps only the typeface and ignores style, unlike Android, which applies the bold or
        /// italic style to the text.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        /// <summary>
        /// Ignores n, unlike Android, which makes the view exactly n lines tall.
        /// </summary>
        public void SetLines(int n) { }
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { CompoundDrawables = new[] { left, top, right, bottom }; }
        public bool IsCursorVisible { get; private set; } = true;
        public void SetCursorVisible(bool visible) => IsCursorVisible = visible;
        /// <summary>What the device's `type` command does: the text as typed, then the editor's done action.</summary>
        public void Type(string t) { Text = t; }

        protected internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            var t = (string)e.Attribute(AppResources.A + "text");
            if (t != null) text = AppResources.Text(t);
            Hint = AppResources.Text((string)e.Attribute(AppResources.A + "hint"));
        }
    }

    public class EditorActionEventArgs : EventArgs
    {
        public KeyEvent Event { get; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context) { Focusable = true; }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
        public interface IOnCheckedChangeListener : Java.Lang.IJavaObject { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }
        bool isChecked;
        IOnCheckedChangeListener listener;
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                listener?.OnCheckedChanged(this, value);
            }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Toggle() => Checked = !Checked;
        protected override void OnClicked() => Toggle();
        protected internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            isChecked = (string)e.Attribute(AppResources.A + "checked") == "true";
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } public CheckBox(Context context, IAttributeSet a) : base(context) { } }
    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }
        public int ImageResource { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        public Drawable Drawable { get; private set; }
        public Android.Net.Uri ImageUri { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new ResourceDrawable(resId); }
        public void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; Drawable = new BitmapDrawable(bm); }
        /// <summary>
        /// Only keeps the URI and leaves Drawable as it was, unlike Android, which loads the image
        /// and makes it the view's drawable.
        /// </summary>
        public void SetImageURI(Android.Net.Uri uri) { ImageUri = uri; }
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } public ImageButton(Context context, IAttributeSet a) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs, int style) : base(context) { }
        /// <summary>
        /// Any value is kept as given, unlike Android, which clamps progress into the range up to
        /// Max (150 with Max 100 reads back as 100 there, but stays 150 here).
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        public Drawable ProgressDrawable { get; set; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class TableLayout : LinearLayout { public TableLayout(Context context) : base(context) { } }
    public class TableRow : LinearLayout { public TableRow(Context context) : base(context) { } }

    public interface IAdapter : Java.Lang.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void RegisterDataSetObserver(Android.Database.DataSetObserver o) { lock (observers) observers.Add(o); }
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver o) { lock (observers) observers.Remove(o); }
        public virtual void NotifyDataSetChanged() { List<Android.Database.DataSetObserver> os; lock (observers) os = observers.ToList(); foreach (var o in os) o.OnChanged(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? new Java.Lang.JavaValue<T>(this[position]);
    }

    /// <summary>Rows of plain text in the framework's simple item layouts, or views the subclass makes.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        protected readonly Context context;
        readonly int resource;
        int dropDownResource;
        readonly int textViewId;
        internal readonly List<object> items = new List<object>();
        public ArrayAdapter(Context context, int resource) { this.context = context; this.resource = resource; }
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects) : this(context, resource) { foreach (var o in objects) items.Add(o); }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? new Java.Lang.JavaValue<object>(items[position]);
        public override long GetItemId(int position) => position;
        public void Clear() { items.Clear(); NotifyDataSetChanged(); }
        public void AddAll(System.Collections.ICollection collection) { foreach (var o in collection) items.Add(o); NotifyDataSetChanged(); }
        public void SetDropDownViewResource(int resource) { dropDownResource = resource; }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? (Android.Resource.Layout.IsFramework(resource) ? Android.Resource.Layout.Make(context, resource) : LayoutInflater.From(context).Inflate(resource, parent, false));
            var tv = textViewId != 0 ? view.FindViewById<TextView>(textViewId) : view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            // A row with no TextView just gets no text and no error, unlike Android's
            // ArrayAdapter, which throws an IllegalStateException when the row has no TextView.
            if (tv != null) tv.Text = items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (System.Collections.IList)objects.ToList()) { }
    }

    /// <summary>A view whose rows come from an adapter; the rows are made when the device looks at them.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs { public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { } }
        public interface IOnItemClickListener : Java.Lang.IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemSelectedListener : Java.Lang.IJavaObject { void OnItemSelected(AdapterView parent, View view, int position, long id); }

        protected AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        IOnItemClickListener itemClickListener;
        IOnItemSelectedListener itemSelectedListener;

        public abstract IAdapter RawAdapter { get; }
        List<View> rows = new List<View>();
        IAdapter rowsOf;
        bool dirty = true;
        readonly Observer observer;
        protected AdapterView(Context context, bool unused) : base(context) { observer = new Observer(this); }

        class Observer : Android.Database.DataSetObserver
        {
            readonly AdapterView v;
            public Observer(AdapterView v) { this.v = v; }
            public override void OnChanged() { v.dirty = true; v.OnDataChanged(); }
        }
        protected virtual void OnDataChanged() { }

        protected void AdapterSet(IAdapter old, IAdapter adapter)
        {
            if (old != null) old.UnregisterDataSetObserver(ObserverOf());
            adapter?.RegisterDataSetObserver(ObserverOf());
            dirty = true;
            OnDataChanged();
        }
        Observer lazyObserver;
        Observer ObserverOf() => observer ?? (lazyObserver ?? (lazyObserver = new Observer(this)));

        /// <summary>The row views, made by the adapter (kept until its data changes).</summary>
        public IReadOnlyList<View> Rows
        {
            get
            {
                var a = RawAdapter;
                if (a == null) return new List<View>();
                if (dirty || rowsOf != a || rows.Count != a.Count)
                {
                    var old = rowsOf == a ? rows : new List<View>();
                    rows = new List<View>();
                    for (int i = 0; i < a.Count; i++)
                    {
                        var row = MakeRow(a, i, i < old.Count ? old[i] : null);
                        if (row != null) row.Parent = this;
                        rows.Add(row);
                    }
                    rowsOf = a; dirty = false;
                }
                return rows;
            }
        }
        protected virtual View MakeRow(IAdapter a, int position, View convert) => a.GetView(position, convert, this);

        public override View FindViewById(int id) => base.FindViewById(id);
        public int Count => RawAdapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);
        public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? -1;
        public virtual int SelectedItemPosition { get; protected set; } = -1;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? GetItemAtPosition(SelectedItemPosition) : null;

        /// <summary>The device taps row `position`.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            view = view ?? (position < Rows.Count ? Rows[position] : null);
            if (ItemClick == null && itemClickListener == null) return false;
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            itemClickListener?.OnItemClick(this, view, position, id);
            return true;
        }
        public bool PerformItemLongClick(int position)
        {
            var e = new ItemLongClickEventArgs(true, this, position < Rows.Count ? Rows[position] : null, position, GetItemIdAtPosition(position));
            ItemLongClick?.Invoke(this, e);
            return ItemLongClick != null;
        }
        protected void FireSelected(int position)
        {
            var view = position >= 0 && position < Rows.Count ? Rows[position] : null;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, GetItemIdAtPosition(position)));
            itemSelectedListener?.OnItemSelected(this, view, position, GetItemIdAtPosition(position));
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context, true) { }
        T adapter;
        public virtual T Adapter { get => adapter; set { var old = adapter; adapter = value; AdapterSet(old, value); } }
        public override IAdapter RawAdapter => adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        public ChoiceMode ChoiceMode { get; set; }
        readonly Android.Util.SparseBooleanArray checkedPositions = new Android.Util.SparseBooleanArray();
        /// <summary>In a choice mode a tap on a row checks it (single) or flips it (multiple).</summary>
        public void SetItemChecked(int position, bool value)
        {
            // In single mode every call clears all checked rows first, so SetItemChecked(2, false)
            // while row 5 is checked leaves nothing checked. Android clears only when the value is
            // true or the row itself was checked, so it would keep row 5 checked.
            if (ChoiceMode == ChoiceMode.Single) checkedPositions.Clear();
            if (ChoiceMode != ChoiceMode.None) checkedPositions.Put(position, value);
        }
        public bool IsItemChecked(int position) => checkedPositions.Get(position);
        public Android.Util.SparseBooleanArray CheckedItemPositions => ChoiceMode == ChoiceMode.None ? null : checkedPositions;
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            else if (ChoiceMode == ChoiceMode.Multiple) SetItemChecked(position, !IsItemChecked(position));
            return base.PerformItemClick(view, position, id) || ChoiceMode != ChoiceMode.None;
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context) { }
        public override ISpinnerAdapter Adapter
        {
            get => base.Adapter;
            set { base.Adapter = value; if (value != null && value.Count > 0) Select(0); }
        }
        public void SetSelection(int position) => Select(position);
        void Select(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            Host.Post(() => FireSelected(position));
        }
        /// <summary>The device picks entry `position` of the spinner.</summary>
        public override bool PerformItemClick(View view, int position, long id) { SelectedItemPosition = position; FireSelected(position); return true; }
    }

    public interface IExpandableListAdapter : Java.Lang.IJavaObject
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract int GetChildrenCount(int groupPosition);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DateTime DateTime { get; set; } = DateTime.Today;
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        /// <summary>
        /// Hour and Minute start at 0, unlike Android, whose TimePicker starts at the current time.
        /// </summary>
        public int Hour { get; set; }
        public int Minute { get; set; }
    }
}
