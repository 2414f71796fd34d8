using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    /// <summary>A business's start page: its name over its tabs.</summary>
    [ProtoContract]
    internal sealed class TwoAccountsInit : BusinessTemplate
    {
        internal override string GetTitle() => ApplicationData.Get(FileID).OfType<BusinessDetails>().FirstOrDefault()?.Name;
    }
}
