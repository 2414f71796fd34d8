/*
 * A journal entry of user-entered lines. Each line names an account and can also name a customer,
 * a supplier, and an inventory item with a location and quantity. Posting goes in the entry's
 * currency at its exchange rate. Each line posts its debit less its credit, carries the records it
 * names, and takes as contact the name of its customer or supplier.
 */
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("f5962e5f-04db-4a61-84f3-7689aac5871a")]
public class JournalEntry : Transaction
{
    [ProtoMember(1)] public Line[] Lines;
    /// <summary>
    /// Obsolete_Lines keeps number 2 with an older line type. The posting reads only Lines.
    /// </summary>
    [ProtoMember(2)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(3)] public DateTime Date;
    [ProtoMember(4)] public Guid? Currency;
    /// <summary>
    /// ExchangeRate and ExchangeRateIsInverse go to Posting together with Currency; Posting decides
    /// how they apply.
    /// </summary>
    [ProtoMember(5)] public decimal ExchangeRate;
    [ProtoMember(6)] public bool ExchangeRateIsInverse;
    [ProtoMember(7)] public string Reference;
    [ProtoMember(8)] public string Narration;
    [ProtoMember(9)] public bool QuantityColumn;
    [ProtoMember(10)] public Enums.TaxTransactionType ForTaxPurposesThisIs;

    [ProtoContract]
    public class Line : ITransactionLine
    {
        [ProtoMember(1)] public Guid? Account;
        [ProtoMember(2)] public decimal Debit;
        [ProtoMember(3)] public decimal Credit;
        [ProtoMember(4)] public string LineDescription;
        [ProtoMember(5)] public Guid? AccountsReceivableCustomer;
        [ProtoMember(6)] public Guid? AccountsPayableSupplier;
        [ProtoMember(7)] public Guid? InventoryItem;
        [ProtoMember(8)] public Guid? InventoryLocation;
        [ProtoMember(9)] public decimal? Qty;

        public string GetLineDescription(Transaction transaction) => LineDescription;

        public decimal? GetUnitPrice(Transaction transaction) => null;

        public Dictionary<Guid, string> GetCustomFields() => null;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Narration) ? null : Narration;

    /// <summary>Each line's debit less its credit on its account; the lines balance as the user entered them.</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        // This is the only document here that hands Posting an exchange rate and its direction.
        var posting = new Posting(database, this, Date, Currency, ExchangeRate, ExchangeRateIsInverse);
        foreach (var line in Lines ?? [])
            if (line != null)
            {
                // The signed amount is the debit less the credit. Debit 100 gives +100, Credit 40
                // gives -40, and a line holding both posts +60.
                var entry = posting.Add(line.Account, line.Debit - line.Credit);
                entry.TransactionLine = line;
                // A line may name both a customer and a supplier. Contact later prefers the
                // customer's name.
                entry.Customer = database.SingleOrDefault<Customer>(line.AccountsReceivableCustomer);
                entry.Supplier = database.SingleOrDefault<Supplier>(line.AccountsPayableSupplier);
                // The same item record goes into both Item and InventoryItem.
                entry.Item = entry.InventoryItem = database.SingleOrDefault<InventoryItem>(line.InventoryItem);
                entry.Qty = line.Qty;
                entry.InventoryLocation = database.SingleOrDefault<InventoryLocation>(line.InventoryLocation);
            }
        // The contact is the customer's name, otherwise the supplier's, otherwise null.
        return posting.Finish(x => x.Contact = x.Customer?.Name ?? x.Supplier?.Name);
    }
}
