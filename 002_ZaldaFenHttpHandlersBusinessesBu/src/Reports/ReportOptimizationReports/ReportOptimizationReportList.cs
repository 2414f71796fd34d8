/*
 * Lists the report optimization reports in one file that belong to the optimization whose Key is
 * held in ReportOptimization. Rows are filtered to that optimization and ordered by from date,
 * then by to date, and each links to an edit form and a view keyed by the report. The new-report
 * button passes ReportOptimization as the form's Source, which ties the button to the optimization
 * this list shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;
using ApplicationData = TwoAccountsWebdotNet.ApplicationData;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;

[ProtoContract]
sealed class ReportOptimizationReportList : Table
{
    /// <summary>
    /// Key of the optimization whose reports are listed; as protobuf field 1 it is serialized with
    /// the rest of the handler.
    /// </summary>
    [ProtoMember(1)]
    public Guid ReportOptimization;

    /// <summary>
    /// The title is the optimization's name, or null when the file has no optimization with this
    /// Key.
    /// </summary>
    internal override string? GetTitle()
    => ApplicationData.Get(FileID).GetReportOptimization2(ReportOptimization)?.Name;

    protected override Column[] GetColumns()
    => new List<Column>
    {
        new("from"){ Name = Strings.FromDate, Type = typeof(DateTime) },
        new("to"){ Name = Strings.ToDate, Type = typeof(DateTime) },
        new("employee"){ Name = Strings.Employee, IsOptional = true },
        new("description"){ Name = Strings.Description },
    }.ToArray();

    protected override TitleButton[] GetPrimaryButtons()
    => new TitleButton[]
    {
        new()
        {
            Name = Strings.NewReport,
            HttpHandler = new ReportOptimizationReportForm
            {
                FileID = FileID,
                Source = ReportOptimization
            }
        }
    };

    protected override IEnumerable<Row> GetRows()
    => ApplicationData.Get(FileID)
        .OfType<TwoAccountsWebdotNet.Model.ReportOptimizationReport>()
        .Where(x => x.ReportOptimization == ReportOptimization)
        .OrderBy(x => x.FromDate)
        .ThenBy(x => x.ToDate)
        .Select(x => new Row
        {
            Edit = new ReportOptimizationReportForm
            {
                FileID = FileID,
                Key = x.Key
            },
            View = new ReportOptimizationReportView
            {
                FileID = FileID,
                Key = x.Key
            },
            Cells = new Cell[]
            {
                new()
                {
                    Value = x.FromDate
                },
                new()
                {
                    Value = x.ToDate
                },
                new()
                {
                    Value = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Employee>(x.Employee)?.NameWithCode
                },
                new()
                {
                    Value = x.Description
                }
            }
        })
        .ToList();
}
