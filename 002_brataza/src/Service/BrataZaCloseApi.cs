/*
 * Handles POST /Close. It takes the session id from the sessionId cookie, or from a sessionId
 * header when there is no such cookie, and asks the service to close that session. The response is
 * 200 when the session was closed, 403 when the service refused, and 400 when no id was supplied.
 */
using System;
using System.Net;

using brataza.Helper;

using HttpServer;

namespace brataza.Service
{
    class BrataZaCloseAPI : BrataZaServiceAPI, IAPIDefinition
    {
        private const string tag = "BrataZaCloseAPI";

        private const string uri = "/Close";

        public string Uri
        {
            get { return uri; }
        }

        /// <summary>
        /// The base default, post, is kept as the only allowed method.
        /// </summary>
        public BrataZaCloseAPI(BrataZaService service)
            : base(service)
        { }

        //Frame HTTP respones by processing request: POST /Close HTTP/1.0
        public HttpResponseData CallApi(HttpRequestData httpData)
        {
            LogData(httpData, true);
            if (!IsMethodAllow(httpData))
            {
                return CreateErrorResponse(HttpStatusCode.MethodNotAllowed);
            }

            // The cast gives null when Cookies is not a CookieCollection, which leads to the
            // header fallback.
            CookieCollection cookies = httpData.Cookies as CookieCollection;
            Cookie sessionCookie = null;
            if (cookies != null)
            {
                sessionCookie = cookies[SessionId];
            }
            string sessionId = null;
            // The header is read only when there is no cookie, so a cookie wins when both are
            // present.
            if (sessionCookie == null)
            {
                sessionId = httpData.Headers.Get(SessionId);
                if (String.IsNullOrEmpty(sessionId))
                {
                    Logger.Log("Can not get session id", tag);
                    return CreateErrorResponse(HttpStatusCode.BadRequest);
                }
            }

            // When a cookie was found, sessionId is still null, so the cookie value is the one
            // passed on.
            BrataZaService.ServiceResult ret = Service.Close((sessionCookie != null) ? sessionCookie.Value : sessionId);
            return new HttpResponseData { Status = ret.IsSucceeded ? (int)HttpStatusCode.OK : (int)HttpStatusCode.Forbidden };
        }
    }
}
