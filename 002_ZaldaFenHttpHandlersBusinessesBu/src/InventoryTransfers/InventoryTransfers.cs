/*
 * Builds a list screen of inventory transfers. The base class passes in an array of transfer
 * records, and each Get method turns that array into one column of values, row for row, so every
 * returned array must match the input's length and order. The location and item columns look up
 * stored references in the data store opened for the current FileID. The footer adds a link to the
 * transfer lines screen.
 */
using HttpFramework.Html;
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers;

[ProtoContract]
[Attributes.NamespaceEntry]
[TitleAttribute(nameof(InventoryTransfers))]
[Guid("8094e7cd-0662-4f95-9f10-2de17e42a25d")]
[TabScreenshot("fa-person-dolly", nameof(InventoryTransfers))]
[HeroButtonScreenshot(nameof(InventoryTransfers), nameof(NewInventoryTransfer))]
[ColumnsAttribute()]
internal sealed class InventoryTransfers : NakedObjectsWithAutomaticRows<Model.InventoryTransfer>
{
    [Default()]
    [WarnIfFutureDate]
    [Center()]
    [MinWidth()]
    [WhitespaceNoWrap()]
    [Guid("0724d0ce-0095-4d84-8a19-e04e247e379b")]
    public DateTime[] GetDate(Model.InventoryTransfer[] rows) => rows.Select(x => x.Date).ToArray();


    [PaddedSorting()]
    [WarnIfNotUnique()]
    [Guid("0103187e-4c20-4fd8-9a93-073c21f9bcf0")]
    public string[] GetReference(Model.InventoryTransfer[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default()]
    [Guid("059f46b2-79a5-4b22-8633-52a5afae7276")]
    public string[] GetFrom(Model.InventoryTransfer[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A reference with no matching location gives null instead of failing, so that cell is
        // left empty.
        return rows.Select(x => database.SingleOrDefault<Model.InventoryLocation>(x.InventoryLocation)?.Name).ToArray();
    }

    [Default()]
    [Guid("035ec919-2b93-49fb-b2c1-122a3af12818")]
    public string[] GetTo(Model.InventoryTransfer[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<Model.InventoryLocation>(x.ToInventoryLocation)?.Name).ToArray();
    }

    [Default()]
    [Guid("cca535b4-d31b-46b8-972c-d02573a95385")]
    public string[] GetDescription(Model.InventoryTransfer[] rows) => rows.Select(x => x.Description).ToArray();

    [Default()]
    [Guid("cb1c7650-32c6-4556-a136-ceceed1940e7")]
    public string[] GetInventoryItems(Model.InventoryTransfer[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Each item is looked up once even when several lines repeat it, and names that don't
        // resolve or are blank are dropped. For example, lines for items A, A, B give "A name, B
        // name", and a null Lines gives an empty string.
        return rows.Select(x => string.Join(", ", x.Lines?.Select(e => e.Item).Distinct().Select(f => database.SingleOrDefault<Model.InventoryItem>(f)?.GetNameWithCode()).Where(i => !string.IsNullOrWhiteSpace(i)) ?? [])).ToArray();
    }

    [Right()]
    [Bold()]
    [Guid("07c67b4c-9ebe-4c48-ba14-19e69c8f044d")]
    public decimal[] GetQty(Model.InventoryTransfer[] rows) => rows.Select(x => x.Lines?.Sum(b => b.Qty ?? 0) ?? 0).ToArray();

    protected override void OnFooterEndSection(Context context)
    {
        // Passing FileID keeps the linked screen on the same business data.
        var url = new InventoryTransferLines { FileID = FileID }.ToUrl();
        using (A(url, @class: "btn btn-default btn-xs", style: "font-weight: bolder"))
            Write(Strings.InventoryTransfers + " - " + Strings.Lines);
        // The base footer content is written after the link, so the link comes first in this
        // section.
        base.OnFooterEndSection(context);
    }
}
