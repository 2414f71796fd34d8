/*
 * A named cash account record holding a currency key and a starting balance beside its
 * HasStartingBalance flag.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete22;

[ProtoContract, Guid("94e945a8-a6df-4b4c-8ee3-67eaf913510c")]
public class CashAccount22 : NamedObject
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public bool HasStartingBalance;
    [ProtoMember(3)] public decimal StartingBalance;
}
