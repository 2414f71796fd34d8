/*
 * An inventory item that can be named and coded on document lines through IItem. It carries
 * default line values, quantity-tracking flags, a production stage and custom fields.
 * GetCodeAndName, GetNameWithCode and GetCode all read the same ItemCode and Name.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("f5492426-35b0-4de5-a74c-1469be8981f3")]
public class InventoryItem : NamedObject, IItem
{
    /// <summary>
    /// The Obsolete_ fields keep protobuf numbers 1 to 7. Stored records are read back by these
    /// numbers, so a new field needs a fresh number and must not reuse one of these.
    /// </summary>
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalanceCost;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceQty;
    [ProtoMember(4)] public decimal Obsolete_StartingBalanceAverageCost2;
    [ProtoMember(5)] public decimal Obsolete_StartingBalanceQty2;
    [ProtoMember(6)] public Guid? Obsolete_StartingBalanceInventoryLocation;
    [ProtoMember(7)] public Obsolete_StartingBalanceQuantity[] Obsolete_StartingBalance2;
    [ProtoMember(8)] public string ItemCode;
    [ProtoMember(9)] public string DefaultLineDescription;
    [ProtoMember(10)] public decimal DefaultSalesUnitPrice;
    [ProtoMember(11)] public Guid? DefaultTaxCode;
    [ProtoMember(12)] public decimal DefaultPurchaseUnitPrice;
    [ProtoMember(13)] public bool Inactive;
    /// <summary>Purchases count in stock when goods receipts receive them, sales when delivery notes deliver them.</summary>
    [ProtoMember(14)] public bool TrackQuantityToReceive;
    [ProtoMember(15)] public bool TrackQuantityToDeliver;
    /// <summary>Where the item comes in production: above every component of the production orders that make it; none is 1.</summary>
    [ProtoMember(16)] public int? ProductionStage;
    [ProtoMember(17)] public bool HasDefaultPurchaseUnitPrice;
    [ProtoMember(18)] public string UnitName;
    [ProtoMember(19)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(20)] public bool HasDefaultLineDescription;
    [ProtoMember(21)] public bool HasDefaultSalesUnitPrice;
    [ProtoMember(22)] public bool HasDefaultTaxCode;

    /// <summary>
    /// ItemName is simply the record's Name, under the name other code expects.
    /// </summary>
    public string ItemName => Name;

    /// <summary>
    /// IItem.Key is implemented explicitly, so it is reached only through an IItem reference; it
    /// returns the record's own Key.
    /// </summary>
    Guid IItem.Key => Key;

    /// <summary>
    /// GetNameWithCode gives exactly what GetCodeAndName gives.
    /// </summary>
    public string GetNameWithCode() => GetCodeAndName();

    public string GetCode() => ItemCode;

    public override string GetCodeAndName() => CodeAndName(ItemCode, Name);

    /// <summary>
    /// This is the element type of Obsolete_StartingBalance2: one quantity at one inventory
    /// location.
    /// </summary>
    [ProtoContract]
    public class Obsolete_StartingBalanceQuantity
    {
        [ProtoMember(1)] public Guid? InventoryLocation;
        [ProtoMember(2)] public decimal Qty;
    }
}
