using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers;

/// <summary>
/// Writes records as the program stores them: only their protobuf members (those of the record, of its
/// bases and of its parts), none of the values they compute.
/// </summary>
sealed class CustomContractResolver : DefaultContractResolver
{
    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
        base.CreateProperties(type, memberSerialization).Where(x => x.AttributeProvider!.GetAttributes(typeof(ProtoMemberAttribute), true).Count != 0).ToList();
}
