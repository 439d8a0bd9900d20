// Stand-in for small Android and Java types the app uses all over: Uri, connectivity, log,
// display metrics, colours and typefaces, drawables, text events, cursors, the framework's own
// resource ids, notifications (recorded for the device), and the system-service table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string s;
        Uri(string s) { this.s = s; }
        public static Uri Parse(string s) => new Uri(s);
        public static Uri FromFile(Java.IO.File f) => new Uri("file://" + f.AbsolutePath);
        public string Scheme => s.Contains(':') ? s.Substring(0, s.IndexOf(':')) : null;
        /// <summary>
        /// The path runs to the end of the string, so any query or fragment stays in it. Android's
        /// Uri.getPath leaves them out.
        /// </summary>
        public string Path => Scheme == "file" ? s.Substring(7) : Scheme != null && s.Contains("//") ? s.Substring(s.IndexOf('/', s.IndexOf("//") + 2) is int i && i >= 0 ? i : s.Length) : s;
        public override string ToString() => s;
        public override bool Equals(object obj) => obj is Uri u && u.s == s;
        public override int GetHashCode() => s.GetHashCode();
        /// <summary>The device file behind a file:// or content:// uri of this device.</summary>
        public static string LocalPath(Uri u) => u.Scheme == "file" ? u.Path : u.Scheme == "content" ? System.IO.Path.Combine(StandIn.Host.DataDir, u.Path.TrimStart('/')) : u.s;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => StandIn.Host.Connected;
    }

    /// <summary>Answers from the device's `offline` / `online` state.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => StandIn.Host.Connected ? new NetworkInfo() : null;
    }
}

namespace Android.Util
{
    /// <summary>Int keys (kept in order) to booleans, as a list view's checked rows.</summary>
    public class SparseBooleanArray : Java.Lang.Object
    {
        readonly System.Collections.Generic.SortedDictionary<int, bool> map = new System.Collections.Generic.SortedDictionary<int, bool>();
        public int Size() => map.Count;
        public int KeyAt(int index) => map.Keys.ElementAt(index);
        public bool Get(int key) => map.TryGetValue(key, out var v) && v;
        public void Put(int key, bool value) => map[key] = value;
        public void Clear() => map.Clear();
    }

    /// <summary>
    /// Each method writes nothing and returns 0. Android's Log writes the message to the system log
    /// and returns the number of bytes written.
    /// </summary>
    public static class Log
    {
        public static int Info(string tag, string msg) => 0;
        public static int Debug(string tag, string msg) => 0;
        public static int Error(string tag, string msg) => 0;
        public static int WriteLine(LogPriority p, string tag, string msg) => 0;
    }
    public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed figures for one phone-sized screen. On Android these fields are filled
        /// in from the real display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text?.ToCharArray() ?? new char[0]; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
    public interface IEditable : Java.Lang.ICharSequence { }
    public class Editable : Java.Lang.String, IEditable { public Editable(string s) : base(s) { } }
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, NumberFlagDecimal = 8192, NumberFlagSigned = 4096,
        TextVariationPassword = 128, TextVariationVisiblePassword = 144, TextFlagMultiLine = 131072, TextVariationEmailAddress = 32, TextFlagCapSentences = 16384
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener : Java.Lang.IJavaObject { }
    /// <summary>Which characters a field accepts (digits, then the sign and the decimal point when allowed).</summary>
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        public string Accepted { get; private set; }
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener { Accepted = accepted };
        public static DigitsKeyListener GetInstance(bool sign, bool @decimal) => GetInstance("0123456789" + (sign ? "-+" : "") + (@decimal ? "." : ""));
    }
}

namespace Java.Lang
{
    public interface ICharSequence : IJavaObject { }
    public class String : Object, ICharSequence
    {
        readonly string s;
        public String(string s) { this.s = s ?? ""; }
        public override string ToString() => s;
        public override bool Equals(object obj) => obj is String o && o.s == s;
        public override int GetHashCode() => s.GetHashCode();
    }
    public class Class : Object
    {
        public System.Type Type { get; private set; }
        public static Class FromType(System.Type t) => new Class { Type = t };
        public string Name => Type.FullName;
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }

    public interface ICursor : Java.Lang.IJavaObject
    {
        bool MoveToFirst();
        int GetColumnIndex(string name);
        int GetColumnIndexOrThrow(string name);
        string GetString(int column);
        void Close();
    }

