/*
 * Form for adding or editing a Mushak61 entry; it hands request handling unchanged to the
 * NakedVueForm base.
 */
#nullable enable

using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s
{
	[ProtoContract]
	internal sealed class Mushak61Form : NakedVueForm<Mushak61>
	{
		public override System.Threading.Tasks.Task ProcessRequest()
		{
			return base.ProcessRequest();
		}
	}
}
