/*
 * Static helpers used across the app: Unix-time conversion, null and empty checks as extension
 * methods, regex checks for serial numbers and email addresses, classifying resource-page URIs,
 * percent-encoded app name pairs, registry reads, temp-file creation and form-style encoding of an
 * object's public properties. The members share no state beyond the read-only epoch and the log
 * tag. The registry and temp-file helpers log failures through Logger and return a default value
 * instead of throwing. EncodeAppName and DecodeAppName form a pair, but decoding returns only the
 * first, unescaped segment.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.Collections.Generic;

namespace brataza.Helper
{
    public static class Commons
    {
        private const string tag = "Commons";
        /// <summary>
        /// The kind is Unspecified, and ToUnixTime subtracts it from a UTC value, so it acts as
        /// midnight UTC at the start of 1970.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary> Convert DateTime To Unix Time 
        /// <code>
        /// var unixTime  = Commons.ToUnixTime(DateTime.Now);
        /// </code>
        /// </summary>
        /// <param name="current">current DateTime object</param>
        /// <returns>Seconds from epoch</returns>
        public static Int32 ToUnixTime(DateTime current)
        {
            // The value is converted to UTC first so the local offset does not shift the result,
            // and the cast drops fractional seconds; for example, 90.7 seconds after the epoch
            // gives 90.
            return (Int32)(current.ToUniversalTime().Subtract(Epoch)).TotalSeconds;
        }

        /// <summary> Extend the function of NULL
        /// <code>var isnull = this.txt.Text.IsNull();</code>
        /// </summary>
        /// <param name="obj">The Object to be check</param>
        /// <returns>flase: obj is NOT NULL | true: its NULL </returns>
        public static bool IsNull(this object obj)
        {
            return (obj == null);
        }

        /// <summary>
        /// Extend the function of check Unit String Empty
        /// </summary>
        /// <param name="value">the string value you want to check</param>
        /// <returns>True: value is NULL or Empty String | False: has any value</returns>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            // Trim removes every Unicode whitespace character, so "  \t" counts as empty; as an
            // extension method it can also be called on a null reference.
            return string.IsNullOrEmpty(value) || value.Trim().Length == 0;
        }
        
        internal static bool IsSerialNo(string serialNo)
        {
            // Accepts exactly eight groups of four ASCII letters or digits joined by single
            // hyphens, 39 characters in all; Regex.Match throws ArgumentNullException for a null
            // input.
            Regex regex = new Regex(@"^([0-9a-zA-Z]{4}-){7}[0-9a-zA-Z]{4}$");
            return regex.Match(serialNo).Success;
        }

        /// <summary>
        /// Ignore task exception
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static Task IgnoreExceptions(this Task task)
        {
            // The continuation runs only when the task faulted, not on success or cancellation,
            // and runs synchronously on the completing thread; reading c.Exception marks the fault
            // as observed. The original task is returned rather than the continuation, so awaiting
            // it still throws.
            task.ContinueWith(
                c => 
                { 
                    AggregateException enclosingException = c.Exception;
                    if (enclosingException != null)
                    {
                        Logger.Error(enclosingException.ToString(), tag);
                    }
                },
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        public static bool IsResoucePageUri(Uri uri)
        {
            // An absolute URI counts as a resource page when it starts with the pack application
            // prefix; a relative one counts when its extension is .xaml, such as
            // "NoInternetHttpErrorPage.xaml".
            if (uri.IsAbsoluteUri)
            {
                return uri.AbsoluteUri.StartsWith(Constants.resouceScheme, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                string ext = Path.GetExtension(uri.OriginalString);
                return ext != null && ext.Equals(".xaml", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static string EncodeAppName(string appName, string remoteAddress)
        {
            return string.Format("{0}/{1}", Uri.EscapeDataString(appName), Uri.EscapeDataString(remoteAddress));
        }

        public static string DecodeAppName(string encodedAppName)
        {
            // RemoveEmptyEntries skips a leading slash, so "/x" decodes to "x"; null is returned
            // only for an empty string or one made of slashes alone.
            string[] parts = encodedAppName.Split("/".ToArray(), StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 0 ? Uri.UnescapeDataString(parts[0]) : null;
        }

        public static bool IsEmail(string email)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(email, @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }

        public static T GetRegistryValue<T>(RegistryKey rootKey, string path, string keyName)
        {
            // This default is returned when the key or value is missing or the cast fails, for
            // example null for string and 0 for int.
            T value = default(T);       //Avoid of compile warning
            try
            {
                using (RegistryKey rk = rootKey.OpenSubKey(path))
                {
                    if (rk != null)
                    {
                        // The cast unboxes, so T must match the stored kind exactly (a DWORD value
                        // needs int, not long); a mismatch, or a missing value with a value-type
                        // T, throws and is caught below, leaving the default.
                        value = (T)rk.GetValue(keyName);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(string.Format("GetRegistryValue exception, message: {0}", e.Message), tag);
            }
            return value;
        }

        public static string CreateSystemTempFile()
        {
            string fileName = string.Empty;
            try
            {
                // GetTempFileName creates an empty file with a unique name, and the Temporary
                // attribute is then set on it. If creation fails the empty string is returned; if
                // only the attribute step fails, the created name is still returned.
                fileName = Path.GetTempFileName();
                System.IO.FileInfo info = new System.IO.FileInfo(fileName);
                info.Attributes = FileAttributes.Temporary;
            }
            catch (Exception e)
            {
                Logger.Warn("Unable to create TEMP file or set its attributes: " + e.Message, tag);
            }
            return fileName;
        }

        public static string ToHtmlEncodeString<T>(T data, IEnumerable<string> ignoredProperties = null)
        {
            string formContent = "";
            // Only the public properties of the compile-time type T are read, not those added by a
            // derived runtime type; properties whose value is null are left out entirely.
            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                if (ignoredProperties!=null && ignoredProperties.Contains(prop.Name))
                    continue;

                object value = prop.GetValue(data);
                if (value!=null)
                {
                    string enString = System.Uri.EscapeDataString(value.ToString());
                    formContent += string.Format("{0}={1}&", prop.Name, enString);
                }
            }
            // Removes the trailing separator; properties A=1 and B="x y" give "A=1&B=x%20y", and
            // an object with no non-null properties gives "".
            return formContent.TrimEnd("&".ToCharArray());
        }

        /// <summary>
        /// Non-generic overload; a generic ICollection&lt;T&gt; need not implement ICollection,
        /// hence the separate IsNullorEmptyT.
        /// </summary>
        public static bool IsNullorEmpty(this System.Collections.ICollection coll)
        {
            return (coll == null || coll.Count == 0);
        }

        public static bool IsNullorEmptyT<T>(this ICollection<T> coll)
        {
            return (coll == null || coll.Count == 0);
        }
    }
}
