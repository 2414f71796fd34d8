/*
 * Builds the supplier summary view model from accounts-payable general-ledger entries. It sums
 * movements within the report period for each supplier and transaction type, and sums each
 * supplier's entries before the period as an opening balance. The transaction types found become
 * columns between an opening and a closing balance column. It then optionally filters by division
 * and emits one row per supplier. When more than one currency is present, rows are nested under
 * currency groups; otherwise they are flat, followed by a total row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierSummary
{
    [ProtoBuf.ProtoContract]
    internal sealed class SupplierSummaryView : Report2<TwoAccountsWebdotNet.Model.SupplierSummary>
    {
        public override string Name
        {
            get { return Strings.SupplierSummary; }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new SupplierSummaryList
                {
                    FileID = this.FileID
                };
            }
        }

        public override BusinessTemplate EditHandler
        {
            get
            {
                return new SupplierSummaryForm
                {
                    FileID = this.FileID,
                    Key = this.Key
                };
            }
        }

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.SupplierSummary report)
        {
            var viewModel = new Report2.ViewModel();

            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            // Period movements are grouped by supplier and transaction type, and each sum is
            // negated. The group's currency is taken from its first entry.
            var results = new GeneralLedger(FileID)
                .Where(x => x.GeneralLedgerAccount.IsAccountsPayable)
                .Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate)
                .GroupBy(x => new { x.Supplier, TransactionType = x.Transaction.GetType() })
                .Select(x => new { x.Key.Supplier, x.Key.TransactionType, Amount = x.Sum(y => y.AccountAmount) * -1, Currency = x.First().AccountCurrency })
                .ToList();

            // Opening balances use a null TransactionType, which marks them apart from period
            // movements both later in this method and when building the columns.
            results.AddRange(new GeneralLedger(FileID)
                .Where(x => x.GeneralLedgerAccount.IsAccountsPayable)
                .Where(x => x.Date < report.FromDate)
                .GroupBy(x => x.Supplier)
                .Select(x => new { Supplier = x.Key, TransactionType = default(Type), Amount = x.Sum(y => y.AccountAmount) * -1, Currency = x.First().AccountCurrency })
                );

            // Purchase invoices come first, then other types ordered by how many supplier groups
            // use them. For example, Payment in 3 groups and DebitNote in 1 gives Invoices,
            // Payments, DebitNotes. This runs before the division filter, so the columns reflect
            // all suppliers.
            var types = results.Where(x => x.TransactionType != null).GroupBy(x => x.TransactionType).OrderByDescending(x => x.Key == typeof(PurchaseInvoice)).ThenByDescending(x => x.Count()).Select(x => x.Key).ToArray();

            // The cells added per supplier below follow this column order: opening balance, one
            // cell per entry in types, then closing balance.
            viewModel.Columns.Add(new Report2.Column() { Name = Strings.Opening_balance });

            foreach (var type in types)
            {
                if (type == typeof(Payment))
                {
                    viewModel.Columns.Add(new Report2.Column() { Name = Strings.Payments });
                }
                else if (type == typeof(Receipt))
                {
                    viewModel.Columns.Add(new Report2.Column() { Name = Strings.Refunds });
                }
                else if (type == typeof(PurchaseInvoice))
                {
                    viewModel.Columns.Add(new Report2.Column() { Name = Strings.Invoices });
                }
                else if (type == typeof(DebitNote))
                {
                    viewModel.Columns.Add(new Report2.Column() { Name = Strings.DebitNotes });
                }
                else if (type == typeof(JournalEntry))
                {
                    viewModel.Columns.Add(new Report2.Column() { Name = Strings.JournalEntries });
                }
                else
                {
                    // Any other transaction type falls back to its CLR type name as the column
                    // header.
                    viewModel.Columns.Add(new Report2.Column() { Name = type.Name });
                }
            }

            viewModel.Columns.Add(new Report2.Column() { Name = Strings.Closing_balance, IsBold = true });

            if (report.Division.HasValue)
            {
                // Filtering happens after the columns are fixed, so a type that only other
                // divisions use still gets a column, which stays empty here.
                results = results.Where(x => x.Supplier.Division == report.Division.Value).ToList();

                viewModel.Subtitle2 = ApplicationData.Get(FileID).SingleOrDefault<Division>(report.Division)?.Name;
            }

            // Currency grouping applies only when more than one distinct currency remains after
            // the division filter.
            var showCurrencyGroups = results.Select(x => x.Currency).Distinct().Count() > 1;

            // Base-currency groups sort first, then the others by currency code.
            foreach (var currencyGroup in results.GroupBy(x => x.Currency).OrderByDescending(x => x.Key is BaseCurrency).ThenBy(x => x.Key.GetCode()))
            {
                var currencyGroupViewModelRow = new Report2.GroupRow() { Name = currencyGroup.Key.GetCode() };

                foreach (var supplierGroup in currencyGroup.GroupBy(x => x.Supplier).OrderBy(x => x.Key.Name))
                {
                    // ExcludeIfZero marks the row so that it can be dropped when its values are
                    // zero.
                    var rowViewModelRow = new Report2.SimpleRow() { Name = supplierGroup.Key.NameWithCode, ExcludeIfZero = true };
                    
                    var total = 0m;
                    // Only opening-balance entries have a null type, so this sums the opening
                    // balance, or gives 0 when the supplier has no earlier entries.
                    var amount = supplierGroup.Where(x => x.TransactionType == null).Sum(x => x.Amount);
                    total += amount;

                    rowViewModelRow.Cells.Add(new Report2.Cell() { Value = amount });

                    foreach (var type in types)
                    {
                        // Each supplier has at most one period entry per type, so SingleOrDefault
                        // gives that sum, or null when the supplier has no entries of that type,
                        // leaving the cell blank and the total unchanged.
                        var typeAmount = supplierGroup.SingleOrDefault(x => x.TransactionType == type)?.Amount;

                        rowViewModelRow.Cells.Add(new Report2.Cell() { Value = typeAmount });

                        if (typeAmount.HasValue)
                        {
                            total += typeAmount.Value;
                        }
                    }

                    // The closing balance is the opening balance plus the type amounts. For
                    // example, an opening balance of 100, invoices of 250 and payments of -200
                    // give 150.
                    rowViewModelRow.Cells.Add(new Report2.Cell() { Value = total });

                    if (showCurrencyGroups)
                    {
                        currencyGroupViewModelRow.Rows.Add(rowViewModelRow);
                    }
                    else
                    {
                        viewModel.Rows.Add(rowViewModelRow);
                    }
                }

                if (showCurrencyGroups)
                {
                    viewModel.Rows.Add(currencyGroupViewModelRow);
                }
            }

            if (!showCurrencyGroups)
            {
                // A total row is added only for single-currency output, because amounts in
                // different currencies are not summed together.
                viewModel.Rows.Add(new Report2.TotalRow());
            }

            return viewModel;
        }
    }
}
