// Stand-in for Xamarin.Controls.SignaturePad (SignaturePadView): no touch screen; the device's
// `sign` draws a stroke (DrawStroke) and GetImage paints the strokes with SkiaSharp into a Bitmap.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using SkiaSharp;

namespace SignaturePad
{
    /// <summary>The pad: caption, prompt and clear label as text views, and the strokes drawn on it.</summary>
    public class SignaturePadView : RelativeLayout
    {
        /// <summary>The pad's drawing area in pixels.</summary>
        public const int PadWidth = 800, PadHeight = 400;
        readonly List<List<System.Drawing.PointF>> strokes = new List<List<System.Drawing.PointF>>();

        public SignaturePadView(Context context) : base(context)
        {
            Caption = new TextView(context);
            SignaturePrompt = new TextView(context);
            ClearLabel = new TextView(context) { Clickable = true };
            ClearLabel.Click += (s, e) => Clear();
            AddView(SignaturePrompt);
            AddView(Caption);
            AddView(ClearLabel);
        }

        public TextView Caption { get; }
        public TextView SignaturePrompt { get; }
        public TextView ClearLabel { get; }
        public Color StrokeColor { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 2;
        public Color SignatureLineColor { get; set; } = Color.Gray;
        public new Color BackgroundColor { get => base.BackgroundColor; set => SetBackgroundColor(value); }

        public bool IsBlank => strokes.All(s => s.Count == 0);
        /// <summary>All the points drawn, stroke after stroke.</summary>
        public System.Drawing.PointF[] Points => strokes.SelectMany(s => s).ToArray();

        public void Clear() { strokes.Clear(); Invalidate(); }

        /// <summary>The device's `sign`: one more stroke, a wave across the pad (each a little lower than the last).</summary>
        public void DrawStroke()
        {
            float y0 = PadHeight * 0.4f + 20 * (strokes.Count % 5);
            var stroke = new List<System.Drawing.PointF>();
            for (int i = 0; i <= 20; i++)
            {
                float x = PadWidth * (0.1f + 0.8f * i / 20f);
                stroke.Add(new System.Drawing.PointF(x, y0 + 40 * (float)Math.Sin(i * Math.PI / 5)));
            }
            strokes.Add(stroke);
            Invalidate();
        }

        /// <summary>The strokes drawn in strokeColor on fillColor; cropped to the strokes when asked and something was drawn.</summary>
        public Bitmap GetImage(Color strokeColor, Color fillColor, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var full = new SKBitmap(PadWidth, PadHeight);
            using (var canvas = new SKCanvas(full))
            using (var paint = new SKPaint { Color = Sk(strokeColor), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = Math.Max(1, StrokeWidth), StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                canvas.Clear(Sk(fillColor));
                foreach (var s in strokes.Where(s => s.Count > 0))
                    using (var path = new SKPath())
                    {
                        path.MoveTo(s[0].X, s[0].Y);
                        foreach (var p in s.Skip(1)) path.LineTo(p.X, p.Y);
                        if (s.Count == 1) path.LineTo(s[0].X + 0.1f, s[0].Y);
                        canvas.DrawPath(path, paint);
                    }
            }
            if (!shouldCrop || IsBlank) return new Bitmap(full);
            var pts = Points;
            float pad = Math.Max(1, StrokeWidth);
            int left = Clamp(pts.Min(p => p.X) - pad, PadWidth), top = Clamp(pts.Min(p => p.Y) - pad, PadHeight);
            int right = Clamp(pts.Max(p => p.X) + pad + 1, PadWidth), bottom = Clamp(pts.Max(p => p.Y) + pad + 1, PadHeight);
            var cropped = new SKBitmap(Math.Max(1, right - left), Math.Max(1, bottom - top));
            full.ExtractSubset(cropped, new SKRectI(left, top, left + cropped.Width, top + cropped.Height));
            var copy = cropped.Copy();
            full.Dispose();
            return new Bitmap(copy);
        }

        static int Clamp(float v, int max) => (int)Math.Max(0, Math.Min(max, v));
        static SKColor Sk(Color c) => new SKColor(c.R, c.G, c.B, c.A);
    }
}
