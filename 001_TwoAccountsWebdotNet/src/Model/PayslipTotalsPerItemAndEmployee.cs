namespace TwoAccountsWebdotNet.Model;

/// <summary>A report of the payslip totals of each item by employee, a column a period.</summary>
[ProtoContract, Guid("bd025001-7119-4487-af36-0786243724fa")]
public class PayslipTotalsPerItemAndEmployee : Object
{
    [ProtoMember(1)] public string Description;
    [ProtoMember(2)] public Period[] Periods;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
    }
}
