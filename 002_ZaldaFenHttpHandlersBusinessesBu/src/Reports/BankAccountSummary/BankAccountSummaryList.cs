/*
 * Lists the saved bank account summaries, each row opening the form to edit and the view to read.
 * The from and to cells are the earliest start and latest end over a summary's periods, empty when
 * it has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BankAccountSummary;

/// <summary>The saved bank account summaries, by the start of their periods.</summary>
[ProtoBuf.ProtoContract]
internal sealed class BankAccountSummaryList : Table
{
    internal override string GetTitle() => Strings.BankAccountSummary;

    protected override Column[] GetColumns() =>
    [
        new("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
        new("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
        new("bankAccount") { Name = Strings.BankAccount, Type = typeof(string) },
    ];

    /// <summary>
    /// A new report starts from a form with only the file set.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() => [new() { Name = Strings.NewReport, HttpHandler = new BankAccountSummaryForm { FileID = FileID } }];

    protected override IEnumerable<Row> GetRows()
    {
        var database = ApplicationData.Get(FileID);
        // A summary with no periods sorts by null, which the default comparer puts before every
        // date, so it comes first.
        return database.OfType<Model.BankAccountSummary>()
            .OrderBy(x => x.Periods is { Length: > 0 } p ? p.Min(y => y.FromDate) : (DateTime?)null)
            .Select(x => new Row
            {
                Edit = new BankAccountSummaryForm { FileID = FileID, Key = x.Key },
                View = new BankAccountSummaryView { FileID = FileID, Key = x.Key },
                Cells =
                [
                    new() { Value = x.Periods is { Length: > 0 } ? x.Periods.Min(p => p.FromDate) : null },
                    new() { Value = x.Periods is { Length: > 0 } ? x.Periods.Max(p => p.ToDate) : null },
                    new() { Value = database.SingleOrDefault<BankOrCashAccount>(x.BankAccount)?.NameWithCode },
                ]
            }).ToArray();
    }
}
