/*
 * Handles GET /GetStatus, which reports whether a session id still names a live session. The id
 * comes from the sessionId cookie or, failing that, the sessionId header. The response is 200 for
 * a known session, 403 for an unknown one and 400 when no id is given. The request is logged at
 * the lower Tedius level.
 */
using System;
using System.Net;

using brataza.Helper;

using HttpServer;

namespace brataza.Service
{
    class BrataZaGetStatusAPI : BrataZaServiceAPI, IAPIDefinition
    {
        const string tag = "BrataZaGetStatusAPI";

        private const string uri = "/GetStatus";

        public string Uri
        {
            get { return uri; }
        }

        public BrataZaGetStatusAPI(BrataZaService service)
            : base(service)
        {
            // Replaces the base default of post, so only GET is accepted here.
            base.methodAllowed = httpGet;
        }

        public HttpResponseData CallApi(HttpRequestData httpData)
        {
            // false selects Logger.Tedius instead of Logger.Debug for the request dump.
            LogData(httpData, false);
            if (!IsMethodAllow(httpData))
            {
                return CreateErrorResponse(HttpStatusCode.MethodNotAllowed);
            }

            CookieCollection cookies = httpData.Cookies as CookieCollection;
            Cookie sessionCookie = null;
            if (cookies != null)
            {
                sessionCookie = cookies[SessionId];
            }
            string sessionId = null;
            // The header fallback is used only when there is no cookie. If both are missing, the
            // request is rejected before reaching the service.
            if (sessionCookie == null)
            {
                sessionId = httpData.Headers.Get(SessionId);
                if (String.IsNullOrEmpty(sessionId))
                {
                    Logger.Log("Can not get session id", tag);
                    return CreateErrorResponse(HttpStatusCode.BadRequest);
                }
            }

            // The service only checks that the session exists; the session is not changed.
            BrataZaService.ServiceResult ret = Service.GetStatus((sessionCookie != null) ? sessionCookie.Value : sessionId);
            return new HttpResponseData { Status = ret.IsSucceeded ? (int)HttpStatusCode.OK : (int)HttpStatusCode.Forbidden };
        }
    }
}
