/*
 * Lists the file's fixed asset summary reports as a table with from-date, to-date and description
 * columns. Rows come from the file's application data sorted by from-date, and each row links to
 * the form and to the view for that report's key. A primary button opens the same form with no key
 * set.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.FixedAssetSummary;

[ProtoContract]
sealed class FixedAssetSummaryList : Table
{
    internal override string GetTitle()
    {
        return Strings.FixedAssetSummary;
    }

    protected override Column[] GetColumns()
    {
        return new Column[]
        {
            new("from")
            {
                Name = Strings.FromDate,
                Type = typeof(DateTime),
            },
            new("to")
            {
                Name = Strings.ToDate,
                Type = typeof(DateTime),
            },
            new("description")
            {
                Name = Strings.Description,
                Type = typeof(string),
            },
        };
    }

    protected override TitleButton[] GetPrimaryButtons()
    {
        return new TitleButton[]
        {
            new()
            {
                // Only FileID is given here, while each row's Edit handler also passes the
                // report's Key.
                Name = Strings.NewReport,
                HttpHandler = new FixedAssetSummaryForm { FileID = FileID },
            },
        };
    }

    protected override IEnumerable<Row> GetRows()
    {
        // OrderBy is a stable sort, so reports sharing a FromDate keep the order ApplicationData
        // yields them in. ToArray builds the rows once here instead of on every enumeration.
        return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.FixedAssetSummary>().OrderBy(x => x.FromDate).Select(x => new Row
        {
            Edit = new FixedAssetSummaryForm { FileID = FileID, Key = x.Key },
            View = new FixedAssetSummaryView { FileID = FileID, Key = x.Key },
            Cells = new Cell[]
            {
                new()
                {
                    Value = x.FromDate,
                },
                new()
                {
                    Value = x.ToDate,
                },
                new()
                {
                    Value = x.Description,
                },
            },
        }).ToArray();
    }
}
