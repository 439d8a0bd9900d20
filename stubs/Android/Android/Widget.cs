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
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ImageViewScaleType { Center, CenterCrop, CenterInside, FitCenter, FitXy, Matrix, FitStart, FitEnd }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public class Toast : Java.Lang.Object
    {
        public string Text { get; private set; }
        public View View { get; set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { Text = AppResources.String(resId) };
        public void Show() => Host.Toast(Text ?? (View as TextView)?.Text);
        public void SetGravity(GravityFlags gravity, int x, int y) { }
        public void SetText(string s) { Text = s; }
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
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public Java.Lang.ICharSequence HintFormatted { get => Hint == null ? null : new Java.Lang.String(Hint); set => Hint = value?.ToString(); }
        public string Error { get; set; }
        public Typeface Typeface { get; set; }
        public Color CurrentTextColor { get; private set; }
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public Android.Text.Method.IKeyListener KeyListener { get; set; }
        public Android.Graphics.PaintFlags PaintFlags { get; set; }
        public int Length() => Text.Length;
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<Android.Text.TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;
        public void SetText(string t, BufferType type) => Text = t;
        public void SetText(int resId) => Text = AppResources.String(resId);
        public void SetText(Java.Lang.ICharSequence t, BufferType type) => Text = t?.ToString();
        public void Append(string t) => Text += t;
        public void SetTextColor(Color c) { CurrentTextColor = c; }
        public void SetTextColor(Android.Content.Res.ColorStateList c) { }
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { TextSize = size; }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        public void SetTypeface(Typeface tf) { Typeface = tf; }
        public void SetHintTextColor(Color c) { }
        public void SetLines(int n) { }
        public void SetMaxLines(int n) { }
        public void SetSingleLine(bool b) { }
        public void SetSingleLine() { }
        public void SetTextIsSelectable(bool b) { }
        public void SetError(string error, Drawable icon) { Error = error; }
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { CompoundDrawables = new[] { left, top, right, bottom }; }
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => SetCompoundDrawables(left, top, right, bottom);
        public void SetTextAppearance(int resId) { }
        public void SetSelection(int index) { }
        public bool IsCursorVisible { get; private set; } = true;
        public void SetCursorVisible(bool visible) => IsCursorVisible = visible;
        public void SelectAll() { }
        /// <summary>What the device's `type` command does: the text as typed, then the editor's done action.</summary>
        public void Type(string t) { Text = t; }
        public void FireEditorAction(Android.Views.InputMethods.ImeAction action) => EditorAction?.Invoke(this, new EditorActionEventArgs(true, action, null));

        protected internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            var t = (string)e.Attribute(AppResources.A + "text");
            if (t != null) text = AppResources.Text(t);
            Hint = AppResources.Text((string)e.Attribute(AppResources.A + "hint"));
        }
    }

    public enum BufferType { Normal, Editable, Spannable }

    public class EditorActionEventArgs : EventArgs
    {
        public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
        public bool Handled { get; set; }
        public Android.Views.InputMethods.ImeAction ActionId { get; }
        public KeyEvent Event { get; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context) { Focusable = true; }
        public Android.Text.IEditable EditableText => new Android.Text.Editable(Text);
        public void SetFilters(Android.Text.IInputFilter[] filters) { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
        public int Threshold { get; set; }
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
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) { listener = l; }
        public void Toggle() => Checked = !Checked;
        protected override void OnClicked() => Toggle();
        protected internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            isChecked = (string)e.Attribute(AppResources.A + "checked") == "true";
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } public CheckBox(Context context, IAttributeSet a) : base(context) { } }
    public class RadioButton : CompoundButton { public RadioButton(Context context) : base(context) { } }
    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }
    public class ToggleButton : CompoundButton { public ToggleButton(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }
        public int ImageResource { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        public Drawable Drawable { get; private set; }
        public Android.Net.Uri ImageUri { get; private set; }
        public ImageViewScaleType ScaleType { get; set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new ResourceDrawable(resId); }
        public void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; Drawable = new BitmapDrawable(bm); }
        public void SetImageDrawable(Drawable d) { Drawable = d; }
        public void SetImageURI(Android.Net.Uri uri) { ImageUri = uri; }
        public void SetScaleType(ImageViewScaleType t) { ScaleType = t; }
        public void SetColorFilter(Color c) { }
        public void SetAdjustViewBounds(bool b) { }
        public void SetMaxHeight(int h) { }
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } public ImageButton(Context context, IAttributeSet a) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs, int style) : base(context) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        public Drawable ProgressDrawable { get; set; }
        public void SetProgress(int p, bool animate) { Progress = p; }
        public void IncrementProgressBy(int d) { Progress += d; }
    }

    public class SeekBar : ProgressBar { public SeekBar(Context context) : base(context) { } }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }
        public void SetGravity(GravityFlags g) { }
        public float WeightSum { get; set; }
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(int w, int h, float weight) : base(w, h) { Weight = weight; }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public void AddRule(LayoutRules rule) { }
            public void AddRule(LayoutRules rule, int subject) { }
        }
    }
    public enum LayoutRules { AlignParentBottom = 12, AlignParentTop = 10, CenterInParent = 13, Below = 3, Above = 2, RightOf = 1, LeftOf = 0, AlignParentRight = 11, AlignParentLeft = 9, CenterHorizontal = 14 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
        public new class LayoutParams : ViewGroup.MarginLayoutParams { public LayoutParams(int w, int h) : base(w, h) { } public GravityFlags Gravity { get; set; } }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public void FullScroll(FocusSearchDirection d) { }
        public void ScrollTo(int x, int y) { }
        public void SmoothScrollTo(int x, int y) { }
    }
    public class HorizontalScrollView : FrameLayout { public HorizontalScrollView(Context context) : base(context) { } }
    public enum FocusSearchDirection { Up = 33, Down = 130 }

    public class TableLayout : LinearLayout { public TableLayout(Context context) : base(context) { } }
    public class TableRow : LinearLayout { public TableRow(Context context) : base(context) { } }
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public int CheckedRadioButtonId => Children.OfType<RadioButton>().FirstOrDefault(r => r.Checked)?.Id ?? -1;
    }

    public interface IAdapter : Java.Lang.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        bool IsEmpty { get; }
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool IsEmpty => Count == 0;
        public virtual bool HasStableIds => false;
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool IsEnabled(int position) => true;
        public virtual bool AreAllItemsEnabled() => true;
        public void RegisterDataSetObserver(Android.Database.DataSetObserver o) { lock (observers) observers.Add(o); }
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver o) { lock (observers) observers.Remove(o); }
        public virtual void NotifyDataSetChanged() { List<Android.Database.DataSetObserver> os; lock (observers) os = observers.ToList(); foreach (var o in os) o.OnChanged(); }
        public void NotifyDataSetInvalidated() => NotifyDataSetChanged();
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
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource) { textViewId = textViewResourceId; }
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects) : this(context, resource) { foreach (var o in objects) items.Add(o); }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects) : this(context, resource, objects) { textViewId = textViewResourceId; }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? new Java.Lang.JavaValue<object>(items[position]);
        public override long GetItemId(int position) => position;
        public void Add(Java.Lang.Object item) { items.Add(item); NotifyDataSetChanged(); }
        public void Clear() { items.Clear(); NotifyDataSetChanged(); }
        public void AddAll(System.Collections.ICollection collection) { foreach (var o in collection) items.Add(o); NotifyDataSetChanged(); }
        public void SetDropDownViewResource(int resource) { dropDownResource = resource; }
        public void SetNotifyOnChange(bool notify) { }
        public Context Context => context;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? (Android.Resource.Layout.IsFramework(resource) ? Android.Resource.Layout.Make(context, resource) : LayoutInflater.From(context).Inflate(resource, parent, false));
            var tv = textViewId != 0 ? view.FindViewById<TextView>(textViewId) : view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            if (tv != null) tv.Text = items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (System.Collections.IList)objects.ToList()) { }
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, (System.Collections.IList)objects.ToList()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, (System.Collections.IList)objects.ToList()) { }
        public T this[int position] => (T)items[position];
        public new T GetItem(int position) => (T)items[position];
        public void Add(T item) { items.Add(item); NotifyDataSetChanged(); }
        public void AddAll(ICollection<T> collection) { foreach (var o in collection) items.Add(o); NotifyDataSetChanged(); }
        public void Insert(T item, int index) { items.Insert(index, item); NotifyDataSetChanged(); }
        public void Remove(T item) { items.Remove(item); NotifyDataSetChanged(); }
        public int GetPosition(T item) => items.IndexOf(item);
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
        public class NothingSelectedEventArgs : EventArgs { }
        public interface IOnItemClickListener : Java.Lang.IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public interface IOnItemSelectedListener : Java.Lang.IJavaObject { void OnItemSelected(AdapterView parent, View view, int position, long id); void OnNothingSelected(AdapterView parent); }

        protected AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;
        IOnItemClickListener itemClickListener;
        IOnItemSelectedListener itemSelectedListener;
        public IOnItemClickListener OnItemClickListener { get => itemClickListener; set => itemClickListener = value; }
        public void SetOnItemClickListener(IOnItemClickListener l) => itemClickListener = l;
        public void SetOnItemSelectedListener(IOnItemSelectedListener l) => itemSelectedListener = l;
        public IOnItemSelectedListener OnItemSelectedListener { get => itemSelectedListener; set => itemSelectedListener = value; }
        public View EmptyView { get; set; }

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
        public int FirstVisiblePosition => 0;
        public int LastVisiblePosition => Count - 1;
        public virtual int SelectedItemPosition { get; protected set; } = -1;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? GetItemAtPosition(SelectedItemPosition) : null;
        public long SelectedItemId => SelectedItemPosition >= 0 ? GetItemIdAtPosition(SelectedItemPosition) : -1;
        public View SelectedView => SelectedItemPosition >= 0 && SelectedItemPosition < Rows.Count ? Rows[SelectedItemPosition] : null;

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
        public void SetAdapter(T a) => Adapter = a;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        public ChoiceMode ChoiceMode { get; set; }
        public bool FastScrollEnabled { get; set; }
        public bool TextFilterEnabled { get; set; }
        public bool SmoothScrollbar { get; set; }
        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        readonly Android.Util.SparseBooleanArray checkedPositions = new Android.Util.SparseBooleanArray();
        /// <summary>In a choice mode a tap on a row checks it (single) or flips it (multiple).</summary>
        public void SetItemChecked(int position, bool value)
        {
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
        public void SmoothScrollToPosition(int position) { }
        public void SetSelector(int id) { }
        public void SetSelection(int position) { SelectedItemPosition = position; }
        public int CheckedItemPosition
        {
            get { for (int i = 0; i < checkedPositions.Size(); i++) if (checkedPositions.ValueAt(i)) return checkedPositions.KeyAt(i); return -1; }
            set => SetItemChecked(value, true);
        }
        public class ScrollEventArgs : EventArgs { }
        public class ScrollStateChangedEventArgs : EventArgs { }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context) { }
        public int DividerHeight { get; set; }
        public Drawable Divider { get; set; }
        public void AddHeaderView(View v) { }
        public void AddFooterView(View v) { }
        public bool RemoveFooterView(View v) => true;
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public int NumColumns { get; set; }
        public void SetNumColumns(int n) { NumColumns = n; }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context) { }
        public string Prompt { get; set; }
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
        public void SetSelection(int position, bool animate) => Select(position);
        void Select(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            Host.Post(() => FireSelected(position));
        }
        /// <summary>The device picks entry `position` of the spinner.</summary>
        public override bool PerformItemClick(View view, int position, long id) { SelectedItemPosition = position; FireSelected(position); return true; }
    }

    public class ExpandableListView : ListView
    {
        public ExpandableListView(Context context) : base(context) { }
        public void SetAdapter(IExpandableListAdapter adapter) { ExpandableAdapter = adapter; }
        public IExpandableListAdapter ExpandableAdapter { get; private set; }
        public bool ExpandGroup(int group) => true;
        public event EventHandler<ChildClickEventArgs> ChildClick;
        public event EventHandler<GroupClickEventArgs> GroupClick;
        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; ChildPosition = childPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public long Id { get; }
        }
        public class GroupClickEventArgs : EventArgs { public bool Handled { get; set; } public int GroupPosition { get; set; } }
        public void PerformChildClick(View v, int group, int child) => ChildClick?.Invoke(this, new ChildClickEventArgs(true, this, v, group, child, child));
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
        public void NotifyDataSetChanged() { }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Today;
        public int Year => DateTime.Year;
        public int Month => DateTime.Month - 1;
        public int DayOfMonth => DateTime.Day;
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public int Hour { get; set; }
        public int Minute { get; set; }
    }
}
