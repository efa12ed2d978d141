/*
 * Saves objects to XML files and loads them back with XmlSerializer, optionally through GZip, and
 * converts objects to and from XML strings. The file-saving overloads funnel into
 * SaveToXml(String, Object, bool) and the typed file loaders into LoadFromXml. Both pass the name
 * through GetFileName first, so a save and a later load with the same name and flag meet on one
 * file. Default file names come from the simple class name. File loads report failures through
 * RapidMessenger and return null or default, while the string deserializer rethrows.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EvlaLin.IO
{
    public static class RapidSerializer
    {

        /// <summary>
        /// Argument order is the reverse of the other path overload; since theObject is typed
        /// Object it cannot bind to (Object, string), so the path-first overload is chosen.
        /// </summary>
        public static String SaveToXmlFilePath(Object theObject, String aFilePath)
        {
            return SaveToXml(aFilePath, theObject);
        }
        public static String SaveToXml(Object theObject)
        {
            // A SetManager instance is written to SetManager.xml, relative to the working
            // directory.
            return SaveToXml(GetFileName(GetClassName(theObject)), theObject);
        }

        public static String SaveToXml(Object theObject, string aFolderPath)
        {
            return SaveToXml(Path.Combine(aFolderPath, GetFileName(GetClassName(theObject))), theObject);
        }

        /// <summary>
        /// Returns the name actually written, after extension normalization, so callers can report
        /// or reuse it; serialization and file errors propagate.
        /// </summary>
        public static String SaveToXml(String xmlFileName, Object theObject, bool compressed = false)
        {
            // Locks the object itself so code that locks the same instance cannot change it
            // mid-write.
            lock (theObject)
            {
                XmlSerializer mySerializer = new XmlSerializer(theObject.GetType());
                xmlFileName = GetFileName(xmlFileName, compressed);

                if (compressed)
                {
                    using (GZipStream zip = new GZipStream(File.Create(xmlFileName),
                            CompressionLevel.Fastest))
                    {
                        mySerializer.Serialize(zip, theObject);
                        zip.Close();
                    }
                }
                else
                {
                    // Passing false truncates an existing file instead of appending to it.
                    using (StreamWriter myWriter = new StreamWriter(xmlFileName, false))
                    {
                        mySerializer.Serialize(myWriter, theObject);
                        myWriter.Close();
                    }
                }
            }
            return xmlFileName;
        }


        /// <summary>
        /// When the file is missing, theObject is saved as the default content and then read back,
        /// so the result is a fresh deserialized copy rather than theObject; only when that save
        /// fails is theObject itself returned.
        /// </summary>
        public static Object LoadFromXmlIfExists(String xmlFileName, Object theObject, bool compressed = false, string aFolder = "")
        {
            xmlFileName = GetFileName(xmlFileName, compressed);

            if (!String.IsNullOrEmpty(aFolder))
                xmlFileName = Path.Combine(aFolder, xmlFileName);

            if (!File.Exists(xmlFileName))
            {
                try 
                {
                    SaveToXml(xmlFileName, theObject, compressed);
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, xmlFileName + " did not exist, created one!");
                }
                catch (Exception ex)
                {
                    RapidMessenger.Exception("LoadFromXmlIfExists: SaveToXml" + xmlFileName, ex);
                    return theObject; 
                }
            }

            // Can still return null, since LoadFromXml reports read errors and returns null.
            return LoadFromXml(xmlFileName, theObject.GetType(), compressed);

        }
        public static Object LoadFromXmlIfExists(Object theObject, bool aCompressed = false, String aFolder = "")
        {
            // Uses the runtime class name, e.g. a SetManager instance maps to SetManager.xml, or
            // SetManager.xml.zip when compressed.
            return LoadFromXmlIfExists(GetClassName(theObject), theObject, aCompressed, aFolder);
        }


        /// <summary>
        /// Always reads uncompressed; a null, empty or whitespace folder leaves the bare class-name
        /// file, resolved against the working directory.
        /// </summary>
        public static Object LoadFromXmlInFolder(Type aType, String aFolderPath = "")
        {
            String fileName = GetFileName(aType);
            if (!String.IsNullOrWhiteSpace(aFolderPath))
                fileName = Path.Combine(aFolderPath, fileName);
            return LoadFromXml(fileName, aType);
        }

        /// <summary>
        /// Any failure, including a missing file or XML that does not match aType, is reported and
        /// becomes a null return, so callers must check for null.
        /// </summary>
        public static Object LoadFromXml(string xmlFileName, Type aType, bool compressed = false)
        {
            xmlFileName = GetFileName(xmlFileName, compressed);

            try
            {
                XmlSerializer mySerializer = new XmlSerializer(aType);
                Object theObject = null;

                if (compressed)
                {
                    using (var stream = File.Open(xmlFileName, FileMode.Open))
                    using (var zip = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        theObject = mySerializer.Deserialize(zip);
                        zip.Close();
                    }
                }
                else
                {
                    // FileShare.ReadWrite lets this read open a file that another handle still has
                    // open for writing.
                    using (FileStream myFileStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        theObject = mySerializer.Deserialize(myFileStream);
                        myFileStream.Close();
                    }
                }

                return theObject;
            }
            catch (Exception e)
            {
                RapidMessenger.Exception("Loading from file: " + xmlFileName + " " + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Typed form of the loader above; on failure it yields default(T), which is null for
        /// reference types and 0 for int.
        /// </summary>
        public static T LoadFromXml<T>(string xmlFileName, bool compressed = false)
        {
            xmlFileName = GetFileName(xmlFileName, compressed);

            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                T theObject = default(T);

                if (compressed)
                {
                    using (var stream = File.Open(xmlFileName, FileMode.Open))
                    using (var zip = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        theObject = (T)mySerializer.Deserialize(zip);
                        zip.Close();
                    }
                }
                else
                {
                    using (FileStream myFileStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        theObject = (T)mySerializer.Deserialize(myFileStream);
                        myFileStream.Close();
                    }
                }

                return theObject;
            }
            catch (Exception e)
            {
                RapidMessenger.Exception("Loading from file: " + xmlFileName + " " + e.Message, e);
                return default (T);
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16, so the XML declaration produced here names utf-16.
        /// </summary>
        public static string SerializeObjectToXml(Object theObject)
        {
            string xmlData = "";
            XmlSerializer mySerializer = new XmlSerializer(theObject.GetType());
            using (StringWriter myWriter = new StringWriter())
            {
                mySerializer.Serialize(myWriter, theObject);
                myWriter.Close();
                // The StringWriter keeps its text after Close, so ToString still returns the full
                // document.
                xmlData = myWriter.ToString();
            }
            return xmlData;
        }

        public static string SerializeObjectToXmlUTF8(object theObject)
        {

            string ret;

            using (MemoryStream ms = new MemoryStream()) 
            // UTF8Encoding(false) writes no byte order mark, which would decode as a leading \uFEFF.
            using (var xTW = new XmlTextWriter(ms, new UTF8Encoding(false)) { Formatting = Formatting.Indented })
            {

                XmlSerializer serializer = new XmlSerializer(theObject.GetType());
                serializer.Serialize(xTW, theObject);

                UTF8Encoding encoding = new UTF8Encoding();
                // GetBuffer exposes the whole internal array, which can be longer than the data,
                // so decoding stops at ms.Length.
                ret = encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
            return ret;
        }

        /// <summary>
        /// Unlike the file loaders this throws on bad input; the string is turned into UTF-8 bytes
        /// before parsing.
        /// </summary>
        public static object DeserializeObjectFromXmlString(string xmlString, Type aType)
        {
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xmlString));

            XmlSerializer ser = new XmlSerializer(aType);

            Exception storedException = null;

            try
            {
                return ser.Deserialize(stream);
            }
            catch (Exception e)
            {
                // The exception is held so the stream is closed in finally before that same
                // exception object is thrown to the caller.
                storedException = e;
            }
            finally
            {
                stream.Close();
                if (storedException != null)
                    throw storedException;
            }
            return null;
        }



        /// <summary>
        /// Simple name without namespace; a generic type keeps its arity suffix, e.g.
        /// List&lt;int&gt; gives List`1.
        /// </summary>
        public static String GetClassName(Type aType)
        {
            return aType.Name;
        }

        public static String GetClassName(Object anObject)
        {
            return GetClassName(anObject.GetType());
        }

        private static String GetFileName(String xmlFileName)
        {
            return Path.ChangeExtension(xmlFileName, ".xml");
        }

        /// <summary>
        /// A compressed file gets ".zip" after ".xml": "Settings" and "Settings.xml.zip" both
        /// become "Settings.xml.zip", so saving and loading find the same file.
        /// </summary>
        private static String GetFileName(String xmlFileName, bool compressed)
        {
            if (compressed && Path.GetExtension(xmlFileName) == ".zip")
                xmlFileName = Path.ChangeExtension(xmlFileName, null);
            // Any existing extension is replaced, e.g. data.txt becomes data.xml, or data.xml.zip
            // when compressed.
            return GetFileName(xmlFileName) + (compressed ? ".zip" : "");
        }

        /// <summary>
        /// Gives the same name SaveToXml(Object) writes for an instance of that type, e.g.
        /// SetManager.xml.
        /// </summary>
        public static String GetFileName(Type aType)
        {
            return GetFileName(GetClassName(aType));
        }
    }
}
