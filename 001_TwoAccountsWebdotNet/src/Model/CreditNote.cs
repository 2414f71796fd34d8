namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("6ff80308-7a1c-4bc8-804c-04fe5a3fcfc9")]
public class CreditNote : Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
}
