/*
 * Tests of the SoltaTix library: the view data from SoltaTix.ini, the installer steps as far as
 * this machine lets them go, and the Tormera server API against a local listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using SoltaTixManaged;
using Xunit;

namespace SoltaTix.Tests
{
    public class SoltaTixTests
    {
        /// <summary>A local HTTP listener that answers every request with the handler.</summary>
        sealed class Listener : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string BaseUri;

            public Listener(Action<HttpListenerContext> handler)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                BaseUri = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(BaseUri);
                listener.Start();
                // Own threads, since the handlers block and the client's requests need the thread pool.
                new Thread(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        new Thread(() =>
                        {
                            try { handler(context); context.Response.Close(); } catch (Exception) { }
                        }) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { listener.Close(); }
        }

        static void Answer(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static ConfigFile LoadConfig(string settings)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[SoltaTix]\r\n" + settings);
            try
            {
                return ConfigFile.loadConfigFile(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>Makes the steps for a fresh install; the current step is static, so it starts over.</summary>
        static InstallerSteps NewSteps(string settings, string archive, bool skipDownload, Action<ExitReason> exit)
        {
            typeof(InstallerSteps).GetProperty("currentStep").SetValue(null, InstallStep.Undefined);
            ConfigFile configFile = LoadConfig(settings);
            CiceApp iceApp = new CiceApp();
            ViewDependentData.createInstance(configFile, iceApp.getProductGeneration());
            return new InstallerSteps(iceApp, Path.GetTempPath(), archive, skipDownload, new InstallerLoggingAPI()) { actionExitInstaller = exit };
        }

        static ExitReason? TickUntilExit(InstallerSteps steps, Func<ExitReason?> exitReason)
        {
            for (int tick = 0; tick < 200 && exitReason() == null; tick++)
            {
                steps.onTimerTick();
                Thread.Sleep(50);
            }
            return exitReason();
        }

        [Fact]
        public void ViewDataFollowsTheConfiguredView()
        {
            ViewDependentData.createInstance(LoadConfig("TormeraView=TormeraOne\r\nIsVelmeDexPartner=1"), "2022");
            Assert.Equal("Setup_VelmeDex.msi", ViewDependentData.Instance.MsiFileName);
            Assert.Equal("VelmeDex COPY Oceans XStream", ViewDependentData.Instance.ProductName_ChooseFolderText);
            Assert.EndsWith(@"Tormera\Tormera 2022", ViewDependentData.Instance.DefaultInstallFolder);

            ViewDependentData.createInstance(LoadConfig("TormeraView=2"), "2022");
            Assert.Equal("Tormera Play", ViewDependentData.Instance.ProductName);
            Assert.Equal("Setup_TormeraPlay.msi", ViewDependentData.Instance.MsiFileName);
            Assert.Equal("Image_installWizard_header_bg_play", ViewDependentData.Instance.HeaderImageResId);

            ViewDependentData.createInstance(LoadConfig("TormeraView=TVRecorder"), "2022");
            Assert.Equal("Tormera TV Recorder", ViewDependentData.Instance.ProductName);
            Assert.EndsWith(@"Tormera\TVRecorder 2022", ViewDependentData.Instance.DefaultInstallFolder);
        }

        [Fact]
        public void StepsExtractTheArchiveAndEndWhereWindowsInstallerIsMissing()
        {
            // The archive unpacks like the self-extractor: -d"folder" -s
            string archive = Path.Combine(Path.GetTempPath(), "SoltaTixTestArchive.sh");
            File.WriteAllText(archive, "#!/bin/sh\ndir=$(printf '%s' \"${1#-d}\" | tr '\\\\' '/')\n" +
                "echo msi > \"$dir/Setup_Tormera.msi\"\n" +
                "for f in dotNet_setup.exe vcredist.exe; do printf '#!/bin/sh\\nexit 0\\n' > \"$dir/$f\"; chmod +x \"$dir/$f\"; done\n");
            Process.Start("chmod", "+x " + archive).WaitForExit();
            ExitReason? exit = null;
            var steps = NewSteps("TormeraView=TormeraOne\r\nProductVersion=2022.1.0", archive, true, reason => exit = reason);
            steps.setStepDisplayTextAndProgress(InstallStep.MSIInProgress, 90, "Installing");

            Assert.Equal(ExitReason.CannotStartMSIInstaller, TickUntilExit(steps, () => exit));
            Assert.Equal(InstallStep.MSIInProgress, InstallerSteps.currentStep);
            Assert.Equal("Installing", steps.CurrentStepInfo);
            string extracted = Path.Combine(Path.GetTempPath(), "Tormera", "TempSFX");
            Assert.Contains("ImportFromOlderTormera=true", File.ReadAllText(Path.Combine(extracted, "ProductPaths.ini")));

            steps.cleanup();
            Assert.False(Directory.Exists(extracted));
            File.Delete(archive);
        }

        [Fact]
        public void DownloadedArchiveWithoutSignatureOrThatCannotBeWrittenCannotBeUsed()
        {
            string query = null;
            using (var listener = new Listener(context => { query = context.Request.Url.Query; Answer(context, 200, "not a signed archive"); }))
            {
                string archive = Path.GetTempFileName();
                ExitReason? exit = null;
                string settings = "TormeraView=Radio\r\nProductVersion=2022.1.0\r\nDownloadServer=" + listener.BaseUri.TrimEnd('/');
                var steps = NewSteps(settings, archive, false, reason => exit = reason);

                Assert.Equal(ExitReason.CannotDownloadArchive, TickUntilExit(steps, () => exit));
                Assert.Contains("view=3&", query);
                Assert.Contains("package=2022&", query);
                Assert.False(File.Exists(archive));

                // An archive path whose folder is missing ends the step instead of waiting forever.
                exit = null;
                steps = NewSteps(settings, Path.Combine(Path.GetTempPath(), "SoltaTixNoSuchFolder", "setup.exe"), false, reason => exit = reason);
                Assert.Equal(ExitReason.CannotDownloadArchive, TickUntilExit(steps, () => exit));
            }
        }

        [Fact]
        public void CancelDuringDownloadEndsCanceled()
        {
            var requested = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            using (var listener = new Listener(context =>
            {
                context.Response.ContentLength64 = 1 << 20;
                context.Response.OutputStream.Write(new byte[1024], 0, 1024);
                context.Response.OutputStream.Flush();
                requested.Set();
                release.Wait(10000);
            }))
            {
                ExitReason? exit = null;
                var steps = NewSteps("DownloadServer=" + listener.BaseUri.TrimEnd('/'), Path.GetTempFileName(), false, reason => exit = reason);
                steps.onTimerTick();
                Assert.Equal(InstallStep.DownloadInProgress, InstallerSteps.currentStep);
                Assert.True(requested.Wait(10000));

                steps.cancelInstaller();
                Assert.Equal(ExitReason.Canceled, exit);
                release.Set();
            }
        }

        class Api : TormeraServerBaseAPI
        {
            Api(TormeraServerBaseAPI apiBase) : base(apiBase) { }
            public static TormeraServerBaseAPI Get(string path, NameValueCollection query) { return GET("recommendations", path, query); }
            public static TormeraServerBaseAPI Post(string path, Dictionary<string, object> body) { return POST("wishes", path, body, true); }
            public static TormeraServerBaseAPI PostText(string path, string text) { return POSTText("wishes", path, text, false); }
            public static TormeraServerBaseAPI PostValues(string path, NameValueCollection values) { return POST_WithNameValueCollection("wishes", path, values); }
        }

        class SessionCreator : TormeraServerBaseAPI.ISessionCreator
        {
            public readonly List<SessionData> Rediscoveries = new List<SessionData>();
            public bool Fail;
            public void onErrorNeedsRediscovery(SessionData sessionData)
            {
                Rediscoveries.Add(sessionData);
                if (Fail)
                    throw new InvalidOperationException("no server found");
            }
        }

        class ConnectionStatus : IServerConnectionStatus
        {
            public string Told;
            public void setServerConnectionAvailable(bool available, string sessionId) { Told = available + " " + sessionId; }
        }

        static SessionData StartSession(Listener listener)
        {
            var session = new SessionData(listener.BaseUri, "S-1", string.Empty);
            TormeraServerBaseAPI.SetCurrentSession(session);
            return session;
        }

        [Fact]
        public void GetCarriesSessionAndApiVersionAndParsesTheReply()
        {
            Uri url = null;
            string signature = null;
            using (var listener = new Listener(context =>
            {
                url = context.Request.Url;
                signature = context.Request.Headers["X-Tormera-Signature"];
                Answer(context, 200, "{\"items\":[1,2],\"name\":\"radio\"}");
            }))
            {
                var status = new ConnectionStatus();
                TormeraServerBaseAPI.ServerConnectionStatus = status;
                StartSession(listener);
                TormeraServerBaseAPI.ServerConnectionStatus = null;
                Assert.Equal("True S-1", status.Told);

                var reply = Api.Get("dashboard", new NameValueCollection { { "page", "2" } }).Request() as Dictionary<string, object>;

                Assert.Equal("radio", reply["name"]);
                Assert.Equal("/recommendations/dashboard", url.AbsolutePath);
                Assert.Equal("?page=2&sessionid=S-1&apiversion=3.0", url.Query);
                Assert.NotNull(signature);
            }
        }

        [Fact]
        public void GzipPostSendsTheJsonBody()
        {
            string encoding = null, body = null;
            using (var listener = new Listener(context =>
            {
                encoding = context.Request.Headers["Content-Encoding"];
                using (var reader = new StreamReader(new GZipStream(context.Request.InputStream, CompressionMode.Decompress)))
                    body = reader.ReadToEnd();
                Answer(context, 200, "{}");
            }))
            {
                StartSession(listener);
                var api = Api.Post("wishlist", new Dictionary<string, object> { { "title", "Jazz" }, { "count", 3 } });
                api.Request();

                Assert.Null(api.Error);
                Assert.Equal("gzip", encoding);
                Assert.Equal("{\"title\":\"Jazz\",\"count\":3}", body);
            }
        }

        [Fact]
        public async Task TextAndNameValuePostsSendTheirValuesUnchanged()
        {
            string body = null;
            using (var listener = new Listener(context =>
            {
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                Answer(context, 200, "{}");
            }))
            {
                StartSession(listener);
                var text = Api.PostText("wishlist", "Jazz & Blues");
                await text.RequestAsync();
                Assert.Null(text.Error);
                Assert.Equal("Jazz & Blues", body);

                var values = Api.PostValues("wishlist", new NameValueCollection { { "title", "a+b %2B" } });
                values.Request();
                Assert.Null(values.Error);
                Assert.Contains("\"title\":\"a+b %2B\"", body);
            }
        }

        [Fact]
        public void ErrorBodyBecomesServerError()
        {
            int apiErrors = 0;
            Action onApiError = () => apiErrors++;
            TormeraServerBaseAPI.OnApiErrorDetected += onApiError;
            try
            {
                using (var listener = new Listener(context => Answer(context, 400,
                    "{\"type\":\"custom\",\"errorno\":42,\"description\":\"Too many wishes\",\"erroraction\":\"none\",\"limit\":\"10\",\"value\":\"11\"}")))
                {
                    StartSession(listener);
                    var api = Api.Get("wishes", null);

                    Assert.Null(api.Request());
                    Assert.Equal(HttpStatusCode.BadRequest, api.Error.HttpStatusCode);
                    Assert.True(api.Error.IsCustomError);
                    Assert.Equal(42, api.Error.ErrorNumber);
                    Assert.Equal("Too many wishes", api.Error.Description);
                    Assert.Equal("none", api.Error.Action);
                    Assert.Equal("10", api.Error.ExceededLimit);
                    Assert.Equal("11", api.Error.ExceedingValue);
                    Assert.Equal(1, apiErrors);
                }
            }
            finally
            {
                TormeraServerBaseAPI.OnApiErrorDetected -= onApiError;
            }
        }

        [Fact]
        public void UnavailableServerAsksForRediscoveryOnce()
        {
            var creator = new SessionCreator();
            TormeraServerBaseAPI.sessionCreator = creator;
            try
            {
                using (var listener = new Listener(context => Answer(context, 503, "busy")))
                {
                    SessionData session = StartSession(listener);
                    var api = Api.Get("dashboard", null);
                    api.Request();

                    Assert.Equal(HttpStatusCode.ServiceUnavailable, api.Error.HttpStatusCode);
                    Assert.Equal(new[] { session }, creator.Rediscoveries);

                    // A creator that throws does not block the rediscoveries after it.
                    creator.Fail = true;
                    Assert.Throws<InvalidOperationException>(() => Api.Get("dashboard", null).Request());
                    Assert.Throws<InvalidOperationException>(() => Api.Get("dashboard", null).Request());
                    Assert.Equal(3, creator.Rediscoveries.Count);
                }
            }
            finally
            {
                TormeraServerBaseAPI.sessionCreator = null;
            }
        }
    }
}
