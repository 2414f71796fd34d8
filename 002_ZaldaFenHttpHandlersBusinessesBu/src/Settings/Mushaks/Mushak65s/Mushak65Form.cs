/*
 * Provides the create and edit form for Mushak65 records; ProcessRequest only forwards to
 * NakedVueForm, so all form behaviour comes from that base class.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak65s;

using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

[ProtoContract]
internal sealed class Mushak65Form : NakedVueForm<Mushak65>
{
    public override Task ProcessRequest() => base.ProcessRequest();
}
