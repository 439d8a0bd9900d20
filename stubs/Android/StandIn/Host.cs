// Stand-in for the Android host: the phone's state (data folder, UI thread, activity stack,
// toasts, dialogs, notifications, and the answers the device was told to give).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace StandIn
{
    public static class Host
    {
        public static string DataDir;
        public static string AppDir = AppContext.BaseDirectory;
        public static Assembly AppAssembly;
        public static string PackageName = "";
        public static string VersionName = "";
        public static bool Connected = true;
        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Service> Services = new List<Service>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        /// <summary>Intents the app sent out of itself (ACTION_VIEW, the dialer, the market).</summary>
        public static readonly List<Intent> OutsideIntents = new List<Intent>();
        /// <summary>What the device hands back to the next camera, gallery, file picker or scan.</summary>
        public static readonly Dictionary<string, string> Answers = new Dictionary<string, string>();
        public static double? Latitude, Longitude;
        public static bool GpsOn = true;
        public static string PushToken = "device-token-1";
        public static Activity Top { get { lock (Stack) return Stack.Count > 0 ? Stack[Stack.Count - 1] : null; } }

        static BlockingCollection<Action> queue;
        static Thread ui;
        static int busy;
        public static Exception LastError;
        public static readonly List<string> Errors = new List<string>();

        public static bool OnUiThread => Thread.CurrentThread == ui;

        /// <summary>Starts the phone: data folder, UI thread, Application context.</summary>
        public static void Start(Assembly app, string dataDir)
        {
            AppAssembly = app;
            if (ui != null) Invoke(Reset);
            DataDir = Path.GetFullPath(dataDir);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = Phone;
            Directory.CreateDirectory(DataDir);
            // On Android the app's Personal (MyDocuments) folder is its files folder; .NET on Linux
            // takes that folder from XDG's user-dirs.dirs.
            File.WriteAllText(Path.Combine(Folder("config"), "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + Folder("files") + "\"\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder("config"));
            var manifest = System.Xml.Linq.XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(System.Xml.Linq.XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            AppResources.Load();
            if (ui == null)
            {
                queue = new BlockingCollection<Action>();
                ui = new Thread(Loop) { IsBackground = true, Name = "main" };
                ui.Start();
            }
            Invoke(() => { Application.Context = new Application(); });
        }

        /// <summary>The phone's language and number format.</summary>
        public static readonly CultureInfo Phone = new CultureInfo("pl-PL");

        /// <summary>A new phone: nothing open, nothing shown, nothing waiting.</summary>
        static void Reset()
        {
            lock (Stack) Stack.Clear();
            lock (Services) Services.Clear();
            lock (Dialogs) Dialogs.Clear();
            lock (Toasts) Toasts.Clear();
            lock (Notifications) Notifications.Clear();
            lock (OutsideIntents) OutsideIntents.Clear();
            lock (Answers) Answers.Clear();
            lock (Errors) Errors.Clear();
            lock (Android.App.Outside.Pending) Android.App.Outside.Pending.Clear();
            Connected = GpsOn = true;
            Latitude = Longitude = null;
            Android.Locations.LocationManager.Clear();
        }

        static void Loop()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = Phone;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var a in queue.GetConsumingEnumerable())
            {
                try { a(); }
                catch (Exception e) { LastError = e; lock (Errors) Errors.Add(e.ToString()); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Host.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        public static void Post(Action a)
        {
            Interlocked.Increment(ref busy);
            queue.Add(a);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Invoke(Action a)
        {
            if (OnUiThread) { a(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error);
        }

        public static T Invoke<T>(Func<T> f) { T r = default(T); Invoke(() => { r = f(); }); return r; }

        /// <summary>Waits until the UI thread has had nothing to do for a while.</summary>
        public static void Settle(int quietMs = 150, int maxMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(maxMs);
            var quietSince = DateTime.Now;
            while (DateTime.Now < end)
            {
                if (Volatile.Read(ref busy) > 0) quietSince = DateTime.Now;
                else if ((DateTime.Now - quietSince).TotalMilliseconds >= quietMs) return;
                Thread.Sleep(10);
            }
        }

        /// <summary>Waits (up to timeout) until the condition, read on the UI thread, holds.</summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (Invoke(() => { try { return condition(); } catch { return false; } })) { Settle(50); return true; }
                Thread.Sleep(25);
            }
            return false;
        }

        /// <summary>Boots the activity marked MainLauncher.</summary>
        public static void Boot()
        {
            var launcher = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Invoke(() => Application.Context.StartActivity(new Intent(Application.Context, launcher)));
            Settle();
        }

        public static string Folder(string name)
        {
            var p = Path.Combine(DataDir, name);
            Directory.CreateDirectory(p);
            return p;
        }

        /// <summary>Takes the answer the device was told to give to the next request of this kind.</summary>
        public static string TakeAnswer(string kind)
        {
            lock (Answers)
            {
                if (!Answers.TryGetValue(kind, out var v)) return null;
                Answers.Remove(kind);
                return v;
            }
        }

        public static void Toast(string text) { lock (Toasts) Toasts.Add(text); }
    }
}
