/*
 * Shorthand for registering WPF dependency properties, with TType as the property type and TOwner
 * as the owner type.
 */
using System.Windows;

namespace Utils {
public static class D {
        /// <summary>
        /// When callback is null, metadata carries only the default value.
        /// </summary>
        public static DependencyProperty Register<TType, TOwner>( string name, TType defaultValue, PropertyChangedCallback callback = null ) {
            var metadata = callback == null
                ? new PropertyMetadata( defaultValue )
                : new PropertyMetadata( defaultValue, callback );
            return DependencyProperty.Register( name, typeof( TType ), typeof( TOwner ), metadata );
        }

        /// <summary>
        /// The default value is default(TType), for example 0 for int or null for a reference type.
        /// </summary>
        public static DependencyProperty Register<TType, TOwner>( string name, PropertyChangedCallback callback ) {
            return Register<TType, TOwner>( name, default(TType), callback );
        }

        public static DependencyProperty Register<TType, TOwner>( string name ) {
            return Register<TType, TOwner>( name, default(TType), null );
        }
    }
}
