// Stand-in for Android.OS: Bundle, Handler/Looper on the device's UI thread, Build.
using System;
using System.Collections.Generic;
using StandIn;

namespace Android.OS
{
    public interface IParcelable : Java.Lang.IJavaObject { }
    public interface IBinder : Java.Lang.IJavaObject { }
    public class Binder : Java.Lang.Object, IBinder { }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Map) Map[kv.Key] = kv.Value; }
        public ICollection<string> KeySet() => Map.Keys;
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public bool IsEmpty => Map.Count == 0;
        public int Size() => Map.Count;
        public void Remove(string key) => Map.Remove(key);
        public object Get(string key) => Map.TryGetValue(key, out var v) ? v : null;
        T Read<T>(string key, T def) => Map.TryGetValue(key, out var v) && v is T t ? t : def;
        public void PutString(string key, string value) => Map[key] = value;
        public void PutInt(string key, int value) => Map[key] = value;
        public void PutLong(string key, long value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public void PutDouble(string key, double value) => Map[key] = value;
        public void PutFloat(string key, float value) => Map[key] = value;
        public void PutStringArray(string key, string[] value) => Map[key] = value;
        public void PutBundle(string key, Bundle value) => Map[key] = value;
        public void PutParcelable(string key, IParcelable value) => Map[key] = value;
        public void PutAll(Bundle other) { foreach (var kv in other.Map) Map[kv.Key] = kv.Value; }
        public string GetString(string key) => Read<string>(key, null);
        public string GetString(string key, string def) => Read(key, def);
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int def) => Read(key, def);
        public long GetLong(string key) => Read(key, 0L);
        public long GetLong(string key, long def) => Read(key, def);
        public bool GetBoolean(string key) => Read(key, false);
        public bool GetBoolean(string key, bool def) => Read(key, def);
        public double GetDouble(string key) => Read(key, 0d);
        public double GetDouble(string key, double def) => Read(key, def);
        public float GetFloat(string key) => Read(key, 0f);
        public float GetFloat(string key, float def) => Read(key, def);
        public string[] GetStringArray(string key) => Read<string[]>(key, null);
        public Bundle GetBundle(string key) => Read<Bundle>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Read<Java.Lang.Object>(key, null);
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Host.OnUiThread ? MainLooper : null;
        public static void Prepare() { }
    }

    public class Message : Java.Lang.Object
    {
        public int What;
        public Java.Lang.Object Obj;
    }

    /// <summary>Posts to the device's UI thread.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> handle;
        public Handler() { }
        public Handler(Looper looper) { }
        public Handler(Action<Message> handler) { handle = handler; }
        public Handler(Looper looper, Action<Message> handler) { handle = handler; }
        public bool Post(Action action) { Host.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable r) { Host.Post(r.Run); return true; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ => Host.Post(action));
            return true;
        }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);
        public void RemoveCallbacks(Java.Lang.IRunnable r) { }
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { }
        public virtual void HandleMessage(Message msg) => handle?.Invoke(msg);
        public bool SendMessage(Message msg) { Host.Post(() => HandleMessage(msg)); return true; }
        public bool SendEmptyMessage(int what) => SendMessage(new Message { What = what });
    }

    public enum BuildVersionCodes { Base = 1, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "Phone";
        public static string Brand => "StandIn";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public class Environment
    {
        public static string DirectoryPictures = "Pictures";
        public static string DirectoryDownloads = "Download";
        public static string DirectoryDocuments = "Documents";
        public static string DirectoryDcim = "DCIM";
        public static string MediaMounted = "mounted";
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Host.Folder("external"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Host.Folder("external/" + type));
        public static Java.IO.File DataDirectory => new Java.IO.File(Host.DataDir);
    }

    public class SystemClock
    {
        public static long ElapsedRealtime() => Environment.TickCount64;
        static class Environment { public static long TickCount64 => System.Environment.TickCount64; }
    }

    public class StrictMode
    {
        public static void SetVmPolicy(VmPolicy policy) { }
        public class VmPolicy : Java.Lang.Object
        {
            public class Builder : Java.Lang.Object { public VmPolicy Build() => new VmPolicy(); }
        }
    }
}
