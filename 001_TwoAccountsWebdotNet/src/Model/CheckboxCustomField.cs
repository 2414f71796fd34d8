namespace TwoAccountsWebdotNet.Model;

/// <summary>A custom field whose values records keep as ticked or not (CustomFields.Booleans), on the record types its Placement names.</summary>
[ProtoContract, Guid("0ba96ce6-26ed-49a6-ba27-308ba9a45aaf")]
public class CheckboxCustomField : NamedObject
{
    /// <summary>The Guids of the record types the field is placed on.</summary>
    [ProtoMember(1)] public Guid[] Placement;
}
