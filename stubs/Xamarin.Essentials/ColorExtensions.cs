// Stand-in for the WithAlpha colour extension of Xamarin.Essentials, on Xamarin.Forms.Color (the type the app calls it on).
namespace Xamarin.Essentials
{
    public static class ColorExtensions
    {
        /// <summary>The same colour with alpha set on the 0..255 scale.</summary>
        public static Xamarin.Forms.Color WithAlpha(this Xamarin.Forms.Color color, int alpha) =>
            new Xamarin.Forms.Color(color.R, color.G, color.B, alpha / 255.0);
    }
}
