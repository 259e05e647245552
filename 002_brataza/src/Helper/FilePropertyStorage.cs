/*
 * Keeps string-keyed objects in an in-memory dictionary and saves them to one file as an XML list
 * of Key/Value Property records. Load must run first, because it creates the dictionary and Get,
 * Store and Delete use it without a null check. Each dictionary access locks on the instance,
 * while Save copies the entries under the lock and writes the file afterwards. Types registered
 * through AddSupportedTypes are passed to every XmlSerializer, so object values of those types can
 * be written and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using brataza.ReportIssue;

namespace brataza.Helper
{
    class FilePropertyStorage : IPropertyStorage
    {
        /// <summary>
        /// Category label passed with every Logger call from this class.
        /// </summary>
        private const string tag = "FilePropertyStorage";
        private string _storageFile;
        private Dictionary<string, object> _storageData;
        private List<Type> _storageSupportedTypes;

        /// <summary>
        /// Only the path is stored here; the file is not touched until Load or Save.
        /// </summary>
        public FilePropertyStorage(string storageFile)
        {
            if (String.IsNullOrWhiteSpace(storageFile))
            {
                throw new ArgumentNullException("storageFile");
            }

            _storageFile = storageFile;
            _storageSupportedTypes = new List<Type>();
        }

        #region IPropertyStorage
        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value.
        /// </summary>
        public object Get(string key)
        {
            object value;
            lock (this)
            {
                _storageData.TryGetValue(key, out value);
            }

            return value;
        }

        /// <summary>
        /// Adds a new key or overwrites an existing one; a null value is kept as an entry.
        /// </summary>
        public void Store(string key, object value)
        {
            lock (this)
            {
                _storageData[key] = value;
            }
        }

        public void Delete(string key)
        {
            lock (this)
            {
                _storageData.Remove(key);
            }
        }
        #endregion

        public void Load()
        {
            if (File.Exists(_storageFile))
            {
                try
                {
                    // The serializer is built from the types registered at the time of the call,
                    // so types added later only affect later loads.
                    XmlSerializer serialzier = new XmlSerializer(typeof(List<Property>), _storageSupportedTypes.ToArray());
                    using (FileStream fs = new FileStream(_storageFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Document });
                        List<Property> properties = (List<Property>)serialzier.Deserialize(reader);
                        // An empty or null list leaves the current dictionary unchanged, so
                        // loading an empty file keeps data from earlier calls.
                        if (properties != null && properties.Any())
                        {
                            lock (this)
                            {
                                _storageData = new Dictionary<string, object>();
                                foreach (var p in properties)
                                {
                                    // If the file holds duplicate keys, the later record wins.
                                    _storageData[p.Key] = p.Value;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Read and parse failures are logged and not rethrown; the fallback below
                    // still creates a dictionary.
                    Logger.Error("Can not load data from storage " + _storageFile, tag);
                    Logger.Error(e.ToString(), tag);
                }
            }

            // Ensures a usable dictionary after Load even when the file is absent, unreadable or
            // empty.
            lock (this)
            {
                if (_storageData == null)
                {
                    _storageData = new Dictionary<string, object>();
                }
            }
        }

        public void Save()
        {
            // Stays null if Load never ran, and then nothing is written.
            List<Property> properties = null;
            lock (this)
            {
                if (_storageData != null)
                {
                    properties = new List<Property>();
                    foreach (var p in _storageData)
                    {
                        properties.Add(new Property() { Key = p.Key, Value = p.Value });
                    }
                }
            }

            // The file is written outside the lock, so Get and Store are not blocked by file I/O;
            // changes made meanwhile are not in this snapshot.
            try
            {
                if (properties != null)
                {
                    XmlSerializer serialzier = new XmlSerializer(typeof(List<Property>), _storageSupportedTypes.ToArray());
                    // FileMode.Create replaces any existing file contents.
                    using (FileStream fs = new FileStream(_storageFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        XmlWriter writer = XmlWriter.Create(fs, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Document });
                        serialzier.Serialize(writer, properties);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Can not save data into storage " + _storageFile, tag);
                Logger.Error(e.ToString(), tag);
            }
        }

        /// <summary>
        /// Call this before Load or Save for every runtime type stored as a value, so the
        /// serializer can handle the object-typed Value. The list is not locked.
        /// </summary>
        public void AddSupportedTypes(Type[] types)
        {
            _storageSupportedTypes.AddRange(types);
        }
    }

    /// <summary>
    /// Public type with public properties so XmlSerializer can handle it; each record is one
    /// dictionary entry.
    /// </summary>
    public class Property
    {
        private string key;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        private Object _value;

        public Object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
