/*
 * Extension methods that turn objects into XML strings and back with XmlSerializer, using UTF-8
 * bytes in memory streams as the go-between.
 */
namespace Belrabex.Utilities
{
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml.Serialization;

    public static class XMLSerialize
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T FromXMLToObject<T>(this string xmlString)
        {
            // A null xmlString throws here, before any deserializing starts.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // Throws InvalidOperationException when the XML does not match T's serialized shape.
            return (T) serializer.Deserialize(stream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SerializeToXmlString<T>(this T objectToSerialize)
        {
            MemoryStream stream = new MemoryStream();
            // Uses the runtime type instead of T, so a derived instance serializes with its own
            // members, and a null object throws.
            new XmlSerializer(objectToSerialize.GetType()).Serialize(stream, objectToSerialize);
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(stream.ToArray());
        }
    }
}
