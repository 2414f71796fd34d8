/*
 * An edit form for one Mushak621 record; all request handling is left to the NakedVueForm base,
 * which ProcessRequest simply forwards to.
 */
#nullable enable

#region Using Directives

using ProtoBuf;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

#endregion

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak621s;

[ProtoContract]
sealed class Mushak621Form : NakedVueForm<Mushak621>
{
	public override Task ProcessRequest() => base.ProcessRequest();
}
