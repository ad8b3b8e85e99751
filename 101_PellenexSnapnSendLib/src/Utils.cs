using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Pellenex.SnapnSendLib
{
    /// <summary>
    /// Image file formats and their extensions and content types, saving images, and geometry over the screens.
    /// </summary>
    public static class Utils
    {
        // Format, the extension files are written with, the other extensions read as it, content type.
        private static readonly List<Tuple<ImageFormat, string, string[], string>> ImageFormats = new List<Tuple<ImageFormat, string, string[], string>>
        {
            Tuple.Create(ImageFormat.Png, ".png", new string[0], "image/png"),
            Tuple.Create(ImageFormat.Bmp, ".bmp", new string[0], "image/bmp"),
            Tuple.Create(ImageFormat.Gif, ".gif", new string[0], "image/gif"),
            Tuple.Create(ImageFormat.Jpeg, ".jpg", new[] { ".jpeg" }, "image/jpeg"),
            Tuple.Create(ImageFormat.Tiff, ".tiff", new[] { ".tif" }, "image/tiff"),
            Tuple.Create(ImageFormat.Wmf, ".wmf", new string[0], "image/x-wmf"),
            Tuple.Create(ImageFormat.Emf, ".emf", new string[0], "image/x-emf"),
            Tuple.Create(ImageFormat.Exif, ".exif", new string[0], "image/jpeg"),
            Tuple.Create(ImageFormat.Icon, ".ico", new string[0], "image/x-icon"),
        };

        public static string GetFileExtensionForImageFormat(ImageFormat imageFormat)
        {
            var entry = ImageFormats.FirstOrDefault(f => f.Item1.Guid == imageFormat.Guid);
            if (entry == null)
            {
                throw new NotSupportedException("No file extension is known for the image format " + imageFormat + ".");
            }
            return entry.Item2;
        }

        public static ImageFormat GetImageFormatForFileExtension(string fileExtension)
        {
            return FindByExtension(fileExtension).Item1;
        }

        public static string GetMimeContentTypeForFileExtension(string fileExtension)
        {
            return FindByExtension(fileExtension).Item4;
        }

        private static Tuple<ImageFormat, string, string[], string> FindByExtension(string fileExtension)
        {
            string extension = (fileExtension ?? string.Empty).ToLowerInvariant();
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            var entry = ImageFormats.FirstOrDefault(f => f.Item2 == extension || f.Item3.Contains(extension));
            if (entry == null)
            {
                throw new NotSupportedException("The file extension " + fileExtension + " is not an image format.");
            }
            return entry;
        }

        public static void SaveBitmapSourceToFile(BitmapSource bitmapSource, string filePath, FileMode fileMode)
        {
            using (FileStream stream = new FileStream(filePath, fileMode, FileAccess.Write))
            {
                SaveBitmapSourceToStream(bitmapSource, filePath, stream);
            }
        }

        /// <summary>Writes the image to the stream in the format the file name's extension names.</summary>
        public static void SaveBitmapSourceToStream(BitmapSource bitmapSource, string fileName, Stream stream)
        {
            BitmapEncoder encoder;
            ImageFormat format = GetImageFormatForFileExtension(Path.GetExtension(fileName));
            if (format.Guid == ImageFormat.Png.Guid)
                encoder = new PngBitmapEncoder();
            else if (format.Guid == ImageFormat.Bmp.Guid)
                encoder = new BmpBitmapEncoder();
            else if (format.Guid == ImageFormat.Gif.Guid)
                encoder = new GifBitmapEncoder();
            else if (format.Guid == ImageFormat.Jpeg.Guid || format.Guid == ImageFormat.Exif.Guid)
                encoder = new JpegBitmapEncoder();
            else if (format.Guid == ImageFormat.Tiff.Guid)
                encoder = new TiffBitmapEncoder();
            else
                throw new NotSupportedException("Images cannot be written as " + Path.GetExtension(fileName) + " files.");
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(stream);
        }

        public static Rect GetBoundingRect(IEnumerable<Point> points)
        {
            List<Point> list = points.ToList();
            double left = list.Min(p => p.X);
            double top = list.Min(p => p.Y);
            return new Rect(left, top, list.Max(p => p.X) - left, list.Max(p => p.Y) - top);
        }

        public static double GetDistance(Point firstPoint, Point secondPoint)
        {
            return (secondPoint - firstPoint).Length;
        }

        /// <summary>The rectangle that holds every screen of the desktop, in screen pixels.</summary>
        public static Rect GetAllScreenBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                System.Drawing.Rectangle b = screen.Bounds;
                bounds.Union(new Rect(b.Left, b.Top, b.Width, b.Height));
            }
            return bounds;
        }
    }
}
