/*
 * XML-serializes an object by its runtime type with XmlSerializer; null gives an empty string.
 * Writing to a StringWriter makes the XML declaration say utf-16.
 */
using System.IO;
using System.Xml.Serialization;

namespace Utils {
    public static class SerializeUtils {
        public static string SerializeToString( object obj ) {
            if ( obj == null ) return string.Empty;
            var serializer = new XmlSerializer(obj.GetType());

            using ( var writer = new StringWriter() ) {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}
