namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b6313d2c-be77-4130-9814-5bf1eff46c3f")]
public class SalesInvoice : Object
{
    [ProtoMember(1)] public Guid? Customer;
    [ProtoMember(2)] public Line[] Lines;
    [ProtoMember(3)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(4)] public bool LatePaymentFees;
    [ProtoMember(5)] public Enums.LatePaymentFeesType Obsolete_LatePaymentFees;

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? Account;
    }
}
