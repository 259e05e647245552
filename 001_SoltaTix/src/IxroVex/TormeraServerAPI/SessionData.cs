/*
 * A session with a Tormera server: the server the session creator found, the session id it got
 * and the session's language; PrepareRequest builds a request URL for it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
    public class SessionData
    {
        public string TormeraServer { get; private set; }
        public string TormeraSessionID { get; private set; }
        public string Language { get; private set; }

        public SessionData(string tormeraServer, string tormeraSessionID, string language)
        {
            TormeraServer = tormeraServer;
            TormeraSessionID = tormeraSessionID;
            Language = language;
        }

        /// <summary>
        /// server/functionality/basePath/navigationUrl (empty parts left out) with the query
        /// parameters, then sessionid and apiversion as asked for.
        /// </summary>
        public UriBuilder PrepareRequest(string functionality, string basePath, string navigationUrl, NameValueCollection queryParams, bool useSessionId, bool useApiVersion)
        {
            UriBuilder uriBuilder = new UriBuilder(TormeraServer);
            uriBuilder.Path = string.Join("/", new[] { uriBuilder.Path, functionality, basePath, navigationUrl }
                .Where(part => !string.IsNullOrEmpty(part)).Select(part => part.Trim('/')).Where(part => part.Length > 0));

            NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
            if (queryParams != null)
                query.Add(queryParams);
            if (useSessionId)
                query["sessionid"] = TormeraSessionID;
            if (useApiVersion)
                query["apiversion"] = TormeraServerBaseAPI.API_VERSION;
            uriBuilder.Query = query.ToString();
            return uriBuilder;
        }

        public override string ToString()
        {
            return string.Format("TormeraServer={0}, TormeraSessionID={1}, Language={2}", TormeraServer, TormeraSessionID, Language);
        }
    }
}
