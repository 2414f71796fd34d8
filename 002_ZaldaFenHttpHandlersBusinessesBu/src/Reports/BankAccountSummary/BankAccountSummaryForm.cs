using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BankAccountSummary;

/// <summary>The form of a bank account summary: its bank or cash account, periods and options.</summary>
[ProtoBuf.ProtoContract]
internal sealed class BankAccountSummaryForm : NakedVueForm<Model.BankAccountSummary>
{
    /// <summary>The bank account is one of the bank and cash accounts, not of the chart of accounts.</summary>
    protected override (Guid, string)[] GetReferences(string field) => field == nameof(Model.BankAccountSummary.BankAccount)
        ? ApplicationData.Get(FileID).OfType<BankOrCashAccount>().Select(x => (x.Key, x.GetCodeAndName())).OrderBy(x => x.Item2).ToArray()
        : base.GetReferences(field);
}
