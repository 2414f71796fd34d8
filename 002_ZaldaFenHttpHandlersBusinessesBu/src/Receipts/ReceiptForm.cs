/*
 * Prefills a new receipt form from optional query values and a source object. The bank account,
 * pending flag and date are applied first. The source's type then decides the rest: another
 * receipt is copied, and a payment is copied along with its custom fields. A customer gets one
 * accounts-receivable line per sales invoice still open at the statements date, and a sales
 * invoice gets one line for its own balance. When Key is already set, nothing is prefilled.
 */
using System;
using System.Linq;

using ProtoBuf;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

using Object = TwoAccountsWebdotNet.Model.Object;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Receipts;

[ProtoContract]
internal sealed class
ReceiptForm
    :
    NakedVueForm<Receipt>
{
    /// <summary>
    /// Protobuf field numbers identify these values in serialized data, so changing them breaks
    /// forms serialized earlier.
    /// </summary>
    [ProtoMember(1)] public Guid? BankAccount;
    [ProtoMember(2)] public bool? Pending;
    [ProtoMember(3)] public DateTime? Date;

    protected override bool
    CanHaveImage() => true;

    protected override void
    OnSource(Receipt form, Object source)
    {
        // A set Key means the form already has a key, so nothing here runs.
        if (Key != null)
        {
            return;
        }

        if (BankAccount != null)
        {
            form.ReceivedIn = BankAccount;
        }

        // Only an explicit true sets Pending; false or null leaves Cleared untouched.
        if (Pending != null && Pending.Value)
        {
            form.Cleared = BankAccountClearStatus.Pending;
        }

        if (Date != null)
        {
            form.Date = Date.Value;
        }

        if (source is Receipt)
        {
            Copy(source, form);
        }

        if (source is Payment payment)
        {
            Copy(source, form);
            form.CustomFields = FileID.CopyCustomFields<Receipt>(payment.CustomFields);
        }

        if (source is Customer customer)
        {
            form.PaidBy = PayerPayeeType.Customer;
            form.Customer = customer.Key;
            // Entries dated after this statements date are left out of the open-invoice lines.
            var dto =
                ApplicationData.Get(FileID)
                      .Single<CustomerStatementsUnpaidInvoices>()
                      .GetDate();
            // Entries are grouped per invoice and summed, zero balances are dropped, and the
            // oldest issue date comes first. For example, an invoice with 100 charged and 40
            // received yields one line of 60, while one with 100 charged and 100 received yields
            // none.
            var sales =
                new GeneralLedger(FileID)
                    .AutomaticallyMatchSalesInvoices
                        (new[] { customer.Key })
                    .Where
                        (x => x.Date                             <= dto
                           && x.GeneralLedgerAccount.IsAccountsReceivable
                           && x.Customer!.Key                    == customer.Key
                           && x.SalesInvoice                     != null)
                    .GroupBy(x => x.SalesInvoice)
                    .Select(x => new { SalesInvoice = x.Key, Balance = x.Sum(y => y.AccountAmount) })
                    .Where(x => x.Balance != decimal.Zero)
                    .OrderBy(x => x.SalesInvoice!.IssueDate)
                    .ToArray();

            form.Lines =
                sales.Select
                          (x =>
                              new Receipt.Line
                              {
                                  Account =
                                      Object.GetGuidByType
                                          (typeof
                                              (BalanceSheetAccountsReceivableAccount)),
                                  AccountsReceivableCustomer  = customer.Key,
                                  AccountsReceivableSalesInvoice = x.SalesInvoice!.Key,
                                  Amount = x.Balance
                              })
                     .ToArray();

            // Each line carries only an amount, so the quantity and unit price columns are
            // switched off.
            form.QuantityColumn  = false;
            form.UnitPriceColumn = false;
        }

        // Past this point only a sales invoice source is handled.
        if (source is not SalesInvoice invoice)
        {
            return;
        }

        form.PaidBy   = PayerPayeeType.Customer;
        form.Customer = invoice.Customer;

        // Unlike the customer branch, there is no date cutoff here. A zero sum still produces a
        // line.
        var amount =
            new GeneralLedger(FileID)
                .AutomaticallyMatchSalesInvoices
                    (invoice.Customer == null
                          ? null
                          : new[] { invoice.Customer.Value })
                .Where
                    (x
                         => x.GeneralLedgerAccount.IsAccountsReceivable
                         && x.Customer!.Key == invoice.Customer
                         && x.SalesInvoice?.Key == invoice.Key)
                .Sum(x => x.AccountAmount);

        form.Lines =
        [
            new Receipt.Line
            {
                Account =
                    Object.GetGuidByType
                        (typeof(BalanceSheetAccountsReceivableAccount)),
                AccountsReceivableCustomer     = invoice.Customer,
                AccountsReceivableSalesInvoice = invoice.Key,
                Amount                         = amount
            }
        ];

        form.QuantityColumn  = false;
        form.UnitPriceColumn = false;
    }
}
