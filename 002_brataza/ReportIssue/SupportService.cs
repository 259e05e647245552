/*
 * Sends a filled-in IssueReport to the vendor's support service as one multipart/form-data POST:
 * a field for each property that is set and the attachment file, if it exists, as "Attachment".
 * The service address is the app storage setting SupportServiceUri (default below). Any answer
 * but 2xx, and any failure to reach the service, comes back as a failed WebOpeationResult.
 */
using brataza.Helper;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace brataza.ReportIssue
{
    public class SupportService
    {
        const string tag = "SupportService";
        public const string SupportServiceUriKey = "SupportServiceUri";
        const string defaultSupportServiceUri = "https://support.vendor.example/tickets";
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(60);

        IPropertyStorage appStorage;
        IAppLogger appLogger;

        public SupportService(IPropertyStorage appStorage, IAppLogger appLogger)
        {
            this.appStorage = appStorage;
            this.appLogger = appLogger;
        }

        public string ServiceUri
        {
            get
            {
                var uri = appStorage?.Get(SupportServiceUriKey) as string;
                return string.IsNullOrWhiteSpace(uri) ? defaultSupportServiceUri : uri;
            }
        }

        public async Task<WebOpeationResult> SubmitAsync(IssueReport report)
        {
            var result = new WebOpeationResult();
            var uri = ServiceUri;
            try
            {
                using (var client = new HttpClient() { Timeout = timeout })
                using (var content = new MultipartFormDataContent())
                {
                    foreach (var property in typeof(IssueReport).GetProperties())
                    {
                        var value = property.GetValue(report) as string;
                        if (property.Name != "AttachmentPath" && value != null)
                        {
                            content.Add(new StringContent(value), property.Name);
                        }
                    }
                    if (!string.IsNullOrEmpty(report.AttachmentPath) && File.Exists(report.AttachmentPath))
                    {
                        content.Add(new ByteArrayContent(File.ReadAllBytes(report.AttachmentPath)), "Attachment", Path.GetFileName(report.AttachmentPath));
                    }

                    using (var response = await client.PostAsync(uri, content))
                    {
                        result.IsSucceeded = response.IsSuccessStatusCode;
                        if (!result.IsSucceeded)
                        {
                            result.Error = new WebError() { Uri = uri, ErrorType = ErrorType.HttpError, ErrorCode = (int)response.StatusCode, Description = response.ReasonPhrase };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.IsSucceeded = false;
                result.Error = new WebError() { Uri = uri, ErrorType = ErrorType.Network, ErrorCode = ex.HResult, Description = ex.Message };
            }

            if (!result.IsSucceeded)
            {
                appLogger?.Error(string.Format("Can not submit {0} to {1}: {2} {3}", report.Kind, uri, result.Error.ErrorCode, result.Error.Description), tag);
            }
            return result;
        }
    }
}
