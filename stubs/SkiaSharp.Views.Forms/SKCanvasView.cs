// Stand-in for SkiaSharp.Views.Forms' SKCanvasView and its event arguments. There is no renderer:
// InvalidateSurface paints at once on a real SkiaSharp surface of the view's size, and a host or a
// test delivers touches with SendTouch.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get => (bool)GetValue(EnableTouchEventsProperty); set => SetValue(EnableTouchEventsProperty, value); }

        /// <summary>The size in pixels of the surface painted: the view's size, at least 1x1.</summary>
        public SKSize CanvasSize => new SKSize((float)Math.Max(1, Math.Ceiling(Width)), (float)Math.Max(1, Math.Ceiling(Height)));

        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)CanvasSize.Width, (int)CanvasSize.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        /// <summary>Delivers a touch as the screen would; ignored unless EnableTouchEvents is set.</summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, e);
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction { Pressed, Moved, Released, Cancelled }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction actionType, SKPoint location, bool inContact)
        {
            Id = id;
            ActionType = actionType;
            Location = location;
            InContact = inContact;
        }

        public long Id { get; }

        public SKTouchAction ActionType { get; }

        /// <summary>Where the finger is, in canvas pixels.</summary>
        public SKPoint Location { get; }

        public bool InContact { get; }

        public bool Handled { get; set; }
    }
}
