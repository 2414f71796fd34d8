/*
 * Lists receipts, cut down for users without full access to the bank and cash accounts they are
 * given, with header buttons to the receipt lines, uncategorized receipts and receipt rules. Paid
 * by and amount both read the receipt's balancing ledger line; the bank or cash account name is
 * looked up in the file's data.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.ReceiptRules;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Receipts;

/// <summary>The receipts tab: the receipts of the bank and cash accounts the user works with.</summary>
[ProtoContract]
[Guid("73781111-eaab-4473-99ca-38193f8c8805")]
sealed class Receipts : NakedObjectsWithAutomaticRows<Receipt>
{
    protected override Receipt[] OnGetRows(Receipt[] rows)
    {
        // As the receipt lines do: a user without full access sees the accounts given to him, all when none is.
        var accounts = GetCurrentUserPermissions(FileID) is { FullAccess: false } permissions ? permissions.GetBankCashAccounts() : [];
        // A receipt with no ReceivedIn is hidden from a restricted user but shown to one with full
        // access or with no accounts given.
        return accounts.Length == 0 ? rows : rows.Where(x => x.ReceivedIn.HasValue && accounts.Contains(x.ReceivedIn.Value)).ToArray();
    }

    protected override void OnHeaderSection(Context context)
    {
        using (Div(@class: "mb-4 print:hidden"))
        {
            var referrer = ToUrl();
            // Each page gets the file and the same referrer, this tab's URL, before its URL is
            // made; the buttons appear in the order listed.
            foreach (var (page, text) in new (BusinessTemplate, string)[] { (new ReceiptLines(), Strings.Lines), (new UncategorizedReceipts(), Strings.UncategorizedReceipts), (new ReceiptRules(), Strings.GetPropertyValue(nameof(ReceiptRules))) })
            {
                (page.FileID, page.Referrer) = (FileID, referrer);
                using (A(page.ToUrl(), @class: "btn btn-default"))
                    Write(text);
            }
        }
        // Written after the buttons, so the base header follows them.
        base.OnHeaderSection(context);
    }

    [Default, WhitespaceNoWrap, Center, MinWidth, NakedObjectsWithFutureDateWarning.WarnIfFutureDate]
    [Guid("e3467d64-9f2e-45a7-81fd-611fc01826ab")]
    public DateTime[] GetDate(Receipt[] rows) => rows.Select(x => x.Date).ToArray();

    [Default, PaddedSorting]
    [Guid("d1180946-2dae-4ff7-bffd-1f10e35fad2f")]
    public string[] GetReference(Receipt[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default]
    [Guid("0308fc5d-3e94-498d-a5c9-ba384339f9ef")]
    public string[] GetBankOrCashAccount(Receipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.ReceivedIn)?.GetCodeAndName()).ToArray();
    }

    [Default]
    [Guid("704422eb-3ddf-4a6b-9b5d-56c02a75df62")]
    public string[] GetDescription(Receipt[] rows) => rows.Select(x => x.Description).ToArray();

    [Default]
    [Guid("839e420f-3084-44ab-a8c5-964a9309b2e0")]
    public string[] GetPaidBy(Receipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // FirstOrDefault leaves the cell null for a receipt without a balancing line, where
        // GetAmount's Single would throw.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).FirstOrDefault(y => y.IsBalancing)?.Contact).ToArray();
    }

    /// <summary>What the receipt brings into its account, in the account's currency.</summary>
    [Default, Right, Bold, Sum]
    [Guid("140d8fe3-206c-41b0-b51a-4a37edebfa97")]
    public Tuple<decimal, Currency>[] GetAmount(Receipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // The amount is taken as it stands, not reversed as the purchase tabs do.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetTransactionAmountWithCurrency()).ToArray();
    }
}
