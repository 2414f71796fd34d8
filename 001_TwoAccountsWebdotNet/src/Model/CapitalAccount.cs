/*
 * A capital account record: a NamedObject with three starting-balance fields, protobuf numbers 1
 * to 3.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("d790e0a1-9cf6-4d7f-8792-9b5ddcb35a5c")]
public class CapitalAccount : NamedObject
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalance;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceAmount2;
}
