/*
 * Turns an object's public JSON form into a URL query string by serializing it with Json.NET,
 * reparsing it and joining its top-level properties with ampersands. Array elements get bracketed
 * indices, and objects inside arrays are expanded recursively under that indexed name as their
 * prefix.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace HttpFramework
{
    public static class UrlExtensionMethods
    {
        public static string GetQueryString(this object obj, string prefix = "")
        {
            var output = "";

            var json = JsonConvert.SerializeObject(obj);
            // The cast requires the serialized value to be a JSON object.
            var jObj = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(json);

            output = string.Join("&",
                                jObj.Children()
                                    .Cast<Newtonsoft.Json.Linq.JProperty>()
                                    .Where(jp => jp.Value.Type != Newtonsoft.Json.Linq.JTokenType.Object)
                                    .Select(jp =>
                                    {
                                        if (jp.Value.Type == Newtonsoft.Json.Linq.JTokenType.Array)
                                        {
                                            // Only one branch of the ternary runs per element, so
                                            // indices go 0, 1, 2: {a:[1,2]} becomes a[0]=1&a[1]=2
                                            // with encoded brackets.
                                            var count = 0;
                                            return string.Join("&", jp.Value.ToList()
                                                                    .Select(p => p.Type == Newtonsoft.Json.Linq.JTokenType.Object
                                                                        ? GetQueryString(JsonConvert.DeserializeObject(p.ToString()), jp.Name + HttpUtility.UrlEncode("[") + count++ + HttpUtility.UrlEncode("]"))
                                                                        : jp.Name + HttpUtility.UrlEncode("[") + count++ + HttpUtility.UrlEncode("]") + "=" + HttpUtility.UrlEncode(p.ToString())));
                                        }

                                        // Only the value and brackets are URL-encoded; property
                                        // names and the prefix are used as they are.
                                        return $"{(prefix.Length > 0 ? prefix + HttpUtility.UrlEncode("[") + jp.Name + HttpUtility.UrlEncode("]") : jp.Name)}={HttpUtility.UrlEncode(jp.Value.ToString())}";
                                    }));

            return output;
        }
    }
}
