/*
 * A named location with no fields beyond those of NamedObject.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("5e33b29e-c715-4dde-bd44-1ea0810e10e8")]
public class InventoryLocation : NamedObject
{
}
