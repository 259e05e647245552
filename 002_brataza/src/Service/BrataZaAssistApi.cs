/*
 * Handles POST /Assist, the request that starts an assistance session. The request must carry an
 * Accept-Language header and a form-encoded body with non-empty application and version fields,
 * and may also carry window and product fields. The method checks these in order and returns 400
 * at the first one that fails. It then passes them to BrataZaService.Assist. On success the
 * response is 200 with the new session id set as a cookie; otherwise it is 403.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using HttpServer;
using brataza.Helper;

namespace brataza.Service
{
    /// <summary>
    /// HTTP API for interacting with other application, pluginA. 
    /// Appliction uses this API to initially trigger the assistance UI. 
    /// </summary>
    class BrataZaAssistAPI : BrataZaServiceAPI,IAPIDefinition
    {
        /// <summary>
        /// Form field names read from the parsed body. Only application and version are required.
        /// </summary>
        private const string applicationKey = "application";
        private const string versionKey = "version";
        private const string windowKey = "window";

        /// <summary>
        /// Optional field; the service decides whether the value names a valid product.
        /// </summary>
        private const string productKey = "product";

        private const string uri = "/Assist";

        public string Uri
        {
            get { return uri; }
        }

        /// <summary>
        /// The constructor leaves methodAllowed at the base default of post, so any other method
        /// gets 405.
        /// </summary>
        public BrataZaAssistAPI(BrataZaService service)
            : base(service)
        { }
        //For eample, the request: POST /Assist HTTP/1.0 with content application=pluginA.exe&version=5
        public HttpResponseData CallApi(HttpRequestData httpData)
        {
            LogData(httpData, true);
            if (!IsMethodAllow(httpData))
            {
                return CreateErrorResponse(HttpStatusCode.MethodNotAllowed);
            }

            if (httpData.Headers == null)
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }
            // The whole header value goes to the service unparsed, e.g. "en-US,en;q=0.8" as one
            // string.
            string language = httpData.Headers[AcceptLanuage];
            if (String.IsNullOrEmpty(language))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }

            // ParseContent returns null when the content type is not
            // application/x-www-form-urlencoded, which gives 400 here.
            NameValueCollection parameters = ParseContent(httpData);

            if (parameters == null)
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }

            string application = parameters[applicationKey];
            if (String.IsNullOrEmpty(application))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }

            // The name is combined with the caller's remote address before it reaches the service.
            // The service decodes it for display and keeps the encoded form as the session key.
            string appNameEscaped = Commons.EncodeAppName(application, httpData.RemoteAddress);
            string version = parameters[versionKey];
            if (String.IsNullOrEmpty(version))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }
            // Window and product may be null when absent; they are passed on as they are.
            string window = parameters[windowKey];

            string product = parameters[productKey];

            BrataZaService.ServiceResult ret = Service.Assist(appNameEscaped, version, language, window, product);
            CookieCollection cookies = null;
            // The service sets SessionId only when it creates a session, so no cookie is sent on
            // failure.
            if (!String.IsNullOrEmpty(ret.SessionId))
            {
                cookies = new CookieCollection();
                cookies.Add(new Cookie(SessionId, ret.SessionId));
            }
            // Every failure from the service becomes 403, so a rejected request and an invalid
            // product look the same to the caller.
            return new HttpResponseData { Status = ret.IsSucceeded ? (int)HttpStatusCode.OK : (int)HttpStatusCode.Forbidden, Cookies = cookies };
        }

    }
}
