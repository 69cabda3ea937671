/*
 * Turns a byte array coming from a binding into a Xamarin.Forms image source. A null value yields
 * a null source, and the conversion only works in this direction.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class ByteToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageSource = null;

            if (value != null)
            {
                byte[] imageAsBytes = (byte[])value;

                // The factory wraps the captured array in a fresh stream each time the image is
                // read.
                imageSource = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
            }

            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
