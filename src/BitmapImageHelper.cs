using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;

namespace Utils
{
	/// <summary>
	/// Provides a helper class for working with bitmap images.
	/// </summary>
	public class BitmapImageHelper
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(BitmapImageHelper));

		/// <summary>
		/// Creates <see cref="ImageSource"/> from the 
		/// specified image resource file path.
		/// </summary>
		/// <param name="filename">The image resource file path.</param>
		/// <param name="decodeWidth">Downscaled width.</param>
		/// <param name="decodeHeight">Downscaled height.</param>
		/// <returns><see cref="ImageSource"/> from the file.</returns>
		public static ImageSource CreateImageSourceFromUri(string filename, float? decodeWidth = null, float? decodeHeight = null)
		{
			// Null or empty input returns null instead of throwing.
			if(String.IsNullOrEmpty(filename))
			{
				return null;
			}
			try
			{
				return CreateBitmapImage(filename, decodeWidth, decodeHeight);
			}
			catch(NotSupportedException exception)
			{
				// .NET bug, sees binary XAML as an image.
				Logger.Warn(exception);
				return null;
			}
			catch (IOException exception)
			{
				Logger.Warn(exception);
				return null;
			}
			catch(Exception exception)
			{
				Logger.Error(exception);
				return null;
			}
		}

		/// <summary>
		/// Creates <see cref="ImageSource"/> from the 
		/// specified image resource file path,
		/// after file is check for existence.
		/// </summary>
		/// <param name="filename">The image resource file path.</param>
		/// <returns><see cref="ImageSource"/> from the file.</returns>
		public static ImageSource CreateImageSource(string filename, float? decodeWidth = null, float? decodeHeight = null)
		{
			if(String.IsNullOrEmpty(filename))
			{
				return null;
			}
			// pack URIs name embedded resources and cannot be checked with File.Exists, so only
			// plain paths are tested.
			if(false == filename.StartsWith("pack") &&
               File.Exists(filename) == false)
			{
				return null;
			}
			return CreateImageSourceFromUri(filename, decodeWidth, decodeHeight);
		}

        /// <summary>
        /// Creates a BitmapImage from the specified image file path or URI.
        /// </summary>
        /// <param name="filename">The image file path or URI.</param>
        /// <param name="decodeWidth">Downscaled width.</param>
        /// <param name="decodeHeight">Downscaled height.</param>
        /// <returns>An instance of BitmapImage loaded from the specified file path or URI.</returns>
		public static BitmapImage CreateBitmapImage(string filename, float? decodeWidth = null, float? decodeHeight = null)
		{
			var source = new BitmapImage();
			source.BeginInit();
			// IgnoreImageCache makes the file be read again on each call, so changes on disk are
			// picked up.
			source.CreateOptions = BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache;
			// OnLoad decodes the whole image in EndInit, so the file is not kept open afterwards.
			source.CacheOption = BitmapCacheOption.OnLoad;
			if(decodeHeight != null)
				source.DecodePixelHeight = (int) decodeHeight;
			if (decodeWidth != null)
				source.DecodePixelWidth = (int) decodeWidth;
			source.UriSource = new Uri(filename, UriKind.RelativeOrAbsolute);
			source.EndInit();
			// Freezing makes the image readable from threads other than the one that created it.
			source.Freeze();
			return source;
		}

        /// <summary>
        /// Creates a BitmapImage from the specified byte array representing an image.
        /// </summary>
        /// <param name="data">The byte array containing the image data.</param>
        /// <param name="decodeWidth">Downscaled width.</param>
        /// <param name="decodeHeight">Downscaled height.</param>
        /// <returns>An instance of BitmapImage created from the provided byte array.</returns>
		public static BitmapImage CreateBitmapImage(byte[] data, float? decodeWidth = null, float? decodeHeight = null)
		{
			using(var stream = new MemoryStream(data))
			{
				stream.Seek(0, SeekOrigin.Begin);
				var source = new BitmapImage();
				source.BeginInit();
				source.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
				// OnLoad is required here: the using block disposes the stream on return, so
				// decoding has to finish inside EndInit.
				source.CacheOption = BitmapCacheOption.OnLoad;
				if (decodeHeight != null)
					source.DecodePixelHeight = (int)decodeHeight;
				if (decodeWidth != null)
					source.DecodePixelWidth = (int)decodeWidth;
				source.StreamSource = stream;
				source.EndInit();
				source.Freeze();
				return source;
			}
		}

		/// <summary>
		/// Creates a BitmapImage from the specified stream representing an image.
		/// </summary>
		/// <param name="data">Input stream.</param>
		/// <returns>An instance of BitmapImage created from the provided stream if the image is valid.</returns>
		public static ImageSource CreateImageSource(Stream data)
		{
			if(data == null)
				throw new ArgumentNullException(nameof(data));
			try
			{
				return CreateBitmapImageFromStream(data);
			}
			catch(NotSupportedException ex)
			{
				// .NET bug, sees binary XAML as an image.
				Logger.Warn(ex);
				return null;
			}
			catch(IOException ex)
			{
				Logger.Warn(ex);
				return null;
			}
			catch(Exception ex)
			{
				Logger.Error(ex);
				return null;
			}
		}


		/// <summary>
		/// Creates a BitmapImage from the specified stream representing an image.
		/// </summary>
		/// <param name="data">Input stream.</param>
		/// <returns>An instance of BitmapImage created from the provided stream if the image is valid.</returns>
		public static ImageSource CreateBitmapImageFromStream(Stream data)
		{
			var source = new BitmapImage();
			source.BeginInit();
			source.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
			// OnLoad reads the whole stream in EndInit, so the caller may close it afterwards.
			source.CacheOption = BitmapCacheOption.OnLoad;
			source.UriSource = null;
			source.StreamSource = data;
			source.EndInit();
			source.Freeze();
			return source;
		}

		/// <summary>
		///  Resizes image to fit maximum of required width and height.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="requiredWidth">Image maximum width.</param>
		/// <param name="requiredHeight">Image maximum height.</param>
		public static void ResizeImage(string filename, int requiredWidth, int requiredHeight )
		{
			// The file is copied into memory first, so it is not locked when ResizeToFile
			// overwrites the same path.
			using (var fileStream = new MemoryStream(File.ReadAllBytes(filename)))
			{
				int thumbnailWidth, thumbnailHeight;
				var imageFrame = GetImageFrame(fileStream);

				// The longer side is set to its required size and the other side is scaled to keep
				// the aspect ratio. For example, 4000x3000 with a required width of 800 gives
				// 800x600. A square image takes the else branch and keeps the required height.
				if (imageFrame.Width > imageFrame.Height)
				{
					thumbnailWidth = requiredWidth;
					// Width and Height are in device-independent units, 1/96 inch each, so the
					// ratio is unchanged by DPI. The result is truncated to an int.
					thumbnailHeight = (int)(imageFrame.Height * requiredWidth / imageFrame.Width);
				}
				else
				{
					thumbnailWidth = (int)(imageFrame.Width * requiredHeight / imageFrame.Height);
					thumbnailHeight = requiredHeight;
				}

				ResizeToFile(filename, imageFrame, thumbnailWidth, thumbnailHeight);
			}
		}

		private static void ResizeToFile(string filename, BitmapFrame photo, int width, int height)
		{
			// Corrects for DPI: the transform works in 96-DPI units. For a 72-DPI photo the scale
			// factor is multiplied by 96/72, so the output has the requested pixel count.
			var scaleTransform = new ScaleTransform((double)width / photo.Width * 96 / photo.DpiX,
													(double)height / photo.Height * 96 / photo.DpiY, 0, 0);

			var target = new TransformedBitmap(photo, scaleTransform);

			var bitmapScaled = BitmapFrame.Create(target);

			// The output is always JPEG, whatever the format or extension of the source file.
			var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
			encoder.Frames.Add(bitmapScaled);

			// Creating the file truncates the original before the encoder saves, so a failed
			// encode leaves the file empty or damaged.
			using (var fileStream = File.Create(filename))
			{
				encoder.Save(fileStream);
			}
		}

		private static BitmapFrame GetImageFrame(Stream stream)
		{
			// With CacheOption None, decoding happens on demand, so the stream has to stay open
			// until ResizeToFile has finished.
			var bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
			var photo = bitmapDecoder.Frames[0];
			return photo;
		}
	}
}
