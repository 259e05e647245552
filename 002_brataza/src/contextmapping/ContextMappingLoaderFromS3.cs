/*
 * Supplies per-application, per-language mapping tables and keeps them current. Load first looks
 * in an in-memory dictionary, then in the downloader's local file cache, and returns whatever it
 * finds at once, possibly null. Unless the table was already in memory, it then starts a download
 * whose result is parsed and reported through the ContextMappingUpdated event. A lock guards the
 * dictionary, and the event is raised on the synchronization context that was current when Load
 * ran.
 */
using brataza.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Net;

namespace brataza.contextmapping
{
    internal class ContextMappingLoaderFromS3 : IContextMappingLoader
    {
        private const string tag = "ContextMappingLoaderFromS3";

        // s3 storage structure LiveGuide/{appname}/{abbreviation}_Mapping_{language}.xml
        private const string s3UriTemplate = @"{0}LiveGuide/{1}/{2}_Mapping_{3}.xml";
        private const string s3UriBase = @"https://s3.mapping-store.example/";
        // app.dat setting that points the base elsewhere, e.g. at a server on this machine
        private const string s3UriBaseKey = "MappingStoreUri";
        private const string folderName = @"MappingTables";
        private const string nameTemplate = @"{0}_Mapping_{1}.xml";

        private HttpFileDownloader downloader;

        // in-memory cache
        private Dictionary<string, ContextApplication> contextApplications = new Dictionary<string, ContextApplication>();

        public event EventHandler<ContextMappingUpdatedEventArgs> ContextMappingUpdated;

        /// <summary>
        /// Runs once, before any instance exists, so the local folder is present when the
        /// downloader is handed its path.
        /// </summary>
        static ContextMappingLoaderFromS3()
        {
            Directory.CreateDirectory(getLocalStorageFolder());
        }

        public ContextMappingLoaderFromS3()
        {
            this.downloader = new HttpFileDownloader(getLocalStorageFolder());
        }

        private static string getLocalStorageFolder()
        {
            return Path.Combine(LocalStorageManager.Instance.LocalStoragePath, folderName);
        }

        public ContextApplication Load(string formalName, string language)
        {
            ContextApplication contextApp = null;
            var downloadUri = GetMappingTableDownloadUri(formalName, language);
            // The local file name repeats the last segment of the download address: abbreviation,
            // "_Mapping_", language, ".xml".
            var fileName = String.Format(nameTemplate, MappingNameHelper.MapAppFormalName2Abbrevitation(formalName), language);
            bool shouldDownload = true;

            // The lock guards both the lookup and the insert, so concurrent calls for one key
            // cannot add it twice.
            lock (this)
            {
                string key = formalName + language;
                if (!contextApplications.TryGetValue(key, out contextApp))
                {
                    // try to load it back from local cache
                    string localPath = downloader.GetFilePathFromCache(downloadUri, fileName);
                    // A null path means the downloader has no cached entry for this address.
                    if (localPath != null && File.Exists(localPath))
                    {
                        contextApp = LoadContextApplication(localPath);
                        // A file that fails to parse is not put in memory, and contextApp stays
                        // null, so the download below is forced.
                        if (contextApp != null)
                        {
                            contextApplications.Add(key, contextApp);
                        }
                    }
                }
                else
                {
                    // A table already in memory is returned as it is, and no refresh download is
                    // started.
                    shouldDownload = false;
                }
            }

            if (shouldDownload)
            {
                // Force is true only when nothing could be loaded from memory or disk; otherwise
                // the downloader gets a non-forced request for a file that is already cached.
                DownloadMappingTable(downloadUri, fileName, formalName, language, contextApp == null);
            }

            // A null return does not mean failure; the table may still arrive later through
            // ContextMappingUpdated.
            return contextApp;
        }

        // parse xml to object
        private ContextApplication LoadContextApplication(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var xmlReader = XmlReader.Create(stream, new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Document });
                    return new XmlSerializer(typeof(ContextApplication)).Deserialize(xmlReader) as ContextApplication;
                }
            }
            catch (Exception e)
            {
                // Parse and file errors are logged and turned into a null result, so callers treat
                // a bad file the same as a missing one.
                Logger.Error(string.Format("Can not load mapping table from cache {0}\n{1}", path, e.ToString()), tag);
            }
            return null;
        }

        private static string GetMappingTableDownloadUri(string appName, string language)
        {
            string s3Name = MappingNameHelper.MapAppFormalName2Name(appName);
            string abbrevitation = MappingNameHelper.MapAppFormalName2Abbrevitation(appName);
            // For a name "X", abbreviation "Y" and language "en" this gives
            // ".../LiveGuide/X/Y_Mapping_en.xml".
            string uriBase = LocalStorageManager.Instance.LocalPropertyStorage.Get(s3UriBaseKey) as string ?? s3UriBase;
            return string.Format(s3UriTemplate, uriBase, s3Name, abbrevitation, language);
        }

        private void DownloadMappingTable(string uri, string fileName, string formalName, string language, bool force)
        {
            // TaskScheduler.FromCurrentSynchronizationContext captures the caller's context here,
            // so the continuation runs on that thread; on a thread with no synchronization context
            // it throws InvalidOperationException.
            downloader.DownloadFile(uri, fileName, force)
                .ContinueWith(
                    (Task<HttpDownloadResult> task) => 
                    {
                        bool isSucceeded = true;
                        ContextApplication mappingTable = null;
                        if (task.Exception != null)
                        {
                            Logger.Error("Uncaught exeception happens while downloading resouce" + task.Exception.ToString(), tag);
                            isSucceeded = false;
                        }
                        else
                        {
                            // A NotModified reply counts as success but yields no table, since the
                            // cached copy is already current; the event then reports success with
                            // a null ContextApp.
                            if (task.Result.IsSucceeded && task.Result.Status != HttpStatusCode.NotModified)
                            {
                                mappingTable = LoadContextApplication(task.Result.FilePath);
                            }
                            isSucceeded = task.Result.IsSucceeded;
                        }
                        ContextMappingUpdated.Invoke(this, new ContextMappingUpdatedEventArgs
                        {
                            ContextApp = mappingTable,
                            IsSucceeded = isSucceeded,
                            AppName = formalName,
                            Language = language,
                            // A faulted task has no result to read; its error is left null.
                            Error = task.Exception == null ? task.Result.Error : null
                        });
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
