namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("f5492426-35b0-4de5-a74c-1469be8981f3")]
public class InventoryItem : NamedObject
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalanceCost;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceQty;
    [ProtoMember(4)] public decimal Obsolete_StartingBalanceAverageCost2;
    [ProtoMember(5)] public decimal Obsolete_StartingBalanceQty2;
    [ProtoMember(6)] public Guid? Obsolete_StartingBalanceInventoryLocation;
    [ProtoMember(7)] public Obsolete_StartingBalanceQuantity[] Obsolete_StartingBalance2;

    [ProtoContract]
    public class Obsolete_StartingBalanceQuantity
    {
        [ProtoMember(1)] public Guid? InventoryLocation;
        [ProtoMember(2)] public decimal Qty;
    }
}
