namespace TwoAccountsWebdotNet.Model;

/// <summary>A custom field whose values records keep as numbers (CustomFields.Decimals), on the record types its Placement names.</summary>
[ProtoContract, Guid("84affc3f-a9fb-4c8f-a98f-e0e703ccb760")]
public class NumberCustomField : NamedObject
{
    /// <summary>The Guids of the record types the field is placed on.</summary>
    [ProtoMember(1)] public Guid[] Placement;
    /// <summary>Whether a list leaves the field's column without a total.</summary>
    [ProtoMember(2)] public bool HideTotalAmount;
}
