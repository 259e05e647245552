using System;
using System.Collections.Specialized;
using System.Net;

using brataza.Helper;
using System.Text;
using System.Web;

using HttpServer;

namespace brataza.Service
{
    /// <summary>
    /// The basic HTTP API for BrataZa
    /// </summary>
    abstract class BrataZaServiceAPI
    {
        private const string tag = "BrataZaServiceAPI";

        private BrataZaService _service;

        /// <summary>
        /// The listener 
        /// </summary>
        public BrataZaService Service
        {
            get { return _service; }
        }

        /// <summary>
        /// Constructor function for BrataZaServiceAPI. Record the listener
        /// </summary>
        /// <param name="service">In this version, listener of trigger is BrataZaService</param>
        public BrataZaServiceAPI(BrataZaService service)
        {
            _service = service;
        }

        public const String AcceptLanuage = "Accept-Language";
        public const String SessionId = "sessionId";

        public const string httpGet = "get";
        public const string httpPost = "post";
        public const string urlFormMime = "application/x-www-form-urlencoded";
        public const string txtMime = "text/plain";

        protected string methodAllowed = httpPost;

        /// <summary>
        /// Generate error response data by HTTP status code
        /// </summary>
        /// <param name="status">status code</param>
        /// <returns>HTTP response to client</returns>
        protected HttpResponseData CreateErrorResponse(HttpStatusCode status)
        {
            return new HttpResponseData { Status = (int)status };
        }

        /// <summary>
        /// Check if the request method is allowed
        /// </summary>
        /// <param name="httpData">HTTP request data</param>
        /// <returns>true if ok, otherwise false</returns>
        protected virtual bool IsMethodAllow(HttpRequestData httpData)
        {
            return httpData.Method.Equals(methodAllowed, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Paser name value collection from HTTP requset content
        /// </summary>
        /// <param name="httpData">HTTP request data</param>
        /// <returns>Name vlaue collection, null if unable to parse</returns>
        protected virtual NameValueCollection ParseContent(HttpRequestData httpData)
        {
            NameValueCollection collection = null;

            if (httpData.ContentType.StartsWith(urlFormMime))
            {
                string content = httpData.Body.ReadToEnd();
                Logger.Debug("Content:" + HttpUtility.UrlDecode(content), tag);
                // ParseQueryString decodes each value once it has split the pairs.
                collection = HttpUtility.ParseQueryString(content);
            }
            else
            {
                Logger.Debug(String.Format("ContentType: {0} is not supported", httpData.ContentType), "general");
            }

            return collection;
        }

        protected void LogData(HttpRequestData httpData, bool isDebug = true)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0} {1}", httpData.Method, httpData.Uri);
            builder.Append(" | Headers ");
            foreach (string key in httpData.Headers.AllKeys)
            {
                builder.AppendFormat(" {0}={1}", key, httpData.Headers[key]);
            }
            builder.Append(" | Cookies ");
            foreach (object cookie in httpData.Cookies)
            {
                Cookie c = cookie as Cookie;
                builder.AppendFormat(" {0}={1}", c.Name, c.Value);
            }
            if (isDebug)
                Logger.Debug(builder.ToString(), tag);
            else
                Logger.Tedius(builder.ToString(), tag);
        }
    }
}
