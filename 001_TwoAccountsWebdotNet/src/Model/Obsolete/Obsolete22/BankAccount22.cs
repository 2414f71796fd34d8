/*
 * A named bank account record, with Name at tag 1002 through NamedObject: a currency key, a
 * starting balance and its flag, an account number, an institution and an optional credit limit.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete22;

[ProtoContract, Guid("ce37350f-0dfc-4d97-90f2-d8d24d6f545f")]
public class BankAccount22 : NamedObject
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public bool HasStartingBalance;
    [ProtoMember(3)] public decimal StartingBalance;
    [ProtoMember(4)] public string AccountNumber;
    [ProtoMember(5)] public string FinancialInstitution;
    [ProtoMember(6)] public decimal? CreditLimit;
}
