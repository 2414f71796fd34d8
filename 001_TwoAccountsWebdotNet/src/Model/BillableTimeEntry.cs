namespace TwoAccountsWebdotNet.Model;

/// <summary>Time worked for a customer, to be invoiced: Hours at HourlyRate.</summary>
[ProtoContract, Guid("4538ebfa-2d7a-41d5-90c8-98b04213cf74")]
public class BillableTimeEntry : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public decimal Hours;
    [ProtoMember(5)] public decimal HourlyRate;
}
