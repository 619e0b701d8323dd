using System;
using System.Windows;

namespace Utils
{
	/// <summary>
	/// Provides simplified dependency property registration capabilities.
	/// </summary>
	public class DBuilder
	{
		readonly Type _ownerType;

		/// <summary>
		/// Private; instances are created only through Create.
		/// </summary>
		DBuilder(Type ownerType)
		{
			_ownerType = ownerType;
		}

		/// <summary>
		/// Registers the specified property with the specified name. 
		/// </summary>
		/// <typeparam name="TType">Property type.</typeparam>
		/// <param name="name">The name of the property to register.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <param name="propertyChangedCallback"><see cref="PropertyChangedCallback"/> for the property.</param>
        /// <param name="coerceValueCallback">Property value coerce.</param>
		/// <returns>A <see cref="DependencyProperty"/> registered with the specified parameters.</returns>
		public DependencyProperty Register<TType>(
			string name, 
			TType defaultValue,
			PropertyChangedCallback propertyChangedCallback = null,
            CoerceValueCallback coerceValueCallback = null)
		{
			// The default value is stored as given. WPF throws at registration if its type does
			// not match TType.
			var metadata = new PropertyMetadata(defaultValue);
			if (propertyChangedCallback != null)
			{
				metadata.PropertyChangedCallback = propertyChangedCallback;
			}
            if (coerceValueCallback != null)
            {
                metadata.CoerceValueCallback = coerceValueCallback;
            }
			// WPF throws if the same name is registered twice for the same owner type.
			return DependencyProperty.Register(name, typeof (TType), _ownerType, metadata);
		}

		/// <summary>
		/// Registers the property with specified name and callback.
		/// </summary>
		/// <typeparam name="TType">Property type.</typeparam>
		/// <param name="name">Registered property name.</param>
		/// <param name="callback"><see cref="PropertyChangedCallback"/> for the property.</param>
		/// <returns>A <see cref="DependencyProperty"/> registered with the specified parameters.</returns>
		public DependencyProperty Register<TType>(string name, PropertyChangedCallback callback)
		{
			// The default of the property type is used: null for reference types and zero for
			// numeric types.
			return Register(name, default(TType), callback);
		}

		/// <summary>
		/// Registers the property with specified name and callback.
		/// </summary>
		/// <typeparam name="TType">Property type.</typeparam>
		/// <param name="name">Registered property name.</param>
		/// <returns>A <see cref="DependencyProperty"/> registered with the specified parameters.</returns>
		public DependencyProperty Register<TType>(string name)
		{
			return Register<TType>(name, default(TType), null);
		}

		/// <summary>
		/// Creates the instance of the <see cref="DBuilder"/>.
		/// </summary>
		/// <typeparam name="TOwner">Type of object hosting the DependencyProperty.</typeparam>
		/// <returns>A <see cref="DBuilder"/> instance.</returns>
		public static DBuilder Create<TOwner>()
		{
			// The owner type set here is used by every Register call on the returned builder.
			return new DBuilder(typeof (TOwner));
		}
	}
}
