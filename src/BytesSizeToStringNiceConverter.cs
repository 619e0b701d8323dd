using System;
using System.Globalization;
using System.Windows.Data;

namespace Utils
{
	/// <summary>
	/// Represents a byte size to string with nice measure unit converter.
	/// </summary>
	public class BytesSizeToStringNiceConverter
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
		/// Construct a <see cref="BytesSizeToStringNiceConverter"/> object
		/// with default values.
		/// </summary>
		public BytesSizeToStringNiceConverter()
		{
		}

		#region IValueConverter Members

		/// <summary>
		/// Converts a value from bytes size to string with nice measure unit.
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
			double result;
			if (value is int)
			{
				result = (int)value;
			}
			else if (value is uint)
			{
				result = (uint)value;
			}
			else if (value is ulong)
			{
				result = (ulong)value;
			}
			else if (value is long)
			{
				result = (long)value;
			}
			else if (value is double)
			{
				result = (double)value;
			}
			else if (value is float)
			{
				result = (float)value;
			}
			else
			{
				// Unknown or null values are shown as "0.0 B".
				result = 0;
			}

			var measureUnits = new[] { "B", "KB", "MB", "GB" };
			int measureUnitIndex = 0;
			// Divides by 1024 until the value is under 1024 or the unit is GB. Larger values stay
			// in GB, so 2 TB shows as "2 048.0 GB".
			while (result >= 1024 && measureUnitIndex + 1 < measureUnits.Length)
			{
				measureUnitIndex++;
				result = result / 1024;
			}

			// Starts from the invariant format and sets a space as the group separator, so the
			// output does not depend on the culture parameter.
			var info = new NumberFormatInfo { NumberGroupSeparator = " " };

			var formattedResult = String.Format(info, "{0:#,0.0}", result);
			return String.Format(info, "{0} {1}", formattedResult, measureUnits[measureUnitIndex]);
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
