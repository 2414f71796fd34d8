namespace TwoAccountsWebdotNet.Model;

/// <summary>A list of inventory items with their sales prices; a sales quote can be made from it.</summary>
[ProtoContract, Guid("adf243a7-08b6-48d2-86a5-f553c1a8894c")]
public class InventoryPriceList : NamedObject
{
}
