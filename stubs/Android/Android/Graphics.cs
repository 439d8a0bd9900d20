// Stand-in for Android.Graphics: colours, typefaces, drawables; Bitmap, BitmapFactory, Canvas and
// the fonts read from assets hand on to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;
using StandIn;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
        public static implicit operator int(Color c) => c.ToArgb();
        public static Color ParseColor(string s)
        {
            s = s.TrimStart('#');
            if (s.Length == 6) s = "FF" + s;
            return new Color(unchecked((int)Convert.ToUInt32(s, 16)));
        }
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 255, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Gray => new Color(136, 136, 136);
        public static Color LightGray => new Color(204, 204, 204);
        public static Color LightGreen => new Color(144, 238, 144);
        public static Color DarkGray => new Color(68, 68, 68);
        public static Color Orange => new Color(255, 165, 0);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Transparent => new Color(0, 0, 0, 0);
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
        public static Typeface Create(string family, TypefaceStyle style) => new Typeface { Name = family };
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { Name = family?.Name, Sk = family?.Sk };
        public static Typeface Default { get; } = new Typeface { Name = "default" };
        public static Typeface DefaultBold { get; } = new Typeface { Name = "default-bold" };
    }

    public class Point : Java.Lang.Object { public int X, Y; public Point() { } public Point(int x, int y) { X = x; Y = y; } }
    public class PointF : Java.Lang.Object { public float X, Y; public PointF(float x, float y) { X = x; Y = y; } }
    public class Rect : Java.Lang.Object { public int Left, Top, Right, Bottom; public Rect() { } public Rect(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; } }
    public class RectF : Java.Lang.Object { public float Left, Top, Right, Bottom; public RectF(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; } }
    [Flags] public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16, FilterBitmap = 2 }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(PaintFlags flags) { Flags = flags; }
        public PaintFlags Flags { get; set; }
        public Color Color { get; set; }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }
        public Typeface Typeface { get; set; }
        public Style Style { get; set; }
        public Shader Shader { get; set; }
        public Xfermode SetXfermode(Xfermode x) => x;
        public void SetStyle(Style s) { Style = s; }
        public void SetColor(Color c) { Color = c; }
        internal SKPaint Sk() => new SKPaint { Color = new SKColor(Color.R, Color.G, Color.B, Color.A), IsAntialias = AntiAlias, StrokeWidth = StrokeWidth, Style = Style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill };
    }
    public enum Style { Fill, Stroke, FillAndStroke }
    public class Shader : Java.Lang.Object { public enum TileMode { Clamp, Repeat, Mirror } }
    public class BitmapShader : Shader { public BitmapShader(Bitmap b, TileMode x, TileMode y) { } }
    public class Xfermode : Java.Lang.Object { }
    public class PorterDuffXfermode : Xfermode { public PorterDuffXfermode(PorterDuff.Mode m) { } }
    public class PorterDuff { public enum Mode { SrcIn, SrcOver, Clear, Multiply } }
    public class Matrix : Java.Lang.Object
    {
        internal float rotate;
        public bool PostRotate(float degrees) { rotate += degrees; return true; }
        public void SetRotate(float degrees) { rotate = degrees; }
        public bool PreRotate(float degrees) { rotate += degrees; return true; }
        public bool PostScale(float x, float y) => true;
    }

    public enum CompressFormatEnum { Jpeg, Png, Webp }

    /// <summary>A picture in memory (SkiaSharp).</summary>
    public class Bitmap : Java.Lang.Object, Android.OS.IParcelable
    {
        public SKBitmap Sk { get; }
        internal Bitmap(SKBitmap sk) { Sk = sk; }
        public int Width => Sk.Width;
        public int Height => Sk.Height;
        public int ByteCount => Sk.ByteCount;
        public bool IsRecycled { get; private set; }
        public sealed class CompressFormat : Java.Lang.Object
        {
            internal SKEncodedImageFormat F;
            public static CompressFormat Jpeg { get; } = new CompressFormat { F = SKEncodedImageFormat.Jpeg };
            public static CompressFormat Png { get; } = new CompressFormat { F = SKEncodedImageFormat.Png };
            public static CompressFormat Webp { get; } = new CompressFormat { F = SKEncodedImageFormat.Webp };
        }
        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
            public static Config Rgb565 { get; } = new Config();
        }
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var img = SKImage.FromBitmap(Sk))
            using (var data = img.Encode(format.F, quality))
                data.SaveTo(stream);
            return true;
        }
        public System.Threading.Tasks.Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => System.Threading.Tasks.Task.FromResult(Compress(format, quality, stream));
        public void Recycle() { IsRecycled = true; }
        public static Bitmap CreateBitmap(int w, int h, Config config) => new Bitmap(new SKBitmap(Math.Max(w, 1), Math.Max(h, 1)));
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h)
        {
            var b = new SKBitmap(w, h);
            src.Sk.ExtractSubset(b, new SKRectI(x, y, x + w, y + h));
            return new Bitmap(b.Copy());
        }
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h, Matrix m, bool filter)
        {
            var sub = CreateBitmap(src, x, y, w, h);
            if (m == null || m.rotate % 360 == 0) return sub;
            bool swap = Math.Abs(m.rotate % 180) == 90;
            var r = new SKBitmap(swap ? h : w, swap ? w : h);
            using (var c = new SKCanvas(r))
            {
                c.Translate(r.Width / 2f, r.Height / 2f);
                c.RotateDegrees(m.rotate);
                c.Translate(-w / 2f, -h / 2f);
                c.DrawBitmap(sub.Sk, 0, 0);
            }
            return new Bitmap(r);
        }
        public static Bitmap CreateScaledBitmap(Bitmap src, int w, int h, bool filter) => new Bitmap(src.Sk.Resize(new SKImageInfo(Math.Max(w, 1), Math.Max(h, 1)), SKFilterQuality.Medium));
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds;
            public int InSampleSize = 1;
            public int OutWidth, OutHeight;
            public bool InPurgeable;
            public Bitmap.Config InPreferredConfig;
            public bool InMutable;
        }
        public static Bitmap DecodeFile(string path) => DecodeFile(path, null);
        public static Bitmap DecodeFile(string path, Options o)
        {
            if (!File.Exists(path)) return null;
            using (var s = File.OpenRead(path)) return DecodeStream(s, null, o);
        }
        public static Bitmap DecodeStream(Stream s) => DecodeStream(s, null, null);
        public static Bitmap DecodeStream(Stream s, Rect pad, Options o)
        {
            var sk = SKBitmap.Decode(s);
            if (sk == null) return null;
            if (o != null)
            {
                o.OutWidth = sk.Width; o.OutHeight = sk.Height;
                if (o.InJustDecodeBounds) return null;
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
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options o) => DecodeResource(res, id);
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas c;
        public Canvas(Bitmap b) { c = new SKCanvas(b.Sk); }
        public void DrawBitmap(Bitmap b, float x, float y, Paint p) => c.DrawBitmap(b.Sk, x, y);
        public void DrawColor(Color color) => c.Clear(new SKColor(color.R, color.G, color.B, color.A));
        public void DrawCircle(float x, float y, float r, Paint p) => c.DrawCircle(x, y, r, p.Sk());
        public void DrawLine(float x1, float y1, float x2, float y2, Paint p) => c.DrawLine(x1, y1, x2, y2, p.Sk());
        public void DrawText(string text, float x, float y, Paint p)
        {
            using (var font = new SKFont(p.Typeface?.Sk ?? SKTypeface.Default, p.TextSize))
            using (var sp = p.Sk()) c.DrawText(text, x, y, font, sp);
        }
        public void DrawRoundRect(RectF r, float rx, float ry, Paint p) => c.DrawRoundRect(new SKRect(r.Left, r.Top, r.Right, r.Bottom), rx, ry, p.Sk());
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
        public void SetColorFilter(Color c, PorterDuff.Mode m) { }
        public int Alpha { get; set; } = 255;
        public Drawable Mutate() => this;
    }
    /// <summary>One of the app's drawables (blank placeholders), known by its id.</summary>
    public class ResourceDrawable : Drawable { public ResourceDrawable(int id) { ResourceId = id; } public int ResourceId { get; } }
    public class ColorDrawable : Drawable { public ColorDrawable(Color c) { Color = c; } public Color Color { get; } }
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap b) { Bitmap = b; }
        public BitmapDrawable(Android.Content.Res.Resources r, Bitmap b) { Bitmap = b; }
        public Bitmap Bitmap { get; }
    }
    public class GradientDrawable : Drawable
    {
        public void SetColor(int c) { }
        public void SetCornerRadius(float r) { }
        public void SetStroke(int w, Color c) { }
    }
}
