using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReceiptsAndPaymentsSummary;

/// <summary>
/// The lines behind a cell of the receipts and payments summary: those of the receipts, payments,
/// inter-account transfers and expense claims on one account in a period, whose sum the cell
/// shows; with ReverseSign (a receipts cell) their signs reversed, so that credits read positive.
/// </summary>
[ProtoContract]
internal sealed class ReceiptsAndPaymentsSummaryTransactions : TransactionViewer
{
    [ProtoMember(1)] public Guid Account;
    [ProtoMember(2)] public DateTime From;
    [ProtoMember(3)] public DateTime To;
    [ProtoMember(4)] public bool ReverseSign;

    protected override bool MultipleByOne() => ReverseSign;

    protected override bool ShowBaseAmount() => true;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => new GeneralLedger(FileID)
        .Where(x => x.Transaction is Receipt || x.Transaction is Payment || x.Transaction is InterAccountTransfer || x.Transaction is ExpenseClaim)
        .Where(x => x.GeneralLedgerAccount.Key == Account && x.Date >= From && x.Date <= To);
}
