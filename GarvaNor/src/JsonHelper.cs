/*
 * Converts objects to and from JSON with JavaScriptSerializer, creating a new serializer for each
 * call.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace GarvaNor
{
    public class JsonHelper
    {
        public static string ToJson(object obj)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            return ser.Serialize(obj);
        }

        public static T FromJson<T>(string json)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            T ret = serializer.Deserialize<T>(json);
            return ret;
        }

        public static Dictionary<string, object> ToObject(string json)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // DeserializeObject returns a Dictionary only for a JSON object; an array or a plain
            // value fails the as cast and gives null.
            Dictionary<string, object> ret = serializer.DeserializeObject(json) as Dictionary<string, object>;
            return ret;
        }
    }
}
