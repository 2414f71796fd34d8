namespace TwoAccountsWebdotNet.Model;

/// <summary>A file attached to a record; its content is the blob of the same key.</summary>
[ProtoContract, Guid("b0b7e84b-180b-430a-be82-3704d8bb96a0")]
public class Attachment : Object
{
}
