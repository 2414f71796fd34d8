namespace TwoAccountsWebdotNet.Model;

/// <summary>A custom field whose values records keep as dates (CustomFields.Dates), on the record types its Placement names.</summary>
[ProtoContract, Guid("4b5abd62-e16c-4a87-bda9-865a6785d0be")]
public class DateCustomField : NamedObject
{
    /// <summary>The Guids of the record types the field is placed on.</summary>
    [ProtoMember(1)] public Guid[] Placement;
}
