namespace TwoAccountsWebdotNet.Model;

/// <summary>A deduction item of payslips (income tax withheld): what it deducts is credited to its account.</summary>
[ProtoContract, Guid("7e3b1a90-58c4-4d6e-b2af-0c9d4e6f1a38")]
public class PayslipDeductionItem : NamedObject
{
    [ProtoMember(1)] public Guid? Account;
}
