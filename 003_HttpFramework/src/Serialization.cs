using System.Buffers.Text;
using ProtoBuf.Meta;

namespace HttpFramework
{
    /// <summary>A handler's protobuf fields as the URL-safe base64 payload of its URL.</summary>
    public static class Serialization
    {
        public static string Serialize(object value)
        {
            using var stream = new MemoryStream();
            RuntimeTypeModel.Default.Serialize(stream, value);
            return Base64Url.EncodeToString(stream.ToArray());
        }

        public static object Deserialize2(Type type, string value)
        {
            using var stream = new MemoryStream(Base64Url.DecodeFromChars(value));
            return RuntimeTypeModel.Default.Deserialize(stream, null, type);
        }

        /// <summary>
        /// A posted form as an object of type T: each public field from the value of its name; an array
        /// field from the names with an index, "Items[0].Key", "Items[1].Key" ... (as many as the highest
        /// index says; an element whose fields were not posted keeps their defaults). An empty value is none.
        /// </summary>
        public static T Parse<T>(Microsoft.AspNetCore.Http.IFormCollection form) where T : new() => (T)Parse(typeof(T), form, "");

        static object Parse(Type type, Microsoft.AspNetCore.Http.IFormCollection form, string prefix)
        {
            var value = Activator.CreateInstance(type);
            foreach (var field in type.GetFields())
            {
                var name = prefix + field.Name;
                if (field.FieldType.IsArray)
                {
                    var count = form.Keys.Select(x => System.Text.RegularExpressions.Regex.Match(x, "^" + System.Text.RegularExpressions.Regex.Escape(name) + @"\[(\d+)\]"))
                        .Where(x => x.Success).Select(x => int.Parse(x.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
                    var array = Array.CreateInstance(field.FieldType.GetElementType(), count);
                    for (var i = 0; i < count; i++)
                        array.SetValue(Parse(field.FieldType.GetElementType(), form, $"{name}[{i}]."), i);
                    field.SetValue(value, array);
                }
                else if (form.TryGetValue(name, out var text) && !string.IsNullOrEmpty(text))
                    field.SetValue(value, System.ComponentModel.TypeDescriptor.GetConverter(field.FieldType).ConvertFromInvariantString(text.ToString()));
            }
            return value;
        }
    }
}
