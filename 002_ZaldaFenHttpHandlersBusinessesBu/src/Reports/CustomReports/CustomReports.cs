/*
 * Shows a file's saved custom reports as a table. GetRows reads every CustomReport for FileID,
 * sorted by name, into rows whose cells follow the column order of GetColumns; each row links to
 * an edit form and a view keyed by the report.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomReports;

[ProtoContract]
internal sealed class CustomReports : Table
{
  internal override string GetTitle()
  {
    return Strings.CustomReports;
  }

  protected override Column[] GetColumns()
  {
    var result = new Column[4];

    result[0] = new Column("fromDate") { Name = Strings.FromDate, Type = typeof(System.DateTime) };
    result[1] = new Column("toDate") { Name = Strings.Until, Type = typeof(System.DateTime) };
    result[2] = new Column("name") { Name = Strings.Name, Type = typeof(string) };
    // Description is the only column marked optional.
    result[3] = new Column("description") { Name = Strings.Description, Type = typeof(string), IsOptional = true };

    return result;
  }

  protected override TitleButton[] GetPrimaryButtons()
  {
    // No Key is set, so CustomReportForm treats it as a new report and seeds its default fields.
    return new[]
    {
      new TitleButton { Name = Strings.NewReport, HttpHandler = new CustomReportForm { FileID = FileID } }
    };
  }

  protected override System.Collections.Generic.IEnumerable<Row> GetRows()
  {
    // A null or empty name is shown as the generic custom-report text instead of a blank cell.
    return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.CustomReport>().OrderBy(x => x.Name).ToArray().Select(x => new Row
    {
      Edit = new CustomReportForm { FileID = FileID, Key = x.Key },
      View = new CustomReportView { FileID = FileID, Key = x.Key },
      Cells = new[]
      {
        new Cell { Value = x.FromDate },
        new Cell { Value = x.ToDate },
        new Cell { Value = string.IsNullOrEmpty(x.Name) ? Strings.CustomReport : x.Name },
        new Cell { Value = x.Description }
      }
    }).ToArray();
  }
}
