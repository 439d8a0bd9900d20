// Stand-in for Android.Graphics: colours, typefaces, drawables; Bitmap, BitmapFactory, Canvas and
// the fonts read from assets hand on to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;
using StandIn;

namespace Android.Graphics
{
    /// <summary>
    /// Colours, fonts, bitmaps and drawing hand their work to SkiaSharp, and a Paint becomes an
    /// SKPaint only when a Canvas draws with it. Where this stub's checks or results differ from
    /// Android, the comments below say so.
    /// </summary>
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
        public static implicit operator int(Color c) => c.ToArgb();
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Gray => new Color(136, 136, 136);
        public static Color LightGreen => new Color(144, 238, 144);
        public override string ToString() => "#" + ToArgb().ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    /// <summary>A font: its name and, when made from an asset, the font file read by SkiaSharp
    /// (null: the system's default font).</summary>
    public class Typeface : Java.Lang.Object
    {
        public string Name { get; private set; }
        internal SKTypeface Sk { get; private set; }
        /// <summary>As on Android, a missing or unreadable font asset fails.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            SKTypeface sk = null;
            try { using (var s = mgr.Open(path)) sk = SKTypeface.FromData(SKData.Create(s)); }
            catch (IOException) { }
            return new Typeface { Name = path, Sk = sk ?? throw new Java.Lang.RuntimeException("Font asset not found " + path) };
        }
    }
    public class Rect : Java.Lang.Object { public int Left, Top, Right, Bottom; public Rect() { } public Rect(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; } }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Color Color { get; set; }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }
        public Typeface Typeface { get; set; }
        public Style Style { get; set; }
        /// <summary>
        /// FillAndStroke maps to Fill here, so only the fill is drawn, unlike Android, which draws
        /// both.
        /// </summary>
        internal SKPaint Sk() => new SKPaint { Color = new SKColor(Color.R, Color.G, Color.B, Color.A), IsAntialias = AntiAlias, StrokeWidth = StrokeWidth, Style = Style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill };
    }
    public enum Style { Fill, Stroke, FillAndStroke }

    /// <summary>A picture in memory (SkiaSharp).</summary>
    public class Bitmap : Java.Lang.Object, Android.OS.IParcelable
    {
        public SKBitmap Sk { get; }
        internal Bitmap(SKBitmap sk) { Sk = sk; }
        public int Width => Sk.Width;
        public int Height => Sk.Height;
        public bool IsRecycled { get; private set; }
        public sealed class CompressFormat : Java.Lang.Object
        {
            internal SKEncodedImageFormat F;
            public static CompressFormat Jpeg { get; } = new CompressFormat { F = SKEncodedImageFormat.Jpeg };
            public static CompressFormat Png { get; } = new CompressFormat { F = SKEncodedImageFormat.Png };
        }
        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var img = SKImage.FromBitmap(Sk))
            using (var data = img.Encode(format.F, quality))
                data.SaveTo(stream);
            return true;
        }
        /// <summary>
        /// This only sets the flag and the SkiaSharp pixels stay usable, unlike Android, which
        /// frees them.
        /// </summary>
        public void Recycle() { IsRecycled = true; }
        /// <summary>
        /// A width or height below 1 becomes 1 and the config is ignored, unlike Android, which
        /// throws for a width or height below 1.
        /// </summary>
        public static Bitmap CreateBitmap(int w, int h, Config config) => new Bitmap(new SKBitmap(Math.Max(w, 1), Math.Max(h, 1)));
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h)
        {
            var b = new SKBitmap(w, h);
            src.Sk.ExtractSubset(b, new SKRectI(x, y, x + w, y + h));
            return new Bitmap(b.Copy());
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds;
            public int InSampleSize = 1;
            public int OutWidth, OutHeight;
        }
        public static Bitmap DecodeFile(string path) => DecodeFile(path, null);
        public static Bitmap DecodeFile(string path, Options o)
        {
            if (!File.Exists(path)) return null;
            using (var s = File.OpenRead(path)) return DecodeStream(s, null, o);
        }
        public static Bitmap DecodeStream(Stream s, Rect pad, Options o)
        {
            var sk = SKBitmap.Decode(s);
            if (sk == null) return null;
            if (o != null)
            {
                o.OutWidth = sk.Width; o.OutHeight = sk.Height;
                if (o.InJustDecodeBounds) return null;
                // This divides by the exact sample size, unlike Android, which rounds it down to a
                // power of two, and OutWidth and OutHeight keep the unscaled size.
                if (o.InSampleSize > 1) sk = sk.Resize(new SKImageInfo(Math.Max(1, sk.Width / o.InSampleSize), Math.Max(1, sk.Height / o.InSampleSize)), SKFilterQuality.Medium);
            }
            return new Bitmap(sk);
        }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options o)
        {
            using (var ms = new MemoryStream(data, offset, length)) return DecodeStream(ms, null, o);
        }
        /// <summary>The app's drawables are blank placeholders: a 1x1 picture.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(new SKBitmap(1, 1));
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas c;
        public Canvas(Bitmap b) { c = new SKCanvas(b.Sk); }
        public void DrawBitmap(Bitmap b, float x, float y, Paint p) => c.DrawBitmap(b.Sk, x, y);
        public void DrawColor(Color color) => c.Clear(new SKColor(color.R, color.G, color.B, color.A));
        public void DrawText(string text, float x, float y, Paint p)
        {
            using (var font = new SKFont(p.Typeface?.Sk ?? SKTypeface.Default, p.TextSize))
            using (var sp = p.Sk()) c.DrawText(text, x, y, font, sp);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual int IntrinsicWidth => 48;
        public virtual int IntrinsicHeight => 48;
        public Rect Bounds { get; private set; } = new Rect();
        public void SetBounds(int l, int t, int r, int b) { Bounds = new Rect(l, t, r, b); }
    }
    /// <summary>One of the app's drawables (blank placeholders), known by its id.</summary>
    public class ResourceDrawable : Drawable { public ResourceDrawable(int id) { ResourceId = id; } public int ResourceId { get; } }
    public class ColorDrawable : Drawable { public ColorDrawable(Color c) { Color = c; } public Color Color { get; } }
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap b) { Bitmap = b; }
        public Bitmap Bitmap { get; }
    }
}
