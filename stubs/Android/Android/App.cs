// Stand-in for Android.App: activities and their lifecycle on the device's stack, services,
// the Application context and the attributes the manifest is made from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    /// <summary>
    /// Runs activities, services, pending intents and requests that leave the app, all on the Host
    /// stack: Launch creates an activity from the intent's target type and drives OnCreate through
    /// OnResume in a posted callback, Finish tears an activity down and resumes the one below, and
    /// intents with no activity target are recorded and, when a result is asked for, answered
    /// through Outside from files the device supplies.
    /// </summary>
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public View ContentView { get; private set; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public Window Window { get; } = new Window();
        public MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        /// <summary>The options menu the activity made, for the device to show.</summary>
        public IMenu OptionsMenu { get; private set; }
        internal Activity caller;
        internal int requestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;
        internal bool resumed;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        /// <summary>As on Android, the default shows the menu the app filled (true).</summary>
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnAttachedToWindow() { }
        protected virtual Dialog OnCreateDialog(int id) => null;

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public void SetContentView(View view) { ContentView = view; }
        public Android.Database.ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Action action) => Host.Post(action);
        /// <summary>
        /// Both animations are ignored here, while Android applies them to the next transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public void StartActivityForResult(Intent intent, int requestCode) => Launch(intent, this, requestCode);
        /// <summary>
        /// Moves nothing and returns true, while on Android the task goes to the back and the
        /// result says whether it did.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot) => true;
        readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();
        /// <summary>A managed dialog: OnCreateDialog is asked once per id, later calls show that same dialog.</summary>
        public void ShowDialog(int id)
        {
            if (!managedDialogs.TryGetValue(id, out var d)) managedDialogs[id] = d = OnCreateDialog(id);
            d?.Show();
        }

        bool disposed;
        /// <summary>As in Xamarin, a disposed peer calls into Java no more: Finish then throws.</summary>
        public override void Dispose() { disposed = true; }

        public virtual void Finish()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            if (IsFinishing) return;
            IsFinishing = true;
            Host.Post(() =>
            {
                if (resumed) { resumed = false; OnPause(); OnStop(); }
                OnDestroy();
                IsDestroyed = true;
                lock (Host.Stack) Host.Stack.Remove(this);
                lock (Host.Dialogs) Host.Dialogs.RemoveAll(d => d.Owner == this);
                if (caller != null && requestCode >= 0 && !caller.IsDestroyed)
                    caller.OnActivityResult(requestCode, resultCode, resultData);
                ResumeTop();
            });
        }

        /// <summary>Creates the activity an intent names and runs its lifecycle; other intents go out of the app.</summary>
        internal static void Launch(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Target;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                lock (Host.OutsideIntents) Host.OutsideIntents.Add(intent);
                if (caller != null && requestCode >= 0) Host.Post(() => Outside.Answer(caller, requestCode, intent));
                return;
            }
            Host.Post(() =>
            {
                var below = Host.Top;
                if ((intent.Flags & ActivityFlags.ClearTop) != 0)
                {
                    var same = Host.Stack.LastOrDefault(a => a.GetType() == type);
                    if (same != null) foreach (var a in Host.Stack.SkipWhile(a => a != same).ToList()) a.Finish();
                }
                if ((intent.Flags & ActivityFlags.ClearTask) != 0) foreach (var a in Host.Stack.ToList()) a.Finish();
                var act = (Activity)Activator.CreateInstance(type);
                act.Intent = intent;
                act.caller = caller;
                act.requestCode = requestCode;
                // The activity below is paused and stopped before the new one is created, whereas
                // Android stops it only after the new activity is shown.
                if (below != null && below.resumed) { below.resumed = false; below.OnPause(); below.OnStop(); }
                if (below != null && !below.IsFinishing && type.GetCustomAttribute<ActivityAttribute>() != null
                    && below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) below.Finish();
                lock (Host.Stack) Host.Stack.Add(act);
                act.OnCreate(null);
                if (act.IsFinishing) return;
                act.OnStart();
                act.OnPostCreate(null);
                act.resumed = true;
                act.OnResume();
                act.MakeMenu();
            });
        }

        void MakeMenu()
        {
            var menu = new Menu(this);
            if (OnCreateOptionsMenu(menu)) { OnPrepareOptionsMenu(menu); OptionsMenu = menu; }
        }

        internal static void ResumeTop()
        {
            var top = Host.Top;
            if (top == null || top.resumed || top.IsFinishing) return;
            top.OnRestart(); top.OnStart(); top.resumed = true; top.OnResume();
        }

        /// <summary>Called by the device's back key.</summary>
        public void PressBack() => OnBackPressed();
        public void SelectMenuItem(IMenuItem item) => OnOptionsItemSelected(item);
        /// <summary>An answer from outside the app: as on a phone, the result comes first, then the screen resumes.</summary>
        public void DeliverResult(int requestCode, Result result, Intent data) { OnActivityResult(requestCode, result, data); ResumeTop(); }
        /// <summary>The app leaves for another app (camera, gallery, picker): the screen pauses and stops.</summary>
        internal void GoOut() { if (resumed) { resumed = false; OnPause(); OnStop(); } }
    }

    public class ActionBar : Java.Lang.Object
    {
        public View CustomView { get; private set; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new List<Fragment>();
        /// <summary>The fragments of the activity's layout, for the device (a MapFragment's Map).</summary>
        public IReadOnlyList<Fragment> Fragments => fragments;
        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.Id == id);
        internal void Add(Fragment f) => fragments.Add(f);
    }
    public class Fragment : Java.Lang.Object
    {
        public int Id { get; internal set; }
        /// <summary>The view that stands for the fragment in the layout.</summary>
        public View View { get; internal set; }
    }

    /// <summary>Started services; the device shows them and stops them.</summary>
    public abstract class Service : ContextWrapper
    {
        internal Intent started;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public void StopSelf() => Host.Post(() => Stop(this));

        internal static ComponentName Launch(Context ctx, Intent intent)
        {
            var type = intent.Target;
            if (type == null) return null;
            Host.Post(() =>
            {
                Service s;
                lock (Host.Services) s = Host.Services.FirstOrDefault(x => x.GetType() == type);
                if (s == null)
                {
                    s = (Service)Activator.CreateInstance(type);
                    lock (Host.Services) Host.Services.Add(s);
                    s.OnCreate();
                }
                s.started = intent;
                // Every start passes flags 0 and startId 1, unlike Android, which gives each start
                // request its own startId.
                s.OnStartCommand(intent, 0, 1);
            });
            return intent.Component;
        }

        internal static bool Halt(Intent intent)
        {
            Service s;
            lock (Host.Services) s = Host.Services.FirstOrDefault(x => x.GetType() == intent.Target);
            if (s == null) return false;
            Host.Post(() => Stop(s));
            return true;
        }

        static void Stop(Service s)
        {
            bool running;
            lock (Host.Services) running = Host.Services.Remove(s);
            if (running) s.OnDestroy();
        }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3, StickyCompatibility = 0 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public class ActivityManager : Java.Lang.Object
    {
        public IList<RunningServiceInfo> GetRunningServices(int max)
        {
            lock (Host.Services) return Host.Services.Select(s => new RunningServiceInfo { Service = new ComponentName(s, s.GetType()) }).ToList();
        }
        public class RunningServiceInfo : Java.Lang.Object { public ComponentName Service { get; set; } }
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        public bool IsService { get; private set; }
        /// <summary>
        /// requestCode and flags are ignored and each call builds a new object, while on Android
        /// they decide whether a matching PendingIntent is reused, updated or cancelled.
        /// </summary>
        public static PendingIntent GetActivity(Context ctx, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
        /// <summary>What a tap on the notification does.</summary>
        public void Send()
        {
            if (IsService) Application.Context.StartService(Intent);
            else if (Intent.Target != null && typeof(BroadcastReceiver).IsAssignableFrom(Intent.Target)) Application.Context.SendBroadcast(Intent);
            else Application.Context.StartActivity(Intent);
        }
    }
    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

    /// <summary>Intents that leave the app for the camera, the gallery or a file picker: the
    /// device answers them (`camera FILE`, `gallery FILE`, `file FILE`), before or after they come.</summary>
    public static class Outside
    {
        public static readonly List<(Activity caller, int requestCode, Intent sent, string kind)> Pending = new List<(Activity, int, Intent, string)>();

        public static string KindOf(Intent sent)
        {
            if (sent.Action == Android.Provider.MediaStore.ActionImageCapture) return "camera";
            if (sent.Action == Intent.ActionChooser) return KindOf((Intent)sent.GetParcelableExtra(Intent.ExtraIntent));
            if (sent.Action == Intent.ActionGetContent || sent.Action == Intent.ActionPick || sent.Action == Intent.ActionOpenDocument)
                return sent.Type != null && sent.Type.StartsWith("image") ? "gallery" : "file";
            return null;
        }

        public static void Answer(Activity caller, int requestCode, Intent sent)
        {
            var kind = KindOf(sent);
            if (kind == null) return;
            caller.GoOut();
            var file = Host.TakeAnswer(kind);
            if (file == null) { lock (Pending) Pending.Add((caller, requestCode, sent, kind)); return; }
            Deliver(caller, requestCode, sent, kind, file);
        }

        /// <summary>The device gives a file to the open request of this kind, or keeps it for the next one.</summary>
        public static void Give(string kind, string file)
        {
            (Activity caller, int requestCode, Intent sent, string kind) p;
            lock (Pending)
            {
                p = Pending.LastOrDefault(x => x.kind == kind || (kind == "file" && x.kind == "gallery") || (kind == "gallery" && x.kind == "file"));
                if (p.caller == null) { lock (Host.Answers) Host.Answers[kind] = file; return; }
                Pending.Remove(p);
            }
            Host.Post(() => Deliver(p.caller, p.requestCode, p.sent, p.kind, file));
        }

        static void Deliver(Activity caller, int requestCode, Intent sent, string kind, string file)
        {
            var data = new Intent();
            if (file == "") { caller.DeliverResult(requestCode, Result.Canceled, null); return; }
            var target = sent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
            if (kind == "camera" && target != null) System.IO.File.Copy(file, Android.Net.Uri.LocalPath(target), true);
            else data.Data = Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(file)));
            if (kind == "camera" && target == null) data.PutExtra("data", (IParcelable)Android.Graphics.BitmapFactory.DecodeFile(file));
            caller.DeliverResult(requestCode, Result.Ok, data);
        }
    }
}
