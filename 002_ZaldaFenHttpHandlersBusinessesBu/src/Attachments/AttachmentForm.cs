/*
 * Edit form for an attachment, adding nothing to the behaviour it inherits from NakedVueForm.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Attachments;

[ProtoContract]
internal sealed class AttachmentForm : NakedVueForm<Attachment>
{
    public AttachmentForm()
    {
    }
}
