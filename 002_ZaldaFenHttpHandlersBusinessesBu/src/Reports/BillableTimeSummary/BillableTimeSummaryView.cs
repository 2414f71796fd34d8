/*
 * Groups the billable time entries of the period by the customer they name and writes one row per
 * customer, then a total row.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BillableTimeSummary;

/// <summary>
/// The billable time of a period by customer: the hours worked for each and what they come to at
/// their hourly rates; both ends of the period count.
/// </summary>
[ProtoContract]
internal sealed class BillableTimeSummaryView : Report2<Model.BillableTimeSummary>
{
    public override string Name => Strings.BillableTimeSummary;

    public override BusinessTemplate ParentHandler => new BillableTimeSummaryList { FileID = FileID };

    public override BusinessTemplate EditHandler => new BillableTimeSummaryForm { FileID = FileID, Key = Key };

    public override ViewModel GetViewModel(Model.BillableTimeSummary report)
    {
        var result = new ViewModel
        {
            Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()),
            Columns = { new Column { Name = Strings.Hours, NumberStyle = NumberStyle.Quantity }, new Column { Name = Strings.Amount, IsBold = true } },
        };
        var database = ApplicationData.Get(FileID);
        // Entries whose customer is not found share the null key; OrderBy puts that group before
        // the named ones.
        foreach (var customer in database.OfType<BillableTimeEntry>()
                     .Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate)
                     .GroupBy(x => database.SingleOrDefault<Customer>(x.Customer))
                     .OrderBy(x => x.Key?.Name))
        {
            // That null group is shown under Suspense, and ExcludeIfZero can leave out a row that
            // comes to zero.
            var row = new SimpleRow { Name = customer.Key?.NameWithCode ?? Strings.Suspense, ExcludeIfZero = true };
            row.Cells.Add(new Cell { Value = customer.Sum(x => x.Hours) });
            // Each entry's hours are multiplied by its own rate, so 3 hours at 50 and 2 at 60 give
            // 270, not hours times an average rate.
            row.Cells.Add(new Cell { Value = customer.Sum(x => x.Hours * x.HourlyRate) });
            result.Rows.Add(row);
        }
        result.Rows.Add(new TotalRow());
        return result;
    }
}
