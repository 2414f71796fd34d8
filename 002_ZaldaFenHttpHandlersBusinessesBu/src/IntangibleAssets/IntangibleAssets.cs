/*
 * Builds the intangible asset columns from one ledger that has disposals applied and is cut to
 * lines naming an asset. That ledger is computed once per instance. Each money column filters
 * those lines by account, sums their base amounts per asset key and pairs the sum with the base
 * currency. An asset with no matching lines shows zero.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.IntangibleAssets;

/// <summary>The Intangible assets tab: each asset at cost, its accumulated amortization and its book value, after the disposals.</summary>
[ProtoContract]
[Guid("655be753-1ef3-4292-b3c0-06b3a481b396")]
sealed class IntangibleAssets : NakedObjectsWithAutomaticRows<IntangibleAsset>
{
    /// <summary>
    /// Cache for Ledger(). It stays null until the first column asks for it, so the money columns
    /// share one ledger computation.
    /// </summary>
    GeneralLedgerTransaction[] ledger;

    /// <summary>
    /// Disposals are applied before the filter, so every column sees the ledger after disposals.
    /// </summary>
    GeneralLedgerTransaction[] Ledger() => ledger ??= new GeneralLedger(FileID).DisposeIntangibleAssets().Where(x => x.IntangibleAsset != null).ToArray();

    [Default]
    [Guid("15d97879-9fd5-4da3-8824-f617459bb40f")]
    public string[] GetName(IntangibleAsset[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    /// <summary>What the asset cost, less what its sale brought in, until it is disposed of.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("673e8698-5138-4e94-a868-d243a7c4f71a")]
    public Tuple<decimal, Currency>[] GetAcquisitionCost(IntangibleAsset[] rows)
    {
        // Only lines on the intangible assets control account count; their signed base amounts are
        // summed per asset.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssets).GroupBy(x => x.IntangibleAsset.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>Its amortization, as the negative it is credited.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("095afa14-5efc-48e3-a976-19ef54e9db24")]
    public Tuple<decimal, Currency>[] GetAccumulatedAmortization(IntangibleAsset[] rows)
    {
        // Summed as posted, with no sign change, so the credits show negative.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssetsAccumulatedAmortization).GroupBy(x => x.IntangibleAsset.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>Cost less amortization.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("0f670c4b-d942-48ae-af76-aacae6e048aa")]
    public Tuple<decimal, Currency>[] GetBookValue(IntangibleAsset[] rows)
    {
        // Both control accounts are taken together: with a cost of 1000 and amortization of −300,
        // the book value is 700.
        var balances = Ledger().Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssets || x.GeneralLedgerAccount.IsControlAccountForIntangibleAssetsAccumulatedAmortization).GroupBy(x => x.IntangibleAsset.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }

    /// <summary>What the disposal step posted, as income.</summary>
    [Default, Right, Bold, NakedObjectsWithColumnTotals.Sum]
    [Guid("67f5a59e-ed54-4f1b-87f5-18f1759ea733")]
    public Tuple<decimal, Currency>[] GetGainOnDisposal(IntangibleAsset[] rows)
    {
        // Lines without a transaction that post to a profit and loss account are summed and
        // negated, so a credit of −150 to income shows as a gain of 150.
        var balances = Ledger().Where(x => x.Transaction == null && x.ProfitAndLossAccount != null).GroupBy(x => x.IntangibleAsset.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.BaseAmount));
        var baseCurrency = Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => Tuple.Create(balances.GetValueOrDefault(x.Key), baseCurrency)).ToArray();
    }
}

/// <summary>The form of an intangible asset.</summary>
[ProtoContract]
sealed class IntangibleAssetForm : NakedVueForm<IntangibleAsset>
{
}
