using System;
using System.Windows;
using System.Windows.Input;

namespace Utils
{
	/// <summary>
	/// Provides a helper class for <see cref="Cursor"/>.
	/// </summary>
	public class CursorHelper
	{
		/// <summary>
		/// Loads the specified cursor URI.
		/// </summary>
		/// <param name="cursorUri">A cursor URI.</param>
		/// <returns><see cref="Cursor"/> created
		/// from the specified URI.</returns>
		public static Cursor LoadCursor(Uri cursorUri)
		{
			if(cursorUri == null)
			{
				// The exception is thrown without naming the parameter.
				throw new ArgumentNullException();
			}
			// This needs a current Application with resources. A missing resource returns null
			// instead of throwing.
			var streamLoadInfo = Application.GetResourceStream(cursorUri);
			if(streamLoadInfo == null)
			{
				return null;
			}
			// The Cursor takes the resource stream and it is not disposed here.
			return new Cursor(streamLoadInfo.Stream);
		}
	}
}
