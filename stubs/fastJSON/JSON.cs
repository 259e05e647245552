/*
 * Stand-in for fastJSON (JSON.Instance), which no package registry serves: only the members the
 * Tormera server API calls, handing on to the framework's JavaScriptSerializer
 * (System.Web.Extensions). Objects parse to Dictionary<string, object>, arrays to object[].
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace fastJSON
{
    public class JSON
    {
        public static readonly JSON Instance = new JSON();

        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public object Parse(string json)
        {
            return serializer.DeserializeObject(json);
        }

        public object ToObject(string json)
        {
            return Parse(json);
        }

        // Writes no type extensions ($type and the like), whatever enableSerializerExtensions says.
        public string ToJSON(object obj, bool enableSerializerExtensions)
        {
            return serializer.Serialize(obj);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions, bool enableFastGuid, bool enableOptimizedDatasetSchema, bool serializeNullValues)
        {
            return serializer.Serialize(serializeNullValues ? obj : withoutNullValues(obj));
        }

        private static object withoutNullValues(object obj)
        {
            IDictionary<string, object> dictionary = obj as IDictionary<string, object>;
            return dictionary == null ? obj : dictionary.Where(entry => entry.Value != null).ToDictionary(entry => entry.Key, entry => withoutNullValues(entry.Value));
        }
    }
}
