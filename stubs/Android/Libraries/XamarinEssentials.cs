// Stand-in for Xamarin.Essentials (its served net10 build only throws): the FilePicker. As on
// Android, PickAsync opens Essentials' IntermediateActivity, which asks the system's document picker
// (an outside OPEN_DOCUMENT intent, kind "file") for a file: the device's `file FILE`
// (global::Android.App.Outside.Give("file", FILE), or an answer given before) picks it; an empty FILE or
// Back cancels and PickAsync returns null. The result is a copy in the app's cache, as on global::Android.
using System;
using System.IO;
using System.Threading.Tasks;
using global::Android.App;
using global::Android.Content;
using global::Android.OS;
using StandIn;

namespace Xamarin.Essentials
{
    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    /// <summary>A picked file: a copy in the app's cache folder, named as the original.</summary>
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = Path.GetFullPath(fullPath);
            FileName = Path.GetFileName(FullPath);
            ContentType = ContentResolver.MimeOf(FullPath);
        }
        public string FullPath { get; }
        public string FileName { get; set; }
        public string ContentType { get; set; }

        internal static FileResult CopyOf(string picked)
        {
            if (!File.Exists(picked)) return new FileResult(picked);
            var copy = Path.Combine(Host.Folder(Path.Combine("cache", "FilePicker", Guid.NewGuid().ToString("N"))), Path.GetFileName(picked));
            File.Copy(picked, copy);
            return new FileResult(copy);
        }
    }

    public static class FilePicker
    {
        internal static readonly object Gate = new object();
        internal static TaskCompletionSource<FileResult> Pending;

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var tcs = new TaskCompletionSource<FileResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Gate)
            {
                Pending?.TrySetResult(null);
                Pending = tcs;
            }
            var pick = new Intent(Intent.ActionOpenDocument).AddCategory(Intent.CategoryOpenable).SetType("*/*");
            var start = new Intent(Application.Context, typeof(IntermediateActivity))
                .PutExtra(IntermediateActivity.ActualIntent, Intent.CreateChooser(pick, options?.PickerTitle ?? "Select file"))
                .AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(start);
            return tcs.Task;
        }

        internal static void Finish(TaskCompletionSource<FileResult> which, FileResult result)
        {
            lock (Gate) { if (Pending == which) Pending = null; }
            which.TrySetResult(result);
        }
    }

    /// <summary>Essentials' go-between: starts the system picker for a result and hands it back.</summary>
    [Activity]
    public class IntermediateActivity : Activity
    {
        internal const string ActualIntent = "actual_intent";
        const int RequestCode = 0x4655;
        TaskCompletionSource<FileResult> request;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            lock (FilePicker.Gate) request = FilePicker.Pending;
            if (request == null) { Finish(); return; }
            StartActivityForResult((Intent)Intent.GetParcelableExtra(ActualIntent), RequestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != RequestCode) return;
            var picked = resultCode == Result.Ok && data?.Data != null ? global::Android.Net.Uri.LocalPath(data.Data) : null;
            Finish();
            if (request != null) FilePicker.Finish(request, picked == null ? null : FileResult.CopyOf(picked));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Back with the picker open: the picker's request goes too, and the pick is cancelled.
            lock (Outside.Pending) Outside.Pending.RemoveAll(p => p.caller == this);
            if (request != null) FilePicker.Finish(request, null);
        }
    }
}
