// Stand-in for Square.Picasso (image loading into an ImageView): nothing is decoded or cached;
// Into records the picture's source on the ImageView (ImageView.ImageUri) for the device to print.
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Square.Picasso
{
    /// <summary>A transformation the app gives Picasso (as Picasso's ITransformation).</summary>
    public interface ITransformation : Java.Lang.IJavaObject
    {
        string Key { get; }
        Bitmap Transform(Bitmap source);
    }

    public class Picasso : Java.Lang.Object
    {
        static readonly Picasso instance = new Picasso();
        public static Picasso With(Context context) => instance;
        public RequestCreator Load(Java.IO.File file) => new RequestCreator(Android.Net.Uri.FromFile(file));
    }

    public class RequestCreator : Java.Lang.Object
    {
        readonly Android.Net.Uri source;
        internal RequestCreator(Android.Net.Uri source) { this.source = source; }
        /// <summary>Target size in pixels; recorded only.</summary>
        public RequestCreator Resize(int targetWidth, int targetHeight) => this;
        public void Into(ImageView target) => target.SetImageURI(source);
    }
}
