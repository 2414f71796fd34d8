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
    }
}
