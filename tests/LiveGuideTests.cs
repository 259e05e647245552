/*
 * Live Guide: ContextMappingManager as LaunchManager creates it (network source) turning context
 * codes into operations, screen, error and path from a mapping table in the download cache or
 * downloaded, and the S3 loader reporting a missing table. The mapping store is a local listener
 * set through the app.dat setting MappingStoreUri; it serves the table of Ellemex Video alone.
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

        private readonly TcpListener store;
        private readonly SynchronizationContext oldContext;
        private readonly PumpedContext context = new PumpedContext();
        private readonly string cacheFolder;
        private readonly string[] cached;
        private readonly AutoResetEvent storeHit = new AutoResetEvent(false);

        public LiveGuideTests()
        {
            LocalStorageManager.InitLocalStorageManager();
            // The loader's download continuation is scheduled on the caller's synchronization context.
            oldContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            store = new TcpListener(IPAddress.Loopback, 0);
            store.Start();
            store.BeginAcceptTcpClient(Serve, null);
            LocalStorageManager.Instance.LocalPropertyStorage.Store("MappingStoreUri", "http://127.0.0.1:" + ((IPEndPoint)store.LocalEndpoint).Port + "/");
            cacheFolder = Path.Combine(LocalStorageManager.Instance.LocalStoragePath, "MappingTables");
            Directory.CreateDirectory(cacheFolder);
            cached = Directory.GetFiles(cacheFolder);
        }

        private void Serve(IAsyncResult ar)
        {
            try
            {
                using (var client = store.EndAcceptTcpClient(ar))
                {
                    store.BeginAcceptTcpClient(Serve, null);
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    string request = System.Text.Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    string reply = request.StartsWith("GET /LiveGuide/EllemexVideo/NV_Mapping_en-us.xml ")
                        ? "HTTP/1.1 200 OK\r\nContent-Length: " + table.Length + "\r\nConnection: close\r\n\r\n" + table
                        : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                    var bytes = System.Text.Encoding.ASCII.GetBytes(reply);
                    stream.Write(bytes, 0, bytes.Length);
                }
                storeHit.Set();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            LocalStorageManager.Instance.LocalPropertyStorage.Delete("MappingStoreUri");
            SynchronizationContext.SetSynchronizationContext(oldContext);
            store.Stop();
            // The seeded and the downloaded tables.
            foreach (var file in Directory.GetFiles(cacheFolder))
                if (Array.IndexOf(cached, file) < 0)
                    File.Delete(file);
        }

        /// <summary>Puts the table in the download cache under the name HttpFileDownloader gives it.</summary>
        private void SeedCache(string formalName, string language)
        {
            var uri = (string)typeof(ContextMappingLoaderFromS3)
                .GetMethod("GetMappingTableDownloadUri", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { formalName, language });
            string name = string.Format("{0}_Mapping_{1}.xml", Helper.MappingNameHelper.MapAppFormalName2Abbrevitation(formalName), language);
            string path = Path.Combine(cacheFolder, string.Format("{0}_{1}_{2}.cache", name,
                new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero).Ticks.ToString("X02"), uri.GetHashCode().ToString("X02")));
            File.WriteAllText(path, table);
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

            // The refresh download of the cached table went to the store; nothing was waiting for
            // it, so it adds no event.
            Assert.True(context.RunUntil(() => storeHit.WaitOne(0)));
            context.RunUntil(() => false, 2000);
            Assert.Equal(3, events.Count);
        }

        [Fact]
        public void DownloadedTableAnswersCodesAndMissingTableEndsLoadingWithError()
        {
            ContextMappingManager.CreateContextMappingManager(ContextMappingSource.Network);
            var manager = ContextMappingManager.Instance;
            var events = Listen(manager);
            Assert.True(manager.SwitchContext("Ellemex Recode", "1.0", "fr-FR", null));

            manager.AddContext("01000000000000", null, null);
            Assert.True(events[0].IsLoading);
            Assert.True(context.RunUntil(() => events.Count > 1));
            Assert.True(events[1].IsLoadingFailed);
            Assert.Equal(404, events[1].FailedReason.ErrorCode);
            Assert.Equal("Online mapping table of Ellemex Recode", events[1].FailedReason.Uri);

            // The store serves this table: the waiting code is shown when it arrives, and a code
            // sent after it gets its operations and screen.
            Assert.True(manager.SwitchContext(app, "1.0", "en-US", null));
            manager.AddContext("01000000000000", null, null);
            Assert.True(events[2].IsLoading);
            Assert.True(context.RunUntil(() => events.Count > 3));
            Assert.Equal(new[] { "Edit" }, events[3].Opertations.ConvertAll(o => o.Name));
            manager.AddContext("01020300050000", null, null);
            Assert.Equal(new[] { "Edit", "Trim", "Cut" }, events[4].Opertations.ConvertAll(o => o.Name));
            Assert.Equal("Timeline", events[4].Screen.Name);
        }
    }
}
