/*
 * Turns an XML string into a T with XmlSerializer, as the example shows; null or empty input skips
 * parsing and yields default(T).
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EvlaLin.IO
{
    /// <example>SetManager oSetManager = Deserializer&lt;SetManager&gt;.Deserialize(xml);</example>
    public class Deserializer<T>
    {
        public static T Deserialize(string xml)
        {
            if (!String.IsNullOrEmpty(xml))
            {
                XmlReader reader = XmlReader.Create(new StringReader(xml));
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // XML that does not match T throws here.
                return (T)serializer.Deserialize(reader);
            }
            else
                return default(T);
        }
    }
}
