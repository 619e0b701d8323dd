/*
 * Produces an encoded image, JPEG at quality 80 unless EncoderGenerator is replaced, whose byte
 * length is at most a given limit, and returns it as a MemoryStream rewound to its start. Both
 * GenerateThumbnail overloads load a frame and encode it with SaveToJpegStream. While the result
 * is too large, they dispose it, shrink the frame through Resize and encode again. Each encoding
 * asks EncoderGenerator for a new encoder, and the caller owns and must dispose the returned
 * stream.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using log4net;

namespace Utils.Media
{
    /// <summary>
    /// Resizes images to produce thumbnails.
    /// </summary>
    public class ThumbnailResizer : IThumbnailResizer
    {
        private static readonly ILog Logger = LoggerUtils.CreateForCurrentClass();

        /// <summary>
        /// Backing field; the setter below keeps it non-null, so SaveToJpegStream can call it
        /// without a check.
        /// </summary>
        private Func<BitmapEncoder> _encoderGenerator;
        public Func<BitmapEncoder> EncoderGenerator
        {
            get { return _encoderGenerator; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _encoderGenerator = value;
            }
        }

        public ThumbnailResizer()
        {
            EncoderGenerator = () => new JpegBitmapEncoder { QualityLevel = 80 };
        }

        /// <inheritdoc />
        public MemoryStream GenerateThumbnail(BitmapSource source, long maximumFileSize)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (maximumFileSize <= 0)
                throw new ArgumentOutOfRangeException("maximumFileSize", "Maximum file size must be a positive integer value.");

            var bitmapFrame = BitmapFrame.Create(source);
            var stream = SaveToJpegStream(bitmapFrame);

            // We do a loop to compute the size consistently
            var size = stream.Length;
            while (size > maximumFileSize)
            {
                stream.Dispose();
                // Encoded size roughly tracks pixel count, which grows with the square of the side
                // length, so sides shrink by the square root of the ratio. For example, 400000
                // bytes against a 100000 limit gives sqrt(0.25) = 0.5, turning 1000x800 into
                // 500x400. The loop repeats when compression does not shrink the output in
                // proportion.
                double scale = Math.Sqrt(maximumFileSize / (double)size);
                bitmapFrame = Resize(bitmapFrame, scale);

                stream = SaveToJpegStream(bitmapFrame);
                size = stream.Length;
            }

            return stream;
        }

        /// <inheritdoc />
        public MemoryStream GenerateThumbnail(string path, long maximumFileSize)
        {
            Logger.DebugFormat("path: {0}, maximum file size: {1}", path, maximumFileSize);

            if (path == null)
                throw new ArgumentNullException("path");
            if (maximumFileSize <= 0)
                throw new ArgumentOutOfRangeException("maximumFileSize", "Maximum file size must be a positive integer value.");
            if (!File.Exists(path))
                throw new FileNotFoundException("Image file was not found.", path);

            // new Uri rejects a relative path string, so the path is made absolute first.
            var bitmapFrame = BitmapFrame.Create(new Uri(Path.GetFullPath(path)));
            var stream = SaveToJpegStream(bitmapFrame);

            // We do a loop to compute the size consistently
            var size = stream.Length;
            while (size > maximumFileSize)
            {
                stream.Dispose();
                double scale = Math.Sqrt(maximumFileSize / (double)size);
                bitmapFrame = Resize(bitmapFrame, scale);

                stream = SaveToJpegStream(bitmapFrame);
                size = stream.Length;
            }

            return stream;
        }

        private MemoryStream SaveToJpegStream(BitmapFrame bitmapFrame)
        {
            // JPEG encoding
            BitmapEncoder encoder = EncoderGenerator();
            encoder.Frames.Add(bitmapFrame);

            var stream = new MemoryStream();
            encoder.Save(stream);
            // Rewound so the caller reads from the first byte; moving the position leaves Length
            // unchanged.
            stream.Seek(0, SeekOrigin.Begin);
            if (Logger.IsDebugEnabled)
                Logger.DebugFormat("Size after encoding: {0}", stream.Length);

            return stream;
        }

        private BitmapFrame Resize(BitmapFrame bitmapFrame, double scale)
        {
            Logger.DebugFormat("scale: {0}", scale);

            // Casting truncates, so small images can collapse: 3 pixels at scale 0.3 gives 0.9,
            // which becomes 0 and raises the exception below, ending the loop when no size fits.
            int width = (int)(bitmapFrame.PixelWidth * scale);
            int height = (int)(bitmapFrame.PixelHeight * scale);

            if (width == 0 || height == 0)
                throw new ArgumentException("maximumFileSize is too small", "maximumFileSize");

            return Resize(bitmapFrame, width, height);
        }

        private BitmapFrame Resize(BitmapFrame bitmapFrame, int width, int height)
        {
            // Scaling from https://msdn.microsoft.com/en-us/library/ms748873.aspx
            var drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // Drawing into a rectangle of the target size stretches the whole image to fit it.
                drawingContext.DrawImage(bitmapFrame, new Rect(new Size(width, height)));
            }

            // Rendered at 96 DPI, so one device-independent unit of the rectangle equals one
            // pixel.
            var renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            renderTargetBitmap.Render(drawingVisual);

            return BitmapFrame.Create(renderTargetBitmap);
        }
    }
}
