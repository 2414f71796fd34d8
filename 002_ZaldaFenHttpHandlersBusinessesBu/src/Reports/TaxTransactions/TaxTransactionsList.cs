/*
 * Shows the file's stored TaxTransactions reports as a table sorted by FromDate, with from date,
 * to date, an optional accounting method and a description. Each row opens the form to edit it or
 * the view to display it, both keyed by the report's Key and given the list's FileID. A title
 * button opens the same form with no Key so a new report can be added.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxTransactions
{
    [ProtoBuf.ProtoContractAttribute]
    internal sealed class TaxTransactionsList : Table
    {
        internal override string GetTitle()
        {
            return Strings.TaxTransactions;
        }

        protected override Column[] GetColumns()
        {
            // The accounting method column is optional because its cells are null in files without
            // invoices.
            return new[] {
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
                new Column("description") { Name = Strings.Description, Type = typeof(string) }
            };
        }

        protected override Table.TitleButton[] GetPrimaryButtons()
        {
            // No Key is set here, so the form starts blank for a new report.
            return new[] {
                new TitleButton { Name = Strings.NewReport, HttpHandler = new TaxTransactionsForm { FileID = FileID } }
            };
        }

        protected override System.Collections.Generic.IEnumerable<Row> GetRows()
        {
            // The method only matters once the file has any sales or purchase invoice; otherwise
            // every method cell stays null. Any basis other than AccrualBasis is labelled cash
            // basis.
            var accountingMethod = ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any();

            return ApplicationData.Get(FileID)
                .OfType<TwoAccountsWebdotNet.Model.TaxTransactions>()
                .OrderBy(x => x.FromDate)
                .Select(x => new Row { 
                    Edit = new TaxTransactionsForm { FileID = FileID, Key = x.Key },
                    View = new TaxTransactionsView { FileID = FileID, Key = x.Key },
                    Cells = new Cell[] {
                        new Cell { Value = x.FromDate },
                        new Cell { Value = x.ToDate },
                        new Cell { Value = accountingMethod ? (x.AccountingMethod == AccountingBasis.AccrualBasis ? Strings.AccrualBasis : Strings.CashBasis) : null },
                        new Cell { Value = x.Description }
                    }
                })
                .ToArray();
        }
    }
}
