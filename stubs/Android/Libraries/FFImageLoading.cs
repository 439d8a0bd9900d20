// Stand-in for FFImageLoading (ImageService, ImageViewAsync): nothing is downloaded, decoded or
// cached; Into records the picture's source (a URL or a file) on the view (ImageView.ImageUri).
using Android.Content;
using Android.Widget;

namespace FFImageLoading
{
    /// <summary>
    /// Retry and DownSample only store their numbers and change no loading, unlike FFImageLoading,
    /// which retries failed loads and shrinks the decoded picture.
    /// </summary>
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        public Work.TaskParameter LoadUrl(string url) => new Work.TaskParameter(Android.Net.Uri.Parse(url));
        public Work.TaskParameter LoadFile(string filepath) => new Work.TaskParameter(Android.Net.Uri.FromFile(new Java.IO.File(filepath)));
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        readonly Android.Net.Uri source;
        internal TaskParameter(Android.Net.Uri source) { this.source = source; }
        public int RetryCount { get; private set; }
        public int DownSampleWidth { get; private set; }
        public int DownSampleHeight { get; private set; }
        public TaskParameter Retry(int repeat = 0, int millisecondDelay = 0) { RetryCount = repeat; return this; }
        public TaskParameter DownSample(int width = 0, int height = 0, bool allowUpscale = false) { DownSampleWidth = width; DownSampleHeight = height; return this; }
        public void Into(ImageView imageView) => imageView.SetImageURI(source);
    }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : ImageView
    {
        public ImageViewAsync(Context context) : base(context) { }
        public ImageViewAsync(Context context, Android.Views.IAttributeSet attrs) : base(context) { }
    }
}
