/*
 * Declares the edit form for a single Mushak610 record on top of NakedVueForm, with request
 * handling passed straight to the base class.
 */
using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak610s;

[ProtoContract]
[Attributes.SettingsItemScreenshot("fa-scroll-old", nameof(Mushak610s))]
sealed class Mushak610Form : NakedVueForm<Mushak610>
{
    public override Task ProcessRequest() => base.ProcessRequest();
}
