namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved investment revaluation worksheet: on its date, each investment's book value against its quantity at the latest market price, and the revaluation that brings one to the other.</summary>
[ProtoContract, Guid("24250053-7d90-404f-a058-6b75e07d47bb")]
public class InvestmentRevaluationWorksheet : Object
{
    [ProtoMember(1)] public DateTime Date;
}
