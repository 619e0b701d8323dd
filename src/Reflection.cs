using System.Linq;
using System.Reflection;

namespace Utils
{
	/// <summary>
	/// Provices some reflection logic.
	/// </summary>
	public static class Reflection
	{
		/// <summary>
		/// Sets empty strings to public static <see cref="System.String"/>
		/// members using reflection.
		/// </summary>
		/// <typeparam name="T">Type, which this method
		/// shoud work with.</typeparam>
		/// <remarks>
		/// The value name is placed to its content if it is empty.
		/// </remarks>
		/// <example>
		/// <code>
		/// <![CDATA[
		/// public class ByteProperties
		/// {
		/// 	public static string Kilobytes;
		/// 	public static string Megabytes;
		/// 	public static string Bytes;
		/// }
		/// 
		/// //...
		/// 
		/// static MyClass()
		/// {
		/// 	Reflection.DefaultStringForStaticMembers<ByteProperties>();
		/// }
		/// ]]>
		/// </code>
		/// </example>
		public static void DefaultStringForStaticMembers<T>()
		{
			// Only public static string fields are included; properties and const fields are left
			// out.
			var fi = typeof (T).GetFields(BindingFlags.Static | BindingFlags.Public).
				Where(f => f.FieldType == typeof(string));
			foreach (var f in fi)
			{
				// Fills only null or empty fields, so values that are already set are kept. A
				// field named Bytes becomes "Bytes".
				if (string.IsNullOrEmpty((string)f.GetValue(null)))
				{
					f.SetValue(null, f.Name);
				}
			}
		}
	}
}
