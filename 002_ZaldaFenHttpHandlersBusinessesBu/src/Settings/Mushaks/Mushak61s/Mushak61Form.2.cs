/*
 * Mushak61 form on NakedVueForm whose request handling is left to the base class; the Mushak61s
 * table opens it with only FileID for a new record, or FileID and Key to edit.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ProtoBuf;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s {
	[SettingsItemScreenshot("fa-scroll-old", "Mushak61s")]
	[ProtoContract]
	internal sealed class Mushak61Form : NakedVueForm<Mushak61> {
		public override Task ProcessRequest() {
			return base.ProcessRequest();
		}
	}
}
