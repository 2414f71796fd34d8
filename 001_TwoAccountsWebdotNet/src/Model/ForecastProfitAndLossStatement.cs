namespace TwoAccountsWebdotNet.Model;

/// <summary>A profit and loss statement of what the forecasts expect, a column a period.</summary>
[ProtoContract, Guid("70b05cd3-65dd-4a2e-af03-fe9d9ab9bf8c")]
public class ForecastProfitAndLossStatement : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Period[] Periods;
    [ProtoMember(4)] public bool AccountCodes;
    [ProtoMember(5)] public bool ExcludeZeroBalances;
    [ProtoMember(6)] public string Footer;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
    }
}
