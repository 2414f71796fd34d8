/*
 * Mushak67Form is a ProtoBuf-serialisable settings form for Mushak67 records, with a settings
 * screenshot entry; its request handling is entirely the NakedVueForm base behaviour.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.BO.Spreadsheets;
using ZaldaFen.Context;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s {
	[ProtoBuf.ProtoContract]
	[SettingsItemScreenshot("fa-scroll-old", "Mushak67s")]
	internal sealed class Mushak67Form : NakedVueForm<Mushak67> {

		public override Task ProcessRequest() {
			return base.ProcessRequest();
		}
	}
}
