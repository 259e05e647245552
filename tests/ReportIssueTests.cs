/*
 * Report Issue and Feedback: the ReportIssue module's submission of a filled-in report and of a
 * feedback with its attachment to the support service (a local listener set in the app storage),
 * a refused submission, and ModuleLoader's check of the module against ModuleList.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using brataza.contextmapping;
using brataza.Helper;
using brataza.ReportIssue;
using brataza.Screenshot;
using Xunit;

namespace brataza.Tests
{
    public class ReportIssueTests
    {
        /// <summary>The vendor's support service on this machine: answers one POST with the given status.</summary>
        class SupportServiceListener : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly Task<string> body;

            public SupportServiceListener(int status)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Uri = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/tickets/";
                probe.Stop();
                listener.Prefixes.Add(Uri);
                listener.Start();
                body = Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    string text;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        text = context.Request.HttpMethod + " " + context.Request.ContentType + "\n" + reader.ReadToEnd();
                    }
                    context.Response.StatusCode = status;
                    context.Response.Close();
                    return text;
                });
            }

            public string Uri { get; private set; }

            public string Body { get { return body.Wait(TimeSpan.FromSeconds(10)) ? body.Result : null; } }

            public void Dispose()
            {
                listener.Close();
            }
        }

        static SupportService CreateService(string uri)
        {
            var storage = PropertyStorageFactory.CreateFileStorage(Path.Combine(Path.GetTempPath(), "h7-app-" + Guid.NewGuid().ToString("N") + ".dat"));
            storage.Store(SupportService.SupportServiceUriKey, uri);
            return new SupportService(storage, AppLoggerWrapper.Instance);
        }

        static AssistContext Context(string attachment)
        {
            return new AssistContext()
            {
                Application = "EllemexPhoto",
                Version = "12.0.1",
                Product = "Ellemex 2019",
                ContextPath = @"EllemexPhoto\Edit\Crop",
                ContextScreen = new ContextScreen() { Name = "CropScreen", Value = "07" },
                ContextError = new ContextError() { Name = "DiskFull", Value = "4711" },
                AttachmentPath = attachment
            };
        }

        [Fact]
        public void ReportWithLiveGuideContextReachesSupportServiceWithEveryField()
        {
            using (var service = new SupportServiceListener(200))
            {
                var report = new IssueReport() { Kind = IssueReport.ReportIssueKind, Email = "user@example.org", Description = "Crop hangs", Language = "de-DE" };
                report.FillFrom(Context(null));

                var result = CreateService(service.Uri).SubmitAsync(report).Result;

                Assert.True(result.IsSucceeded);
                var body = service.Body;
                Assert.StartsWith("POST multipart/form-data", body);
                foreach (var field in new[] { "Kind", "Product", "Application", "Version", "ContextPath", "Screen", "Error", "Email", "Description", "Language" })
                {
                    Assert.Contains("name=" + field, body);
                }
                foreach (var value in new[] { "ReportIssue", "Ellemex 2019", "EllemexPhoto", "12.0.1", @"EllemexPhoto\Edit\Crop", "07 CropScreen", "4711 DiskFull", "user@example.org", "Crop hangs", "de-DE" })
                {
                    Assert.Contains(value, body);
                }
            }
        }

        [Fact]
        public void FeedbackReachesSupportServiceWithItsAttachment()
        {
            var attachment = Path.Combine(Path.GetTempPath(), "h7-feedback-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(attachment, "attached log line");
            try
            {
                using (var service = new SupportServiceListener(200))
                {
                    var report = new IssueReport() { Kind = IssueReport.FeedbackKind, Description = "Nice crop tool" };
                    report.FillFrom(Context(attachment));

                    var result = CreateService(service.Uri).SubmitAsync(report).Result;

                    Assert.True(result.IsSucceeded);
                    var body = service.Body;
                    foreach (var value in new[] { "name=Kind", "Feedback", "EllemexPhoto", "Ellemex 2019", "Nice crop tool", "name=Attachment", Path.GetFileName(attachment), "attached log line" })
                    {
                        Assert.Contains(value, body);
                    }
                    Assert.DoesNotContain("name=Email", body);
                }
            }
            finally
            {
                File.Delete(attachment);
            }
        }

        [Fact]
        public void ProductTextAndFormContentKeepEveryValue()
        {
            // The supported products reach the module as "Name=...;Id=..." text.
            var product = new SupportedProduct { Name = "Ellemex 13 a=b", Id = "1036" };
            Assert.Equal("Ellemex 13 a=b", ObjectConvert.FromString<SupportedProduct>(product.FromObject()).Name);

            Assert.Equal("Name=a%20b&Count=3", Commons.ToHtmlEncodeString(new { Name = "a b", Count = 3 }));
        }

        [Fact]
        public void ClipboardHtmlHoldsTheDocumentOnceWithUtf8FragmentOffsets()
        {
            var convert = typeof(ClipboardHelper).GetMethod("ConvertToWindowsFormat", BindingFlags.NonPublic | BindingFlags.Static);
            string html = (string)convert.Invoke(null, new object[] { "<html lang=\"en\"><body>Hi \U0001F600!</body></html>" });

            Assert.Single(Regex.Matches(html, "<html lang"));
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            int start = int.Parse(Regex.Match(html, @"StartFragment:(\d+)").Groups[1].Value);
            int end = int.Parse(Regex.Match(html, @"EndFragment:(\d+)").Groups[1].Value);
            Assert.Equal("Hi \U0001F600!", Encoding.UTF8.GetString(bytes, start, end - start));
        }

        [Fact]
        public void RefusedSubmissionIsReportedAsFailure()
        {
            using (var service = new SupportServiceListener(503))
            {
                var report = new IssueReport() { Kind = IssueReport.ReportIssueKind, Product = "Ellemex 2019", Email = "user@example.org", Description = "Crop hangs" };

                var result = CreateService(service.Uri).SubmitAsync(report).Result;

                Assert.False(result.IsSucceeded);
                Assert.Equal(ErrorType.HttpError, result.Error.ErrorType);
                Assert.Equal(503, result.Error.ErrorCode);
                Assert.Equal(service.Uri, result.Error.Uri);
            }
        }

        [Fact]
        public void ModuleLoaderLoadsModuleWhoseNameAndFileVersionMatchModuleList()
        {
            LocalStorageManager.InitLocalStorageManager();
            var target = Path.Combine(LocalStorageManager.Instance.LocalStoragePath, "ReportIssue.dll");
            File.Copy(typeof(ReportIssueManager).Assembly.Location, target, true);
            try
            {
                var assembly = ModuleLoader.LoadModule("ReportIssue, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");

                Assert.NotNull(assembly);
                Assert.Equal(target, assembly.Location);
                Assert.NotNull(assembly.GetType("brataza.ReportIssue.ReportIssueManager"));
            }
            finally
            {
                File.Delete(target);
            }
        }

        [Fact]
        public void ModuleLoaderRejectsModuleWhoseFileVersionDiffersFromModuleList()
        {
            // A ReportIssue.dll whose file version is not the one ModuleList names.
            var folder = Path.Combine(Path.GetTempPath(), "h7-module-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var name = new AssemblyName("ReportIssue") { Version = new Version(1, 0, 0, 0) };
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, System.Reflection.Emit.AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule("ReportIssue", "ReportIssue.dll");
            builder.SetCustomAttribute(new System.Reflection.Emit.CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "0.9.0.0" }));
            builder.DefineVersionInfoResource();
            builder.Save("ReportIssue.dll");
            var path = Path.Combine(folder, "ReportIssue.dll");
            var validate = typeof(ModuleLoader).GetMethod("ValidateModule", BindingFlags.NonPublic | BindingFlags.Static);

            try
            {
                Assert.False((bool)validate.Invoke(null, new object[] { AssemblyName.GetAssemblyName(path), path, "ReportIssue, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null" }));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
