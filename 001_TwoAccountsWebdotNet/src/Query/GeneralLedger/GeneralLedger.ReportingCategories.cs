using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

public partial class GeneralLedger
{
    /// <summary>
    /// Gives each line the first reporting category of the business that gathers it, and the first
    /// reversed one (the figures of report optimizations sum the lines of a category).
    /// </summary>
    static GeneralLedgerTransaction[] WithReportingCategories(Database database, GeneralLedgerTransaction[] lines)
    {
        var categories = database.OfType<IReportingCategory>();
        if (categories.Length != 0)
            foreach (var line in lines)
            {
                line.ReportingCategory = (categories.FirstOrDefault(x => !x.IsReversed && x.Gathers(line)) as Model.Object)?.Key;
                line.ReportingCategoryReversed = (categories.FirstOrDefault(x => x.IsReversed && x.Gathers(line)) as Model.Object)?.Key;
            }
        return lines;
    }
}
