/*
 * Provides the create and edit form for Mushak66 records; ProcessRequest only forwards to
 * NakedVueForm, so all form behaviour comes from that base class.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak66s;

using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

[ProtoContract]
internal sealed class Mushak66Form : NakedVueForm<Mushak66>
{
    public override Task ProcessRequest() => base.ProcessRequest();
}
