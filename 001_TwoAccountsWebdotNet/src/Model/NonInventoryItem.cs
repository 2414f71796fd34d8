/*
 * A named item record that lists prices and keys but no stock: default sales and purchase unit
 * prices, a default tax code and line description, with Has flags for the prices and description,
 * plus the unit name that MushakExtensions.GetUnitName reads for the Mushak forms.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("94844d96-877d-4be6-9149-627f80e2b3fd")]
public class NonInventoryItem : NamedObject, IItem
{
    [ProtoMember(1)] public string Code;
    [ProtoMember(2)] public string DefaultLineDescription;
    [ProtoMember(3)] public bool Inactive;
    [ProtoMember(4)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(5)] public Guid? WhenSold;
    [ProtoMember(6)] public decimal DefaultSalesUnitPrice;
    [ProtoMember(7)] public Guid? DefaultTaxCode;
    [ProtoMember(8)] public Guid? WhenPurchased;
    [ProtoMember(9)] public decimal DefaultPurchaseUnitPrice;
    [ProtoMember(10)] public Guid? Obsolete_PurchaseTaxCode;
    [ProtoMember(11)] public Guid? Obsolete_Division;
    [ProtoMember(12)] public bool HasDefaultLineDescription;
    [ProtoMember(13)] public string UnitName;
    [ProtoMember(14)] public bool HasDefaultSalesUnitPrice;
    [ProtoMember(15)] public bool HasDefaultPurchaseUnitPrice;

    Guid IItem.Key => Key;

    public string GetNameWithCode() => GetCodeAndName();

    public string GetCode() => Code;

    /// <summary>
    /// Code "C1" and Name "Audit" give "C1 - Audit", and a blank or whitespace code gives just
    /// "Audit"; GetNameWithCode and the inherited NameWithCode both return this same string.
    /// </summary>
    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
