/*
 * Passes an image path and target width and height to the platform IImageResizer from
 * DependencyService and returns the stream it produces.
 */
using System;
using System.IO;
using QuaveVan.Interfaces;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class ImageResizer: IImageResizer,IDisposable
    {
        IImageResizer iResizer = DependencyService.Get<IImageResizer>();


        public Stream ResizeImage(string _Path, double _Width, double _Height)
        {
            return iResizer.ResizeImage(_Path, _Width, _Height);
        }

        public void Dispose()
        {

        }


    }
}
