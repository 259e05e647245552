/*
 * Handles POST /Go by reading parameters from the URL query string, not from the body. The page
 * parameter names the target. Every other pair is collected in query order and passed with it to
 * BrataZaService.Go2Page. No session is checked, and the response is 200 whenever the method is
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using HttpServer;

namespace brataza.Service
{
    class BrataZaGo2PageAPI : BrataZaServiceAPI, IAPIDefinition
    {
        private const string pageKey = "page";

        private const String uri = "/Go";

        public string Uri
        {
            get { return uri; }
        }

        public BrataZaGo2PageAPI(BrataZaService service) : base(service)
        {
            // Sets post explicitly, which is the same as the base default.
            base.methodAllowed = httpPost;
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
            if (nameValues != null)
            {
                // The page value is null when the parameter is absent, and it is still forwarded.
                string page = nameValues.Get(pageKey);
                List<KeyValuePair<string, string>> paramList= new List<KeyValuePair<string,string>>();
                // For ?page=help&a=1&b=2, page is "help" and paramList is [(a,1),(b,2)]. The key
                // comparison uses !=, so it is case-sensitive.
                foreach (string key in nameValues.AllKeys)
                {
                    if (key != pageKey)
                    {
                        paramList.Add(new KeyValuePair<string, string>(key, nameValues[key]));
                    }
                }
                Service.Go2Page(page, paramList);
            }
            // The status does not depend on what Go2Page did.
            return new HttpResponseData { Status = (int)HttpStatusCode.OK };
        }
    }
}
