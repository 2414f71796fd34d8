namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b0199d3c-00d1-4aba-8a93-a02cfd09f001")]
public class DeliveryNote : Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
}
