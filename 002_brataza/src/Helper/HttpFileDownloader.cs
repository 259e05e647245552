/*
 * Downloads files over HTTP into a cache folder and tracks them in an in-memory list, keyed by the
 * URI's string hash code plus a case-insensitive file name. The constructor creates the folder and
 * rebuilds the list from file names of the form name_ticks_hash.cache, deleting files that don't
 * parse and older duplicates. DownloadFile sends a GET with If-Modified-Since taken from the
 * cached entry unless forced. A 200 body is written by SaveFileInCache, which replaces the list
 * entry. A 304 succeeds without a file path, so callers then use GetFilePathFromCache. The list is
 * not locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;
using brataza;

namespace brataza.Helper
{
    /// <summary>
    /// Result of one DownloadFile call. IsSucceeded is true for 200 and 304, FilePath is set only
    /// on 200 and is null if saving failed, and Status is set only when a response arrived.
    /// </summary>
    internal class HttpDownloadResult
    {
        public bool IsSucceeded { get; set; }
        public HttpStatusCode Status { get; set; }
        public string FilePath { get; set; }
        public WebError Error { get; set; }
    }

    public class CacheFile
    {
        public string FilePath { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Ticks of the server's Last-Modified value, or 0 when the server sent none.
        /// </summary>
        public long LastModifiedTime { get; set; }

        /// <summary>
        /// Value of string.GetHashCode on the URI; it is also written in hex into the cache file
        /// name.
        /// </summary>
        public int UriHash { get; set; }
    }

    class HttpFileDownloader
    {
        private const string tag = "HttpFileDownloader";

        private List<CacheFile> cacheFiles;
        private string cacheFolderPath;
        private HttpClient client;
        const string lastModified = "Last-Modified";

        public HttpFileDownloader(string cacheFolder)
        {
            client = new HttpClient();
            cacheFolderPath = cacheFolder;
            Directory.CreateDirectory(cacheFolderPath);
            LoadCacheList();
        }

        /// <summary>
        /// Returns null when no entry matches; the returned path is not checked for existence.
        /// </summary>
        public string GetFilePathFromCache(string uri, string fileName)
        {
            var uriHash = uri.GetHashCode();
            var cf = cacheFiles.FirstOrDefault(cfile => cfile.UriHash == uriHash && cfile.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase));
            if (cf == null)
            {
                return null;
            }

            return cf.FilePath;
        }

        /// <summary>
        /// The index entry is removed even if deleting the file fails.
        /// </summary>
        public void DeleteFile(string uri, string fileName)
        {
            var uriHash = uri.GetHashCode();
            var cf = cacheFiles.FirstOrDefault(cfile => cfile.UriHash == uriHash && cfile.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase));
            if (cf != null)
            {
                try
                {
                    File.Delete(cf.FilePath);
                }
                catch(Exception e)
                {
                    Logger.Error("Failed to delete cache file " + cf.FilePath, tag);
                    Logger.Error(e.ToString(), tag);
                }

                cacheFiles.Remove(cf);
            }
        }

        public async Task<HttpDownloadResult> DownloadFile(string uri, string fileName, bool isForce)
        {
            var uriHash = uri.GetHashCode();
            var cf = cacheFiles.FirstOrDefault(cfile => cfile.UriHash == uriHash && cfile.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase));
            var message = new HttpRequestMessage(HttpMethod.Get, uri);

            //add if-modified-Modified
            if (cf != null && !isForce)
            {
                // A response without Last-Modified was stored as ticks 0, which equals
                // DateTimeOffset.MinValue, so no condition is sent and the server returns the full
                // body. With isForce the condition is skipped as well.
                var lastModifiedTime = new DateTimeOffset(cf.LastModifiedTime, TimeSpan.Zero);
                if (lastModifiedTime != DateTimeOffset.MinValue)
                {
                    message.Headers.IfModifiedSince = lastModifiedTime;
                }
            }
            HttpDownloadResult result = new HttpDownloadResult();

            Logger.Debug(string.Format("Get resource {0} from {1}",fileName,uri), tag);
            string cacheFilePath = null;
            HttpStatusCode status = HttpStatusCode.OK;
            DateTimeOffset lastMTDate = DateTimeOffset.MinValue;

            bool isConnected = false;
            try
            {
                using (var response = await client.SendAsync(message))
                {
                    status = response.StatusCode;
                    // Only a 200 body is saved; 304 and error statuses leave cacheFilePath null.
                    if (status == HttpStatusCode.OK)
                    {
                        var stream = await response.Content.ReadAsStreamAsync();
                        if (response.Content.Headers.LastModified.HasValue)
                        {
                            lastMTDate = response.Content.Headers.LastModified.Value;
                        }
                        // The stream is consumed here, while the response is still open inside the
                        // using block.
                        cacheFilePath = SaveFileInCache(uri, fileName, lastMTDate, stream);
                    }
                }
                // Reached only if sending and saving threw nothing; after an exception isConnected
                // stays false and Status keeps its default.
                isConnected = true;
            }
            catch (Exception e)
            {
                // A WebException becomes a Network error with its WebExceptionStatus as the code;
                // any other exception becomes an Application error with code 0.
                var webE = e as WebException;
                result.Error = new WebError() 
                { 
                    Uri = uri, 
                    ErrorType = webE != null ? ErrorType.Network : ErrorType.Application, 
                    ErrorCode = webE != null ? (int)webE.Status : 0, 
                    Description = e.Message
                };
                Logger.Warn("Can not connect to resource source " + uri, tag);
                Logger.Warn(e.ToString(), tag);
            }

            if (isConnected)
            {
                if (status == HttpStatusCode.OK)
                {
                    Logger.Debug("Get result: succeeded", tag);
                    result.IsSucceeded = true;
                    result.FilePath = cacheFilePath;
                }
                else if (status == HttpStatusCode.NotModified)
                {
                    // On 304 FilePath stays null, because the cached file is still current.
                    Logger.Debug("Get result: not modified", tag);
                    result.IsSucceeded = true;
                }
                else
                {
                    // Any other status, e.g. 404, yields an HttpError with code 404 and
                    // description NotFound.
                    result.Error = new WebError()
                    {
                        Uri = uri,
                        ErrorType = ErrorType.HttpError,
                        ErrorCode = (int)status,
                        Description = status.ToString()
                    };
                    result.IsSucceeded = false;
                    Logger.Warn("Get result: " + status.ToString(), tag);
                }
                result.Status = status;
            }
            else
            {
                result.IsSucceeded = false;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the index from disk. Names are name_TICKS_HASH.cache with both numbers in hex,
        /// and LastIndexOf lets the name itself contain underscores. For example,
        /// report_v2_8D9_1A2B gives hash 0x1A2B, ticks 0x8D9 and name report_v2.
        /// </summary>
        private void LoadCacheList()
        {
            cacheFiles = new List<CacheFile>();

            if (Directory.Exists(cacheFolderPath))
            {
                foreach (var f in Directory.EnumerateFiles(cacheFolderPath, "*.cache"))
                {
                    var filePath = Path.Combine(cacheFolderPath, f);
                    var fileName = Path.GetFileNameWithoutExtension(filePath);
                    var hashSeparatorIndex = fileName.LastIndexOf('_');
                    var saved = false;
                    // Requires at least two characters after the last underscore, and room before
                    // it for a name, an underscore and a time.
                    if (hashSeparatorIndex >= 3 && hashSeparatorIndex < fileName.Length - 2)
                    {
                        var hashString = fileName.Substring(hashSeparatorIndex + 1);
                        int uriHash;
                        // A hex parse into int accepts all eight digits, so a negative hash
                        // written as FFFFFFFF reads back as -1.
                        if (int.TryParse(hashString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uriHash))
                        {
                            var timeSeparatorIndex = fileName.LastIndexOf('_', hashSeparatorIndex - 1);
                            long lastModifiedTime;
                            // timeSeparatorIndex >= 1 keeps the name non-empty.
                            if (timeSeparatorIndex >= 1 && long.TryParse(fileName.Substring(timeSeparatorIndex + 1, hashSeparatorIndex - timeSeparatorIndex - 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lastModifiedTime))
                            {
                                string name = fileName.Substring(0, timeSeparatorIndex);
                                var cacheFile = cacheFiles.FirstOrDefault(cf => cf.FileName == name && cf.UriHash == uriHash);
                                // For a duplicate name and hash, the newer file goes into the
                                // entry and filePath is pointed at the older one, so that one is
                                // deleted below. If the existing entry is newer, the current file
                                // is deleted.
                                if (cacheFile != null)
                                {
                                    //replace file path if modification date is newer in cached file
                                    if (cacheFile.LastModifiedTime < lastModifiedTime)
                                    {
                                        var temp = cacheFile.FilePath;
                                        cacheFile.FilePath = filePath;
                                        cacheFile.LastModifiedTime = lastModifiedTime;
                                        filePath = temp;
                                    }
                                }
                                else
                                {
                                    saved = true;
                                    cacheFiles.Add(new CacheFile() { FilePath = filePath, FileName = name, LastModifiedTime = lastModifiedTime, UriHash = uriHash });
                                }
                            }
                        }
                    }
                    // Files that fail to parse, and the older file of each duplicate, are removed;
                    // delete errors are ignored.
                    if(!saved)
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the body as name_TICKS_HASH.cache; for example, ticks 0 and hash -1 give
        /// name_00_FFFFFFFF.cache.
        /// </summary>
        private string SaveFileInCache(string uri, string name, DateTimeOffset lastModifiedTime, Stream stream)
        {
            string fileName = string.Format("{0}_{1}_{2}.cache", name,lastModifiedTime.Ticks.ToString("X02"), uri.GetHashCode().ToString("X02"));
            var filePath = Path.Combine(cacheFolderPath, fileName);
            try
            {
                // FileMode.Create overwrites a file with the same name. A file from an earlier
                // Last-Modified has a different name and stays on disk until the next
                // LoadCacheList deletes it as the older duplicate.
                using (FileStream fs = new FileStream(filePath, FileMode.Create,
                    FileAccess.ReadWrite, FileShare.None))
                {
                    // Rewinds to the start before copying, which requires a seekable stream.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(fs);

                    var uriHash = uri.GetHashCode();
                    var cacheFile = cacheFiles.FirstOrDefault(cfile => cfile.UriHash == uriHash && cfile.FileName.Equals(name,StringComparison.OrdinalIgnoreCase));
                    // The entry is replaced only after the copy succeeds, so a failed write keeps
                    // the old entry.
                    if (cacheFile != null)
                    {
                        cacheFiles.Remove(cacheFile);
                    }
                    cacheFiles.Add(new CacheFile() { FilePath = filePath, FileName = name, LastModifiedTime = lastModifiedTime.Ticks, UriHash = uri.GetHashCode() });

                    return filePath;
                }
            }
            catch (IOException ie)
            {
                // Only IOException is handled here, and the method returns null; other exceptions
                // reach DownloadFile's catch.
                Logger.Warn(string.Format("can not save into cache {0} {1}", filePath, ie.ToString()), tag);
            }

            return null;
        }
    }
}
