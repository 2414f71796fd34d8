/*
 * Lists the file's employee summary reports in a table sorted by start date, showing each report's
 * period and employee name. Employees are indexed once by Key before the rows are built, so each
 * row resolves its employee reference with a dictionary lookup instead of rescanning the data.
 * Rows link to EmployeeSummaryForm for editing and to EmployeeSummaryView for viewing, and the New
 * Report button opens the form without a Key.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.EmployeeSummary
{
    using System;
    using System.Linq;
    using global::ProtoBuf;
    using TwoAccountsWebdotNet;
    using TwoAccountsWebdotNet.Globalization;
    using TwoAccountsWebdotNet.Model;

    [global::ProtoBuf.ProtoContract]
    internal sealed class EmployeeSummaryList : Table
    {
        internal override string GetTitle()
        {
            return Strings.EmployeeSummary;
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("employee") { Name = Strings.Employee, Type = typeof(string) },
            };
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton { Name = Strings.NewReport, HttpHandler = new EmployeeSummaryForm { FileID = this.FileID } },
            };
        }

        protected override System.Collections.Generic.IEnumerable<Row> GetRows()
        {
            // Built from the same FileID data as the reports; ToDictionary throws if two Employee
            // objects share a Key.
            var employees = ApplicationData.Get(this.FileID).OfType<Employee>().ToDictionary(x => x.Key);

            // The employee cell is null both when a report has no employee set and when its key
            // matches no stored Employee; ContainsKey guards the indexer, which would otherwise
            // throw on a missing key.
            return ApplicationData
               .Get(this.FileID)
               .OfType<EmployeeSummary>()
               .OrderBy(x => x.FromDate)
               .Select(x => new Row
               {
                   Edit = new EmployeeSummaryForm { FileID = this.FileID, Key = x.Key },
                   View = new EmployeeSummaryView { FileID = this.FileID, Key = x.Key },
                   Cells = new Cell[]
                   {
                       new Cell { Value = x.FromDate },
                       new Cell { Value = x.ToDate },
                       new Cell { Value = x.Employee != null && employees.ContainsKey(x.Employee.Value) ? employees[x.Employee.Value].Name : null },
                   },
               }).ToArray();
        }
    }
}
