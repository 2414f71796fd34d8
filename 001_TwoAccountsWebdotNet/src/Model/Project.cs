/*
 * A named project with no fields; posted ledger lines refer to it.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("88143c75-d1b7-464d-b945-c6a6e16a6d36")]
public class Project : NamedObject
{
}
