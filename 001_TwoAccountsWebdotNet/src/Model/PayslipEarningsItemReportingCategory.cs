namespace TwoAccountsWebdotNet.Model;

/// <summary>A reporting category of payslip earnings items, a figure of the payroll reports.</summary>
[ProtoContract, Guid("81a6dcdc-b3fa-4e7e-95d1-991daef4f2c9")]
public class PayslipEarningsItemReportingCategory : NamedObject, IReportingCategory
{
    [ProtoMember(1)] public Guid[] PayslipEarningsItems;

    public bool Gathers(Query.GeneralLedger.GeneralLedgerTransaction x) => x.PayslipEarningsItem != null && PayslipEarningsItems?.Contains(x.PayslipEarningsItem.Key) == true;
}
