namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("2c6af47f-9a64-4f1c-b1ab-8753845ec5ab")]
public class SalesOrder : Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
}
