using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerTransactions;

/// <summary>
/// A general ledger transactions report: the ledger lines from FromDate to ToDate, of its account
/// or of all, in the base currency, each opening its document, with the lines the ledger steps
/// add (cost of goods sold, disposals, realized gains, foreign exchange revaluation).
/// </summary>
[ProtoBuf.ProtoContract]
internal sealed class GeneralLedgerTransactionsView : TransactionViewer
{
    /// <summary>The report's record.</summary>
    [ProtoBuf.ProtoMember(1)] public Guid Key;

    internal override string GetTitle() => Strings.GeneralLedgerTransactions;

    protected override bool ShowBaseAmount() => true;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
    {
        if (ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.GeneralLedgerTransactions>(Key) is not { } report)
            return null;
        Buttons.Add(new TitleButton { Name = Strings.Edit, HttpHandler = new GeneralLedgerTransactionsForm { FileID = FileID, Key = Key, Referrer = ToUrl() } });
        return new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains()
            .RevaluateForeignExchangeAccounts(report.FromDate, report.ToDate)
            .Where(x => x.Transaction?.IsGeneralLedgerTransaction() != false && x.Date >= report.FromDate && x.Date <= report.ToDate)
            .Where(x => report.Account == null || x.GeneralLedgerAccount.Key == report.Account);
    }
}
