namespace TwoAccountsWebdotNet.Model;

/// <summary>A page a customer is given of their account with the business: what they owe.</summary>
[ProtoContract, Guid("4f0fbff4-41aa-49ad-8e28-f30ab2039d0c")]
public class CustomerDashboard : NamedObject
{
    [ProtoMember(1)] public Guid? Customer;
}
