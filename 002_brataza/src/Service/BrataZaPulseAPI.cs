/*
 * Handles GET /Pulse. It asks the application for a pulse string and returns it as a plain-text
 * UTF-8 body. Only the presence of the ActiveView query parameter matters; its value is never
 * read.
 */
using HttpServer;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace brataza.Service
{
    class BrataZaPulseAPI: BrataZaServiceAPI, IAPIDefinition
    {
        const string activeKey = "ActiveView";

        private const string uri = "/Pulse";

        public string Uri
        {
            get { return uri; }
        }

        public BrataZaPulseAPI(BrataZaService service)
            : base(service)
        {
            // Replaces the base default of post with get.
            base.methodAllowed = httpGet;
        }

        public HttpResponseData CallApi(HttpRequestData httpData)
        {
            LogData(httpData, true);
            if (!IsMethodAllow(httpData))
            {
                return CreateErrorResponse(HttpStatusCode.MethodNotAllowed);
            }

            //Url paramers                
            NameValueCollection nameValues = HttpUtility.ParseQueryString(httpData.Uri.Query);
            Stream body = null;
            if (nameValues != null)
            {
                // Any value counts, even an empty one: ?ActiveView=0 and ?ActiveView= both pass
                // true, and only a missing parameter passes false.
                string sActiveView = nameValues.Get(activeKey);
                string pulse = Service.Pulse(sActiveView != null);
                // The body is UTF-8 bytes, so ContentLength below is a byte count, which is larger
                // than the character count for non-ASCII text.
                body = new MemoryStream(Encoding.UTF8.GetBytes(pulse));
            }
            return new HttpResponseData
            {
                Status = (int)HttpStatusCode.OK,
                ContentLength = body.Length,
                ContentType = txtMime,
                Body = body
            };    
        }
    }
}
