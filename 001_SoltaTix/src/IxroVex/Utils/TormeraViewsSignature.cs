/*
 * The signature headers of a Tormera server request: a timestamp, a nonce and the SHA-256 of the
 * absolute URL with both, so the server can tell a request from a replayed or altered one.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace IxroVex.Utils
{
    public class TormeraViewsSignature
    {
        private readonly string url;
        private readonly string timestamp;
        private readonly string nonce;

        // A null timestamp or nonce is made here: the current UTC time and a new GUID.
        public TormeraViewsSignature(string url, string timestamp, string nonce)
        {
            this.url = url;
            this.timestamp = timestamp ?? DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            this.nonce = nonce ?? Guid.NewGuid().ToString("N");
        }

        public WebHeaderCollection GetAuthentificationHeader()
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(url + "\n" + timestamp + "\n" + nonce));
                WebHeaderCollection headers = new WebHeaderCollection();
                headers.Add("X-Tormera-Timestamp", timestamp);
                headers.Add("X-Tormera-Nonce", nonce);
                headers.Add("X-Tormera-Signature", string.Concat(hash.Select(b => b.ToString("x2"))));
                return headers;
            }
        }
    }
}
