/*
 * Removes an attachment by passing its Key to ApplicationData.Process along with the user's name;
 * no response body is written.
 */
using System;
using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Attachments;

[ProtoContract]
internal sealed class RemoveAttachment : BusinessHandler
{
    [ProtoMember(1)]
    public Guid Key;

    public override Task Post()
    {
        ApplicationData.Process(FileID, Key, GetUserName());

        return Task.CompletedTask;
    }
}
