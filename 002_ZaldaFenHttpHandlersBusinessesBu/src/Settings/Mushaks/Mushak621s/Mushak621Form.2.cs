/*
 * Handles the form for a single Mushak621 record; ProcessRequest only defers to the NakedVueForm
 * base, so all request handling comes from there.
 */
using ProtoBuf;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak621s;

[ProtoContract]
[SettingsItemScreenshot("fa-scroll-old", nameof(Mushak621s))]
sealed class Mushak621Form : NakedVueForm<Mushak621>
{
    override public Task ProcessRequest()
    {
        return base.ProcessRequest();
    }
}
