/*
 * Converts objects to and from a flat "Name=value;Name=value" string using reflection over public
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using brataza;

namespace brataza.Helper
{
    static class ObjectConvert
    {
        private static readonly char[] spArray = ";".ToArray();
        private static readonly char[] spEqualArray = "=".ToArray();
        private const string sp = ";";

        /// <summary>
        /// Writes only string properties with non-null values; for example, Title="a" and Lang="en"
        /// give "Title=a;Lang=en". Other property types are dropped.
        /// </summary>
        public static string FromObject(this object obj)
        {
            var properties = obj.GetType().GetProperties().Where(prop => prop.PropertyType == typeof(string) && prop.GetValue(obj) != null);
            return string.Join(sp, properties.Select(p => string.Format("{0}={1}", p.Name, p.GetValue(obj))));
        }

        /// <summary>
        /// Each ';' group is split at its first '=' only, so a value may contain '='. Unknown names
        /// are ignored, and name matching is case-sensitive.
        /// </summary>
        public static T FromString<T>(string s) where T : new()
        {
            var groups = s.Split(spArray, StringSplitOptions.RemoveEmptyEntries);
            var obj = new T();
            var properties = obj.GetType().GetProperties();
            foreach (var group in groups)
            {
                var items = group.Split(spEqualArray, 2, StringSplitOptions.RemoveEmptyEntries);
                var prop = properties.FirstOrDefault(p => p.Name == items[0]);
                if (prop != null)
                {
                    // Properties that are not string or IEnumerable<string> are skipped with a
                    // warning instead of failing.
                    if (prop.PropertyType != typeof(string) && prop.PropertyType != typeof(IEnumerable<string>))
                    {
                        Logger.Warn("Only string type property is supported by ObjectConvert", "general");
                        continue;
                    }

                    if (items.Length > 1)
                    {
                        if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(obj, items[1]);
                        }
                        else
                        {
                            // IEnumerable<string> values are comma lists stored as List<string>;
                            // "Tags=a,,b" gives a and b.
                            var values = items[1].Split(",".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                            prop.SetValue(obj, values.ToList());
                        }
                    }
                    else
                    {
                        // "Title=" splits to just the name because empty entries are removed, so
                        // the property is set to null.
                        prop.SetValue(obj, null);
                    }
                }
            }

            return obj;
        }
    }
}
