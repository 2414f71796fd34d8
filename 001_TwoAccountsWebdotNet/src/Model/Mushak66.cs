namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.6: the certificate of VAT deducted at source from a supplier's purchase invoice.</summary>
[ProtoContract, Guid("b2c567bd-010c-404d-9f71-8cc880f31571")]
public class Mushak66 : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? Supplier;
    [ProtoMember(5)] public Guid? PurchaseInvoice;
    /// <summary>Whether the supplier's Mushak 6.3 (tax invoice) was received, with its number and date.</summary>
    [ProtoMember(6)] public bool Mushak63Received;
    [ProtoMember(7)] public string Mushak63ReceivedNumber;
    [ProtoMember(8)] public DateTime Mushak63ReceivedIssueDate;
}
