/*
 * Saves an object to an XML file and reads it back with XmlSerializer, passing any extra types
 * (such as derived classes in the data) to the serializer. Both directions catch and log every
 * failure, so callers never see an exception: a failed save is only logged, and a failed or
 * skipped load returns default(T).
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace brataza.Helper
{
    class XmlSerializerHelper
    {
        private const string tag = "XmlSerializerHelper";
        public static void Serialize<T>(string file, T data, Type[] extraTypes = null)
        {
            try
            {
                // A null object is skipped, so the file is neither created nor truncated.
                if (data != null)
                {
                    XmlSerializer serializer = null;
                    if (extraTypes != null)
                    {
                        serializer = new XmlSerializer(typeof(T), extraTypes);
                    }
                    else
                    {
                        serializer = new XmlSerializer(typeof(T));
                    }
                    // FileMode.Create truncates an existing file, and FileShare.None keeps other
                    // openers out while it is being written.
                    using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        XmlWriter writer = XmlWriter.Create(fs, new XmlWriterSettings() { 
                            ConformanceLevel = ConformanceLevel.Document 
                        });
                        serializer.Serialize(writer, data);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Can not serialize data into " + file, tag);
                Logger.Error(e.ToString(), tag);
            }
        }

        public static T Deserialize<T>(string file, Type[] extraTypes = null)
        {
            T data = default(T);
            // A missing file is not treated as an error: the method returns default(T) without
            // logging.
            if (File.Exists(file))
            {
                try
                {
                    XmlSerializer serializer = null;
                    if (extraTypes != null)
                    {
                        serializer = new XmlSerializer(typeof(T), extraTypes);
                    }
                    else
                    {
                        serializer = new XmlSerializer(typeof(T));
                    }
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings() { 
                            ConformanceLevel = ConformanceLevel.Document
                        });
                        // Malformed XML or an unexpected root element throws here. The catch logs
                        // it, and the method still returns default(T).
                        data = (T)serializer.Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Can not deserialize data from " + file, tag);
                    Logger.Error(e.ToString(), tag);
                }
            }

            return data;
        }
    }
}