    /// <summary>A one-row cursor over a device file: _data (its path), _display_name, _size, mime_type.</summary>
    public class FileCursor : Java.Lang.Object, ICursor
    {
        static readonly string[] columns = { "_data", "_display_name", "_size", "mime_type", "_id" };
        readonly string path;
        int pos = -1;
        public FileCursor(Android.Net.Uri uri) { path = Android.Net.Uri.LocalPath(uri); }
        public bool MoveToFirst() { pos = 0; return File.Exists(path); }
        public int GetColumnIndex(string name) => Array.IndexOf(columns, name);
        public int GetColumnIndexOrThrow(string name) => GetColumnIndex(name) is int i && i >= 0 ? i : throw new ArgumentException(name);
        public string GetString(int column)
        {
            switch (column)
            {
                case 0: return path;
                case 1: return Path.GetFileName(path);
                case 2: return new FileInfo(path).Length.ToString();
                case 3: return ContentResolver.MimeOf(path);
                default: return "1";
            }
        }
        public void Close() { }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
                public static class InterfaceConsts { public const string Data = "_data"; public const string Title = "title"; public const string Description = "description"; public const string Id = "_id"; }
            }
        }
    }
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Animation
{
    public class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : Java.Lang.IJavaObject
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// This always returns true and hides nothing, whatever the token or flags. Android's
        /// version asks the input method to hide the keyboard of that window.
        /// </summary>
        public bool HideSoftInputFromWindow(IntPtr token, HideSoftInputFlags flags) => true;
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids and the simple layouts behind them.</summary>
    public static class Resource
    {
        public static class Id { public const int Home = 0x0102002c; public const int Text1 = 0x01020014; }
        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003, SimpleSpinnerItem = 0x01090008, SimpleSpinnerDropDownItem = 0x01090009, SimpleListItemSingleChoice = 0x0109000f, SimpleDropDownItem1Line = 0x0109000a;
            public static bool IsFramework(int id) => (id >> 24) == 0x01;
            /// <summary>
            /// Every framework layout becomes a bare TextView with id Text1. A layout such as
            /// SimpleListItemSingleChoice, which is a CheckedTextView on Android, loses its check
            /// mark here.
            /// </summary>
            public static View Make(Context ctx, int id) => new TextView(ctx) { Id = Android.Resource.Id.Text1 };
        }
        public static class Drawable { public const int ArrowDownFloat = 0x01080003, ArrowUpFloat = 0x01080004; }
        public static class Animation { public const int SlideInLeft = 0x010a0002, SlideOutRight = 0x010a0003; }
    }
}

namespace Android.App
{
    /// <summary>A notification as the device shows it.</summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public bool AutoCancel { get; set; }
        public bool Ongoing { get; set; }
        public string ChannelId { get; set; }
        public NotificationFlags Flags { get; set; }
        public override string ToString() => Title + ": " + Text;
    }
    [Flags] public enum NotificationFlags { AutoCancel = 16, OngoingEvent = 2, NoClear = 32 }
    public enum NotificationImportance { Default = 3, High = 4, Low = 2, Max = 5, Min = 1, None = 0 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public NotificationImportance Importance { get; set; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public void EnableLights(bool b) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>Shows (or replaces) notification `id` on the device.</summary>
        public static void Record(int id, Notification n)
        {
            n.Id = id;
            lock (Host.Notifications) { Host.Notifications.RemoveAll(x => x.Id == id); Host.Notifications.Add(n); }
        }
        bool disposed;
        /// <summary>A disposed manager has let go of its Java peer: calling it throws, as on Android.</summary>
        public override void Dispose() { disposed = true; }
        public void Notify(int id, Notification notification) { if (disposed) throw new ObjectDisposedException(nameof(NotificationManager)); Record(id, notification); }
        public void Cancel(int id) { lock (Host.Notifications) Host.Notifications.RemoveAll(x => x.Id == id); }
        /// <summary>
        /// No channel is kept, so Notify records a notification whatever its ChannelId. From
        /// Android 8 on, a notification whose channel was never created is not shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }
}

namespace Android.Media
{
    public class RingtoneManager : Java.Lang.Object
    {
        /// <summary>
        /// The type is ignored and the result is always the notification sound's uri. Android gives
        /// a different default uri for ringtones and alarms.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
    [Flags] public enum RingtoneType { Notification = 2, Alarm = 4, Ringtone = 1, All = 7 }
}

namespace Android.Content
{
    /// <summary>The system services the app asks for by name.</summary>
    public static class SystemServiceRegistry
    {
        static bool done;
        public static void EnsureRegistered()
        {
            lock (SystemServices.Factories)
            {
                if (done) return;
                done = true;
                var f = SystemServices.Factories;
                f[Context.ConnectivityService] = c => new Android.Net.ConnectivityManager();
                f[Context.LayoutInflaterService] = c => LayoutInflater.From(c);
                f[Context.NotificationService] = c => new Android.App.NotificationManager();
                f[Context.ActivityService] = c => new Android.App.ActivityManager();
                f[Context.InputMethodService] = c => new Android.Views.InputMethods.InputMethodManager();
                // The window service is a plain object here, not the WindowManager that Android
                // hands back.
                f[Context.WindowService] = c => new Java.Lang.Object();
                foreach (var extra in Extra) extra(f);
            }
        }
        /// <summary>Other areas' stand-ins add their services here (location, telephony...).</summary>
        public static readonly List<Action<Dictionary<string, Func<Context, Java.Lang.Object>>>> Extra = new List<Action<Dictionary<string, Func<Context, Java.Lang.Object>>>>();
    }
}
