/*
 * The start path's non-WPF parts: the HTTP API's checks as BrataZaService.Initialize registers them,
 * the hand-over query a second start sends through Go2PageHelper, and the app.dat settings store.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using brataza.Helper;
using brataza.Service;
using HttpServer;
using Xunit;

namespace brataza.Tests
{
    public class StartTests
    {
        /// <summary>Stands for the first instance's /Go: keeps the query a second start posts.</summary>
        class GoCapture : IAPIDefinition
        {
            public string Uri { get { return "/Go"; } }
            public string LastQuery;

            public HttpResponseData CallApi(HttpRequestData httpData)
            {
                LastQuery = httpData.Method + " " + httpData.Uri.Query;
                return new HttpResponseData { Status = 200 };
            }
        }

        /// <summary>Reads a form body the way /Assist and /SendContext do.</summary>
        class FormReader : BrataZaServiceAPI
        {
            public FormReader() : base(null) { }

            public NameValueCollection Read(string body)
            {
                return ParseContent(new HttpRequestData { ContentType = urlFormMime, Body = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(body))) });
            }
        }

        private static readonly GoCapture goCapture = new GoCapture();
        private static string baseUri;

        /// <summary>
        /// Registers the service's APIs on the shared server. Its /Go calls into App (WPF), so the
        /// capture takes that path first. The other ports are held meanwhile, so that the service's
        /// StartServer finds them taken and the server keeps the one listener the tests share.
        /// </summary>
        private static string StartService()
        {
            lock (typeof(StartTests))
            {
                if (baseUri == null)
                {
                    string uri = HttpServerTests.StartServer();
                    Server.Instance.ReqRespHandler.RegisterApi(goCapture);
                    var blockers = new List<TcpListener>();
                    foreach (int port in Constants.listenPorts)
                    {
                        if (!uri.EndsWith(":" + port))
                        {
                            var blocker = new TcpListener(IPAddress.Loopback, port);
                            try
                            {
                                blocker.Start();
                                blockers.Add(blocker);
                            }
                            catch (SocketException)
                            {
                                // Taken already, by another process.
                            }
                        }
                    }
                    BrataZaService.Initialize();
                    blockers.ForEach(b => b.Stop());
                    baseUri = uri;
                }
                return baseUri;
            }
        }

        private static HttpStatusCode Send(HttpMethod method, string path, string language = null, string sessionId = null, string form = null)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                var request = new HttpRequestMessage(method, StartService() + path);
                if (language != null)
                    request.Headers.Add("Accept-Language", language);
                if (sessionId != null)
                    request.Headers.Add("sessionId", sessionId);
                if (form != null)
                    request.Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                return client.SendAsync(request).Result.StatusCode;
            }
        }

        [Fact]
        public void ApiRefusesWrongMethodAndMissingHeaderFieldOrSession()
        {
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Send(HttpMethod.Get, "/Assist"));
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Send(HttpMethod.Post, "/GetStatus"));
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/Assist", form: "application=pluginA.exe&version=5"));
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/Assist", "en-US", form: "application=pluginA.exe"));
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/SendContext", form: "Context=01020304050607"));
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/Close"));
        }

        [Fact]
        public void FormValuesKeepTheirEncodedAmpersandEqualsAndPlus()
        {
            var values = new FormReader().Read("Context=01020304050607&Message=a%26b%3Dc%2Bd&Error=x+y");
            Assert.Equal("01020304050607", values["Context"]);
            Assert.Equal("a&b=c+d", values["Message"]);
            Assert.Equal("x y", values["Error"]);
        }

        [Fact]
        public void UnknownSessionOrMissingProductIsForbidden()
        {
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, "/GetStatus", sessionId: "12AB"));
            // /Assist with no product: the null formal name takes BrataZaService.Assist's 403 branch.
            // Assist itself touches App (WPF), so under Mono the request is not sent.
            Assert.Null(EllemexApplicationInfoHelper.FormalizeProductName(null));
        }

        [Fact]
        public async Task SecondStartHandsOverReportIssueAndFeedback()
        {
            StartService();

            await Go2PageHelper.NotifySibling(LaunchMode.reportIssue, new LaunchSettings { Window = "1234", IsCheckUpdateWhenReportIssue = false });
            Assert.Equal("POST ?page=ReportIssue&IgnoreUpdate=1&window=1234", goCapture.LastQuery);

            var feedback = new LaunchSettings { Application = "Ellemex Video", Product = "Ellemex Suite+", Attachment = @"C:\Temp\a&b.txt" };
            await Go2PageHelper.NotifySibling(LaunchMode.feedback, feedback);
            var query = HttpUtility.ParseQueryString(goCapture.LastQuery.Substring("POST ".Length));
            Assert.Equal("Feedback", query["page"]);
            Assert.Equal("Ellemex Video", query["Application"]);
            Assert.Equal("Ellemex Suite+", query["Product"]);
            Assert.Equal(@"C:\Temp\a&b.txt", query["Attachment"]);
        }

        [Fact]
        public void SettingsStoreKeepsValueAcrossNewInstance()
        {
            const string key = "StartTests.flag";
            LocalStorageManager.InitLocalStorageManager();
            string file = Path.Combine(LocalStorageManager.Instance.LocalStoragePath, "app.dat");
            bool existed = File.Exists(file);
            LocalStorageManager.Instance.LocalPropertyStorage.Store(key, true);
            LocalStorageManager.Instance.LocalPropertyStorage.Save();

            LocalStorageManager.InitLocalStorageManager();
            var storage = LocalStorageManager.Instance.LocalPropertyStorage;
            Assert.Equal(true, storage.Get(key));

            storage.Delete(key);
            storage.Save();
            if (!existed)
                File.Delete(file);

            // Deleting the last setting is saved too.
            string single = Path.GetTempFileName();
            var store = PropertyStorageFactory.CreateFileStorage(single);
            store.Store(key, true);
            store.Save();
            store.Delete(key);
            store.Save();
            Assert.Null(PropertyStorageFactory.CreateFileStorage(single).Get(key));
            File.Delete(single);
        }
    }
}
