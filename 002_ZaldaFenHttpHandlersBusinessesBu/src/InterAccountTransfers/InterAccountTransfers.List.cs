/*
 * Shows one row per inter-account transfer. The stored account keys become code-and-name labels,
 * and the credited amount is paired with the paying account's currency.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InterAccountTransfers;

/// <summary>The inter-account transfers tab: each transfer's accounts and the amount that left the first.</summary>
[ProtoContract]
[Guid("10d71f84-c17a-4dee-90d8-884aa40161eb")]
sealed class InterAccountTransfers : NakedObjectsWithAutomaticRows<InterAccountTransfer>
{
    [Default, WhitespaceNoWrap, Center, MinWidth]
    [Guid("fab28dcf-f983-4997-a1a0-20e430a55486")]
    public DateTime[] GetDate(InterAccountTransfer[] rows) => rows.Select(x => x.Date).ToArray();

    [Default]
    [Guid("2dc61ca6-1597-4428-8fc4-176d7a4f6089")]
    public string[] GetReference(InterAccountTransfer[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default]
    [Guid("ede4d05b-8dbd-495f-a84f-670a0b47d61f")]
    public string[] GetDescription(InterAccountTransfer[] rows) => rows.Select(x => x.Description).ToArray();

    [Default]
    [Guid("983dc4c0-a0d0-4385-8c4c-6a6f779b5d94")]
    public string[] GetPaidFrom(InterAccountTransfer[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A key that matches no bank or cash account gives a null cell.
        return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.PaidFrom)?.GetCodeAndName()).ToArray();
    }

    [Default]
    [Guid("0e6f3a47-6a0d-4d5e-bf1e-94d1c2a8b35e")]
    public string[] GetReceivedIn(InterAccountTransfer[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.ReceivedIn)?.GetCodeAndName()).ToArray();
    }

    [Default, Right, Bold]
    [Guid("5b1c9e82-3f47-4a06-8d2e-c7a9f0b164d3")]
    public Tuple<decimal, Currency>[] GetAmount(InterAccountTransfer[] rows)
    {
        // The database and the currency provider are fetched once for all rows, not once per
        // transfer.
        var database = ApplicationData.Get(FileID);
        var currencies = Currencies.GetCurrencyProvider(FileID);
        // The amount is the credit side, tagged with the currency of the account paid from. The
        // account received in plays no part, so a transfer between accounts of different
        // currencies shows what left the first account in that account's currency.
        return rows.Select(x => new Tuple<decimal, Currency>(x.CreditAmount, currencies.Get(database.SingleOrDefault<BankOrCashAccount>(x.PaidFrom)?.Currency))).ToArray();
    }
}
