/*
 * Loads a context mapping table from an XML file embedded as an application resource and
 * deserializes it into a ContextApplication. The formal app name is mapped to its abbreviation and
 * combined with the language into a pack URI, which is read with XmlSerializer. If that file
 * cannot be found (an IOException), the English table for the same app is tried; other errors are
 * logged and give null. Loading is synchronous, and this class never raises the
 * ContextMappingUpdated event it declares.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using brataza.Helper;

namespace brataza.contextmapping
{
    class ContextMappingLoaderFromResource : IContextMappingLoader
    {
        private const string defaultLang = "en";
        /// <summary>
        /// Abbreviation "XY" with language "de" gives ContextMappingTables/XY_Mapping_de.xml under
        /// the pack application root.
        /// </summary>
        private const string nameTemplate = "pack://application:,,,/ContextMappingTables/{0}_Mapping_{1}.xml";

        public event EventHandler<ContextMappingUpdatedEventArgs> ContextMappingUpdated;
        public ContextApplication Load(string appName, string language)
        {
            ContextApplication ca = null;

            string shortAppName = MappingNameHelper.MapAppFormalName2Abbrevitation(appName);
            string resourceUri = _getResourceUri(shortAppName, language);
            if (string.IsNullOrEmpty(resourceUri))
            {
                Logger.Log("can not generate resource uri", "general");
                return ca;
            }

            try
            {
                ca = LoadContextApplication(resourceUri);
            }
            catch (IOException e)
            {
                // A resource that cannot be found is reported as an IOException, so only this path
                // falls back to the English table.
                Logger.Log("Can not find mapping table " + resourceUri, "general");
                Logger.Log(e.Message, "general");
                ca = LoadDefaultContextApplication(shortAppName);
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString(), "general");
            }

            return ca;
        }

        private ContextApplication LoadContextApplication(string uri)
        {
            // CloseInput makes disposing the reader also close the resource stream; the "as" cast
            // yields null for an unexpected root, and malformed XML throws, which Load logs with
            // no fallback.
            using (XmlReader reader = XmlReader.Create((Application.GetResourceStream(new Uri(uri))).Stream, new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Document, CloseInput = true }))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ContextApplication));
                return serializer.Deserialize(reader) as ContextApplication;
            }
        }

        private ContextApplication LoadDefaultContextApplication(string shortAppName)
        {
            ContextApplication ca = null;
            // A failure here is only logged and gives null; there is no further fallback.
            string resourceUri = _getResourceUri(shortAppName, defaultLang);
            if (string.IsNullOrEmpty(resourceUri))
            {
                Logger.Log("can not generate resource uri", "general");
                return ca;
            }

            try
            {
                ca = LoadContextApplication(resourceUri);
                return ca;
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString(), "general");
            }

            return ca;
        }

        private string _getResourceUri(string shortAppName, string shortLanguage)
        {
            if (string.IsNullOrEmpty(shortAppName) || string.IsNullOrEmpty(shortLanguage))
            {
                return null;
            }
            return string.Format(nameTemplate, shortAppName, shortLanguage);
        }
    }
}
