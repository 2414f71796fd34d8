using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary;

/// <summary>
/// The lines behind a cell of the capital accounts summary: one capital account's lines on the
/// capital accounts account in a period, of one subaccount (none: those of no subaccount).
/// </summary>
[ProtoContract]
internal sealed class CapitalAccountsSummaryTransactions : TransactionViewer
{
    [ProtoMember(1)] public DateTime From;
    [ProtoMember(2)] public DateTime To;
    [ProtoMember(3)] public Guid CapitalAccount;
    [ProtoMember(4)] public Guid? CapitalSubaccount;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => new GeneralLedger(FileID)
        .Where(x => x.GeneralLedgerAccount.IsControlAccountForCapitalAccounts && x.CapitalAccount?.Key == CapitalAccount && x.CapitalSubaccount?.Key == CapitalSubaccount)
        .Where(x => x.Date >= From && x.Date <= To);
}
