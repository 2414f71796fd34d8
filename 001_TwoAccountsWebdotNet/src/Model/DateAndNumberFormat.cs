namespace TwoAccountsWebdotNet.Model;

/// <summary>The business's date and number format, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("6886b993-0d28-4681-b606-0e3c01e00667")]
public class DateAndNumberFormat : Object
{
    /// <summary>A .NET date format; none is yyyy-MM-dd.</summary>
    [ProtoMember(1)] public string DateFormat;
    /// <summary>The NumberFormatParts, protobuf-encoded in base64.</summary>
    [ProtoMember(2)] public string NumberFormat;

    [ProtoContract]
    public class NumberFormatParts
    {
        [ProtoMember(1)] public string GroupSeparator;
        [ProtoMember(2)] public int[] GroupSizes;
    }
}
