/*
 * Lists the stored forecast profit and loss statements of one file as a table sorted by earliest
 * period start date. Each row shows the span its periods cover and its description, and links to
 * an edit form and a view of that statement by Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ProfitAndLossStatement = TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ForecastProfitAndLossStatement
{
    [ProtoContract]
    internal sealed class ForecastProfitAndLossStatementList : Table
    {
        internal override string GetTitle() => Strings.ForecastProfitAndLossStatement;

        protected override Column[] GetColumns() => new[]
        {
            new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
            new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
            new Column("description") { Name = Strings.Description, Type = typeof(string) }
        };

        protected override TitleButton[] GetPrimaryButtons() => new[]
        {
            new TitleButton { Name = Strings.NewReport, HttpHandler = new ForecastProfitAndLossStatementForm { FileID = FileID } }
        };

        protected override IEnumerable<Row> GetRows()
        {
            var list = ApplicationData.Get(FileID);

            // A statement with null Periods sorts on a null key, which OrderBy places before any
            // date, and its from and to cells stay null.
            return list
                .OfType<TwoAccountsWebdotNet.Model.ForecastProfitAndLossStatement>()
                .OrderBy(x => x.Periods?.Min(p => p.FromDate))
                .Select(x => new Row
                {
                    Edit = new ForecastProfitAndLossStatementForm { FileID = FileID, Key = x.Key },
                    View = new ForecastProfitAndLossStatementView { FileID = FileID, Key = x.Key },
                    Cells = new[]
                    {
                        new Cell { Value = x.Periods?.Min(p=>p.FromDate) },
                        new Cell { Value = x.Periods?.Max(p=>p.ToDate) },
                        new Cell { Value = x.Description }
                    }
                })
                .ToArray();
        }
    }
}
