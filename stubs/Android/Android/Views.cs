// Stand-in for Android.Views: the view tree the device shows and taps, the layout inflater that
// builds it from the app's Resources/layout/*.xml, menus and the window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum SoftInput { StateAlwaysHidden = 3, StateHidden = 2, AdjustResize = 16, AdjustPan = 32, StateVisible = 4, AdjustNothing = 48 }
    public enum Keycode { Back = 4, Enter = 66, Menu = 82, Search = 84 }
    [Flags] public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128, Secure = 8192, ForceNotFullscreen = 2048, TranslucentStatus = 67108864, DrawsSystemBarBackgrounds = int.MinValue }
    public enum GravityFlags { NoGravity = 0, Center = 17, CenterHorizontal = 1, CenterVertical = 16, Left = 3, Right = 5, Top = 48, Bottom = 80, Start = 8388611, End = 8388613, FillHorizontal = 7 }
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = int.MinValue }
    public enum DescendantFocusability { BeforeDescendants, AfterDescendants, BlockDescendants }

    public interface IViewParent : Java.Lang.IJavaObject { IViewParent Parent { get; } }
    public interface IAttributeSet : Java.Lang.IJavaObject { }

    public class View : Java.Lang.Object, IViewParent
    {
        public interface IOnClickListener : Java.Lang.IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : Java.Lang.IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : Java.Lang.IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public interface IOnFocusChangeListener : Java.Lang.IJavaObject { void OnFocusChange(View v, bool hasFocus); }
        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs { public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }
        public class KeyEventArgs : EventArgs { public bool Handled { get; set; } public Keycode KeyCode { get; set; } public KeyEvent Event { get; set; } }

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual int Id { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();
        public Java.Lang.Object GetTag(int key) => tags.TryGetValue(key, out var t) ? t : null;
        public void SetTag(int key, Java.Lang.Object tag) => tags[key] = tag;
        public IViewParent Parent { get; internal set; }
        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public bool Activated { get; set; }
        public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View p) || p.IsShown);
        public bool IsFocused { get; private set; }
        public float Alpha { get; set; } = 1;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public int Width => 1080;
        public int Height => 100;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public int Left => 0;
        public int Top => 0;
        public int Bottom => Height;
        public int Right => Width;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public int BackgroundResource { get; private set; }
        public Android.Graphics.Color BackgroundColor { get; private set; }
        public float Elevation { get; set; }
        public string ContentDescription { get; set; }
        public Android.Views.Animations.Animation Animation { get; private set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;
        IOnTouchListener touchListener;

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
        public void SetOnLongClickListener(IOnLongClickListener l) { longClickListener = l; }
        public void SetOnTouchListener(IOnTouchListener l) { touchListener = l; }
        public void SetOnFocusChangeListener(IOnFocusChangeListener l) { }
        public bool HasClickHandler => Click != null || clickListener != null;
        public bool HasLongClickHandler => LongClick != null || longClickListener != null;

        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            OnClicked();
            if (Click == null && clickListener == null) return false;
            Click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return true;
        }
        protected virtual void OnClicked() { }

        public virtual bool PerformLongClick()
        {
            if (longClickListener != null) return longClickListener.OnLongClick(this);
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        /// <summary>Sends a touch (down or up) to the view's touch handlers.</summary>
        public bool DispatchTouch(MotionEvent e)
        {
            if (touchListener != null) return touchListener.OnTouch(this, e);
            if (Touch == null) return false;
            var a = new TouchEventArgs(true, e);
            Touch(this, a);
            return a.Handled;
        }

        public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewWithTag(Java.Lang.Object tag) => Equals(Tag, tag) ? this : null;
        public void SetBackgroundResource(int resid) { BackgroundResource = resid; Background = new ResourceDrawable(resid); }
        public void SetBackgroundColor(Android.Graphics.Color color) { BackgroundColor = color; Background = new ColorDrawable(color); }
        public void SetBackgroundDrawable(Drawable d) { Background = d; }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetMinimumHeight(int h) { }
        public void SetMinimumWidth(int w) { }
        public void SetX(float x) { }
        public void SetY(float y) { }
        public bool RequestFocus() { IsFocused = true; FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
        public void ClearFocus() { IsFocused = false; }
        public void Invalidate() { }
        public void RequestLayout() { }
        public void BringToFront() { }
        public void StartAnimation(Android.Views.Animations.Animation a) { Animation = a; a?.Run(); }
        public void ClearAnimation() { Animation = null; }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public bool Post(Action action) { Host.Post(action); return true; }
        public bool PostDelayed(Action action, long ms) => new Android.OS.Handler().PostDelayed(action, ms);
        public void GetLocationOnScreen(int[] location) { location[0] = 0; location[1] = 0; }
        public void Measure(int w, int h) { }
        /// <summary>A size and a mode packed into one int, as Android packs them.</summary>
        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
        public void SetLayerType(LayerType type, Android.Graphics.Paint paint) { }
        public IViewParent ParentForAccessibility => Parent;
        public Android.Views.ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public IntPtr WindowToken => new IntPtr(1);

        /// <summary>A layout_width/height value: match_parent, a size ("0dp", "48dp" as that number) or wrap_content.</summary>
        static int LayoutSize(string v) => v == "match_parent" || v == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : !string.IsNullOrEmpty(v) && char.IsDigit(v[0]) ? int.Parse(new string(v.TakeWhile(char.IsDigit).ToArray())) : ViewGroup.LayoutParams.WrapContent;

        /// <summary>Reads the attributes a layout file gives this view.</summary>
        protected internal virtual void Inflated(XElement e)
        {
            Id = AppResources.IdOf((string)e.Attribute(AppResources.A + "id"));
            LayoutParameters = new ViewGroup.LayoutParams(LayoutSize((string)e.Attribute(AppResources.A + "layout_width")), LayoutSize((string)e.Attribute(AppResources.A + "layout_height")));
            switch ((string)e.Attribute(AppResources.A + "visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if ((string)e.Attribute(AppResources.A + "enabled") == "false") Enabled = false;
            if ((string)e.Attribute(AppResources.A + "clickable") == "true") Clickable = true;
            var tag = (string)e.Attribute(AppResources.A + "tag");
            if (tag != null) Tag = AppResources.Text(tag);
        }
    }

    public enum LayerType { None, Software, Hardware }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View v;
        internal ViewPropertyAnimator(View v) { this.v = v; }
        public ViewPropertyAnimator Alpha(float a) { v.Alpha = a; return this; }
        public ViewPropertyAnimator TranslationY(float y) { v.TranslationY = y; return this; }
        public ViewPropertyAnimator TranslationX(float x) { v.TranslationX = x; return this; }
        public ViewPropertyAnimator Rotation(float r) { v.Rotation = r; return this; }
        public ViewPropertyAnimator ScaleX(float s) { v.ScaleX = s; return this; }
        public ViewPropertyAnimator ScaleY(float s) { v.ScaleY = s; return this; }
        public ViewPropertyAnimator SetDuration(long ms) => this;
        public ViewPropertyAnimator SetStartDelay(long ms) => this;
        public ViewPropertyAnimator SetInterpolator(Java.Lang.Object i) => this;
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener l) { listener = l; return this; }
        Android.Animation.Animator.IAnimatorListener listener;
        public void Start() { var a = new Android.Animation.Animator(); listener?.OnAnimationStart(a); listener?.OnAnimationEnd(a); }
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int w, int h) : base(w, h) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;
            public void SetMargins(int l, int t, int r, int b) { LeftMargin = l; TopMargin = t; RightMargin = r; BottomMargin = b; }
        }

        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public IReadOnlyList<View> Children => children;
        public DescendantFocusability DescendantFocusability { get; set; }
        public virtual void AddView(View child) => AddView(child, children.Count);
        public virtual void AddView(View child, int index)
        {
            if (child.Parent is ViewGroup old) old.children.Remove(child);
            child.Parent = this;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }
        public void AddView(View child, LayoutParams p) { child.LayoutParameters = p; AddView(child); }
        public void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        public void AddView(View child, int index, LayoutParams p) { child.LayoutParameters = p; AddView(child, index); }
        public virtual void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveViewAt(int index) => RemoveView(children[index]);
        public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
        public int IndexOfChild(View child) => children.IndexOf(child);

        public override View FindViewById(int id)
        {
            if (id == 0) return null;
            if (Id == id) return this;
            foreach (var c in children.ToList())
            {
                var f = c.FindViewById(id);
                if (f != null) return f;
            }
            return null;
        }
    }

    /// <summary>Builds views from the app's layout files.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public Context Context => context;

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            if (Android.Resource.Layout.IsFramework(resource))
            {
                var made = Android.Resource.Layout.Make(context, resource);
                if (attachToRoot && root != null) { root.AddView(made); return root; }
                return made;
            }
            var xml = XDocument.Load(AppResources.File("layout", resource)).Root;
            if (xml.Name.LocalName == "merge")
            {
                foreach (var child in xml.Elements()) root.AddView(Build(child));
                return root;
            }
            var view = Build(xml);
            if (attachToRoot && root != null) { root.AddView(view); return root; }
            return view;
        }

        View Build(XElement e)
        {
            if (e.Name.LocalName == "include")
            {
                var layout = (string)e.Attribute("layout");
                var inner = XDocument.Load(AppResources.File("layout", AppResources.Id("Layout", layout.Substring(layout.IndexOf('/') + 1)))).Root;
                var v = Build(inner);
                var id = AppResources.IdOf((string)e.Attribute(AppResources.A + "id"));
                if (id != 0) v.Id = id;
                return v;
            }
            if (e.Name.LocalName == "fragment")
            {
                var fragment = (Android.App.Fragment)Activator.CreateInstance(FragmentType((string)e.Attribute(AppResources.A + "name") ?? (string)e.Attribute("class")));
                fragment.Id = AppResources.IdOf((string)e.Attribute(AppResources.A + "id"));
                var holder = new Android.Widget.FrameLayout(context);
                holder.Inflated(e);
                fragment.View = holder;
                (context as Android.App.Activity)?.FragmentManager.Add(fragment);
                return holder;
            }
            var type = ViewType(e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            view.Inflated(e);
            if (view is ViewGroup g)
                foreach (var child in e.Elements()) g.AddView(Build(child));
            return view;
        }

        static Type FragmentType(string name)
        {
            var all = AllTypes().Where(x => typeof(Android.App.Fragment).IsAssignableFrom(x) && !x.IsAbstract).ToList();
            return all.FirstOrDefault(x => Flat(x.FullName) == Flat(name))
                ?? all.FirstOrDefault(x => x.Name == name.Substring(name.LastIndexOf('.') + 1))
                ?? throw new InvalidOperationException("No fragment class for layout tag " + name);
        }

        static IEnumerable<Type> AllTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null); } });
        static string Flat(string s) => s.Replace(".", "").Replace("+", "").ToLowerInvariant();

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly string[] plainNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        /// <summary>A tag of a layout file: a plain widget name or a Java class name of a library or of the app.</summary>
        public static Type ViewType(string tag)
        {
            lock (types)
            {
                if (types.TryGetValue(tag, out var t)) return t;
                var all = AllTypes().Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract).ToList();
                if (tag.Contains('.'))
                    t = all.FirstOrDefault(x => Flat(x.FullName) == Flat(tag))
                        ?? all.FirstOrDefault(x => x.Name == tag.Substring(tag.LastIndexOf('.') + 1));
                else
                    t = all.FirstOrDefault(x => x.Name == tag && plainNamespaces.Contains(x.Namespace));
                if (t == null) throw new InvalidOperationException("No view class for layout tag " + tag);
                types[tag] = t;
                return t;
            }
        }
    }

    public interface IMenuItem : Java.Lang.IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetShowAsAction(ShowAsAction action);
        bool IsVisible { get; }
        bool IsChecked { get; }
        IMenuItem SetChecked(bool c);
        View ActionView { get; }
        IMenuItem SetActionView(View v);
    }

    public interface IMenu : Java.Lang.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }
        public string TitleFormatted { get; internal set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public View ActionView { get; private set; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetShowAsAction(ShowAsAction action) => this;
        public IMenuItem SetChecked(bool c) { IsChecked = c; return this; }
        public IMenuItem SetActionView(View v) { ActionView = v; return this; }
        public override string ToString() => TitleFormatted;
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal readonly Context Context;
        public Menu(Context context) { Context = context; }
        public IReadOnlyList<MenuItem> All => Items;
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem { ItemId = itemId, TitleFormatted = title }; Items.Add(i); return i; }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
    }

    /// <summary>Reads the app's Resources/menu/*.xml.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in XDocument.Load(AppResources.File("menu", menuRes)).Descendants("item"))
            {
                var i = (MenuItem)menu.Add(0, AppResources.IdOf((string)item.Attribute(AppResources.A + "id")), 0, AppResources.Text((string)item.Attribute(AppResources.A + "title")));
                if ((string)item.Attribute(AppResources.A + "visible") == "false") i.SetVisible(false);
                var cls = (string)item.Attribute(XNamespace.Get("http://schemas.android.com/apk/res-auto") + "actionViewClass") ?? (string)item.Attribute(AppResources.A + "actionViewClass");
                if (cls != null) i.SetActionView((View)Activator.CreateInstance(LayoutInflater.ViewType(cls), context));
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetStatusBarColor(Android.Graphics.Color color) { }
        public void RequestFeature(WindowFeatures f) { }
        public void SetLayout(int w, int h) { }
        public void SetBackgroundDrawable(Drawable d) { }
        public void SetBackgroundDrawableResource(int id) { }
        public View DecorView => null;
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
    }
    public enum WindowFeatures { NoTitle = 1, ActionBar = 8 }
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -2) { }
        public GravityFlags Gravity { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public int X, Y;
    }

    public interface IWindowManager : Java.Lang.IJavaObject { Display DefaultDisplay { get; } }
    class WindowManagerImpl : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }
    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics m) { }
        public void GetSize(Android.Graphics.Point p) { p.X = 1080; p.Y = 1920; }
        public int Width => 1080;
        public int Height => 1920;
    }

    public class KeyEvent : Java.Lang.Object { public Keycode KeyCode { get; set; } public KeyEventActions Action { get; set; } }
    public enum KeyEventActions { Down = 0, Up = 1 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
        public float RawX { get; set; }
        public float RawY { get; set; }
        public float GetX() => RawX;
        public float GetY() => RawY;
        public float GetX(int pointer) => RawX;
        public float GetY(int pointer) => RawY;
        public static MotionEvent Obtain(MotionEventActions action, float x, float y) => new MotionEvent { Action = action, RawX = x, RawY = y };
    }

    /// <summary>Turns a fling the device makes into the listener's OnFling.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener : Java.Lang.IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }
        public IOnGestureListener Listener { get; }
        public GestureDetector(IOnGestureListener listener) { Listener = listener; }
        public GestureDetector(Context context, IOnGestureListener listener) { Listener = listener; }
        MotionEvent down;
        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down) { down = e; return Listener.OnDown(e); }
            if (e.Action == MotionEventActions.Up && down != null) { var d = down; down = null; return Listener.OnFling(d, e, (e.RawX - d.RawX) * 10, (e.RawY - d.RawY) * 10); }
            return false;
        }
    }
}

