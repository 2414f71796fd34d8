/*
 * Declares the serializable edit form for the inventory quantity by location report; the form adds
 * no members of its own.
 */
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantityByLocation
{
  [ProtoContract]
  sealed class InventoryQuantityByLocationForm : NakedVueForm<Model.InventoryQuantityByLocation>
  {
  }
}
