/*
 * Live Guide: ContextMappingManager as LaunchManager creates it (network source) turning context
 * codes into operations, screen, error and path from a mapping table in the download cache, and
 * the S3 loader reporting a failed download. The downloads go to a local listener set as the
 * https proxy, which refuses them, so no test reaches the mapping store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using brataza.contextmapping;
using Xunit;

namespace brataza.Tests
{
    public class LiveGuideTests : IDisposable
    {
        /// <summary>Runs posted work on the test's thread when pumped, as the UI dispatcher does.</summary>
        class PumpedContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) { queue.Add(() => d(state)); }
            /// <summary>Runs posted work until done holds; false once nothing is posted for idleMs.</summary>
            public bool RunUntil(Func<bool> done, int idleMs = 20000)
            {
                Action a;
                while (!done())
                {
                    if (!queue.TryTake(out a, idleMs)) return false;
                    a();
                }
                return true;
            }
        }

        const string app = "Ellemex Video";
        const string table = @"<Application Name=""Ellemex Video"" version=""1"">
  <Context-Operations>
    <Operation Level=""1"" Name=""Edit"" Value=""1"">
      <Link Type=""Manual"" href=""http://localhost/manual"">Manual</Link>
      <Operation Level=""2"" Name=""Trim"" Value=""02"">
        <Operation Level=""3"" Name=""Cut"" Value=""3"" />
      </Operation>
      <Screens>
        <Screen Name=""Timeline"" Value=""5""><Link Type=""FAQ"" href=""http://localhost/faq"">FAQ</Link></Screen>
      </Screens>
    </Operation>
  </Context-Operations>
  <Context-Errors>
    <Error Name=""Disk full"" Value=""0042"" />
  </Context-Errors>
</Application>";

        private readonly TcpListener proxy;
        private readonly SynchronizationContext oldContext;
        private readonly string oldProxy = Environment.GetEnvironmentVariable("https_proxy");
        private readonly PumpedContext context = new PumpedContext();
        private readonly List<string> seeded = new List<string>();
        private readonly AutoResetEvent proxyHit = new AutoResetEvent(false);

        public LiveGuideTests()
        {
            LocalStorageManager.InitLocalStorageManager();
            // The loader's download continuation is scheduled on the caller's synchronization context.
            oldContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            // A local proxy that answers every request with 502, so each download fails here.
            proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            proxy.BeginAcceptTcpClient(Refuse, null);
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
        }

        private void Refuse(IAsyncResult ar)
        {
            try
            {
                using (var client = proxy.EndAcceptTcpClient(ar))
                {
                    proxy.BeginAcceptTcpClient(Refuse, null);
                    var stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    var reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                }
                proxyHit.Set();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("https_proxy", oldProxy);
            SynchronizationContext.SetSynchronizationContext(oldContext);
            proxy.Stop();
            seeded.ForEach(File.Delete);
        }

        /// <summary>Puts the table in the download cache under the name HttpFileDownloader gives it.</summary>
        private void SeedCache(string formalName, string language)
        {
            var uri = (string)typeof(ContextMappingLoaderFromS3)
                .GetMethod("GetMappingTableDownloadUri", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { formalName, language });
            string name = string.Format("{0}_Mapping_{1}.xml", Helper.MappingNameHelper.MapAppFormalName2Abbrevitation(formalName), language);
            string folder = Path.Combine(LocalStorageManager.Instance.LocalStoragePath, "MappingTables");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, string.Format("{0}_{1}_{2}.cache", name,
                new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero).Ticks.ToString("X02"), uri.GetHashCode().ToString("X02")));
            File.WriteAllText(path, table);
            seeded.Add(path);
        }

        private static List<NewContextAddedEventArg> Listen(ContextMappingManager manager)
        {
            var events = new List<NewContextAddedEventArg>();
            manager.NewContextAdded += (s, e) => events.Add(e);
            return events;
        }

        [Fact]
        public void ContextCodesFromCachedTableBecomeOperationsScreenErrorAndPath()
        {
            SeedCache(app, "en-us");
            ContextMappingManager.CreateContextMappingManager(ContextMappingSource.Network);
            var manager = ContextMappingManager.Instance;
            var events = Listen(manager);

            Assert.False(manager.SwitchContext("Unknown App", "1.0", "en-US", "Ellemex Platinum"));
            Assert.True(manager.SwitchContext(app, "1.0", "en-US", "Ellemex Platinum"));

            manager.AddContext("01020300050042", "message", "Disk full");
            var e = Assert.Single(events);
            Assert.False(e.IsLoading);
            Assert.Equal(new[] { "Edit", "Trim", "Cut" }, e.Opertations.ConvertAll(o => o.Name));
            Assert.Equal("Timeline", e.Screen.Name);
            Assert.Equal("Disk full", e.Error.Name);
            Assert.Equal("Disk full", e.ErrorMsg);
            Assert.Equal(Path.Combine(app, "Edit", "Trim", "Cut", "Timeline"), e.Path);
            Assert.Equal("Ellemex Platinum", e.Product);

            // "00" and "0000" parts mean none: only level 1, no screen, no error.
            manager.AddContext("01000000000000", null, null);
            Assert.Equal(new[] { "Edit" }, events[1].Opertations.ConvertAll(o => o.Name));
            Assert.Null(events[1].Screen);
            Assert.Null(events[1].Error);
            Assert.Equal(Path.Combine(app, "Edit"), events[1].Path);

            // An error alone, with no operation.
            manager.AddContext("00000000000042", null, null);
            Assert.Empty(events[2].Opertations);
            Assert.Equal("Disk full", events[2].Error.Name);
            Assert.Equal(app, events[2].Path);

            // A code that is not 14 characters long is dropped.
            manager.AddContext("0102030005004", null, null);
            Assert.Equal(3, events.Count);

            // The refresh download of the cached table went to the local listener and failed;
            // the table already shown stays, with no error page.
            Assert.True(context.RunUntil(() => proxyHit.WaitOne(0)));
            context.RunUntil(() => false, 2000);
            Assert.Equal(3, events.Count);
        }

        [Fact]
        public void FailedDownloadOfUncachedTableEndsLoadingWithError()
        {
            ContextMappingManager.CreateContextMappingManager(ContextMappingSource.Network);
            var manager = ContextMappingManager.Instance;
            var events = Listen(manager);
            Assert.True(manager.SwitchContext("Ellemex Recode", "1.0", "fr-FR", null));

            manager.AddContext("01000000000000", null, null);
            Assert.True(events[0].IsLoading);
            Assert.True(context.RunUntil(() => events.Count > 1));
            Assert.True(events[1].IsLoadingFailed);
            Assert.Equal("Online mapping table of Ellemex Recode", events[1].FailedReason.Uri);
        }
    }
}
