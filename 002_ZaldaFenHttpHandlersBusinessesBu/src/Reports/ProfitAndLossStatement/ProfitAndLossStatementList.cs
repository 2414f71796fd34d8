/*
 * Lists the file's profit and loss statements as a table with one row per report. Each row links
 * to the form for editing and to the view for display. GetColumns fixes four columns, and GetRows
 * fills each row's cells in that same order, so the two must change together. The accounting
 * method column is marked optional. It is left empty on every row when the file holds no sales or
 * purchase invoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    [ProtoBuf.ProtoContract]
    internal sealed class ProfitAndLossStatementList : Table
    {
        internal override string GetTitle() => Strings.ProfitAndLossStatement;

        protected override Column[] GetColumns() => new Column[] { new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                                                                  new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                                                                  new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
                                                                  new Column("description") { Name = Strings.Description, Type = typeof(string) } };

        /// <summary>
        /// The New Report button opens the form with no Key. Each row's Edit link opens the same
        /// form with that report's Key.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons() => new TitleButton[] { new TitleButton() { Name = Strings.NewReport, HttpHandler = new ProfitAndLossStatementForm() { FileID = FileID } } };

        protected override IEnumerable<Row> GetRows()
        {
            // Computed once before the rows are built. When it is false, every row's accounting
            // method cell is null. When it is true, AccrualBasis shows as accrual basis and every
            // other value shows as cash basis.
            bool accountingMethod = ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any();

            // The list is sorted by the earliest FromDate, which the From column shows, as the To
            // column the latest ToDate. Reports with null Periods sort as null and show empty dates.
            return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.ProfitAndLossStatement>().OrderBy(x => x.Periods?.Min(p => p.FromDate)).Select(x => new Row()
            {
                Edit = new ProfitAndLossStatementForm() { FileID = FileID, Key = x.Key },
                View = new ProfitAndLossStatementView() { FileID = FileID, Key = x.Key },
                Cells = new Cell[]
                            {
                                new Cell() { Value = x.Periods?.Min(p => p.FromDate) },
                                new Cell() { Value = x.Periods?.Max(p => p.ToDate) },
                                new Cell() { Value = !accountingMethod ? null : x.AccountingMethod is TwoAccountsWebdotNet.Model.Enums.AccountingBasis.AccrualBasis ? Strings.AccrualBasis : Strings.CashBasis},
                                new Cell() { Value = x.Description },
                            }
            }).ToArray();
        }
    }
}
