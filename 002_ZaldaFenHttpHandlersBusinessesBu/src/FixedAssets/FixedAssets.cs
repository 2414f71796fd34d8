/*
 * Shows fixed assets with four money columns, all computed from one general ledger snapshot. The
 * snapshot is the ledger with disposals applied, keeping only entries tied to an asset, and it is
 * built on first use and shared by every column method. Each column groups entries by asset key,
 * sums base amounts and pairs each row with the base currency. An asset with no matching entries
 * gets zero.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.FixedAssets;

/// <summary>
/// The Fixed assets tab: each asset at cost, its accumulated depreciation (which opens its
/// entries) and its book value, after the disposals; a disposed asset shows what its disposal
/// gained (a loss is negative).
/// </summary>
[ProtoContract]
[Guid("ca50a6fd-0061-4ebe-8c0c-66f7154121dc")]
sealed class FixedAssets : NakedObjectsWithAutomaticRows<FixedAsset>
{
    GeneralLedgerTransaction[] ledger;

    /// <summary>
    /// The ledger is built on the first call and kept in the field, so the column methods share one
    /// ledger pass per instance. Entries without a fixed asset are dropped here, which lets the
    /// GroupBy calls below read FixedAsset.Key without a null check.
    /// </summary>
    GeneralLedgerTransaction[] Ledger() => ledger ??= new GeneralLedger(FileID).DisposeFixedAssets().Where(x => x.FixedAsset != null).ToArray();

    [Default]
    [Guid("b0270064-5201-4b66-8d98-787ed28c1dde")]
    public string[] GetName(FixedAsset[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    /// <summary>What the asset cost, less what its sale brought in, until it is disposed of.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("19075079-6568-47a8-a6ad-ea1891731bfa")]
    public Tuple<decimal, Currency>[] GetAcquisitionCost(FixedAsset[] rows)
    {
        // Sums base amounts on the cost control account for each asset. An asset with no entries
        // gets zero from GetValueOrDefault.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForFixedAssets).GroupBy(x => x.FixedAsset.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>Its depreciation, as the negative it is credited.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("f68b6a7a-4cac-45e2-b69a-d83b8bae606e")]
    public Tuple<decimal, Currency>[] GetAccumulatedDepreciation(FixedAsset[] rows)
    {
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForFixedAssetsAccumulatedDepreciation).GroupBy(x => x.FixedAsset.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>Cost less depreciation.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("9fcbf2fc-06ef-4aec-b506-223971df014e")]
    public Tuple<decimal, Currency>[] GetBookValue(FixedAsset[] rows)
    {
        // Summing both accounts together gives cost plus the negative depreciation. For example, a
        // cost of 1,000 and depreciation of −300 give a book value of 700.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForFixedAssets || x.GeneralLedgerAccount.IsControlAccountForFixedAssetsAccumulatedDepreciation).GroupBy(x => x.FixedAsset.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>What the disposal step posted, as income.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("36092e72-ffa2-4d25-9481-c02c047fbddf")]
    public Tuple<decimal, Currency>[] GetGainOnDisposal(FixedAsset[] rows)
    {
        // Picks entries with no source transaction that post to a profit and loss account, and
        // negates their sum so a credit reads as a gain. A credit of −50 shows as 50, and a debit
        // of 20 shows as −20.
        var balances = Ledger().Where(x => x.Transaction == null && x.ProfitAndLossAccount != null).GroupBy(x => x.FixedAsset.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        // In the accumulated depreciation column, the cell is wrapped in a link to that asset's
        // depreciation entries, and Referrer leads back here. For other columns the using
        // statement gets null, which C# allows, so the cell is written without a link.
        using (column.MergeTag == "AccumulatedDepreciation" ? A(new FixedAssetAccumulatedDepreciationTransactions { FileID = FileID, FixedAsset = ((FixedAsset)row).Key, Referrer = ToUrl() }.ToUrl()) : null)
            base.WriteCell(column, row);
    }
}
