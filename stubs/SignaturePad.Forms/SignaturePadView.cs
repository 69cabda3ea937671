// Stand-in for SignaturePad.Forms' SignaturePadView. There is no renderer: the signature is the list of
// points the finger went through (set by the host or a test), and GetImageStreamAsync draws them with
// SkiaSharp into a real PNG or JPEG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        IEnumerable<Point> points = new Point[0];

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }

        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }

        /// <summary>The points of the signature in the order drawn, in view units.</summary>
        public IEnumerable<Point> Points
        {
            get => points;
            set => points = (value ?? Enumerable.Empty<Point>()).ToArray();
        }

        public bool IsBlank => !points.Any();

        public void Clear() => Points = null;

        /// <summary>
        /// The signature as an encoded image, or null when blank. Cropped to the strokes when asked,
        /// else the size of the view. The image is never scaled, so its aspect ratio is always kept.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);
            var pts = points.Select(p => new SKPoint((float)p.X, (float)p.Y)).ToArray();
            float pad = StrokeWidth;
            var area = shouldCrop
                ? new SKRect(pts.Min(p => p.X) - pad, pts.Min(p => p.Y) - pad, pts.Max(p => p.X) + pad, pts.Max(p => p.Y) + pad)
                : new SKRect(0, 0, (float)Math.Max(1, Width), (float)Math.Max(1, Height));
            var info = new SKImageInfo((int)Math.Ceiling(area.Width), (int)Math.Ceiling(area.Height));
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint { Color = ToSK(StrokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            {
                var canvas = surface.Canvas;
                // JPEG has no transparency: its background is the view's colour, or white.
                canvas.Clear(BackgroundColor != Color.Default ? ToSK(BackgroundColor) : format == SignatureImageFormat.Jpeg ? SKColors.White : SKColors.Transparent);
                canvas.Translate(-area.Left, -area.Top);
                if (pts.Length == 1)
                    canvas.DrawPoint(pts[0], paint);
                else
                    canvas.DrawPoints(SKPointMode.Polygon, pts, paint);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray(), false));
            }
        }

        static SKColor ToSK(Color c) => new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}

namespace SingnaturePad
{
    // Stand-in for the SingnaturePad namespace that the app imports (one file, nothing used): one empty type.
    public static class SignaturePadNamespace { }
}
