/*
 * Makes a thumbnail from a bitmap or an image file, capped by a maximum file size and returned as
 * a MemoryStream.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Utils.Media
{
    public interface IThumbnailResizer
    {
        MemoryStream GenerateThumbnail(BitmapSource source, long maximumFileSize);

        MemoryStream GenerateThumbnail(string path, long maximumFileSize);
    }
}
