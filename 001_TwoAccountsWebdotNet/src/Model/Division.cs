/*
 * A division record: a NamedObject with no fields of its own.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("112fc0dd-2c6a-4257-8d2e-af167a466d06")]
public class Division : NamedObject
{
}
