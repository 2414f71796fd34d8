using System.Reflection;

namespace TwoAccountsWebdotNet.Model;

/// <summary>A custom field of the first kind, whose values records keep as text by its key (Dictionary&lt;Guid, string&gt; CustomFields).</summary>
[ProtoContract, Guid("2567c452-60e3-4fd8-baa0-94a4bc9afe53")]
public class CustomField : NamedObject
{
    /// <summary>The Guid of the record type the field belongs to.</summary>
    [ProtoMember(1)] public Guid Obsolete_FormType;
    [ProtoMember(2)] public Enums.CustomFieldStyle Type;
    [ProtoMember(3)] public int Position;
    [ProtoMember(4)] public bool DisplayOnView;
    [ProtoMember(5)] public bool ShowAtTheTop;
    /// <summary>The Guids of the record types the field is placed on.</summary>
    [ProtoMember(6)] public Guid[] Placement;

    /// <summary>Whether the field is placed on records of the type (or was made for it, Obsolete_FormType); a type with no Guid, such as a line, holds none.</summary>
    public bool Contains(Type type) => type.GetCustomAttribute<GuidAttribute>() is { } guid && (Obsolete_FormType == new Guid(guid.Value) || Placement?.Contains(new Guid(guid.Value)) == true);
}
