using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

/// <summary>The ledger steps of the assets: disposals, and the realized gains of investments.</summary>
public partial class GeneralLedger
{
    /// <summary>The database the lines come from, for the accounts of the lines the steps add.</summary>
    Database database;

    /// <summary>
    /// On the disposal date of each disposed fixed asset, its cost and its accumulated
    /// depreciation up to that date are taken off their accounts, and what they leave is the loss
    /// on disposal (a gain when negative). What the sale brought in is credited to the cost
    /// account: cost 1,000, depreciation 300 and 800 received leave 200 there, so the step
    /// credits 200 to cost, debits 300 to accumulated depreciation and credits a gain of 100.
    /// </summary>
    public GeneralLedger DisposeFixedAssets() => Dispose(x => x.FixedAsset is { DisposedFixedAsset: true, DisposalDate: not null } ? (x.FixedAsset, x.FixedAsset.DisposalDate.Value) : default,
        AccountKeys.FixedAssets, AccountKeys.FixedAssetsAccumulatedDepreciation, AccountKeys.GainLossOnDisposalOfFixedAssets, (x, asset) => x.FixedAsset = (FixedAsset)asset);

    /// <summary>The same for the intangible assets, their amortization and their disposal dates.</summary>
    public GeneralLedger DisposeIntangibleAssets() => Dispose(x => x.IntangibleAsset is { DisposedIntangibleAsset: true, DisposalDate: not null } ? (x.IntangibleAsset, x.IntangibleAsset.DisposalDate.Value) : default,
        AccountKeys.IntangibleAssets, AccountKeys.IntangibleAssetsAccumulatedAmortization, AccountKeys.GainLossOnDisposalOfIntangibleAssets, (x, asset) => x.IntangibleAsset = (IntangibleAsset)asset);

    GeneralLedger Dispose(Func<GeneralLedgerTransaction, (Model.Object Asset, DateTime Date)> disposed, Guid costAccount, Guid writtenOffAccount, Guid gainOrLossAccount, Action<GeneralLedgerTransaction, Model.Object> setAsset)
    {
        var added = new List<GeneralLedgerTransaction>();
        foreach (var asset in lines.Where(x => disposed(x).Asset != null && (x.GeneralLedgerAccount.Key == costAccount || x.GeneralLedgerAccount.Key == writtenOffAccount)).GroupBy(disposed))
        {
            var until = asset.Where(x => x.Date <= asset.Key.Date).ToArray();
            var cost = until.Where(x => x.GeneralLedgerAccount.Key == costAccount).Sum(x => x.BaseAmount);
            var writtenOff = until.Where(x => x.GeneralLedgerAccount.Key == writtenOffAccount).Sum(x => x.BaseAmount);
            var disposal = new[] { Generated(costAccount, asset.Key.Date, -cost), Generated(writtenOffAccount, asset.Key.Date, -writtenOff), Generated(gainOrLossAccount, asset.Key.Date, cost + writtenOff) };
            foreach (var line in disposal)
                setAsset(line, asset.Key.Asset);
            added.AddRange(disposal.Where(x => x.BaseAmount != 0));
        }
        return new GeneralLedger([.. lines, .. added], baseCurrency) { database = database };
    }

    /// <summary>
    /// For each sale of an investment (a line on the investments account with a negative
    /// quantity), the gain: what the sale brought in less the average cost of the quantity sold.
    /// It is debited to the investments account, so that what is left there is the cost of what
    /// is still held, and credited to capital gains; both lines carry it in RealizedInvestmentGains.
    /// For example 10 bought for 1,000 and 4 sold for 600: the 4 cost 400, the gain is 200.
    /// </summary>
    public GeneralLedger CalculateRealizedInvestmentGains()
    {
        var added = new List<GeneralLedgerTransaction>();
        foreach (var investment in lines.Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments && x.Investment != null).GroupBy(x => x.Investment))
        {
            decimal qty = 0, cost = 0;
            foreach (var line in investment.OrderBy(x => x.Date).ThenBy(x => x.Qty < 0))
            {
                if (line.Qty is not < 0 || qty == 0)
                {
                    (qty, cost) = (qty + line.Qty.GetValueOrDefault(), cost + line.BaseAmount);
                    continue;
                }
                var costOfSold = baseCurrency.Round(cost * -line.Qty.Value / qty);
                var gain = -line.BaseAmount - costOfSold;
                (qty, cost) = (qty + line.Qty.Value, cost - costOfSold);
                var gainLines = new[] { Generated(AccountKeys.Investments, line.Date, gain), Generated(Model.Object.GetGuidByType(typeof(ProfitAndLossStatementCapitalGainsOnInvestments)), line.Date, -gain) };
                foreach (var x in gainLines)
                    (x.Investment, x.RealizedInvestmentGains, x.Division) = (investment.Key, gain, line.Division);
                added.AddRange(gainLines);
            }
        }
        return new GeneralLedger([.. lines, .. added], baseCurrency) { database = database };
    }

    /// <summary>A line a step adds, in the base currency, with no source document.</summary>
    GeneralLedgerTransaction Generated(Guid account, DateTime date, decimal amount)
    {
        var generalLedgerAccount = GeneralLedgerAccounts.Get(database, account);
        return new GeneralLedgerTransaction
        {
            Date = date,
            TransactionAmount = amount,
            TransactionCurrency = baseCurrency,
            AccountAmount = amount,
            AccountCurrency = baseCurrency,
            BaseAmount = amount,
            GeneralLedgerAccount = generalLedgerAccount,
            BalanceSheetAccount = generalLedgerAccount.IsProfitAndLossAccount ? GeneralLedgerAccounts.Get(database, AccountKeys.RetainedEarnings) : generalLedgerAccount,
            ProfitAndLossAccount = generalLedgerAccount.IsProfitAndLossAccount ? generalLedgerAccount : null,
            Account = generalLedgerAccount.GetName(),
        };
    }
}
