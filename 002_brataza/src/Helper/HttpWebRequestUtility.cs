/*
 * Sends a POST with a text body and the given headers through HttpWebRequest and hands back the
 * response for the caller to read, or null when the request fails (the translator's call).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace brataza.Helper
{
    static class HttpWebRequestUtility
    {
        private const string tag = "HttpWebRequestUtility";

        public static HttpWebResponse CreatePostHttpResponse(string url, string body, Encoding encoding, Dictionary<string, string> headers, int timeout)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = timeout;
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // Content-Type is a restricted header that HttpWebRequest sets itself.
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            request.ContentType = header.Value;
                        else
                            request.Headers[header.Key] = header.Value;
                    }
                }

                byte[] data = encoding.GetBytes(body ?? string.Empty);
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception e)
            {
                Logger.Error($"Post on {url} failed. {e}", tag);
                return null;
            }
        }
    }
}
