/*
 * Builds a report that lists, for each customer, how many sales invoices still have a nonzero
 * accounts receivable balance as of a chosen date, and what those balances add up to. The date and
 * theme come from the file's CustomerStatementsUnpaidInvoices settings object, which the primary
 * button edits through a form. GetColumns defines five columns and GetRows fills each row's cells
 * in the same order, so the two must change together. Each row also opens that customer's
 * statement view at the same date and theme.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsUnpaidInvoices;

using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

[ProtoBuf.ProtoContract]
internal sealed class CustomerStatementsUnpaidInvoicesList : Table
{
    internal override string GetTitle() =>
        TwoAccountsWebdotNet.Globalization.Strings.CustomerStatementsUnpaidInvoices;

    /// <summary>
    /// Cells are matched to these columns by position, and the two summed columns give report
    /// totals of unpaid invoices and amounts.
    /// </summary>
    protected override Column[] GetColumns() =>
        [
            new("date")
            {
                Name = Date,
                Type = typeof(DateTime)
            },

            new("code")
            {
                Name = TwoAccountsWebdotNet.Globalization.Strings.Code,
                IsOptional = true,
                Type = typeof(int)
            },

            new("customer")
            {
                Name = TwoAccountsWebdotNet.Globalization.Strings.Customer,
                Type = typeof(string)
            },

            new("unpaidInvoices")
            {
                Name = UnpaidInvoices,
                Type = typeof(int),
                Sum = true
            },

            new("total")
            {
                Name = Total,
                Type = typeof(decimal),
                IsBold = true,
                Sum = true
            }
        ];

    protected override TitleButton[] GetPrimaryButtons() =>
        [
            new()
            {
                // The form is keyed by the type GUID of the settings object, so it edits the same
                // record that GetRows reads.
                Name = SetDate,

                HttpHandler = new CustomerStatementsUnpaidInvoicesForm
                {
                    FileID = FileID,
                    Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(TwoAccountsWebdotNet.Model.CustomerStatementsUnpaidInvoices))
                }
            }
        ];

    protected override IEnumerable<Row> GetRows()
    {
        // Entries dated on or before this date are included, so the report shows balances as they
        // stood at the end of that day.
        var date = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.CustomerStatementsUnpaidInvoices>().GetDate();
        var theme = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.CustomerStatementsUnpaidInvoices>().Theme;

        // After AutomaticallyMatchSalesInvoices, receivable entries are netted per customer,
        // invoice and account currency, and only nonzero nets remain, grouped per customer. For
        // example, an invoice with entries of 100 and -100 nets to zero and is dropped, while one
        // with a single 50 entry counts as one unpaid invoice with a total of 50.
        return new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
            .AutomaticallyMatchSalesInvoices()
            .Where(x => x.Date <= date)
            .Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.SalesInvoice != null)
            .GroupBy(x => new
            {
                x.Customer,
                x.SalesInvoice,
                x.AccountCurrency
            })
            .Select(x => new
            {
                x.Key.Customer,
                x.Key.SalesInvoice,
                x.Key.AccountCurrency,
                Balance = x.Sum(y => y.AccountAmount)
            })
            .Where(x => x.Balance != 0)
            .GroupBy(x => x.Customer)
            .OrderBy(x => x.Key.NameWithCode)
            .Select(x =>
                new Row
                {
                    View = new CustomerStatementUnpaidInvoicesView
                    {
                        FileID = FileID,
                        Key = x.Key.Key,
                        Date = date,
                        Theme = theme
                    },

                    Cells =
                    [
                        new()
                        {
                            // Every row shows the same report date in its first cell.
                            Value = date
                        },

                        new()
                        {
                            Value = x.Key.Code
                        },

                        new()
                        {
                            Value = x.Key.Name
                        },
                                
                        new()
                        {
                            Value = x.Count()
                        },

                        new()
                        {
                            Value = new CurrencyAmount(x.Sum(y => y.Balance), x.First().AccountCurrency, false)
                        }
                    ]
                }
            )
            .ToArray();
    }
}
