using HttpFramework;
using Mjml.Net;
using System;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Attributes;
using LanlaToWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Attributes.FormAttributes;
using ZaldaFen.Extensions;
using ZaldaFen.Extensions.TabsExtensions;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.StockManagement;
using ZaldaFen.HttpHandlers.Dashboard.HistoryExtensions;
using ZaldaFen.HttpHandlers.Views.RichTextEditor;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.PDFsettings
{
	[ProtoBuf.ProtoContract]
	[NamespaceEntry]
	[Title("PDFsettings")]
	[DefaultButtonScreenshot("Print")]
	[SettingsItemScreenshot("fa-scroll-old", "PDFThemesExtensions")]
	internal sealed class PDFsettingsForm : NakedVueForm<Model.PDFsettings>
	{
		internal override bool IsEmpty(Item[] tabs)
		{
			return !ApplicationData.Get(FileID).Single<Model.PDFsettings>().Enabled;
		}
	}
}
