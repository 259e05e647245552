using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using brataza.Helper;
using HttpServer;
using Xunit;

namespace brataza.Tests
{
    public class HttpServerTests
    {
        class EchoApi : IAPIDefinition
        {
            public string Uri { get { return "/TestEcho"; } }

            public HttpResponseData CallApi(HttpRequestData httpData)
            {
                var body = new MemoryStream(Encoding.UTF8.GetBytes(httpData.Method + " " + httpData.Uri.Query));
                return new HttpResponseData { Status = 200, ContentType = "text/plain", ContentLength = body.Length, Body = body };
            }
        }

        class FailingApi : IAPIDefinition
        {
            public string Uri { get { return "/TestFail"; } }

            public HttpResponseData CallApi(HttpRequestData httpData)
            {
                throw new InvalidOperationException("handler failed");
            }
        }

        /// <summary>Starts the shared server once and returns the base address it answers on.</summary>
        internal static string StartServer()
        {
            lock (typeof(HttpServerTests))
            {
                if (baseUri == null)
                {
                    Server.Instance.ReqRespHandler.RegisterApi(new EchoApi());
                    Server.Instance.StartServer();
                    foreach (int port in Constants.listenPorts)
                    {
                        var uri = "http://localhost:" + port;
                        try
                        {
                            using (var client = new HttpClient())
                            {
                                if (client.GetAsync(uri + "/TestEcho").Result.StatusCode == HttpStatusCode.OK)
                                {
                                    baseUri = uri;
                                    break;
                                }
                            }
                        }
                        catch (System.AggregateException)
                        {
                        }
                    }
                }
                return baseUri;
            }
        }
        private static string baseUri;

        [Fact]
        public void RegisteredApiAnswersAndUnknownPathIsNotFoundAndFailingApiIsAnError()
        {
            string uri = StartServer();
            Assert.NotNull(uri);
            Server.Instance.ReqRespHandler.RegisterApi(new FailingApi());
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                var ok = client.GetAsync(uri + "/testecho?a=1").Result;
                Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
                Assert.Equal("GET ?a=1", ok.Content.ReadAsStringAsync().Result);

                var missing = client.GetAsync(uri + "/NoSuchApi").Result;
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);

                // A handler that throws answers 500 instead of leaving the client waiting.
                Assert.Equal(HttpStatusCode.InternalServerError, client.GetAsync(uri + "/TestFail").Result.StatusCode);
            }
        }
    }
}
