/*
 * Sends HTTP requests to a server addressed through a process-wide current session and turns each
 * JSON reply into an object or a parsed error. Static factories fill a RequestData and wrap it in
 * an instance; Request or RequestAsync then builds the URL from the current session under a static
 * lock, signs the request, writes any JSON or text body, optionally gzipped, and stores the
 * processed reply in Response. A failure becomes a ServerError in Error and raises
 * OnApiErrorDetected for HTTP status 400 and above. Connection failures or status 502 and above
 * pass the serving session to sessionCreator for rediscovery, one run at a time.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Linq;
using fastJSON;
using log4net;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using IxroVex.Utils;
using BelsaTra.BaseServices.DebugUtils;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace IxroVex.TormeraServerAPI
{
    public class TormeraServerBaseAPI
    {
        /// <summary>
        /// Receives the session that served a failed request when HandleError decides a new session
        /// is needed; Request() also calls it directly when SIMULATE_REDISCOVERY_FROM_SERVER is
        /// set.
        /// </summary>
        public interface ISessionCreator
        {
            void onErrorNeedsRediscovery(SessionData sessionData);
        }

        /// <summary>
        /// Optional observer that gets an ApiCallInfo before the request is sent, after the reply
        /// is read, and on failure. It is invoked inline on the requesting thread, so a slow
        /// handler delays the request.
        /// </summary>
        public static Action<object> DebugInfoAction { get; set; }

        public const string API_VERSION = "3.0";

        #region infrastructure

        protected static ILog logger = LogManager.GetLogger(typeof(TormeraServerBaseAPI).Name);
        /// <summary>
        /// Separate named logger that receives one timing line per completed request, so timings
        /// can be configured apart from the regular log.
        /// </summary>
        private static ILog profileLogger = LogManager.GetLogger("Profile");

        /// <summary>
        /// Thrown by getRequestUrl when no current session is set; the DoWorkEventArgs overloads of
        /// Request and RequestAsync catch it and only log, so Response and Error keep their
        /// previous values.
        /// </summary>
        class NoSessionAvailableException : Exception
        {
        }

        /// <summary>
        /// Snapshot of a failed request: transport status, HTTP status and, when the error body is
        /// a JSON object, the server's own error fields. For non-web exceptions or unreadable
        /// bodies the constructor defaults remain.
        /// </summary>
        public class ServerError
        {
            public Exception Exception { get; private set; }
            public HttpStatusCode HttpStatusCode { get; private set; }
            public WebExceptionStatus WebExceptionStatus { get; private set; }
            public bool IsCustomError { get; private set; }
            public int ErrorNumber { get; private set; }
            public string Description { get; private set; }
            public string Action { get; private set; }
            public string ExceededLimit { get; private set; }
            public string ExceedingValue { get; private set; }

            /// <summary>
            /// Defaults describe a failure with no HTTP information: status OK, transport status
            /// Success and ErrorNumber -1, so a parsed server error can be told from a bare
            /// exception. ExceededLimit and ExceedingValue stay null unless the body supplies them.
            /// </summary>
            private ServerError(Exception ex)
            {
                Exception = ex;
                HttpStatusCode = HttpStatusCode.OK;
                WebExceptionStatus = WebExceptionStatus.Success;
                IsCustomError = false;
                ErrorNumber = -1;
                Description = String.Empty;
                Action = String.Empty;
            }

            /// <summary>
            /// Only a WebException is inspected further; any other exception returns the
            /// constructor defaults. The method never throws, because reading the error body is
            /// wrapped in its own try block.
            /// </summary>
            public static ServerError From(Exception ex)
            {
                ServerError serverError = new ServerError(ex);

                if (serverError.Exception is WebException)
                {
                    WebException webException = (WebException)serverError.Exception;
                    serverError.WebExceptionStatus = webException.Status;

                    // A WebException without an HTTP response, such as a connect failure, keeps
                    // 500 here. That is enough for MakeTormeraPinkIfNeeded (500 ≥ 400), but
                    // rediscovery for it comes from the ConnectFailure status, since the status
                    // test needs 502 or more.
                    serverError.HttpStatusCode = HttpStatusCode.InternalServerError;
                    if (webException.Response is HttpWebResponse)
                    {
                        try
                        {
                            // Disposing the response releases its connection, and the body can be
                            // read only once, so every JSON field has to be taken inside this
                            // block.
                            using (HttpWebResponse webResponse = webException.Response as HttpWebResponse)
                            {
                                serverError.HttpStatusCode = webResponse?.StatusCode ?? HttpStatusCode.InternalServerError;

                                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                                {
                                    string jsonString = streamReader.ReadToEnd();

                                    fastJSON.JSON parser = fastJSON.JSON.Instance;

                                    // Parse yields a Dictionary only for a JSON object; an array
                                    // or scalar body gives null and leaves every field at its
                                    // default. Malformed JSON throws into the catch below, keeping
                                    // the HTTP status already read.
                                    Dictionary<string, object> serverResultObject = parser.Parse(jsonString) as Dictionary<string, object>;

                                    if (serverResultObject != null)
                                    {
                                        if (serverResultObject.ContainsKey("type"))
                                        {
                                            // Case-sensitive comparison: only the exact value
                                            // "custom" marks a custom error, "Custom" does not.
                                            serverError.IsCustomError = (string.Compare("custom", serverResultObject["type"].ToString()) == 0);
                                        }

                                        if (serverResultObject.ContainsKey("errorno"))
                                        {
                                            int errorNumber = -1;
                                            // ToString lets both a JSON number and a numeric
                                            // string parse: "42" sets ErrorNumber to 42, while
                                            // "abc" leaves it at -1.
                                            if (int.TryParse(serverResultObject["errorno"].ToString(), out errorNumber))
                                            {
                                                serverError.ErrorNumber = errorNumber;
                                            }
                                        }

                                        if (serverResultObject.ContainsKey("description"))
                                        {
                                            serverError.Description = serverResultObject["description"].ToString();
                                        }

                                        // This value is what requestErrorNeedsRediscovery
                                        // compares, ignoring case, against "rediscovery".
                                        if (serverResultObject.ContainsKey("erroraction"))
                                        {
                                            serverError.Action = serverResultObject["erroraction"].ToString();
                                        }

                                        if (serverResultObject.ContainsKey("limit"))
                                        {
                                            serverError.ExceededLimit = serverResultObject["limit"].ToString();
                                        }

                                        if (serverResultObject.ContainsKey("value"))
                                        {
                                            serverError.ExceedingValue = serverResultObject["value"].ToString();
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex2)
                        {
                            // Failures while reading the body are only logged at debug level and
                            // swallowed; the error keeps the HTTP status set before the failure.
                            if (!string.IsNullOrEmpty(ex2.Message))
                                logger.Debug("ServerError# Error reading WebResponse: " + ex2.Message);
                        }
                    }
                }

                return serverError;
            }

            /// <summary>
            /// Used in log output; the limit and value fields are not part of the text.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Exception = {0}, HttpStatusCode = {1}, WebExceptionStatus = {2}, IsCustomError = {3}, ErrorNumber = {4}, Description = {5}, Action = {6}",
                    Exception, HttpStatusCode, WebExceptionStatus, IsCustomError, ErrorNumber, Description, Action);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Holds what ProcessJSON returned for the last successful request. A failed request does
        /// not reset it, so on a reused instance Error tells whether the value is current.
        /// </summary>
        public object Response
        {
            get
            {
                return response;
            }
            protected set
            {
                response = value;
            }
        }

        private object response = null;

        /// <summary>
        /// Cleared at the start of Request(Uri) and RequestAsync(Uri) and set only in their catch
        /// blocks. Null afterwards means no exception was caught, which also covers the null-URL
        /// early return.
        /// </summary>
        public ServerError Error { get; private set; }

        #endregion

        #region session details

        /// <summary>
        /// Describes one call. Parameters4POST and Text4POST choose the method: with both null the
        /// request goes out as GET, a non-null one makes it a POST with that body. Each factory
        /// sets at most one of them.
        /// </summary>
        public class RequestData
        {
            public string BasePath = string.Empty;
            public string NavigationUrl = string.Empty;
            public NameValueCollection QueryParams = new NameValueCollection();
            public Dictionary<string, object> Parameters4POST = null;
            public string Text4POST = null;
            public string Functionality = string.Empty;
            public bool UseGZipOnPost = false;
        }

        /// <summary>
        /// Shared by reference with instances built through the protected copy constructor, so a
        /// change made through either instance affects both.
        /// </summary>
        public RequestData requestData = new RequestData();
        /// <summary>
        /// Applies only to the uncompressed JSON body; the gzip path serializes with the library's
        /// default settings.
        /// </summary>
        public bool serializeNullValues = true;
        /// <summary>
        /// Told on every SetCurrentSession whether a session now exists, together with its session
        /// id or an empty string.
        /// </summary>
        public static IServerConnectionStatus ServerConnectionStatus { private get; set; } = null;

        /// <summary>
        /// When set, the next synchronous Request() clears it and calls
        /// sessionCreator.onErrorNeedsRediscovery with the session that request used, whatever the
        /// request's outcome. sessionCreator has to be set for that call, as it is made without a
        /// null check.
        /// </summary>
        public static bool SIMULATE_REDISCOVERY_FROM_SERVER = false;
        /// <summary>
        /// When set, the synchronous Request(Uri) times out after 5000 ms on a thread named "UI"
        /// and 10000 ms on any other; RequestAsync does not apply it.
        /// </summary>
        public static bool UseTimeoutForCentennialApp = false;
        public static ISessionCreator sessionCreator = null;

        #endregion

        #region consts

        public const string Resource_Wishlists = "wishlists";
        public const string Resource_Wishes = "wishes";
        public enum ResourceType
        {
            Dashboard,
            Radio,
            Podcast,
            TV,
            Wishes,
            Wishlists,
        }

        /// <summary>
        /// Maps a resource to its path segment; TV becomes "tvtab", and a value outside the enum
        /// gives an empty string instead of throwing.
        /// </summary>
        protected static string getResourceString(ResourceType res)
        {
            switch (res)
            {
                case ResourceType.Dashboard: return "dashboard";
                case ResourceType.Radio: return "radio";
                case ResourceType.Podcast: return "podcast";
                case ResourceType.TV: return "tvtab";
                case ResourceType.Wishes: return Resource_Wishes;
                case ResourceType.Wishlists: return Resource_Wishlists;
                default: return string.Empty;
            }
        }

        #endregion

        #region session data

        // NEVER EVER CALL ANYTHING WITH POTENTIAL DESTRUCTIVE SIDE EFFECTS WHILE HOLDING sessionInitLock

        private static readonly object sessionInitLock = new object();

        /// <summary>
        /// Scoped holder of the static sessionInitLock monitor: the constructor blocks until the
        /// lock is entered and Dispose releases it, so it belongs in a using block on a single
        /// thread. Monitor is re-entrant, so nesting it on one thread does not deadlock.
        /// </summary>
        internal class SessionInitLock : IDisposable
        {
            readonly DateTime tryingTime;
            readonly DateTime enteredTime;

            public SessionInitLock()
            {
                tryingTime = DateTime.Now;
                // The wait for the monitor gets its own trace scope so that lock contention shows
                // up separately.
                using (new ScopedTraceNET("SessionInitLock_Monitor.Enter"))
                {
                    Monitor.Enter(sessionInitLock);
                }
                enteredTime = DateTime.Now;
            }

            #region IDisposable implementation

            public void Dispose()
            {
                Monitor.Exit(sessionInitLock);
            }

            #endregion

            /// <summary>
            /// Lets code that expects its caller to hold the lock assert it; Monitor.IsEntered
            /// checks the current thread only.
            /// </summary>
            public static void CheckLocked()
            {
                if (!Monitor.IsEntered(sessionInitLock))
                {
                    throw new InvalidOperationException($"sessionInitLock must be locked");
                }
            }
        }
        /// <summary>
        /// Same assertion, reachable through the outer class.
        /// </summary>
        internal static void CheckLocked()
        {
            SessionInitLock.CheckLocked();
        }

        /// <summary>
        /// Process-wide session that getRequestUrl builds every URL from; replaced through
        /// SetCurrentSession.
        /// </summary>
        static SessionData CurrentSession;

        /// <summary>
        /// Taking the lock for a single read orders it against SetCurrentSession and getRequestUrl;
        /// the session can still be replaced as soon as the lock is released.
        /// </summary>
        public static SessionData GetCurrentSession()
        {
            using (new SessionInitLock())
            {
                return CurrentSession;
            }
        }

        /// <summary>
        /// Empty string when there is no session or its TormeraServer is null.
        /// </summary>
        public static string GetCurrentTormeraServer() => GetCurrentSession()?.TormeraServer ?? string.Empty;

        /// <summary>
        /// A null session marks the server connection unavailable with an empty session id, a
        /// non-null one marks it available with its id. The status listener is called while the
        /// lock is held.
        /// </summary>
        public static void SetCurrentSession(SessionData newSession)
        {
            using (new SessionInitLock())
            {
                CurrentSession = newSession;
                if (CurrentSession != null)
                {
                    logger.InfoFormat("[SetCurrentSession] Started new session: " + CurrentSession?.ToString());
                    ServerConnectionStatus?.setServerConnectionAvailable(true, CurrentSession.TormeraSessionID);
                }
                else
                {
                    logger.ErrorFormat("[SetCurrentSession] No session available");
                    ServerConnectionStatus?.setServerConnectionAvailable(false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Passed to SessionData.PrepareRequest by getRequestUrl; subclasses override them per
        /// endpoint.
        /// </summary>
        public virtual bool UseSessionId => true;
        public virtual bool UseApiVersion => true;

        /// <summary>
        /// Session the last URL was built from. HandleError and the simulated rediscovery report
        /// this one, so a session replaced by another thread in the meantime is still the one
        /// reported as failed.
        /// </summary>
        SessionData RequestSession;

        /// <summary>
        /// Reads CurrentSession and stores it in RequestSession under one lock, so the URL and the
        /// session later reported on failure match. Throws NoSessionAvailableException when no
        /// session is set; exceptions from PrepareRequest pass through.
        /// </summary>
        protected virtual Uri getRequestUrl()
        {
            using (new ScopedTraceNET("TormeraServerBaseAPI.getRequestUrl"))
            {
                using (new ScopedTraceNET("TormeraServerBaseAPI.getRequestUrl " + requestData.BasePath))
                {
                    using (new SessionInitLock())
                    {
                        if (CurrentSession == null) throw new NoSessionAvailableException();
                        RequestSession = CurrentSession;
                        UriBuilder uriBuilder = 
                            CurrentSession.PrepareRequest(
                            requestData.Functionality, 
                            requestData.BasePath, 
                            requestData.NavigationUrl, 
                            requestData.QueryParams,
                            UseSessionId,
                            UseApiVersion);

                        return uriBuilder.Uri;
                    }
                }
            }
        }

        /// <summary>
        /// Treats timeStamp as a Windows file time in 100-ns ticks since 1601 UTC: 0 gives
        /// "1601-01-01 00:00:00.000Z", and a negative value throws. The invariant culture keeps the
        /// separators fixed.
        /// </summary>
        public static string getTimestampExpectedFormat(long timeStamp)
        {
            return DateTime.FromFileTimeUtc(timeStamp).ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A DateTime of Kind Unspecified is treated as local by ToUniversalTime and shifted, while
        /// a Utc value is kept as is.
        /// </summary>
        public static string getExpectedFormatUTC(DateTime dt)
        {
            return dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        #endregion
        #region constructors and sub handling

        /// <summary>
        /// Lets a subclass reuse a factory-built request: the RequestData object is shared, not
        /// copied, while Response and Error start empty.
        /// </summary>
        protected TormeraServerBaseAPI(TormeraServerBaseAPI apiBase)
        {
            initDefaultData();
            this.requestData = apiBase.requestData;
        }

        /// <summary>
        /// Private, so only the static factories create plain instances.
        /// </summary>
        TormeraServerBaseAPI(RequestData data)
        {
            initDefaultData();
            this.requestData = data;
        }

        private void initDefaultData()
        {
            Response = null;
            Error = null;
        }

        /// <summary>
        /// The default result is fastJSON's untyped object graph; subclasses override it to build
        /// typed results. Exceptions thrown here are caught by the request methods and recorded in
        /// Error.
        /// </summary>
        protected virtual object ProcessJSON(string jsonString)
        {
            return JSON.Instance.ToObject(jsonString);
        }

        #endregion

        #region static methods

        protected static TormeraServerBaseAPI GET(string functionality, string url)
        {
            return GET(functionality, url, null, null);
        }
        protected static TormeraServerBaseAPI GET(string functionality, string url, NameValueCollection queryParams)
        {
            return GET(functionality, url, null, queryParams);
        }

        /// <summary>
        /// Only describes a GET; nothing is sent until Request or RequestAsync runs. navigationUrl
        /// and queryParams may be null and are handed to PrepareRequest unchanged.
        /// </summary>
        protected static TormeraServerBaseAPI GET(string functionality, string baseUrl, string navigationUrl, NameValueCollection queryParams)
        {

            RequestData requestData = new RequestData();
            requestData.Functionality = functionality;
            requestData.BasePath = baseUrl;
            requestData.NavigationUrl = navigationUrl;
            requestData.QueryParams = queryParams;
            requestData.Parameters4POST = null;
            return new TormeraServerBaseAPI(requestData);
        }

        /// <summary>
        /// Sends the query of the URL that PrepareRequest builds as a JSON body instead. With no
        /// current session a placeholder session is used, so the body is still built, but sending
        /// still needs a real session because getRequestUrl builds the URL again at that point.
        /// </summary>
        protected static TormeraServerBaseAPI POST_WithNameValueCollection(string functionality, string url, NameValueCollection queryParams)
        {
            SessionData sessionData = GetCurrentSession();

            if (sessionData == null)
            {
                sessionData = new SessionData("INVALID", "INVALID", String.Empty);
            }

            UriBuilder uriBuilder = sessionData.PrepareRequest(functionality, url, String.Empty, queryParams, true, true);

            // UriBuilder.Query starts with '?', which ParseQueryString skips before splitting the
            // pairs.
            queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);

            // ParseQueryString has already decoded the values, so they go into the JSON body as
            // plain text; duplicate keys collapse into one comma-joined value, as
            // NameValueCollection returns them.
            Dictionary<string, object> keyValuePairs = queryParams.AllKeys.ToDictionary(key => key, key => (object)queryParams[key]);

            return POST(functionality, url, keyValuePairs, false);
        }

        /// <summary>
        /// A null postParams becomes an empty dictionary so the call is still sent as a POST, with
        /// body "{}", instead of falling back to GET.
        /// </summary>
        protected static TormeraServerBaseAPI POST(string functionality, string url, Dictionary<string, object> postParams, bool gzip)
        {
            if (postParams == null)
            {
                postParams = new Dictionary<string, object>();
            }

            RequestData requestData = new RequestData();
            requestData.Functionality = functionality;
            requestData.BasePath = url;
            requestData.NavigationUrl = String.Empty;
            requestData.QueryParams = null;
            requestData.Parameters4POST = postParams;
            requestData.UseGZipOnPost = gzip;
            return new TormeraServerBaseAPI(requestData);
        }

        /// <summary>
        /// A null text becomes empty, so the call stays a POST with an empty body; no Content-Type
        /// is set for text bodies.
        /// </summary>
        protected static TormeraServerBaseAPI POSTText(string functionality, string url, string postText, bool gzip)
        {
            RequestData requestData = new RequestData();
            requestData.Functionality = functionality;
            requestData.BasePath = url;
            requestData.NavigationUrl = String.Empty;
            requestData.QueryParams = null;
            requestData.Text4POST = postText ?? String.Empty;
            requestData.UseGZipOnPost = gzip;
            return new TormeraServerBaseAPI(requestData);
        }

        #endregion

        /// <summary>
        /// Only the base path, which is what the no-session log lines show.
        /// </summary>
        public override string ToString()
        {
            return requestData.BasePath;
        }

        /// <summary>
        /// Synchronous entry point: runs the request, then performs the simulated rediscovery once
        /// if that flag is set, and returns Response, which is null on a fresh instance whose
        /// request failed or was skipped.
        /// </summary>
        public object Request()
        {
            Request(null, null);
            if(SIMULATE_REDISCOVERY_FROM_SERVER)
            {
                SIMULATE_REDISCOVERY_FROM_SERVER = false;
                sessionCreator.onErrorNeedsRediscovery(RequestSession);
            }
            return this.Response;
        }

        /// <summary>
        /// Matches the BackgroundWorker.DoWork signature. e.Result is set before anything can fail,
        /// so the completed handler receives this instance with Response or Error filled in.
        /// </summary>
        public void Request(object sender, DoWorkEventArgs e)
        {
            if (e != null) e.Result = this;
            try
            {
                Uri requestUrl = getRequestUrl();
                Request(requestUrl);
            }
            catch (NoSessionAvailableException)
            {
                logger.ErrorFormat("Skipped request because no session is available: " + ToString());
            }
        }

        /// <summary>
        /// Exceptions from building, sending, reading or ProcessJSON are all caught and recorded in
        /// Error, so callers learn of failures only through Error and the error hooks.
        /// </summary>
        public void Request(Uri requestUrl)
        {
            Error = null;

            if(null == requestUrl)
            {
                logger.Error("TormeraServerBaseAPI: RequestURL is null !!!");
                return;
            }

            using (new ScopedTraceNET("TormeraServerAPI.Request_FOR " + requestUrl))
            {
                using (new ScopedTraceNET("TormeraServerAPI.Request"))
                {
                    try
                    {
                        Stopwatch sw = Stopwatch.StartNew();

                        HttpWebRequest request = WebRequest.Create(requestUrl) as HttpWebRequest;
                        // The header collection is replaced by the signature headers computed from
                        // the absolute URL; every other header has to be added after this line to
                        // survive.
                        request.Headers = new TormeraViewsSignature(requestUrl.AbsoluteUri, null, null).GetAuthentificationHeader();
                        request.Headers.Add("Cache-Control", "no-cache");
                        // Lets a gzip or deflate reply be read as plain text by the StreamReader
                        // below.
                        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        if (UseTimeoutForCentennialApp)
                            request.Timeout = (Thread.CurrentThread.Name == "UI") ? 5000 : 10000;

                        logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " built");

                        // On the gzip paths this counts bytes before compression, on the plain
                        // paths UTF-16 characters; a body "é" therefore counts 2 zipped and 1
                        // unzipped.
                        var size = 0;
                        if (requestData.Parameters4POST != null)
                        {
                            // Method and headers have to be set before GetRequestStream, since
                            // HttpWebRequest rejects changes once the stream is open.
                            request.ProtocolVersion = new Version("1.0");
                            request.Method = "POST";
                            request.ContentType = "application/json";

                            if (requestData.UseGZipOnPost)
                            {
                                request.Headers.Add("Content-Encoding", "gzip");
                            }

                            using (Stream stream = request.GetRequestStream())
                            {

                                if (requestData.UseGZipOnPost)
                                {
                                    // Disposing the GZipStream writes the gzip trailer and also
                                    // closes the request stream, so the body is complete before
                                    // GetResponse.
                                    using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                                    {
                                        logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");
                                        // we do not need the indented format as we provided the (false) parameter here
                                        string json = JSON.Instance.ToJSON(requestData.Parameters4POST, false);
                                        byte[] byteData = Encoding.UTF8.GetBytes(json);
                                        zipStream.Write(byteData, 0, byteData.Length);
                                        size = byteData.Length;
                                    }
                                }
                                else
                                {
                                    // UTF8Encoding(false) keeps a byte-order mark out of the body.
                                    using (StreamWriter streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
                                    {
                                        logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " write");
                                        // we do not need the indented format as we provided the (false) parameter here
                                        // params = false, enum = false, serialize properties = true, serializeNullValues = default
                                        string json = JSON.Instance.ToJSON(requestData.Parameters4POST, false, true, true, serializeNullValues);
                                        streamWriter.Write(json);
                                        size = json.Length;
                                    }
                                }
                            }
                        }

                        // Checked separately from Parameters4POST; the factories never set both.
                        if (requestData.Text4POST != null)
                        {
                            request.ProtocolVersion = new Version("1.0");
                            request.Method = "POST";

                            if (requestData.UseGZipOnPost)
                            {
                                request.Headers.Add("Content-Encoding", "gzip");
                            }

                            using (Stream stream = request.GetRequestStream())
                            {
                                if (requestData.UseGZipOnPost)
                                {
                                    using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                                    {
                                        logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");
                                        byte[] byteData = Encoding.UTF8.GetBytes(requestData.Text4POST);
                                        zipStream.Write(byteData, 0, byteData.Length);
                                        size = byteData.Length;
                                    }
                                }
                                else
                                {
                                    using (StreamWriter streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
                                    {
                                        logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " write");
                                        streamWriter.Write(requestData.Text4POST);
                                        size = requestData.Text4POST.Length;
                                    }
                                }
                            }
                        }

                        // First report, made before GetResponse, with the send time and the
                        // request body size; the reply gets a second report.
                        DebugInfoAction?.Invoke(new ApiCallInfo(this, requestUrl, DateTime.UtcNow) { Size = size });

                        logger.Info("ServerRequest# " + requestUrl.AbsoluteUri);
                        // GetResponse throws WebException for error statuses such as 404 or 503,
                        // so error bodies are read by ServerError.From, not here.
                        using (WebResponse webResponse = request.GetResponse())
                        {
                            DateTime now = DateTime.UtcNow;
                            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                            {
                                var jsonString = streamReader.ReadToEnd();

                                DebugInfoAction?.Invoke(new ApiCallInfo(this, requestUrl, now, webResponse, jsonString) { Size = jsonString.Length });

                                // Reached only once the whole body is read. If ProcessJSON throws,
                                // the catch gets a non-web exception: Error then has status OK
                                // (200), MakeTormeraPinkIfNeeded raises nothing and HandleError
                                // starts no rediscovery.
                                Response = ProcessJSON(jsonString);

                            }
                        }

                        int elapsedMillis = (int)sw.ElapsedMilliseconds;
                        profileLogger.InfoFormat($"TormeraServerAPI.Request      completed:\t{elapsedMillis,5}\t{requestUrl}");
                    }
                    catch (Exception ex)
                    {
                        DateTime now = DateTime.UtcNow;

                        // Error is set before HandleError runs, since both
                        // MakeTormeraPinkIfNeeded and HandleError read it.
                        Error = ServerError.From(ex);

                        DebugInfoAction?.Invoke(new ApiCallInfo(this, requestUrl, now, Error));

                        logger.ErrorFormat("ServerError# for {0}: {1} - {2} (HttpStatusCode={3}, WebExceptionStatus={4}, ErrorNumber={5}, Action={6}, Description={7}",
                            requestUrl.AbsoluteUri, ex.GetType().Name, ex.Message,
                            Error.HttpStatusCode, Error.WebExceptionStatus, Error.ErrorNumber, Error.Action, Error.Description);

                        // Listeners hear about the failure first, then HandleError may start
                        // rediscovery.
                        MakeTormeraPinkIfNeeded();
                        HandleError(requestUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Request(), this does not check SIMULATE_REDISCOVERY_FROM_SERVER.
        /// </summary>
        public async Task<object> RequestAsync()
        {
            await RequestAsync(null, null);
            return this.Response;
        }

        public async Task RequestAsync(object sender, DoWorkEventArgs e)
        {
            if (e != null) e.Result = this;
            try
            {
                Uri requestUrl = getRequestUrl();
                await RequestAsync(requestUrl);
            }
            catch (NoSessionAvailableException)
            {
                logger.ErrorFormat("Skipped request because no session is available: " + ToString());
            }
        }

        /// <summary>
        /// Tested and set under SessionInitLock, so only one failing request at a time starts
        /// rediscovery; others failing meanwhile log and return. It is cleared in a finally block
        /// after the callback.
        /// </summary>
        static bool isRediscoveryRunning = false;

        /// <summary>
        /// Same steps as Request(Uri), but opening the JSON body stream and waiting for the reply
        /// are awaited; no timeout is applied and every ApiCallInfo report carries IsAsync.
        /// </summary>
        public async Task RequestAsync(Uri requestUrl)
        {
            Error = null;

            if (null == requestUrl)
            {
                logger.Error("TormeraServerBaseAPI: RequestURL is null !!!");
                return;
            }

            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                HttpWebRequest request = WebRequest.Create(requestUrl) as HttpWebRequest;
                request.Headers = new TormeraViewsSignature(requestUrl.AbsoluteUri, null, null).GetAuthentificationHeader();
                request.Headers.Add("Cache-Control", "no-cache");
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " built");

                int size = 0;
                if (requestData.Parameters4POST != null)
                {
                    request.ProtocolVersion = new Version("1.0");
                    request.Method = "POST";
                    request.ContentType = "application/json";

                    if (requestData.UseGZipOnPost)
                    {
                        request.Headers.Add("Content-Encoding", "gzip");
                    }

                    using (Stream stream = await request.GetRequestStreamAsync())
                    {
                        if (requestData.UseGZipOnPost)
                        {
                            using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                            {
                                logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");
                                // we do not need the indented format as we provided the (false) parameter here
                                string json = JSON.Instance.ToJSON(requestData.Parameters4POST, false);
                                byte[] byteData = Encoding.UTF8.GetBytes(json);
                                zipStream.Write(byteData, 0, byteData.Length);
                                size = byteData.Length;
                            }
                        }
                        else
                        {
                            using (StreamWriter streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
                            {
                                logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " write");
                                // we do not need the indented format as we provided the (false) parameter here
                                // params = false, enum = false, serialize properties = true, serializeNullValues = default
                                string json = JSON.Instance.ToJSON(requestData.Parameters4POST, false, true, true, serializeNullValues);
                                streamWriter.Write(json);
                                size = json.Length;
                            }
                        }
                    }
                }

                if (requestData.Text4POST != null)
                {
                    request.ProtocolVersion = new Version("1.0");
                    request.Method = "POST";

                    if (requestData.UseGZipOnPost)
                    {
                        request.Headers.Add("Content-Encoding", "gzip");
                    }

                    using (Stream stream = request.GetRequestStream())
                    {
                        if (requestData.UseGZipOnPost)
                        {
                            using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
                            {
                                logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " zipwrite");
                                byte[] byteData = Encoding.UTF8.GetBytes(requestData.Text4POST);
                                zipStream.Write(byteData, 0, byteData.Length);
                                size = byteData.Length;
                            }
                        }
                        else
                        {
                            using (StreamWriter streamWriter = new StreamWriter(stream, new UTF8Encoding(false)))
                            {
                                logger.Info("ServerRequest# " + requestUrl.AbsoluteUri + " write");
                                streamWriter.Write(requestData.Text4POST);
                                size = requestData.Text4POST.Length;
                            }
                        }
                    }

                }

                DebugInfoAction?.Invoke(new ApiCallInfo(this, requestUrl, DateTime.UtcNow) { Size = size, IsAsync = true });

                logger.Info("ServerRequest# " + requestUrl.AbsoluteUri);
                // GetResponseAsync also throws WebException for error statuses, which the catch
                // below handles like the synchronous path.
                using (WebResponse webResponse = await request.GetResponseAsync())
                {
                    DateTime now = DateTime.UtcNow;
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        var jsonString = streamReader.ReadToEnd();

                        DebugInfoAction?.Invoke(new ApiCallInfo(this, requestUrl, now, webResponse, jsonString) { Size = jsonString.Length, IsAsync = true });

                        Response = ProcessJSON(jsonString);

                    }
                }

                int elapsedMillis = (int)sw.ElapsedMilliseconds;
                profileLogger.InfoFormat($"TormeraServerAPI.RequestAsync completed:\t{elapsedMillis,5}\t{requestUrl}");
            }
            catch (Exception ex)
            {
                DateTime now = DateTime.UtcNow;

                Error = ServerError.From(ex);

                DebugInfoAction?.Invoke(new ApiCallInfo(this, requestUrl, now, Error) { IsAsync = true });

                logger.ErrorFormat("ServerError# for {0}: {1} - {2} (HttpStatusCode={3}, WebExceptionStatus={4}, ErrorNumber={5}, Action={6}, Description={7}",
                    requestUrl.AbsoluteUri, ex.GetType().Name, ex.Message,
                    Error.HttpStatusCode, Error.WebExceptionStatus, Error.ErrorNumber, Error.Action, Error.Description);

                MakeTormeraPinkIfNeeded();
                HandleError(requestUrl);
            }
        }

        /// <summary>
        /// True for connect or DNS failures, any HTTP status of 502 or more, or a server action
        /// "rediscovery" in any letter case. A 503 reply qualifies; a 500 or 404 qualifies only if
        /// its erroraction says rediscovery.
        /// </summary>
        public static bool requestErrorNeedsRediscovery(ServerError error)
        {
            return (error.WebExceptionStatus == WebExceptionStatus.ConnectFailure
                 || error.WebExceptionStatus == WebExceptionStatus.NameResolutionFailure
                 || error.HttpStatusCode >= HttpStatusCode.BadGateway
                 || string.Compare(error.Action, "rediscovery", true) == 0);
        }

        /// <summary>
        /// Snapshot handed to DebugInfoAction: the first constructor serves the pre-send and reply
        /// reports, the second the failure report.
        /// </summary>
        public class ApiCallInfo
        {
            /// <summary>
            /// Captured at construction, on the thread that invokes DebugInfoAction; an unnamed
            /// thread is shown by its managed thread id.
            /// </summary>
            public string ThreadName { get; } = String.IsNullOrEmpty(Thread.CurrentThread.Name)
                ? Thread.CurrentThread.ManagedThreadId.ToString()
                : Thread.CurrentThread.Name;

            public ApiCallInfo(TormeraServerBaseAPI api, Uri uri, DateTime time, WebResponse webResponse = null, string responseText = null)
            {
                Api = api;
                Uri = uri;
                Time = time;
                WebResponse = webResponse;
                ResponseText = responseText;
            }

            public ApiCallInfo(TormeraServerBaseAPI api, Uri uri, DateTime time, ServerError error)
            {
                Api = api;
                Uri = uri;
                Time = time;
                Error = error;
            }

            public TormeraServerBaseAPI Api { get; }
            public Uri Uri { get; }
            public DateTime Time { get; }
            public WebResponse WebResponse { get; }
            public string ResponseText { get; }
            public ServerError Error { get; }
            /// <summary>
            /// Set by the request methods: body size before sending, reply text length after.
            /// </summary>
            public int Size { get; internal set; }
            public bool IsAsync { get; set; }
        }

        #region APILockdown

        /// <summary>
        /// Static, so it fires for failures of any instance. Handlers run inside the failing
        /// request's catch block; an exception from a handler leaves that block before HandleError
        /// runs.
        /// </summary>
        public static event Action OnApiErrorDetected;

        /// <summary>
        /// Raises the event for status 400 or higher, which includes a WebException without a
        /// response, recorded as 500 by ServerError.From.
        /// </summary>
        void MakeTormeraPinkIfNeeded()
        {
            if (Error != null && Error.HttpStatusCode >= HttpStatusCode.BadRequest)
                OnApiErrorDetected?.Invoke();
        }

        /// <summary>
        /// Overridable, so a subclass can replace the rediscovery decision. Canceled requests and
        /// non-web exceptions, such as a ProcessJSON failure, never lead to rediscovery.
        /// </summary>
        protected virtual void HandleError(Uri requestUrl)
        {
            if (Error.Exception is WebException
                && Error.WebExceptionStatus != WebExceptionStatus.RequestCanceled
                && requestErrorNeedsRediscovery(Error))
            {

                logger.WarnFormat("Failed request requires rediscovery: {0}", requestUrl);

                // Only the flag's test-and-set happens under the lock; the callback runs after it
                // is released, and the finally block resets the flag even if the callback throws.
                using (new SessionInitLock())
                {
                    if (isRediscoveryRunning)
                    {
                        logger.WarnFormat("Skipped rediscovery because another one is already running (requestUrl={0})", requestUrl.AbsoluteUri);
                        return;
                    }
                    isRediscoveryRunning = true;
                }

                logger.WarnFormat("Server requested a new session: {0} CurrentSession={1}", requestUrl.AbsoluteUri, CurrentSession);

                try
                {
                    // Passes the session this request used; with no sessionCreator nothing is
                    // called, and the flag is still reset.
                    sessionCreator?.onErrorNeedsRediscovery(RequestSession);
                }
                finally
                {
                    isRediscoveryRunning = false;
                }
            }
        }

        #endregion
    }


}
