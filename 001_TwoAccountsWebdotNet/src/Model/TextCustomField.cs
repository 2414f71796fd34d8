namespace TwoAccountsWebdotNet.Model;

/// <summary>A custom field whose values records keep as text (CustomFields.Strings), on the record types its Placement names.</summary>
[ProtoContract, Guid("05b7db9b-b019-4b1f-a468-3d703226aecd")]
public class TextCustomField : NamedObject
{
    /// <summary>The Guids of the record types the field is placed on.</summary>
    [ProtoMember(1)] public Guid[] Placement;
}
