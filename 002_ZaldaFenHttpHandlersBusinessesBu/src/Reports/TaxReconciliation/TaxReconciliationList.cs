/*
 * Lists the saved tax reconciliation reports as a table, with the first and last dates of their
 * periods, their basis and description. Each row opens the form to edit it and the view to run it,
 * and a title button opens an empty form for a new report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    [ProtoContract]
    sealed class TaxReconciliationList : Table
    {
        internal override string GetTitle() => Strings.TaxReconciliation;

        /// <summary>
        /// The accounting method column is marked optional, and its cells stay null in files
        /// without invoices.
        /// </summary>
        protected override Column[] GetColumns() => new[]
        {
            new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
            new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
            new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
            new Column("description") { Name = Strings.Description, Type = typeof(string) }
        };

        /// <summary>
        /// A form given only FileID and no Key starts a new report.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons() => new[] { new TitleButton { Name = Strings.NewReport, HttpHandler = new TaxReconciliationForm { FileID = FileID } } };

        /// <summary>
        /// The invoice check runs once for the whole table, not per row; any cell whose method is
        /// not Accrual is shown as cash basis.
        /// </summary>
        protected override IEnumerable<Row> GetRows()
        {
            // As in the tax audit: the basis is shown only when the file has invoices.
            var accountingMethod = ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any();
            // Reports with no periods sort first and show no dates.
            return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.TaxReconciliation>()
                .OrderBy(x => x.Periods?.Min(p => (DateTime?)p.FromDate))
                .Select(x => new Row
                {
                    Edit = new TaxReconciliationForm { FileID = FileID, Key = x.Key },
                    View = new TaxReconciliationView { FileID = FileID, Key = x.Key },
                    Cells = new[]
                    {
                        new Cell { Value = x.Periods?.Min(p => (DateTime?)p.FromDate) },
                        new Cell { Value = x.Periods?.Max(p => (DateTime?)p.ToDate) },
                        new Cell { Value = accountingMethod ? (x.AccountingMethod == TwoAccountsWebdotNet.Model.Enums.AccountingBasis.Accrual ? Strings.AccrualBasis : Strings.CashBasis) : null },
                        new Cell { Value = x.Description }
                    }
                })
                .ToArray();
        }
    }
}
