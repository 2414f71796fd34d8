using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BankAccountSummary;

/// <summary>
/// The receipt and payment lines behind a cell of the bank account summary: those of one bank
/// account on one counter account in a period, the inflows (Debits, credits on the counter
/// account) or the outflows (Credits), or both.
/// </summary>
[ProtoContract]
internal sealed class BankAccountSummaryTransactions : TransactionViewer
{
    [ProtoMember(1)] public Guid GeneralLedgerAccount;
    [ProtoMember(2)] public Guid BankAccount;
    [ProtoMember(3)] public DateTime From;
    [ProtoMember(4)] public DateTime To;
    [ProtoMember(5)] public bool Debits;
    [ProtoMember(6)] public bool Credits;

    /// <summary>Inflows are credits on the counter account: they read positive as in the summary.</summary>
    protected override bool MultipleByOne() => Debits && !Credits;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => new GeneralLedger(FileID)
        .Where(x => x.GeneralLedgerAccount.Key == GeneralLedgerAccount && !x.GeneralLedgerAccount.IsCashAtBank && (x.Transaction is Receipt || x.Transaction is Payment) && x.BankAccount?.Key == BankAccount)
        .Where(x => x.Date >= From && x.Date <= To)
        .Where(x => (Debits && x.TransactionAmount < 0) || (Credits && x.TransactionAmount > 0));
}
