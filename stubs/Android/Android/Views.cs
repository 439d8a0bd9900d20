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
    /// <summary>
    /// Views form a tree that the host taps through PerformClick, PerformLongClick and
    /// DispatchTouch. LayoutInflater builds that tree from the app's layout XML, finding each tag's
    /// class by reflection and caching it, and MenuInflater fills a Menu the same way. Nothing here
    /// measures, lays out or draws, so sizes, animations and gestures are fixed or immediate, as
    /// noted where they differ from Android.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum WindowManagerFlags { Fullscreen = 1024, KeepScreenOn = 128, Secure = 8192, ForceNotFullscreen = 2048, TranslucentStatus = 67108864, DrawsSystemBarBackgrounds = int.MinValue }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = int.MinValue }

    public interface IViewParent : Java.Lang.IJavaObject { IViewParent Parent { get; } }
    public interface IAttributeSet : Java.Lang.IJavaObject { }

    public class View : Java.Lang.Object, IViewParent
    {
        public interface IOnClickListener : Java.Lang.IJavaObject { void OnClick(View v); }
        public interface IOnLongClickListener : Java.Lang.IJavaObject { bool OnLongClick(View v); }
        public interface IOnTouchListener : Java.Lang.IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public class LongClickEventArgs : EventArgs { public LongClickEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }
        public class TouchEventArgs : EventArgs { public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; } public bool Handled { get; set; } public MotionEvent Event { get; } }
        public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; } }
        public class KeyEventArgs : EventArgs { }

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual int Id { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        /// <summary>
        /// A visible view with no parent counts as shown here, unlike Android, which also needs the
        /// view to be attached to a window.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View p) || p.IsShown);
        public bool IsFocused { get; private set; }
        public float TranslationY { get; set; }
        public float Rotation { get; set; }
        /// <summary>
        /// This is fixed at 100 for every view, unlike Android, which gives the laid-out height.
        /// </summary>
        public int Height => 100;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public int BackgroundResource { get; private set; }
        public Android.Graphics.Color BackgroundColor { get; private set; }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;
        IOnTouchListener touchListener;

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
        public bool HasClickHandler => Click != null || clickListener != null;

        public virtual bool PerformClick()
        {
            // A disabled view returns false without calling any handler, unlike Android, whose
            // PerformClick calls the listener whatever Enabled is.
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
        public void SetBackgroundResource(int resid) { BackgroundResource = resid; Background = new ResourceDrawable(resid); }
        public void SetBackgroundColor(Android.Graphics.Color color) { BackgroundColor = color; Background = new ColorDrawable(color); }
        /// <summary>
        /// This always succeeds and raises FocusChange, but no other view loses focus and
        /// ClearFocus raises no FocusChange, unlike Android.
        /// </summary>
        public bool RequestFocus() { IsFocused = true; FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
        public void ClearFocus() { IsFocused = false; }
        public void Invalidate() { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public void Measure(int w, int h) { }
        /// <summary>A size and a mode packed into one int, as Android packs them.</summary>
        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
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

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View v;
        internal ViewPropertyAnimator(View v) { this.v = v; }
        /// <summary>
        /// Properties are set at once rather than animated over time.
        /// </summary>
        public ViewPropertyAnimator TranslationY(float y) { v.TranslationY = y; return this; }
        public ViewPropertyAnimator Rotation(float r) { v.Rotation = r; return this; }
        /// <summary>As on Android the animation also runs without Start: here once the current UI message ends.</summary>
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener l) { listener = l; StandIn.Host.Post(Start); return this; }
        Android.Animation.Animator.IAnimatorListener listener;
        bool started;
        /// <summary>
        /// The listener gets start and end together, at most once per animator.
        /// </summary>
        public void Start() { if (started) return; started = true; var a = new Android.Animation.Animator(); listener?.OnAnimationStart(a); listener?.OnAnimationEnd(a); }
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public IReadOnlyList<View> Children => children;
        public virtual void AddView(View child) => AddView(child, children.Count);
        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved here, unlike Android, which throws. An
            // index below 0 or past the end appends, where Android throws for any such index but
            // -1.
            if (child.Parent is ViewGroup old) old.children.Remove(child);
            child.Parent = this;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }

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
        bool IsVisible { get; }
        View ActionView { get; }
        IMenuItem SetActionView(View v);
    }

    public interface IMenu : Java.Lang.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }
        public string TitleFormatted { get; internal set; }
        public bool IsVisible { get; private set; } = true;
        public View ActionView { get; private set; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetActionView(View v) { ActionView = v; return this; }
        public override string ToString() => TitleFormatted;
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal readonly Context Context;
        public Menu(Context context) { Context = context; }
        public IReadOnlyList<MenuItem> All => Items;
        /// <summary>
        /// The groupId and order are ignored, so items keep the order in which they were added.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem { ItemId = itemId, TitleFormatted = title }; Items.Add(i); return i; }
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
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
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
    }
    public enum WindowFeatures { NoTitle = 1, ActionBar = 8 }
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -2) { }
        public WindowManagerFlags Flags { get; set; }
    }

    public class KeyEvent : Java.Lang.Object { }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
        public float RawX { get; set; }
        public float RawY { get; set; }
        /// <summary>
        /// This returns the raw screen coordinate, unlike Android, where GetX is relative to the
        /// view.
        /// </summary>
        public float GetX() => RawX;
        public float GetY() => RawY;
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
        public GestureDetector(Context context, IOnGestureListener listener) { Listener = listener; }
        MotionEvent down;
        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down) { down = e; return Listener.OnDown(e); }
            // Any Down followed by an Up becomes a fling, with a velocity of ten times the
            // distance moved and no minimum. Android instead measures velocity per second, needs a
            // minimum speed and reports taps as OnSingleTapUp.
            if (e.Action == MotionEventActions.Up && down != null) { var d = down; down = null; return Listener.OnFling(d, e, (e.RawX - d.RawX) * 10, (e.RawY - d.RawY) * 10); }
            return false;
        }
    }
}

