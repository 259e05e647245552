/*
 * Converts an object's public properties to a "name=value;" string and parses such a string back
 * into key/value pairs, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace brataza.Helper
{
    internal sealed class UriParametersGen
    {
        public static string ToString(object obj)
        {
            string parameters = "";
            foreach (var prop in obj.GetType().GetProperties())
            {
                object value = prop.GetValue(obj);
                // Values are written unescaped, so a value containing ';' is cut apart when
                // parsed, and a null value gives "Name=;".
                parameters += string.Format("{0}={1};", prop.Name, value);
            }
            return parameters;
        }

        public static List<KeyValuePair<string, string>> ParseFromString(string parameters)
        {
            List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string,string>>();
            var keyValuesStr = parameters.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var keyValueStr in keyValuesStr)
            {
                var index = keyValueStr.IndexOf('=');
                // Entries without '=' or with nothing after it are dropped, so "A=1;B=;C" yields
                // only (A, 1); splitting at the first '=' turns "U=a=b" into (U, "a=b").
                if (index != -1 && index != keyValueStr.Length - 1)
                {
                    string key = keyValueStr.Substring(0, index);
                    string value = keyValueStr.Substring(index + 1);
                    keyValues.Add(new KeyValuePair<string, string>(key, value));
                }
            }
            return keyValues;
        }
    }
}
