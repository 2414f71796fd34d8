/*
 * Lists the business's bank and cash accounts as rows. Each column method takes the whole row
 * array and returns one value per row, in the same order. The header adds a link to the foreign
 * currencies page.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Currencies.ForeignCurrencies;

namespace ZaldaFen.HttpHandlers.Businesses.Business.BankAndCashAccounts;

/// <summary>The bank and cash accounts tab: each account's balance, and its receipts and payments still to categorize.</summary>
[ProtoContract]
[Guid("cc07c2e4-2f7f-49e6-bd30-5c49127e1859")]
sealed class BankAndCashAccounts : NakedObjectsWithAutomaticRows<BankOrCashAccount>
{
    protected override void OnHeaderSection(Context context)
    {
        // Referrer carries this page's URL to the linked page.
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new ForeignCurrencies { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.GetPropertyValue(nameof(ForeignCurrencies)));
        base.OnHeaderSection(context);
    }

    [Default]
    [Guid("d0cf7a54-bea2-48ec-9c6c-7962436143c7")]
    public string[] GetName(BankOrCashAccount[] rows) => rows.Select(x => x.GetCodeAndName()).ToArray();

    /// <summary>What the ledger holds in each account, in the account's currency.</summary>
    [Default, Right, Bold]
    [Guid("9544a3e3-5ed3-4425-a736-78d05ce3111a")]
    public Tuple<decimal, Currency>[] GetBalance(BankOrCashAccount[] rows)
    {
        // Only ledger entries on cash-at-bank accounts that name a bank account are kept, grouped
        // by that account's key. A row with no entries gets an empty group from the lookup, so its
        // balance sums to 0.
        var balances = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsCashAtBank && x.BankAccount != null).ToLookup(x => x.BankAccount.Key);
        var currencies = Currencies.GetCurrencyProvider(FileID);
        return rows.Select(x => new Tuple<decimal, Currency>(balances[x.Key].Sum(y => y.AccountAmount), currencies.Get(x.Currency))).ToArray();
    }

    [Default, Center]
    [Guid("5842a058-e34f-43b5-99a3-885390648f34")]
    public Tuple<int, BusinessTemplate>[] GetUncategorizedReceipts(BankOrCashAccount[] rows)
    {
        // Uncategorized receipts are loaded once and counted per row by ReceivedIn. Each count is
        // paired with a link to that account's uncategorized receipts page.
        var receipts = ApplicationData.Get(FileID).OfType<Receipt>().Where(x => x.IsUncategorized()).ToArray();
        return rows.Select(x => new Tuple<int, BusinessTemplate>(receipts.Count(y => y.ReceivedIn == x.Key), new UncategorizedReceipts { FileID = FileID, BankAccount = x.Key, Referrer = ToUrl() })).ToArray();
    }

    [Default, Center]
    [Guid("3e2491d5-e3c1-47d3-86d8-06062ba0db5c")]
    public Tuple<int, BusinessTemplate>[] GetUncategorizedPayments(BankOrCashAccount[] rows)
    {
        // Payments work the same way as receipts, matched on PaidFrom.
        var payments = ApplicationData.Get(FileID).OfType<Payment>().Where(x => x.IsUncategorized()).ToArray();
        return rows.Select(x => new Tuple<int, BusinessTemplate>(payments.Count(y => y.PaidFrom == x.Key), new UncategorizedPayments { FileID = FileID, BankAccount = x.Key, Referrer = ToUrl() })).ToArray();
    }
}

/// <summary>The form of a bank or cash account.</summary>
[ProtoContract]
sealed class BankOrCashAccountForm : NakedVueForm<BankOrCashAccount>
{
}
