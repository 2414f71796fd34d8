using System.Reflection;
using System.Runtime.CompilerServices;
using ProtoBuf.Meta;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A record of a business file. Each record class carries a [Guid] naming its type and is a
/// protobuf contract whose own fields take tags 1, 2, 3 ...; the fields of its base classes
/// (Key, Timestamp, Name) take tags from 1000 and are added to the contract of every record.
/// </summary>
public abstract class Object
{
    // Not contracts themselves: MapBaseFields adds these members to each record's contract.
#pragma warning disable PBN0009
    [ProtoMember(1000)] public Guid Key;
    /// <summary>When the record was last saved, in UTC ticks.</summary>
    [ProtoMember(1001)] public long Timestamp;
#pragma warning restore PBN0009

    public static Guid GetGuidByType(Type type) => new(type.GetCustomAttribute<GuidAttribute>()!.Value);

    /// <summary>
    /// A record is its key: two copies of it (the records are read again whenever the cache is
    /// dropped) are one record, one currency or one customer, wherever they are compared or grouped.
    /// </summary>
    public override bool Equals(object obj) => obj is Object other && other.GetType() == GetType() && other.Key == Key;

    public override int GetHashCode() => Key.GetHashCode();

    /// <summary>A copy of the record that shares nothing with it.</summary>
    public Object DeepClone() => (Object)Serializer.NonGeneric.DeepClone(this);

    // protobuf-net maps only the fields a contract class declares itself; this adds those of its
    // base classes (of records, and of document lines). A module initializer, so it
    // is in place before any record is (de)serialized.
#pragma warning disable CA2255
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void MapBaseFields() => RuntimeTypeModel.Default.AfterApplyDefaultBehaviour += (_, e) =>
    {
        if (e.Type.IsSubclassOf(typeof(Object)) || typeof(ITransactionLine).IsAssignableFrom(e.Type))
            foreach (var field in e.Type.GetFields().Where(x => x.DeclaringType != e.Type))
                if (field.GetCustomAttribute<ProtoMemberAttribute>() is { } member)
                    e.MetaType.Add(member.Tag, field.Name);
    };
}
