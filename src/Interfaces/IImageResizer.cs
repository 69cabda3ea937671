/*
 * Declares a contract that takes a path plus a target width and height and returns a Stream.
 */
using System.IO;

namespace QuaveVan.Interfaces
{
    public interface IImageResizer
    {
        Stream ResizeImage(string _Path, double _Width, double _Height);
    }
}
