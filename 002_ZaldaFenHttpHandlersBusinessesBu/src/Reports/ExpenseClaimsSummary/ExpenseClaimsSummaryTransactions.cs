using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ExpenseClaimsSummary;

/// <summary>
/// The lines behind a cell of the expense claims summary: one payer's lines on the expense claims
/// account in a period, its claims (ExpenseClaims), what else settled them (Payments), or both.
/// </summary>
[ProtoContract]
internal sealed class ExpenseClaimsSummaryTransactions : TransactionViewer
{
    [ProtoMember(1)] public Guid ExpenseClaimsPayer;
    [ProtoMember(2)] public DateTime From;
    [ProtoMember(3)] public DateTime To;
    [ProtoMember(4)] public bool ExpenseClaims;
    [ProtoMember(5)] public bool Payments;

    /// <summary>What the payer is owed reads positive, as in the summary.</summary>
    protected override bool MultipleByOne() => true;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => new GeneralLedger(FileID)
        .Where(x => x.GeneralLedgerAccount.Key == AccountKeys.ExpenseClaims && x.ExpenseClaimPayer?.Key == ExpenseClaimsPayer)
        .Where(x => x.Date >= From && x.Date <= To)
        .Where(x => x.Transaction is ExpenseClaim ? ExpenseClaims : Payments);
}
