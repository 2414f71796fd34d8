/*
 * Lists the saved profit and loss actual-versus-budget reports of one business file as a table.
 * GetColumns fixes five columns, and GetRows builds one row per stored report, with edit and view
 * handlers keyed to that report. The title button opens an empty form for a new report. Every
 * handler it creates carries the list's own FileID.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;
using TwoAccountsWebdotNet.Model.Enums;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatementActualVsBudget
{
    [ProtoContract]
    internal sealed class ProfitAndLossStatementActualVsBudgetList : Table
    {
        internal override string GetTitle()
        {
            return Strings.ProfitAndLossStatementActualVsBudget;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                    new TitleButton() { Name = Strings.NewReport, HttpHandler = new ProfitAndLossStatementActualVsBudgetForm() { FileID = FileID } }
                };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                    new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                    new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                    new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
                    new Column("division") { Name = Strings.Division, IsOptional = true },
                    new Column("title") { Name = Strings.Title },
                };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Sorting by end date ascending puts the earliest period first, and this array's order
            // is the row order.
            var table = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget>().OrderBy(x => x.ToDate).ToArray();
            // Divisions are indexed by Key so that each row can look up a name. ToDictionary
            // throws if two divisions share a key.
            var divisions = ApplicationData.Get(FileID).OfType<Division>().ToDictionary(x => x.Key);
            // Checked once for the whole file: the accounting method cell is filled only when at
            // least one sales or purchase invoice exists, otherwise it stays null.
            var isAccrualsOrCashBasis = ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any();

            var result = new Row[table.Length];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = new Row();
                result[i].Edit = new ProfitAndLossStatementActualVsBudgetForm() { FileID = FileID, Key = table[i].Key };
                result[i].View = new ProfitAndLossStatementActualVsBudgetView() { FileID = FileID, Key = table[i].Key };
                // Cell order must match the column order returned by GetColumns.
                result[i].Cells = new Cell[]
                {
                    new Cell() { Value = table[i].FromDate },
                    new Cell() { Value = table[i].ToDate },
                    new Cell() { Value = isAccrualsOrCashBasis ? (table[i].AccountingMethod == AccountingBasis.Accrual ? Strings.AccrualBasis : Strings.CashBasis) : null },
                    new Cell() { Value = table[i].Division.HasValue && divisions.ContainsKey(table[i].Division.Value) ? divisions[table[i].Division.Value].Name : null },
                    new Cell() {  Value = table[i].Title.IfEmptyReplaceWith(Strings.ProfitAndLossStatementActualVsBudget) }
                };
            }

            return result;
        }
    }
}
