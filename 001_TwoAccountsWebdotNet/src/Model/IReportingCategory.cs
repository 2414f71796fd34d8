using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A figure of report optimizations that sums the ledger lines it gathers (those of the tax codes
/// or payslip items it names); a reversed one gathers them in the line's ReportingCategoryReversed.
/// </summary>
public interface IReportingCategory
{
    bool ContainsGeneralLedgerTransactions => true;

    bool IsReversed => false;

    bool Gathers(GeneralLedgerTransaction line);
}
