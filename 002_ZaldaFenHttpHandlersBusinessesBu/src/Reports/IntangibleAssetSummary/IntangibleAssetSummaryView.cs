/*
 * Builds an intangible asset summary for a period. It has six currency columns, then one group per
 * asset, ordered by name, holding a cost row and an accumulated amortization row. Figures come
 * from the ledger lines produced by DisposeIntangibleAssets up to the end date, split into the
 * intangible asset control account lines and the accumulated amortization lines. Lines dated
 * before FromDate make the opening balance. Later lines go into movement columns by sign and by
 * whether they carry a Transaction, so each closing cell is its opening plus its movements.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.IntangibleAssetSummary
{
    [ProtoContract]
    sealed class IntangibleAssetSummaryView : Report2<TwoAccountsWebdotNet.Model.IntangibleAssetSummary>
    {
        public override string Name => TwoAccountsWebdotNet.Globalization.Strings.IntangibleAssetSummary;
        public override BusinessTemplate EditHandler => new IntangibleAssetSummaryForm { FileID = FileID, Key = Key };
        public override BusinessTemplate ParentHandler => new IntangibleAssetSummaryList { FileID = FileID };

        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.IntangibleAssetSummary report)
        {
            var result = new ViewModel();
            result.Subtitle = string.Format(For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());
            // Each row below adds its cells in this same column order, so adding or moving a
            // column means changing both rows to match.
            result.Columns.Add(new Column
            {
                Name = Opening_balance,
                NumberStyle = NumberStyle.CurrencyParentheses
            });
            result.Columns.Add(new Column
            {
                Name = AcquisitionCost,
                NumberStyle = NumberStyle.CurrencyParentheses
            });
            result.Columns.Add(new Column
            {
                Name = ConsiderationReceived,
                NumberStyle = NumberStyle.CurrencyParentheses
            });
            result.Columns.Add(new Column
            {
                Name = Amortization,
                NumberStyle = NumberStyle.CurrencyParentheses
            });
            result.Columns.Add(new Column
            {
                Name = ProfitLoss,
                NumberStyle = NumberStyle.CurrencyParentheses
            });
            result.Columns.Add(new Column
            {
                Name = Closing_balance,
                NumberStyle = NumberStyle.CurrencyParentheses,
                IsBold = true
            });
            var all = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.IntangibleAsset>().ToDictionary(x => x.Key);
            // This filter applies the period end once for every sum below. There is no lower
            // bound, because earlier lines build the opening balances.
            var query = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).DisposeIntangibleAssets()
                .Where(x => x.Date <= report.ToDate && (x.GeneralLedgerAccount.IsControlAccountForIntangibleAssets || x.GeneralLedgerAccount.IsControlAccountForIntangibleAssetsAccumulatedAmortization)).ToArray();
            // Cost lines are grouped by the asset object itself. Amortization lines stay in one
            // array and are matched to each asset by Key.
            var intangibleAssetToGeneralLedgerTransactions = query
                .Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssets)
                .GroupBy(x => x.IntangibleAsset)
                .ToDictionary(x => x.Key, x => x.ToArray());
            var generalLedgerAccumulatedAmortizationIntangibleAssetTransactions = query
                .Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssetsAccumulatedAmortization)
                .ToArray();
            foreach (var intangibleAsset in all.Values.OrderBy(x => x.Name))
            {
                // An asset with no cost line up to ToDate gets no group row, even if amortization
                // lines exist for it.
                if (intangibleAssetToGeneralLedgerTransactions.ContainsKey(intangibleAsset))
                {
                    var transactions = intangibleAssetToGeneralLedgerTransactions[intangibleAsset];
                    var openingBalanceOfIntangibleAssetAcquisition = transactions.Where(x => x.Date < report.FromDate).Sum(x => x.AccountAmount);
                    var openingBalanceOfIntangibleAssetAccumulatedAmortization = generalLedgerAccumulatedAmortizationIntangibleAssetTransactions.Where(x => x.IntangibleAsset.Key == intangibleAsset.Key && x.Date < report.FromDate).Sum(x => x.AccountAmount);
                    // Additions are positive in-period cost lines that carry a document, e.g. a
                    // purchase line of 200. A positive line without a document falls into
                    // profitLoss instead.
                    var additions = transactions.Where(x => x.Date >= report.FromDate && x.AccountAmount > 0 && x.Transaction != null).Sum(x => x.AccountAmount);
                    // Each line counts in one column: the disposal's own lines (no document) apart from
                    // the sale and the amortization entries, so closing balances take each movement once.
                    var disposalAcquisition = transactions.Where(x => x.Date >= report.FromDate && x.AccountAmount < 0 && x.Transaction != null).Sum(x => x.AccountAmount);
                    // In-period amortization lines with a document fill the Amortization column.
                    // Those without one come from the disposal and fill the profit and loss cell
                    // of the amortization row.
                    var amortization = generalLedgerAccumulatedAmortizationIntangibleAssetTransactions.Where(x => x.IntangibleAsset.Key == intangibleAsset.Key && x.Date >= report.FromDate && x.Transaction != null).Sum(x => x.AccountAmount);
                    var disposalAccumulatedAmortization = generalLedgerAccumulatedAmortizationIntangibleAssetTransactions.Where(x => x.IntangibleAsset.Key == intangibleAsset.Key && x.Date >= report.FromDate && x.Transaction == null).Sum(x => x.AccountAmount);
                    var profitLoss = transactions.Where(x => x.Date >= report.FromDate && x.Transaction == null).Sum(x => x.AccountAmount);
                    // Example: opening 1000, additions 200, disposal sale -300 and profitLoss -50
                    // give 1000 + 200 - 300 - 50 = 850.
                    var closingBalanceOfIntangibleAssetAcquisition = openingBalanceOfIntangibleAssetAcquisition + additions + disposalAcquisition + profitLoss;
                    // Example: opening -400, amortization -100 and a disposal line of +500 give
                    // -400 - 100 + 500 = 0.
                    var closingBalanceOfIntangibleAssetAccumulatedAmortization = openingBalanceOfIntangibleAssetAccumulatedAmortization + amortization + disposalAccumulatedAmortization;

                    var intangibleAssetRow = new GroupRow { Name = intangibleAsset.Name };
                    var acquisitionRow = new SimpleRow { Name = AtCost, ExcludeIfZero = true };
                    acquisitionRow.Cells.Add(new Cell { Value = openingBalanceOfIntangibleAssetAcquisition });
                    acquisitionRow.Cells.Add(new Cell { Value = additions });
                    acquisitionRow.Cells.Add(new Cell { Value = disposalAcquisition });
                    // This null leaves the Amortization column blank for the cost row, so the
                    // remaining cells stay under their columns.
                    acquisitionRow.Cells.Add(new Cell { Value = null });
                    acquisitionRow.Cells.Add(new Cell { Value = profitLoss });
                    acquisitionRow.Cells.Add(new Cell { Value = closingBalanceOfIntangibleAssetAcquisition });
                    var amortizationRow = new SimpleRow { Name = AccumulatedAmortization, ExcludeIfZero = true };
                    amortizationRow.Cells.Add(new Cell { Value = openingBalanceOfIntangibleAssetAccumulatedAmortization });
                    // Acquisition and consideration cells are blank here, and the disposal's
                    // amortization lines go under the profit and loss column.
                    amortizationRow.Cells.Add(new Cell { Value = null });
                    amortizationRow.Cells.Add(new Cell { Value = null });
                    amortizationRow.Cells.Add(new Cell { Value = amortization });
                    amortizationRow.Cells.Add(new Cell { Value = disposalAccumulatedAmortization });
                    amortizationRow.Cells.Add(new Cell { Value = closingBalanceOfIntangibleAssetAccumulatedAmortization });
                    intangibleAssetRow.Rows.Add(acquisitionRow);
                    intangibleAssetRow.Rows.Add(amortizationRow);
                    result.Rows.Add(intangibleAssetRow);
                }
            }
            // The total row is appended after every asset group, and is still added when no asset
            // produced a row.
            result.Rows.Add(new TotalRow());
            return result;

        }
    }
}
