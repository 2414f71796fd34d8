namespace TwoAccountsWebdotNet.Model;

/// <summary>The date up to which the business's accounting periods are closed, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("1b27793b-eb0d-4309-b4b9-867cee824a55")]
public class LockDate : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public bool LockAccountingPeriods;

    /// <summary>The last locked day, or null while the periods are not locked.</summary>
    public DateTime? GetLockDate() => LockAccountingPeriods ? Date : null;
}
