/*
 * Lists the saved inventory quantity by location reports under the report's title, labels the new
 * button as a new report, and fills the date and description columns by projecting each row's
 * value in the order the rows arrive.
 */
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantityByLocation
{
  [ProtoContract]
  sealed class InventoryQuantityByLocationList : NakedObjectsWithAutomaticRows<Model.InventoryQuantityByLocation>
  {
    internal override string GetTitle() => Strings.InventoryQuantityByLocation;

    protected override void OnGetNewButton() => Write(Strings.NewReport);

    /// <summary>
    /// Returns one date per row, in the same order as the rows passed in, so each value lines up
    /// with its row.
    /// </summary>
    [Default, Guid("68a656ed-a6cd-43f2-8e21-f5c16d3fc81a")]
    public DateTime[] GetDate(Model.InventoryQuantityByLocation[] rows) => rows.Select(x => x.Date).ToArray();

    /// <summary>
    /// Returns each row's description in row order; a row whose description is null gives null at
    /// that position.
    /// </summary>
    [Default, Guid("44d152fd-88a5-42f3-ac68-8f40013e2fc7")]
    public string[] GetDescription(Model.InventoryQuantityByLocation[] rows) => rows.Select(x => x.Description).ToArray();
  }
}
