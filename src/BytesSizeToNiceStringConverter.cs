using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Utils
{
	/// <summary>
	/// Represents a byte size to nice string converter.
	/// </summary>
	public class BytesSizeToNiceStringConverter
		: IValueConverter
	{
		/// <summary>
		/// Gets or sets the <see cref="String"/> format.
		/// The default format is F2.
		/// </summary>
		/// <value>
		///     A <see cref="String"/> which contains 
		///     the format. 
		/// </value>
		public string StringFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the measure unit mode.
		/// </summary>
		/// <value>
		///     <see cref="BytesSizeConvereterMode"/> value. 
		/// </value>
		public BytesSizeConvereterMode Mode
		{
			get;
			set;
		}

		/// <summary>
		/// Construct a <see cref="BytesSizeToNiceStringConverter"/> object
		/// with default values.
		/// </summary>
		public BytesSizeToNiceStringConverter()
		{
			Mode = BytesSizeConvereterMode.MB;
			StringFormat = "F2";
		}

		#region IValueConverter Members

		/// <summary>
		/// Converts a value.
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
			// UnsetValue tells WPF to use the fallback value of the binding.
			if (value == null || value == DependencyProperty.UnsetValue)
			{
				return DependencyProperty.UnsetValue;
			}

			// Throws for values that are negative or cannot be converted to an unsigned 64-bit
			// number.
			ulong Byte = System.Convert.ToUInt64(value);
			// The enum value is the divisor in bytes, for example MB gives 1048576.
			var temp = ((double)Byte / (int)Mode);
			// Any non-zero size under 0.1 of a unit shows as "~ 0.1", so a small file does not
			// look empty. The format uses the current thread culture, not the culture parameter.
			return (temp < 0.1 && Byte != 0) ? "~ " + 0.1.ToString(StringFormat) : temp.ToString(StringFormat);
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
