namespace TwoAccountsWebdotNet.Model;

/// <summary>An earnings item of payslips (salary, overtime): what it earns is debited to its account.</summary>
[ProtoContract, Guid("2c0c8e7b-4f0e-4a53-9d1f-6e5b3a8c7d21")]
public class PayslipEarningsItem : NamedObject
{
    [ProtoMember(1)] public Guid? Account;
}
