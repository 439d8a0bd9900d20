// Stand-in for ZXing.Net.Mobile's camera scanner (ZXing.Mobile): no camera. As on a phone, Scan
// opens the scanner screen (ZxingActivity, showing TopText and BottomText) over the app; the text
// the device's `scan TEXT` gives (MobileBarcodeScanner.Give, or Host.Answers["scan"] given before
// the scanner opened) is the code read, and the screen closes. An empty text, or Back, is the user
// backing out: Scan returns null. ZXing.Result and ZXing.BarcodeFormat come from the real ZXing.Net.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using StandIn;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
    }

    public class MobileBarcodeScanner
    {
        internal static readonly object Gate = new object();
        internal static TaskCompletionSource<Result> Pending;

        /// <summary>The scanner on show (null when none is open), for the device to print.</summary>
        public static MobileBarcodeScanner Open { get; private set; }

        public string TopText { get; set; }
        public string BottomText { get; set; }
        public MobileBarcodeScanningOptions Options { get; private set; }
        /// <summary>How many times the app asked the camera to focus.</summary>
        public int AutoFocusCount { get; private set; }

        public void AutoFocus() { lock (this) AutoFocusCount++; }

        public Task<Result> Scan(Context context, MobileBarcodeScanningOptions options)
        {
            Options = options;
            var tcs = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Gate)
            {
                Pending?.TrySetResult(null);
                Pending = tcs;
                Open = this;
            }
            context.StartActivity(new Intent(context, typeof(ZxingActivity)).AddFlags(ActivityFlags.NewTask));
            return tcs.Task;
        }

        /// <summary>
        /// The device's `scan TEXT`: the open scanner reads it and closes; with none open it is kept
        /// for the next one. An empty text cancels the open scan.
        /// </summary>
        public static void Give(string text, BarcodeFormat format = BarcodeFormat.CODE_128)
        {
            lock (Gate)
            {
                if (Pending == null) { lock (Host.Answers) Host.Answers["scan"] = text; return; }
                Finish(string.IsNullOrEmpty(text) ? null : new Result(text, System.Text.Encoding.UTF8.GetBytes(text), new ResultPoint[0], format));
            }
            Host.Post(() => ZxingActivity.Current?.Finish());
        }

        /// <summary>Ends the open scan (only if it is still `which`, when given) with this result.</summary>
        internal static void Finish(Result result, TaskCompletionSource<Result> which = null)
        {
            lock (Gate)
            {
                var p = Pending;
                if (which != null && p != which) return;
                Pending = null;
                Open = null;
                p?.TrySetResult(result);
            }
        }
    }

    /// <summary>The scanner screen: the camera preview (none here) with the scanner's top and bottom texts.</summary>
    [Activity(Label = "Scanner")]
    public class ZxingActivity : Activity
    {
        internal static ZxingActivity Current;
        TaskCompletionSource<Result> scan;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            MobileBarcodeScanner scanner;
            lock (MobileBarcodeScanner.Gate) { scanner = MobileBarcodeScanner.Open; scan = MobileBarcodeScanner.Pending; }
            var layout = new LinearLayout(this) { Orientation = Orientation.Vertical };
            layout.AddView(new TextView(this) { Text = scanner?.TopText ?? "" });
            layout.AddView(new TextView(this) { Text = scanner?.BottomText ?? "" });
            SetContentView(layout);
            Current = this;
            if (scan == null) Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            var answer = Host.TakeAnswer("scan");
            if (answer != null) MobileBarcodeScanner.Give(answer);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Current == this) Current = null;
            if (scan != null) MobileBarcodeScanner.Finish(null, scan);
        }
    }
}
