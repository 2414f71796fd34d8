using HttpFramework;
using Mjml.Net;
using System;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using static ZaldaFen.Extensions.TabsExtensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.PDFsettings
{
	[ProtoBuf.ProtoContract]
	[NamespaceEntry]
	[Title("PDFsettings")]
	[DefaultButtonScreenshot("Print")]
	[SettingsItemScreenshot("fa-scroll-old", "PDFThemesExtensions")]
	internal sealed class PDFsettingsForm : NakedVueForm<Model.PDFsettings>
	{
		public PDFsettingsForm() => Key = Model.Object.GetGuidByType(typeof(Model.PDFsettings));

		internal override bool IsEmpty(Item[] tabs)
		{
			return !ApplicationData.Get(FileID).Single<Model.PDFsettings>().Enabled;
		}
	}
}
