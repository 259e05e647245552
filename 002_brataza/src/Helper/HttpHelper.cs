/*
 * Sends GET, POST and PUT requests through one HttpClient per helper and reports each outcome as
 * an HttpResult instead of throwing once the request is under way. IsSucceeded is true only for
 * success status codes, and Status is filled whenever a response arrives. Content holds the body
 * stream even for error responses, and Exception holds whatever the send or read threw. Several
 * overloads change the client's default headers, and those changes stay on the client for every
 * later call on the same helper, so the order of calls decides which Referer, Host or
 * Authorization a request carries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;

namespace brataza.Helper
{
    /// <summary>
    /// Outcome of one request. When the send itself throws, Status keeps its default of 0 and
    /// Content stays null; the helper never disposes Content, so the reader of the result does.
    /// </summary>
    class HttpResult
    {
        public Stream Content { get; set; }
        public bool IsSucceeded { get; set; }

        public HttpStatusCode Status { get; set; }

        public Exception Exception { get; set; }
       
    }

    /// <summary>
    /// Must be created through CreateHttpHelper; each instance owns its own HttpClient and the
    /// default headers set on it.
    /// </summary>
    class HttpHelper
    {
        private const string tag = "HttpHelper";
        private const string formContentType = "application/x-www-form-urlencoded";

     
        private HttpClient client;



        private const string contentTypeKey = "Content-Type";
        /// <summary>
        /// Fixed boundary passed to every MultipartContent built here, so all multipart bodies
        /// share one separator line.
        /// </summary>
        private const string contentBoundry = "------WebKitFormBoundaryTzEt4MkeuAmQznx1";

        private const string subType = "form-data";
        private const string contentDispositionKey = "Content-Disposition";
        /// <summary>
        /// Disposition for raw stream uploads: the field name is always myfile, and only the file
        /// name varies.
        /// </summary>
        private const string contentDispositionTmplate = "form-data; name=\"myfile\"; filename=\"{0}\"";

        /// <summary>
        /// Used by Post&lt;T&gt;: this one for plain value parts, the next one for file parts with
        /// both a field name and a file name.
        /// </summary>
        private const string contentDisposition4TextTmplate = "form-data; name=\"{0}\"";
        private const string contentDisposition4FileTmplate = "form-data; name=\"{0}\"; filename=\"{1}\"";

        public static HttpHelper CreateHttpHelper()
        {
            return new HttpHelper();
        }

        private HttpHelper()
        {
            client = new HttpClient();
        }

        /// <summary>
        /// The body stream is read after a success or an error status alike. A network failure, a
        /// bad URI or a timeout lands in the catch, where only Exception is set.
        /// </summary>
        public async Task<HttpResult> Get(string uri)
        {
            HttpResult result = new HttpResult();

            try
            {
                var response = await client.GetAsync(uri);

                result.Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    result.IsSucceeded = true;
                    result.Content = await response.Content.ReadAsStreamAsync();
                }
                else
                {
                    Logger.Debug(string.Format("Get {0} failed, {1} ", uri, response.StatusCode), tag);
                    if(response.Content!=null)
                    {
                        result.Content = await response.Content.ReadAsStreamAsync();
                    }
                   
                }


            }
            catch (Exception e)
            {
                Logger.Error(string.Format("can not get resource {0} \n{1}", uri, e.ToString()), tag);
                result.Exception = e;
            }



            return result;

        }

        /// <summary>
        /// Writes Referrer and Host into the client's default headers before delegating. They then
        /// remain for all later requests of this helper until something clears them, such as the
        /// authorization overloads. A null or malformed referer throws here, outside any catch.
        /// </summary>
        public Task<HttpResult> Post(string uri, string formdata, string referer, string host)
        {
         
            client.DefaultRequestHeaders.Referrer = new Uri(referer);
            client.DefaultRequestHeaders.Host = host;

            return Post(uri, formdata);
        }

        /// <summary>
        /// Sends formdata as given with the URL-encoded form content type, so the caller must
        /// already have encoded it. Extra headers go on the content rather than the request, so
        /// HttpContentHeaders validation applies: a request-only header name throws from Add,
        /// before the try block.
        /// </summary>
        public async Task<HttpResult> Post(string uri, string formdata, IEnumerable<KeyValuePair<string,string>> headers = null)
        {
            HttpResult result = new HttpResult();

            Logger.Debug(formdata, tag);
            HttpContent content = new StringContent(formdata, Encoding.UTF8, formContentType);
            if (headers != null)
            { 
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    content.Headers.Add(pair.Key, pair.Value);
                }
            }

            try
            {
                var response = await client.PostAsync(uri, content);
                result.Status = response.StatusCode;

                if (response.IsSuccessStatusCode)
                {
                    Logger.Debug(string.Format("Post {0} succeeded, {1} ", uri, response.StatusCode), tag);
                    result.IsSucceeded = true;
                    result.Content = await response.Content.ReadAsStreamAsync();
                }
                else
                {
                    Logger.Warn(string.Format("Post {0} failed, {1} ", uri, response.StatusCode), tag);
                    if(response.Content!=null)
                    {
                        result.Content = await response.Content.ReadAsStreamAsync();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Post on {0} failed. {1}", uri, e.ToString()), tag);
                result.Exception = e;
            }

            return result;
        }

        /// <summary>
        /// Reads streamData from its current position to the end into memory, then sends it as the
        /// only part of a form-data body with the given content type and file name. streamData is
        /// read but not disposed here.
        /// </summary>
        public async Task<HttpResult> Post(string uri, Stream streamData, string fileName, string contentType, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            HttpResult result = new HttpResult();
            // A single read may return fewer bytes than asked for; the copy reads to the end.
            MemoryStream copy = new MemoryStream();
            await streamData.CopyToAsync(copy);
            byte[] buff = copy.ToArray();

            ByteArrayContent contentItem = new ByteArrayContent(buff);
            contentItem.Headers.Add(contentTypeKey, contentType);
            contentItem.Headers.Add(contentDispositionKey, string.Format(contentDispositionTmplate, fileName));


            MultipartContent multiContent = new MultipartContent(subType, contentBoundry);
            multiContent.Add(contentItem);
            // Extra headers are added to the multipart body as a whole, not to the file part.
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    multiContent.Headers.Add(pair.Key, pair.Value);
                }
            }

            try
            {
                var response = await client.PostAsync(uri, multiContent);
                result.Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {

                    Logger.Debug(string.Format("Post {0} succeeded, {1} ", uri, response.StatusCode), tag);
                    result.IsSucceeded = true;
                    result.Content = await response.Content.ReadAsStreamAsync();
                }
                else
                {
                    Logger.Warn(string.Format("Post {0} failed, {1} ", uri, response.StatusCode), tag);
                    if (response.Content != null)
                    {
                        result.Content = await response.Content.ReadAsStreamAsync();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Post on {0} failed. {1}", uri, e.ToString()), tag);
                result.Exception = e;
            }

            return result;
        }


        /// <summary>
        /// Works like the stream upload, but with formData as a first URL-encoded part ahead of the
        /// file part. That first part gets no Content-Disposition header, so it carries no field
        /// name of its own.
        /// </summary>
        public async Task<HttpResult> Post(string uri, string formData, Stream streamData, string fileName, string contentType, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            HttpResult result = new HttpResult();
            MemoryStream copy = new MemoryStream();
            await streamData.CopyToAsync(copy);
            byte[] buff = copy.ToArray();

            HttpContent contentFormData = new StringContent(formData, Encoding.UTF8, formContentType);

            ByteArrayContent contentItem = new ByteArrayContent(buff);
            contentItem.Headers.Add(contentTypeKey, contentType);
            contentItem.Headers.Add(contentDispositionKey, string.Format(contentDispositionTmplate, fileName));


            MultipartContent multiContent = new MultipartContent(subType, contentBoundry);
            multiContent.Add(contentFormData);
            multiContent.Add(contentItem);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    multiContent.Headers.Add(pair.Key, pair.Value);
                }
            }

            try
            {
                var response = await client.PostAsync(uri, multiContent);
                result.Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {

                    Logger.Debug(string.Format("Post {0} succeeded, {1} ", uri, response.StatusCode), tag);
                    result.IsSucceeded = true;
                    result.Content = await response.Content.ReadAsStreamAsync();
                }
                else
                {
                    Logger.Warn(string.Format("Post {0} failed, {1} ", uri, response.StatusCode), tag);
                    if (response.Content != null)
                    {
                        result.Content = await response.Content.ReadAsStreamAsync();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Post on {0} failed. {1}", uri, e.ToString()), tag);
                result.Exception = e;
            }

            return result;
        }

        /// <summary>
        /// Builds a form-data body by reflection over the public instance properties of T, the
        /// declared type rather than the runtime type of sendObj. A property with
        /// DataMemberAttribute becomes a text part named by it; failing that, one with
        /// FileDataMemeberAttribte is taken as a file path and sent as a file part. Properties with
        /// neither attribute, and properties whose value is null, are left out.
        /// </summary>
        public async Task<HttpResult> Post<T>(string uri, T sendObj, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            HttpResult result = new HttpResult();

            var properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            MultipartContent multiContent = new MultipartContent(subType, contentBoundry);

            foreach (var property in properties)
            {
                string name = null;
                bool isFile = false;

                var attributes = property.GetCustomAttributes(typeof(DataMemberAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    name = (attributes[0] as DataMemberAttribute).Name;
                }
                else
                {
                    attributes = property.GetCustomAttributes(typeof(FileDataMemeberAttribte), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        name = (attributes[0] as FileDataMemeberAttribte).Name;
                        isFile = true;
                    }

                }

                if (name != null)
                {

                    var value = property.GetValue(sendObj);
                    if (value != null)
                    {
                        // Values go through ToString, so a property holding 5 whose DataMember
                        // name is "count" becomes a part containing "5" under name="count".
                        string stringValue = value.ToString();
                        if (!isFile)
                        {
                            HttpContent contentDataItem = new StringContent(stringValue, Encoding.UTF8);
                            contentDataItem.Headers.Add(contentDispositionKey, string.Format(contentDisposition4TextTmplate, name));
                            multiContent.Add(contentDataItem);
                        }
                        else
                        {
                            // For a file property holding C:\data\clip.mp4, the part's file name
                            // is clip.mp4 and its body is the file's contents. If the file is
                            // missing or cannot be opened, the property is dropped without an
                            // error.
                            string fileName = Path.GetFileName(stringValue);
                            var stream = GetFileStream(stringValue);

                            if (stream != null)
                            {
                                StreamContent contentDataItem = new StreamContent(stream);
                                contentDataItem.Headers.Add(contentDispositionKey, string.Format(contentDisposition4FileTmplate, name, fileName));

                                multiContent.Add(contentDataItem);
                            }

                        }

                    }
                }
            }



            if (headers != null)
            {
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    multiContent.Headers.Add(pair.Key, pair.Value);
                }
            }

            try
            {
                var response = await client.PostAsync(uri, multiContent);
                result.Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    Logger.Debug(string.Format("Post {0} succeeded, {1} ", uri, response.StatusCode), tag);
                    result.IsSucceeded = true;
                    result.Content = await response.Content.ReadAsStreamAsync();

                }
                else
                {
                    Logger.Warn(string.Format("Post {0} failed, {1} ", uri, response.StatusCode), tag);
                    if (response.Content != null)
                    {
                        result.Content = await response.Content.ReadAsStreamAsync();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Post on {0} failed. {1}", uri, e.ToString()), tag);
                result.Exception = e;
            }

            // Disposing the form disposes the file streams it holds.
            multiContent.Dispose();
            return result;
        }


        /// <summary>
        /// With a non-null authorization, this sets the process-wide
        /// ServicePointManager.SecurityProtocol and clears every default header on the client,
        /// including any Referrer or Host set earlier. It then adds the Authorization header, which
        /// stays for later calls. With null, existing headers are left as they are, and this
        /// overload accepts no extra per-call headers.
        /// </summary>
        public async Task<HttpResult> Post<T>(string uri, T sendObj, string authorization)
        {
            if(authorization!=null)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", authorization);
            }

            return await this.Post<T>(uri, sendObj);
        }


        /// <summary>
        /// Sends json with the application/json content type. The authorization handling matches
        /// the Post&lt;T&gt; overload above, so the same default-header changes persist on the
        /// client.
        /// </summary>
        public async Task<HttpResult> PutAsync(string uri, string json, string authorization)
        {
            HttpResult result = new HttpResult();

            if (authorization != null)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Authorization", authorization);
            }


            HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");



            try
            {
                var response = await client.PutAsync(uri, content);
                result.Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {

                    Logger.Debug(string.Format("Post {0} succeeded, {1} ", uri, response.StatusCode), tag);
                    result.IsSucceeded = true;
                    result.Content = await response.Content.ReadAsStreamAsync();

                }
                else
                {
                    Logger.Warn(string.Format("Post {0} failed, {1} ", uri, response.StatusCode), tag);
                    if (response.Content != null)
                    {
                        result.Content = await response.Content.ReadAsStreamAsync();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Post on {0} failed. {1}", uri, e.ToString()), tag);
                result.Exception = e;
            }

            return result;
        }
        /// <summary>
        /// Returns an open read stream, or null when the path is null, the file is missing or the
        /// open fails. FileShare.ReadWrite lets other processes keep the file open for reading and
        /// writing meanwhile, and the caller owns the returned stream.
        /// </summary>
        private static Stream GetFileStream(string file)
        {
            if (file != null && File.Exists(file))
            {
                try
                {
                   return File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch (Exception e)
                {
                    Logger.Error("Can not open file, " + e.ToString(), tag);

                }
            }

            return null;
        }
    }
}
