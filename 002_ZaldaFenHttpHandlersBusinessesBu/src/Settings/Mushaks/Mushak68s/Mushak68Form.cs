/*
 * Edit form for one Mushak68 record, serializable with protobuf.
 */
using ProtoBuf;
using System.Threading.Tasks;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak68s
{
    [ProtoContract]
    [SettingsItemScreenshot("fa-scroll-old", nameof(Mushak68s))]
    sealed class Mushak68Form : NakedVueForm<Mushak68>
    {
        /// <summary>
        /// Only delegates to the base form, so requests are handled exactly as by any other
        /// NakedVueForm.
        /// </summary>
        public override Task ProcessRequest() => base.ProcessRequest();
    }
}
