/*
 * A record type with no fields of its own, only Key and Timestamp.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete28;

[ProtoContract, Guid("bd5bae56-0f5e-4833-be5f-ac32caed600b")]
public class Account : Model.Object
{
}
