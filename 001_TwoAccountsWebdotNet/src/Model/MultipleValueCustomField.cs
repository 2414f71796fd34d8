namespace TwoAccountsWebdotNet.Model;

/// <summary>A custom field whose values records keep as several texts (CustomFields.StringArrays), on the record types its Placement names.</summary>
[ProtoContract, Guid("a51e0e05-7a08-4c50-9506-6b7a3ca06572")]
public class MultipleValueCustomField : NamedObject
{
    /// <summary>The Guids of the record types the field is placed on.</summary>
    [ProtoMember(1)] public Guid[] Placement;
}
