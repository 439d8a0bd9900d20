// Stand-in for Android.OS: Bundle, Handler/Looper on the device's UI thread, Build.
using System;
using System.Collections.Generic;
using StandIn;

namespace Android.OS
{
    /// <summary>
    /// A Bundle keeps its values in a dictionary, a Handler ignores its Looper and hands every post
    /// to the host's UI queue, and SdkInt is fixed at Tiramisu (33), unlike a device, which reports
    /// its own level.
    /// </summary>
    public interface IParcelable : Java.Lang.IJavaObject { }
    public interface IBinder : Java.Lang.IJavaObject { }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Map) Map[kv.Key] = kv.Value; }
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        T Read<T>(string key, T def) => Map.TryGetValue(key, out var v) && v is T t ? t : def;
        public void PutString(string key, string value) => Map[key] = value;
        public void PutInt(string key, int value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public void PutFloat(string key, float value) => Map[key] = value;
        public void PutParcelable(string key, IParcelable value) => Map[key] = value;
        public string GetString(string key) => Read<string>(key, null);
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int def) => Read(key, def);
        public bool GetBoolean(string key) => Read(key, false);
        public bool GetBoolean(string key, bool def) => Read(key, def);
        public float GetFloat(string key) => Read(key, 0f);
        public Java.Lang.Object GetParcelable(string key) => Read<Java.Lang.Object>(key, null);
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts to the device's UI thread.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { Host.Post(action); return true; }
    }

    public enum BuildVersionCodes { Base = 1, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Environment
    {
        public static string DirectoryPictures = "Pictures";
        public static string DirectoryDownloads = "Download";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Host.Folder("external"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Host.Folder("external/" + type));
    }
}
