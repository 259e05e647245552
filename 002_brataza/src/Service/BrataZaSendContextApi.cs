/*
 * Handles POST /SendContext, which asks the application to show content for a context code within
 * an open session. The session id comes from the sessionId cookie or the sessionId header. The
 * body must be form-encoded with a non-empty Context field; Message and Error are optional. The
 * service shows the content only for a known session, so the response is 200 for a known session
 * and 403 otherwise.
 */
using System;
using System.Collections.Specialized;
using System.Net;

using brataza.Helper;

using HttpServer;

namespace brataza.Service
{
    class BrataZaSendContextAPI : BrataZaServiceAPI, IAPIDefinition
    {
        private const string tag = "BrataZaSendContextAPI";
        private const string contextKey = "Context";
        private const string messageKey = "Message";
        private const string errorKey = "Error";

        private const string uri = "/SendContext";

        public string Uri
        {
            get { return uri; }
        }

        /// <summary>
        /// The base default, post, is kept as the only allowed method.
        /// </summary>
        public BrataZaSendContextAPI(BrataZaService service)
            : base(service)
        { }

        //Frame HTTP respones by processing request: POST /SendContext HTTP/1.0 with content
        public HttpResponseData CallApi(HttpRequestData httpData)
        {
            LogData(httpData, true);
            if (!IsMethodAllow(httpData))
            {
                return CreateErrorResponse(HttpStatusCode.MethodNotAllowed);
            }

            // The session id is resolved before the body is parsed, so a missing id gives 400
            // whatever the body holds.
            CookieCollection cookies = httpData.Cookies as CookieCollection;
            Cookie sessionCookie = null;
            if (cookies != null)
            {
                sessionCookie = cookies[SessionId];
            }
            string sessionId = null;
            if (sessionCookie == null)
            {
                sessionId = httpData.Headers.Get(SessionId);
                if (String.IsNullOrEmpty(sessionId))
                {
                    Logger.Log("Can not get session id", tag);
                    return CreateErrorResponse(HttpStatusCode.BadRequest);
                }
            }

            // ParseContent returns null for any content type other than form-urlencoded, which
            // gives 400.
            NameValueCollection nameValues = ParseContent(httpData);

            if (nameValues == null)
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }

            string context = nameValues[contextKey];
            if (String.IsNullOrEmpty(context))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest);
            }

            // Message and Error may be null when absent; they are passed on as they are.
            string message = nameValues[messageKey];
            string error = nameValues[errorKey];
            // The cookie value is used when a cookie is present; otherwise the header value is
            // used.
            BrataZaService.ServiceResult ret = Service.SendContext(context, message, error, (sessionCookie != null) ? sessionCookie.Value : sessionId);
            return new HttpResponseData { Status = ret.IsSucceeded ? (int)HttpStatusCode.OK : (int)HttpStatusCode.Forbidden };
        }
    }
}
