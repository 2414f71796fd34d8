/*
 * Serves the form for a single Mushak64 record through the NakedVueForm base. Request processing
 * is handed straight to the base form, and the class is serialized as a protobuf contract.
 */
using HttpFramework;
using HttpFramework.Html;
using ProtoBuf;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak64s
{
    [ProtoContract]
    [SettingsItemScreenshot("fa-scroll-old", "Mushak64s")]
    internal sealed class Mushak64Form : NakedVueForm<Mushak64>
    {
        public override System.Threading.Tasks.Task ProcessRequest()
        {
            return base.ProcessRequest();
        }
    }
}
