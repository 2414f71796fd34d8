/*
 * Checks an attachment request. A missing business file redirects to the root, an unknown Key
 * answers 400, and a found attachment ends with no body written.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Attachments;

[ProtoContract]
internal sealed class RetrieveAttachment : BusinessHandler
{
    [ProtoMember(1)]
    public Guid Key;

    public override Task Post()
    {
        if (!ApplicationData.Exists(FileID))
        {
            Response.Redirect("/");
            return Task.CompletedTask;
        }

        // If Get returns null, the lookup also yields null and the request takes the 400 branch.
        var attachment = ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.Attachment>(Key);

        if (attachment is null)
        {
            Response.StatusCode = 400;

            return Task.CompletedTask;
        }

        return Task.CompletedTask;
    }

    private sealed class JsonResponse
    {
        public string url;
    }
}
