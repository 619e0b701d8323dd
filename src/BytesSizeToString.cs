using System;
using System.Globalization;
using System.Windows.Data;

namespace Utils
{
	/// <summary>
	/// Provides information regarding measure units values used for converters.
	/// </summary>
	public enum BytesSizeConvereterMode
	{
		/// <summary>
		/// Each value is the number of bytes in one unit. The converters divide by it, and the
		/// member name is printed as the unit label.
		/// </summary>
		B = 1,
		KB = 1024,
		MB = BytesSizeConvereterMode.KB * 1024,
		GB = BytesSizeConvereterMode.MB * 1024,
	}

	/// <summary>
	/// Represents a nyte size to string converter.
	/// </summary>
	public class BytesSizeToStringConverter
		: IValueConverter
	{
		/// <summary>
		/// Gets or sets the value
		/// which should be used for binding null values.
		/// </summary>
		/// <value>
		///     An <see cref="Object"/> which should be used
		///     for binding null values. 
		/// </value>
		/// <remarks>
		/// If not set, the converter will convert
		/// null values to be just as is (null).
		/// </remarks>
		public string NullValue
		{
			get;
			set;
		}

		/// <summary>
		/// Construct a <see cref="BytesSizeToStringConverter"/> object
		/// with default values.
		/// </summary>
		public BytesSizeToStringConverter()
		{
			Mode = BytesSizeConvereterMode.MB;
		}

		/// <summary>
		/// Gets or sets the value
		/// which should be used for converting mode.
		/// </summary>
		/// <value>
		///     A <see cref="BytesSizeConvereterMode"/> value/
		/// </value>
		public BytesSizeConvereterMode Mode
		{
			get;
			set;
		}

		#region IValueConverter Members

		/// <summary>
		/// Converts a value from size in bytes to string measured with the specified query mode.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">
		/// The type of the binding target property.
		/// </param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, 
		/// the valid null value is used.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				// NullValue is null unless it is set, so a null input gives a null result.
				return NullValue;
			}

			// Types other than int, uint, ulong and long give 0.
			var result = 0.0f;
			if (value is int)
			{
				result = (float)(int)value / (float)Mode;
			}
			else if (value is uint)
			{
				result = (float)(uint)value / (int)Mode;
			}
			else if (value is ulong)
			{
				result = (float)(ulong)value / (int)Mode;
			}
			else if( value is long)
			{
				result = (long)value / (float)Mode;
			}

			// Mode is printed by its name, for example 1572864 bytes in MB mode gives "1.5 MB".
			// The current culture sets the decimal separator.
			return String.Format("{0:F1} {1}", result, Mode);
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">
		/// The value that is produced by the binding target.
		/// </param>
		/// <param name="targetType">
		/// The type to convert to.
		/// </param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, 
		/// the valid null value is used.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
