/*
 * Lists one item's stock lines for the summary's drill-down, newest first. Each line must come
 * from a document that posts to the ledger, fall between From and To inclusive and carry a
 * quantity; tax lines and automatic cost of goods sold lines are left out. Picked then keeps a
 * line only if the flag of its document's column is set. Each row opens its document, and the Qty
 * column is summed, with negative quantities flagged.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantitySummary;

/// <summary>
/// The stock movements of one item in a period behind a cell of the inventory quantity summary:
/// those of the column its flag names, picked as the summary picks them, newest first.
/// </summary>
[ProtoContract]
sealed class InventoryQuantitySummaryTransactions : Table
{
    /// <summary>
    /// Compared with each line's item key, so a line with no item never matches.
    /// </summary>
    [ProtoMember(1)] public Guid InventoryItem;
    /// <summary>
    /// From and To both count as inside the period.
    /// </summary>
    [ProtoMember(2)] public DateTime From;
    [ProtoMember(3)] public DateTime To;
    /// <summary>
    /// Decides any line whose document kind has no column of its own and that is not a sale.
    /// </summary>
    [ProtoMember(4)] public bool Purchases;
    [ProtoMember(5)] public bool DebitNotes;
    [ProtoMember(6)] public bool ProductionOrders;
    [ProtoMember(7)] public bool InventoryWriteOffs;
    /// <summary>
    /// Decides the sale lines whose document kind has no column of its own.
    /// </summary>
    [ProtoMember(8)] public bool Sales;
    [ProtoMember(9)] public bool CreditNotes;
    [ProtoMember(10)] public bool JournalEntries;

    /// <summary>
    /// If the file or the item is not found, the null name adds nothing, and the title is only the
    /// separator and the label.
    /// </summary>
    internal override string GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode + " — " + Strings.Transactions;

    protected override Column[] GetColumns() =>
    [
        new("date") { Name = Strings.Date, Type = typeof(DateTime) },
        new("transaction") { Name = Strings.Transaction },
        new("description") { Name = Strings.Description },
        new("qty") { Name = Strings.Qty, Type = typeof(decimal), IsBold = true, Sum = true },
    ];

    protected override IEnumerable<Row> GetRows()
    {
        // The document kinds with a column of their own, else purchases or sales.
        var own = new Dictionary<Type, bool> { [typeof(DebitNote)] = DebitNotes, [typeof(ProductionOrder)] = ProductionOrders, [typeof(InventoryWriteOff)] = InventoryWriteOffs, [typeof(CreditNote)] = CreditNotes, [typeof(JournalEntry)] = JournalEntries };
        // A kind in the map is decided by its own flag alone: a credit note line shows only when
        // CreditNotes is set, whatever Sales is. The lookup matches the exact type, so a derived
        // type falls through to the IsSale test.
        bool Picked(GeneralLedgerTransaction x) => own.TryGetValue(x.Transaction.GetType(), out var flag) ? flag : x.IsSale ? Sales : Purchases;
        // The Where filters run before Picked, so Picked sees only this item's counted lines that
        // carry a quantity.
        return new GeneralLedger(FileID)
            .Where(x => x.Transaction.IsGeneralLedgerTransaction() && x.Date >= From && x.Date <= To && x.Qty.HasValue && !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.InventoryItem?.Key == InventoryItem)
            .Where(Picked).OrderByDescending(x => x.Date)
            .Select(x => new Row
            {
                Edit = TransactionViewer.GetEditHandler(FileID, x.Transaction, ToUrl()),
                View = TransactionViewer.GetViewHandler(FileID, x.Transaction, ToUrl()),
                Cells = [new() { Value = x.Date }, new() { Value = x.Transaction.GetTransactionName() }, new() { Value = x.Transaction.GetDescriptionOrNull() }, new() { Value = x.Qty.Value, IsFlagged = x.Qty.Value < 0 }],
            }).ToArray();
    }
}
