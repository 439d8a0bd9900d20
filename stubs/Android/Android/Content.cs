// Stand-in for Android.Content: Context, Intent, shared preferences, resources and assets of
// the device, and the package manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 32768, WorldReadable = 1, WorldWriteable = 2 }
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000, ClearTask = 0x8000, NoHistory = 0x40000000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ReorderToFront = 0x20000, NewDocument = 0x80000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string ActivityService = "activity";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => Host.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Java.IO.File FilesDir => new Java.IO.File(Host.Folder("files"));

        /// <summary>
        /// The mode is ignored here, while newer Android versions throw a SecurityException for the
        /// world-readable and world-writeable modes.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public string GetString(int resId) => Resources.GetString(resId);
        public Android.Graphics.Drawables.Drawable GetDrawable(int resId) => Resources.GetDrawable(resId);

        public virtual void StartActivity(Intent intent) => Activity.Launch(intent, null, -1);
        public virtual ComponentName StartService(Intent service) => Service.Launch(this, service);
        public virtual ComponentName StartForegroundService(Intent service) => Service.Launch(this, service);
        public virtual bool StopService(Intent service) => Service.Halt(service);
        public virtual void SendBroadcast(Intent intent) => BroadcastReceiver.Deliver(this, intent);
        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(this, name);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { }
    }

    /// <summary>System services by name; each area's stand-in registers its own.</summary>
    public static class SystemServices
    {
        public static readonly Dictionary<string, Func<Context, Java.Lang.Object>> Factories = new Dictionary<string, Func<Context, Java.Lang.Object>>();
        public static Java.Lang.Object Get(Context ctx, string name)
        {
            SystemServiceRegistry.EnsureRegistered();
            return Factories.TryGetValue(name, out var f) ? f(ctx) : null;
        }
    }

    public interface IDialogInterface : Java.Lang.IJavaObject { void Dismiss(); void Cancel(); }
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
    public class DialogMultiChoiceClickEventArgs : DialogClickEventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) : base(which) { IsChecked = isChecked; }
        public bool IsChecked { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context ctx, Type type) { ClassName = type.FullName; Type = type; }
        public string ClassName { get; }
        internal Type Type;
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionPhoneState = "android.intent.action.PHONE_STATE";
        public const string ActionNewOutgoingCall = "android.intent.action.NEW_OUTGOING_CALL";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal Bundle extras;
        public Intent() { }
        public Intent(Context ctx, Type type) { Component = new ComponentName(ctx, type); }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Component = other.Component; Flags = other.Flags;
            if (other.extras != null) extras = new Bundle(other.extras);
            Categories.AddRange(other.Categories);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new List<string>();
        internal Type Target => Component?.Type;

        Bundle B => extras ?? (extras = new Bundle());
        public Intent PutExtra(string name, string value) { B.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { B.PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { B.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { B.PutParcelable(name, value); return this; }
        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int def) => extras == null ? def : extras.GetInt(name, def);
        public bool GetBooleanExtra(string name, bool def) => extras == null ? def : extras.GetBoolean(name, def);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetDataAndType(Android.Net.Uri uri, string type) { Data = uri; Type = type; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public static Intent CreateChooser(Intent target, string title) { var i = new Intent(ActionChooser); i.PutExtra(ExtraIntent, target); i.PutExtra(ExtraTitle, title); return i; }
        /// <summary>
        /// Gives the action or class name, then the data and the type, not Android's "Intent {
        /// act=... }" form.
        /// </summary>
        public override string ToString() => (Action ?? Component?.ClassName) + (Data != null ? " " + Data : "") + (Type != null ? " type=" + Type : "");
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions = new List<string>();
        public IntentFilter() { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        static readonly List<(BroadcastReceiver r, IntentFilter f)> registered = new List<(BroadcastReceiver, IntentFilter)>();
        public abstract void OnReceive(Context context, Intent intent);
        /// <summary>Delivers a broadcast to registered receivers and to receivers the app declares for the action.</summary>
        public static void Deliver(Context ctx, Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (registered) targets = registered.Where(x => x.f.Actions.Contains(intent.Action)).Select(x => x.r).ToList();
            foreach (var t in Host.AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var filters = t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>();
                if (intent.Target == t || filters.Any(f => f.Actions.Contains(intent.Action)))
                    targets.Add((BroadcastReceiver)Activator.CreateInstance(t));
            }
            foreach (var r in targets) Host.Post(() => r.OnReceive(ctx, intent));
        }
    }

    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public class ContentValues : Java.Lang.Object
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void Put(string key, string value) => Values[key] = value;
    }

    public class ContentResolver : Java.Lang.Object
    {
        public static readonly ContentResolver Instance = new ContentResolver();
        /// <summary>Opens a file:// or content:// uri of the device's data folder.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(Android.Net.Uri.LocalPath(uri));
        public Stream OpenOutputStream(Android.Net.Uri uri) => System.IO.File.Create(Android.Net.Uri.LocalPath(uri));
        /// <summary>A file's row; an image of the media store asked by its id ("_id =?") is the file of that
        /// id, which on this phone is the path a picked image's row gives first.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => new Android.Database.FileCursor(uri.ToString() == Android.Provider.MediaStore.Images.Media.ExternalContentUri.ToString() && selectionArgs?.Length == 1
                ? Android.Net.Uri.FromFile(new Java.IO.File(selectionArgs[0])) : uri);
        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            var name = values.Values.TryGetValue("_display_name", out var n) ? n.ToString() : ("IMG_" + DateTime.Now.Ticks + ".jpg");
            return Android.Net.Uri.FromFile(new Java.IO.File(Path.Combine(Host.Folder("external/Pictures"), name)));
        }
        public static string MimeOf(string path)
        {
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".pdf": return "application/pdf";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }
    }

    public interface ISharedPreferences : Java.Lang.IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Java.Lang.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    /// <summary>Preferences kept in a JSON file under the device's data folder.</summary>
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public static SharedPreferences Get(string name)
        {
            lock (open)
            {
                var file = Path.Combine(Host.Folder("shared_prefs"), name + ".json");
                if (!open.TryGetValue(file, out var p)) open[file] = p = new SharedPreferences(file);
                return p;
            }
        }

        SharedPreferences(string file)
        {
            this.file = file;
            if (!System.IO.File.Exists(file)) return;
            foreach (var kv in System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(file)).RootElement.EnumerateObject())
            {
                var v = kv.Value;
                map[kv.Name] = v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString()
                    : v.ValueKind == System.Text.Json.JsonValueKind.True || v.ValueKind == System.Text.Json.JsonValueKind.False ? (object)v.GetBoolean()
                    : v.TryGetInt32(out var i) ? (object)i : v.TryGetInt64(out var l) ? (object)l : (object)(float)v.GetDouble();
            }
        }

        /// <summary>
        /// A stored value of another type gives the default here, while Android throws
        /// ClassCastException. An integer read from JSON that is beyond Int32 is kept as a long, so
        /// GetInt on it returns defValue.
        /// </summary>
        T Read<T>(string key, T def) { lock (map) return map.TryGetValue(key, out var v) && v is T t ? t : def; }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences p;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;
            public Editor(SharedPreferences p) { this.p = p; }
            ISharedPreferencesEditor Put(string k, object v) { changes[k] = v; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            /// <summary>
            /// Returns true whenever the write succeeds, and a failed write throws, while Android's
            /// commit returns false instead.
            /// </summary>
            public bool Commit()
            {
                lock (p.map)
                {
                    if (clear) p.map.Clear();
                    foreach (var kv in changes)
                        if (kv.Value == null) p.map.Remove(kv.Key); else p.map[kv.Key] = kv.Value;
                    System.IO.File.WriteAllText(p.file, System.Text.Json.JsonSerializer.Serialize(p.map));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static readonly Resources Instance = new Resources();
        public class NotFoundException : global::System.Exception { public NotFoundException(string m) : base(m) { } }
        public string GetString(int id) => AppResources.String(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ResourceDrawable(id);
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        /// <summary>
        /// The unit is dropped and the number kept, so "16dp" gives 16, whereas Android converts
        /// the dimension to pixels with the display metrics.
        /// </summary>
        public float GetDimension(int id) => ParseDimen(AppResources.Value("dimen", AppResources.Name(id)));
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var kinds = new Dictionary<string, string> { { "drawable", "Drawable" }, { "string", "String" }, { "id", "Id" }, { "layout", "Layout" }, { "mipmap", "Mipmap" }, { "color", "Color" }, { "dimen", "Dimension" } };
            // defPackage is ignored, and only the listed types resolve: any other type gives 0.
            return kinds.TryGetValue(defType ?? "", out var k) ? AppResources.Id(k, name) : 0;
        }
        static float ParseDimen(string v)
        {
            if (v == null) return 0;
            var num = new string(v.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            return float.Parse(num, global::System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The app's Assets/ folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public static readonly AssetManager Instance = new AssetManager();
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Host.AppDir, "Assets", fileName));
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, FullSensor = 10, Locked = 14 }
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32, Keyboard = 16, Locale = 4, UiMode = 512, ScreenLayout = 256, SmallestScreenSize = 2048, Density = 4096 }
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public string PackageName { get; set; }
    }

    /// <summary>Answers from the app's manifest.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// Any package name gets this app's version and VersionCode 1, while Android throws
        /// NameNotFoundException for a package that is not installed and gives the real version
        /// code.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = Host.VersionName, PackageName = packageName, VersionCode = 1 };
        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);
    }
}
