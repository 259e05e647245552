/*
 * Runs a localhost HTTP listener as a singleton on the first port of three in
 * Constants.listenPorts that can be bound. StartServer must be called before anything is served. A
 * long-running task accepts each connection and hands it to a thread-pool task. That task asks
 * RequestResponseHandler to find an IAPIDefinition by lower-cased path, convert the request to
 * HttpRequestData, and write the returned HttpResponseData back. RegisterApi and lookup share a
 * lock on the handler, so APIs can be added while requests are being served.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using brataza.Helper;

namespace HttpServer
{
    /// <summary>
    /// Fields shared by request and response data; the response copies ContentType, ContentLength,
    /// Headers and Cookies onto the listener response.
    /// </summary>
    public class HttpData
    {
        private string remoteAddress;
        public Uri Uri { get; set; }
        public NameValueCollection Headers { get; set; }
        public ICollection Cookies { get; set; }
        public string ContentType { get; set; }

        public long ContentLength { get; set; }

        public string RemoteAddress
        {
            get
            {
                return remoteAddress;
            }

            set
            {
                remoteAddress = value;
            }
        }
    }

    public class HttpRequestData : HttpData
    {
        private string method;

        /// <summary>
        /// Reader over the request's input stream, using the request's declared encoding when one
        /// is given.
        /// </summary>
        public StreamReader Body { get; set; }

        public string Method
        {
            get
            {
                return method;
            }

            set
            {
                method = value;
            }
        }
    }

    public class HttpResponseData : HttpData
    {
        /// <summary>
        /// SetResponse seeks this stream to its start before copying, so it must be seekable.
        /// </summary>
        private Stream body;
        private int status;

        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public Stream Body
        {
            get
            {
                return body;
            }
            set
            {
                body = value;
            }
        }
    }

    public class RequestResponseHandler
    {
        /// <summary>
        /// Keys are lower-cased absolute paths, one definition per path.
        /// </summary>
        private Dictionary<string, IAPIDefinition> apiDictionary = new Dictionary<string, IAPIDefinition>();
        public HttpListenerResponse HandleRequest(HttpListenerRequest req, HttpListenerResponse resp)
        {
            // Lower-casing makes matching case-insensitive: "/Api/Status?x=1" looks up
            // "/api/status", since AbsolutePath leaves out the query.
            string reqPath = req.Url.AbsolutePath.ToLower();

            IAPIDefinition definition;
            // Same lock as RegisterApi, so a lookup never sees the dictionary mid-change.
            lock (this)
            {
                this.apiDictionary.TryGetValue(reqPath, out definition);
            }

            if (definition != null)
            {
                try
                {
                    HttpRequestData reqData = CreateRequestData(req);
                    HttpResponseData respData = definition.CallApi(reqData);
                    SetResponse(resp, respData);
                }
                catch (Exception)
                {
                    // The client gets an answer instead of waiting for one: a 500 while nothing is
                    // sent, else the end of the connection.
                    try
                    {
                        resp.StatusCode = (int)HttpStatusCode.InternalServerError;
                        resp.ContentLength64 = 0;
                        resp.OutputStream.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        resp.Abort();
                    }
                    // After the client is answered, the exception still propagates to the caller
                    // of HandleRequest.
                    throw;
                }
            }
            else
            {
                // Unregistered paths get a 404 with an empty body.
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.ContentLength64 = 0;
                resp.OutputStream.Close();
            }

            return resp;
        }

        private static HttpRequestData CreateRequestData(HttpListenerRequest req)
        {
            // RemoteAddress is the remote endpoint as text, address and port together.
            var result = new HttpRequestData
            {
                Method = req.HttpMethod,
                Uri = req.Url,
                Headers = req.Headers,
                Cookies = req.Cookies,
                ContentType = req.ContentType,
                ContentLength = req.ContentLength64,
                RemoteAddress = req.RemoteEndPoint.ToString()
            };

            // create reader
            if (req.ContentEncoding != null)
            {
                result.Body = new StreamReader(req.InputStream, req.ContentEncoding);
            }
            else
            {
                result.Body = new StreamReader(req.InputStream);
            }

            return result;
        }

        public void RegisterApi(IAPIDefinition definition)
        {
            // Paths are lower-cased to match the lookup in HandleRequest, so definition.Uri should
            // be a path like "/api/x".
            string path = definition.Uri.ToLower();
            lock(this)
            {
                // The first registration for a path wins; a later one with the same path in any
                // case is ignored without notice.
                if (apiDictionary.ContainsKey(path))
                {
                    return;
                }

                apiDictionary.Add(path, definition);
            }
        }

        private static void SetResponse(HttpListenerResponse resp, HttpResponseData data)
        {
            // status code
            resp.StatusCode = data.Status;
            // ContentLength64 comes from the API's data and has to match the number of body bytes
            // that follow.
            resp.ContentType = data.ContentType;
            resp.ContentLength64 = data.ContentLength;
            if (data.Headers != null)
            {
                // The API's headers are added to the ones the response already has.
                resp.Headers.Add(data.Headers);
            }

            if (data.Cookies != null)
            {
                foreach (var cookie in data.Cookies)
                {
                    resp.SetCookie(cookie as Cookie);
                }
            }

            // With no body, the response is closed empty after its status and headers are set.
            if (data.Body != null)
            {
                // rewind
                data.Body.Seek(0, SeekOrigin.Begin);

                // Copy from server's stream to our response's
                data.Body.CopyTo(resp.OutputStream);
            }

            // Closing the output stream completes the response; the API's body stream is not
            // closed here.
            resp.OutputStream.Close();
        }
    }

    public class Server
    {
        const string tag = "HttpServer";
        /// <summary>
        /// Created eagerly with the class; the listener itself exists only after StartServer.
        /// </summary>
        private static Server server = new Server();

        private HttpListener _listener;

        private RequestResponseHandler reqRespHandler;

        /// <summary>
        /// The prefix binds to localhost only.
        /// </summary>
        private const string listenUriTemplate = "http://localhost:{0}/";

        public static Server Instance
        {
            get
            {
                return server;
            }
        }

        public RequestResponseHandler ReqRespHandler
        {
            get
            {
                return reqRespHandler;
            }
        }

        private Server()
        {
            reqRespHandler = new RequestResponseHandler();
        }

        private void _init()
        {
            Logger.Log("Server.init", tag);

            // Ports are tried in order and the first success stops the search. If all three fail,
            // an error is logged and nothing listens.
            if (!TryListening(Constants.listenPorts[0]))
            {
                if (!TryListening(Constants.listenPorts[1]))
                {
                    if (!TryListening(Constants.listenPorts[2]))
                    {
                        Logger.Error("Can not create ellemex guide server, since all ports are occupied", tag);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// On success the listener is kept and the accept loop starts on its own long-running task.
        /// If binding fails, the listener is closed and false is returned so the next port is
        /// tried.
        /// </summary>
        private bool TryListening(int port)
        {
            string uri = string.Format(listenUriTemplate, port);
            HttpListener listener = null;
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add(uri);
                listener.Start();
                _listener = listener;
                new Task(_GetRequestProc, TaskCreationOptions.LongRunning).Start();
                return true;
            }
            catch (Exception e)// can not bind specified port
            {
                listener.Close();
                Logger.Error("Can not create http server on " + uri, tag);
                Logger.Error(e.ToString(), tag);
                return false;
            }
        }

        private void _GetRequestProc()
        {
            while(true)
            {
                try
                {
                    // GetContext blocks until a request arrives. Each request is handled on a
                    // separate task so the loop can accept the next one at once.
                    HttpListenerContext context = _listener.GetContext();
                    Commons.IgnoreExceptions(Task.Run(() =>
                    {
                        // Get response and request
                        HttpListenerRequest req = context.Request;
                        Logger.Tedius(string.Format("Connect from {0} from client, reuqest for {1}", req.RemoteEndPoint.ToString(), req.Url), "general");
                        HttpListenerResponse resp = context.Response;

                        reqRespHandler.HandleRequest(req, resp);
                    }));
                }
                catch(Exception e)
                {
                    Logger.Error("Http server procedure crashed " + e.ToString(), tag);
                    // Any exception while accepting ends the loop for good; the server then stops
                    // accepting requests until the process restarts.
                    break;
                }
            }
        }

        public void StartServer()
        {
            // Starts listening; until this runs, registered APIs are not reachable.
            _init();
        }
    }
}
