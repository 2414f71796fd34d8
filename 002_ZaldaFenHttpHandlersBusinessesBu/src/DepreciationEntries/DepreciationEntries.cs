/*
 * Lists depreciation entries with their date, reference, description and an amount in the base
 * currency. The amount is worked out from the entry's own general ledger entries by adding only
 * their positive base amounts. A posting whose two sides cancel therefore counts once instead of
 * netting to zero.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.DepreciationEntries;

/// <summary>The Depreciation entries tab.</summary>
[ProtoContract]
[Guid("8a5a6529-2497-4100-87a9-d36cb1c80533")]
sealed class DepreciationEntries : NakedObjectsWithAutomaticRows<DepreciationEntry>
{
    [Default, WhitespaceNoWrap, Center, MinWidth, NakedObjectsWithFutureDateWarning.WarnIfFutureDate]
    [Guid("37057b30-37c7-4bb2-8252-22d3d8d4cd16")]
    public DateTime[] GetDate(DepreciationEntry[] rows) => rows.Select(x => x.Date).ToArray();

    [Default, PaddedSorting]
    [Guid("93428bf0-6ae4-4f0e-9cae-895716075b12")]
    public string[] GetReference(DepreciationEntry[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default]
    [Guid("04792abc-a146-4f36-90a3-764c37ddd1e9")]
    public string[] GetDescription(DepreciationEntry[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>The depreciation the entry posts.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("e85672e0-d1a2-429e-9849-1723e9fcfaac")]
    public Tuple<decimal, Currency>[] GetAmount(DepreciationEntry[] rows)
    {
        var database = ApplicationData.Get(FileID);
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        // Example: an entry posting 300 to one account and -300 to another shows 300. An entry
        // with no ledger entries shows 0, since Sum of nothing is zero.
        return rows.Select(x => Tuple.Create(x.GetGeneralLedgerTransactions(database).Where(y => y.BaseAmount > 0).Sum(y => y.BaseAmount), baseCurrency)).ToArray();
    }
}

/// <summary>The form of a depreciation entry.</summary>
[ProtoContract]
sealed class DepreciationEntryForm : NakedVueForm<DepreciationEntry>
{
}
