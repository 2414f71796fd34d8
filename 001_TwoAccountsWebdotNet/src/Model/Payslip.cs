namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("3cc5b18a-45bd-4128-8bb0-7ccdfff4c9ac")]
public class Payslip : Object
{
    [ProtoMember(1)] public Guid? employee;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
}
