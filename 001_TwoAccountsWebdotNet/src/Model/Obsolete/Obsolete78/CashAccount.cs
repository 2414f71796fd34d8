/*
 * A stored cash account record: a starting balance and two fields named obsolete, read by protobuf
 * tag.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete78;

/// <summary>
/// The Guid names the record type; MapBaseFields adds Key and Timestamp to this contract.
/// </summary>
[ProtoContract, Guid("7260f3b4-a5d0-4dbb-bf40-807c89ea6f52")]
public class CashAccount : Model.Object
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal StartingBalance;
    [ProtoMember(3)] public decimal Obsolete_StartingBalance;
}
