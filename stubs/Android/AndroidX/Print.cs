// Stand-in for AndroidX Print (Xamarin.AndroidX.Print): PrintHelper hands a page to the phone's
// printer, which writes it as printer/<job name>.png under the device's data folder. Not the real
// library.
using System.IO;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace AndroidX.Print
{
    public class PrintHelper : Java.Lang.Object
    {
        public const int ScaleModeFit = 1, ScaleModeFill = 2;
        public PrintHelper(Context context) { }
        public int ScaleMode { get; set; } = ScaleModeFill;
        public static bool SystemSupportsPrint() => true;

        /// <summary>The printer prints the page: printer/jobName(.png).</summary>
        public void PrintBitmap(string jobName, Bitmap bitmap)
        {
            var name = jobName.EndsWith(".png") ? jobName : jobName + ".png";
            using (var f = File.Create(System.IO.Path.Combine(Host.Folder("printer"), name)))
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, f);
        }
    }
}
