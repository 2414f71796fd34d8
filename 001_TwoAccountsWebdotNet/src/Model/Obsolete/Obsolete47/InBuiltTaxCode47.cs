/*
 * A record type with only the base fields, Key and Timestamp.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete47;

[ProtoContract, Guid("60b4e8c8-35fe-4be0-9d03-7b7ef8a5c427")]
public class InBuiltTaxCode47 : Model.Object
{
}
