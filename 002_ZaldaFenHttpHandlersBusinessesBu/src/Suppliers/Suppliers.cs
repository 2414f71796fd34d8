using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

/// <summary>
/// The Suppliers tab: each supplier with what is owed to it (its payable, in its currency), which
/// opens the lines that make it up, and the tax withheld from it that is owed to the tax office,
/// which opens WithholdingTaxPayable.
/// </summary>
[ProtoContract]
internal sealed class Suppliers : NakedObjectsWithAutomaticRows<Supplier>
{
    [NakedObjects.Default, NakedObjects.Guid("6ab12d3b-feab-4879-8ee5-9387a4823557")]
    public string[] GetName(Supplier[] rows) => rows.Select(x => x.Name).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("3d4c013c-17eb-417c-a2e0-2c2fe95b47a8")]
    public string[] GetCode(Supplier[] rows) => rows.Select(x => x.Code).ToArray();

    [NakedObjects.Guid("b7cbd642-bc8f-4604-b350-e9cabe5bd888")]
    public string[] GetEmail(Supplier[] rows) => rows.Select(x => x.Email).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("104e5665-1dd9-4f18-92e9-d9ed1235072d")]
    public Tuple<decimal, Currency>[] GetAccountsPayable(Supplier[] rows) => Balances(rows, x => x.GeneralLedgerAccount.IsAccountsPayable);

    /// <summary>None when nothing was withheld from the supplier.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("22a5be1d-bd5a-4c72-9b80-84d81cdaa1ff")]
    public Tuple<decimal, Currency>[] GetWithholdingTaxPayable(Supplier[] rows)
    {
        var key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetWithholdingTaxPayableAccount));
        var withheld = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.Key == key && x.Supplier != null).Select(x => x.Supplier.Key).ToHashSet();
        return Balances(rows, x => x.GeneralLedgerAccount.Key == key).Select((x, i) => withheld.Contains(rows[i].Key) ? x : null).ToArray();
    }

    /// <summary>What the lines on those accounts come to for each supplier, a credit positive.</summary>
    Tuple<decimal, Currency>[] Balances(Supplier[] rows, Func<GeneralLedgerTransaction, bool> account)
    {
        var balances = new GeneralLedger(FileID).Where(x => account(x) && x.Supplier != null)
            .GroupBy(x => x.Supplier.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.AccountAmount));
        var currencies = Currencies.GetCurrencyProvider(FileID);
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), currencies.Get(x.Currency))).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        BusinessTemplate page = column.MergeTag switch
        {
            nameof(Strings.AccountsPayable) => new SupplierTransactions { FileID = FileID, Supplier = ((Supplier)row).Key, Referrer = ToUrl() },
            nameof(Strings.WithholdingTaxPayable) when column.GetValue(row) != null => new WithholdingTaxPayable { FileID = FileID, Supplier = ((Supplier)row).Key, Referrer = ToUrl() },
            _ => null,
        };
        using (page == null ? null : A(page.ToUrl()))
            base.WriteCell(column, row);
    }
}
