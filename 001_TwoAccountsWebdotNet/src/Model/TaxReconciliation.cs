namespace TwoAccountsWebdotNet.Model;

/// <summary>The movements of each tax account over one or more periods, one column each.</summary>
[ProtoContract, Guid("fc792394-43c7-4982-b149-4553b43f1591")]
public class TaxReconciliation : Object
{
    [ProtoMember(1)] public Period[] Periods;
    [ProtoMember(2)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(3)] public string Description;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
    }
}
