namespace TwoAccountsWebdotNet.Model;

/// <summary>A report of the ledger lines of a period, of one account or all.</summary>
[ProtoContract, Guid("da673c07-a75d-4313-b667-986cd5ba4dfb")]
public class GeneralLedgerTransactions : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Account;
    [ProtoMember(4)] public string Description;
}
