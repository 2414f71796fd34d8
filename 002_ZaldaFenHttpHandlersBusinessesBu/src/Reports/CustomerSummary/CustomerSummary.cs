/*
 * Lists saved customer summary reports and renders a chosen one as a per-customer movement table
 * for the accounts receivable accounts. The view sums ledger amounts for each customer within the
 * period, split by transaction type. It adds each customer's total before the period as an opening
 * balance. Columns run: opening balance, one column per transaction type that occurs, then closing
 * balance. Rows are grouped by currency. When more than one currency remains, customers are nested
 * under per-currency group rows; otherwise they are added flat and followed by a total row.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerSummary;

[ProtoContract]
internal sealed class CustomerSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.CustomerSummary>;

[ProtoContract]
internal sealed class CustomerSummaryList : Table
{
    internal override string GetTitle() => Strings.CustomerSummary;

    /// <summary>
    /// Each row built in GetRows fills these four columns in this same order; the description
    /// column has no header, and its cell is always empty.
    /// </summary>
    protected override Column[] GetColumns() =>
    [
        new Column("from")
        {
            Name = Strings.FromDate,
            Type = typeof(DateTime)
        },
        new Column("to")
        {
            Name = Strings.ToDate,
            Type = typeof(DateTime)
        },
        new Column("division")
        {
            Name = Strings.Division,
            Type = typeof(string),
            IsOptional = true
        },
        new Column("description")
        {
            Name = null,
            Type = typeof(string)
        }
    ];
    
    /// <summary>
    /// The button opens a form with no Key, so it starts a new report in the same file.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() =>
    [
        new TitleButton
        {
            Name = Strings.NewReport,
            HttpHandler = new CustomerSummaryForm
            {
                FileID = FileID
            }
        }
    ];

    /// <summary>
    /// Rows are ordered by start date. The division cell turns the stored division reference into a
    /// name and stays blank when no matching division is found.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<Row> GetRows() =>
        ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.CustomerSummary>()
            .OrderBy(x => x.FromDate)
            .Select(x => new Row
            {
                Edit = new CustomerSummaryForm
                {
                    FileID = FileID,
                    Key = x.Key
                },
                View = new CustomerSummaryView
                {
                    FileID = FileID,
                    Key = x.Key
                },
                Cells =
                [
                    new Cell
                    {
                        Value = x.FromDate
                    },
                    new Cell
                    {
                        Value = x.ToDate
                    },
                    new Cell
                    {
                        Value = ApplicationData.Get(FileID).SingleOrDefault<Division>(x.Division)?.Name
                    },
                    new Cell
                    {
                        Value = string.Empty
                    }
                ]
            })
            .ToArray();
}

[ProtoContract]
internal sealed class CustomerSummaryView : Report2<TwoAccountsWebdotNet.Model.CustomerSummary>
{
    public override string Name => Strings.CustomerSummary;

    public override BusinessTemplate ParentHandler => new CustomerSummaryList
    {
        FileID = FileID
    };

    public override BusinessTemplate EditHandler => new CustomerSummaryForm
    {
        FileID = FileID,
        Key = Key
    };

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.CustomerSummary report)
    {
        var viewModel = new ViewModel();
        viewModel.Subtitle =
            string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(),
                report.ToDate.ToLocalShortDisplayString());

        // Entries dated within the period, with both ends included, are grouped by customer and by
        // the concrete type of their transaction. The group's currency is read from its first
        // entry.
        var rows = new GeneralLedger(FileID)
            .Where(x => x.GeneralLedgerAccount.IsAccountsReceivable)
            .Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate)
            .GroupBy(x => new { x.Customer, TransactionType = x.Transaction.GetType() })
            .Select(x => new
            {
                x.Key.Customer,
                x.Key.TransactionType,
                Amount = x.Sum(y => y.AccountAmount),
                Currency = x.First().AccountCurrency
            })
            .ToList();
        
        // Entries dated before the period are grouped by customer only, and their type is null,
        // which later marks them as opening balance rows. Because the projection has the same
        // property names and types, both queries yield one anonymous type, so AddRange accepts
        // these rows.
        rows.AddRange(new GeneralLedger(FileID)
            .Where(x => x.GeneralLedgerAccount.IsAccountsReceivable)
            .Where(x => x.Date < report.FromDate)
            .GroupBy(x => x.Customer)
            .Select(x => new
            {
                Customer = x.Key,
                TransactionType = default(Type),
                Amount = x.Sum(y => y.AccountAmount),
                Currency = x.First().AccountCurrency
            })
            .ToList());

        // Column types are found before the division filter, so a type may get a column even if
        // only customers outside the division used it. Sales invoices come first, then types used
        // by more customers, then by type name.
        var types = rows
            .Where(x => x.TransactionType is not null)
            .GroupBy(x => x.TransactionType)
            .OrderByDescending(x => x.Key == typeof(SalesInvoice))
            .ThenByDescending(x => x.Count())
            .ThenBy(x => x.Key.Name)
            .Select(x => x.Key)
            .ToArray();

        // Columns must be added in the same order as the cells below: opening balance, then each
        // type in `types` order, then closing balance.
        viewModel.Columns.Add(new Report2.Column
        {
            Name = Strings.Opening_balance
        });

        foreach (var type in types)
        {
            // Known transaction types get a localized header, and any other type falls back to its
            // type name.
            switch (true)
            {
                case true when type == typeof(Receipt):
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = Strings.Receipts
                    });

                    break;
                case true when type == typeof(Payment):
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = Strings.Refunds
                    });

                    break;
                case true when type == typeof(SalesInvoice):
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = Strings.Invoices
                    });

                    break;
                case true when type == typeof(CreditNote):
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = Strings.CreditNotes
                    });

                    break;
                case true when type == typeof(JournalEntry):
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = Strings.JournalEntries
                    });

                    break;
                case true when type == typeof(LatePaymentFee):
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = Strings.LatePaymentFees
                    });

                    break;
                default:
                    viewModel.Columns.Add(new Report2.Column
                    {
                        Name = type.Name
                    });

                    break;
            }
        }

        viewModel.Columns.Add(new Report2.Column
        {
            Name = Strings.Closing_balance,
            IsBold = true
        });

        if (report.Division.HasValue)
        {
            // The filter applies to both period and opening rows. The customer's own division
            // decides whether it is kept.
            rows = rows.Where(x => x.Customer.Division == report.Division.Value).ToList();

            viewModel.Subtitle2 = ApplicationData.Get(FileID).SingleOrDefault<Division>(report.Division)?.Name;
        }

        // Two or more distinct currencies switch on per-currency group rows, for example customers
        // billed in USD and EUR.
        var useTotals = rows.Select(x => x.Currency).Distinct().Count() > 1;

        // The base currency group comes first, and the others follow by currency code.
        foreach (var group in rows
                     .GroupBy(x => x.Currency)
                     .OrderByDescending(x => x.Key is BaseCurrency)
                     .ThenBy(x => x.Key.GetCode()))
        {
            var totalRow = new Report2.GroupRow
            {
                Name = group.Key.GetCode()
            };

            // Customers are sorted by name, but each row is labelled with the name and code. Rows
            // whose values are all zero may be left out.
            foreach (var row in group
                         .GroupBy(x => x.Customer)
                         .OrderBy(x => x.Key.Name))
            {
                var simpleRow = new Report2.SimpleRow
                {
                    Name = row.Key.NameWithCode,
                    ExcludeIfZero = true
                };

                decimal total;

                total = default;
                
                // If the customer had no entries before the period, the sum is zero.
                var openingBalance = row.Where(x => x.TransactionType == null).Sum(x => x.Amount);

                total += openingBalance;

                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = openingBalance
                });

                foreach (var type in types)
                {
                    // Each customer and type pair was grouped once, so at most one row matches.
                    // With no match, the cell is left empty and adds nothing to the total.
                    var typeAmount = row.SingleOrDefault(x => x.TransactionType == type)?.Amount;

                    simpleRow.Cells.Add(new Report2.Cell
                    {
                        Value = typeAmount
                    });

                    if (typeAmount.HasValue)
                    {
                        total += typeAmount.Value;
                    }
                }

                // The closing balance is the opening balance plus every type amount, for example
                // 100 + 50 invoices − 30 receipts = 120.
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = total
                });

                if (useTotals)
                {
                    totalRow.Rows.Add(simpleRow);
                }
                else
                {
                    viewModel.Rows.Add(simpleRow);
                }
            }

            if (useTotals)
            {
                viewModel.Rows.Add(totalRow);
            }
        }
        
        // A single total row is appended only in flat, single-currency mode; in multi-currency
        // mode the group rows hold the customers instead.
        if (!useTotals)
        {
            viewModel.Rows.Add(new Report2.TotalRow());
        }

        return viewModel;
    }
}
