/*
 * Lists the trial balance reports saved under the current FileID as a table. Each row links to an
 * edit form and a view for its report, and the title button opens a blank form. Every linked
 * handler gets this table's FileID, so it works on the same file's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    [ProtoBuf.ProtoContract()]
    internal sealed class TrialBalanceList : Table
    {
        internal override string GetTitle()
        {
            return Strings.TrialBalance;
        }
        
        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
                new Column("description") { Name = Strings.Description, Type = typeof(string) },
            };
        }
        
        protected override Table.TitleButton[] GetPrimaryButtons()
        {
            return new Table.TitleButton[]
            {
                new Table.TitleButton()
                {
                    Name = Strings.NewReport,
                    HttpHandler = new TrialBalanceForm() { FileID = this.FileID }
                }
            };
        }

        protected override IEnumerable<Table.Row> GetRows()
        {
            // Rows are sorted by the first period's start date. A report whose Periods is null
            // gets a null key, and the default nullable comparer places it before all dated rows.
            return ApplicationData.Get(FileID).OfType<Model.TrialBalance>().OrderBy(x => x.Periods?[0].FromDate).Select(x => new Table.Row()
            {
                Edit = new TrialBalanceForm() { FileID = this.FileID, Key = x.Key },
                View = new TrialBalanceView() { FileID = this.FileID, Key = x.Key },
                Cells = new Table.Cell[]
                {
                    new Table.Cell() { Value = x.Periods?[0].FromDate },
                    new Table.Cell() { Value = x.Periods?[0].ToDate },
                    new Table.Cell() { Value = x.AccountingMethod == Model.Enums.AccountingBasis.AccrualBasis ? Strings.AccrualBasis : Strings.CashBasis },
                    new Table.Cell() { Value = x.Description },
                }
            }).ToArray();
        }
    }
}
