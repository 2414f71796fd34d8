/*
 * Shows the payments a user may see, one row each, with its date, reference, account, description,
 * payee and amount. OnGetRows filters the rows by the user's bank and cash account permissions.
 * OnHeaderSection puts three buttons above the table that open related pages. Each Get method
 * takes the whole row array and returns one value per row, in the same order as the rows.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.PaymentRules;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments;

/// <summary>The payments tab: the payments from the bank and cash accounts the user works with; the due recurring ones show above.</summary>
[ProtoContract]
[Guid("dc127028-22bc-4925-86d2-40ae52d82544")]
sealed class Payments : NakedObjectsWithAutomaticRows<Payment>
{
    protected override Payment[] OnGetRows(Payment[] rows)
    {
        // As the uncategorized payments do: a user without full access sees the accounts given to him, all when none is.
        var accounts = GetCurrentUserPermissions(FileID) is { FullAccess: false } permissions ? permissions.GetBankCashAccounts() : [];
        // When the list is filtered, payments with no PaidFrom account are dropped.
        return accounts.Length == 0 ? rows : rows.Where(x => x.PaidFrom.HasValue && accounts.Contains(x.PaidFrom.Value)).ToArray();
    }

    protected override void OnHeaderSection(Context context)
    {
        using (Div(@class: "mb-4 print:hidden"))
        {
            // The URL of this page, built once and given to each linked page as its Referrer.
            var referrer = ToUrl();
            // FileID and Referrer are set before ToUrl, so each link carries them.
            foreach (var (page, text) in new (BusinessTemplate, string)[] { (new UncategorizedPayments(), Strings.UncategorizedPayments), (new PaymentsTaxAndAccountUpdate(), Strings.TaxAndAccountUpdate), (new PaymentRules(), Strings.GetPropertyValue(nameof(PaymentRules))) })
            {
                (page.FileID, page.Referrer) = (FileID, referrer);
                using (A(page.ToUrl(), @class: "btn btn-default"))
                    Write(text);
            }
        }
        base.OnHeaderSection(context);
    }

    [Default, WhitespaceNoWrap, Center, MinWidth, NakedObjectsWithFutureDateWarning.WarnIfFutureDate]
    [Guid("a4b0bcc3-e111-4acb-a7c6-165bc56786b1")]
    public DateTime[] GetDate(Payment[] rows) => rows.Select(x => x.Date).ToArray();

    /// <summary>
    /// With PaddedSorting, numbers inside references sort by their value.
    /// </summary>
    [Default, PaddedSorting]
    [Guid("0539a608-8592-49a1-825e-68120c865d80")]
    public string[] GetReference(Payment[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default]
    [Guid("3f1e74f0-e3c8-4a68-9340-bc6332487280")]
    public string[] GetBankOrCashAccount(Payment[] rows)
    {
        // The database is fetched once per call, not once per row.
        var database = ApplicationData.Get(FileID);
        // A payment with no PaidFrom account, or one that is not found, gets a null cell.
        return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.PaidFrom)?.GetCodeAndName()).ToArray();
    }

    [Default]
    [Guid("6feb25df-5117-4f56-8440-63892ccbd554")]
    public string[] GetDescription(Payment[] rows) => rows.Select(x => x.Description).ToArray();

    [Default]
    [Guid("478554fe-b36d-4d03-a086-f357004b421d")]
    public string[] GetPayee(Payment[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // The payee is the Contact of the first balancing ledger transaction; it is null when
        // there is no such transaction.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).FirstOrDefault(y => y.IsBalancing)?.Contact).ToArray();
    }

    /// <summary>What the payment takes out of its account, in the account's currency.</summary>
    [Default, Right, Bold, Sum]
    [Guid("29220ef7-23be-4187-8b52-e4def53c8433")]
    public Tuple<decimal, Currency>[] GetAmount(Payment[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws if a payment's transactions hold no balancing line or more than one.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }
}
