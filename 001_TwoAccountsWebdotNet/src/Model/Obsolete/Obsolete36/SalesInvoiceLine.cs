/*
 * A protobuf contract with no fields and no [Guid]; it is not an Object, so it gets no Key.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete36;

[ProtoContract]
public class SalesInvoiceLine
{
}
