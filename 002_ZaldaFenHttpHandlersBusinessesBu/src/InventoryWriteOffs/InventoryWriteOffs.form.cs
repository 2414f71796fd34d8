/*
 * Declares the inventory write-off edit form as a protobuf-serializable subclass of the generic
 * form base. Its one change is the image override returning true, so images are permitted.
 */
using System.Web;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Transactions;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using HtmlAgilityPack;
using Sentry;
using System.Net.Http;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryWriteOffs
{
    [ProtoContract(ImplicitFields=ImplicitFields.AllPublic)]
    internal sealed class InventoryWriteOffForm : NakedVueForm<InventoryWriteOff>
    {
        /// <summary>
        /// Overrides the base class default, which is not shown, to allow images on every
        /// write-off.
        /// </summary>
        protected override bool CanHaveImage()
        {
            return true;
        }
    }
}
