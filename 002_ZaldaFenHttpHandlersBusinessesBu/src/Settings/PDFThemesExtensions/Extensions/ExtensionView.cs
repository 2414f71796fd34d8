using HttpFramework;
using HttpFramework.Html;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using static ZaldaFen.Extensions.TabsExtensions;
using System.Net.Mail;
using System.Net.Mime;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Extensions
{
	[ProtoBuf.ProtoContract]
	internal sealed class ExtensionView	: NakedView<Model.Extension>
	{
		internal override string GetTitle()
		{
			return ApplicationData.Get(FileID).SingleOrDefault<Model.Extension>(Key)?.Name;
		}

		protected override Form GetEditHandler()
		{
			return new ExtensionForm()
			{
				FileID = FileID,
				Key = Key
			};
		}

		protected override void InnerGet3(Model.Extension o, string name)
		{
			if (o is null)
			{
				return;
			}

			using var div1 = Div(style: "padding: 30px");
			using var div2 = Div(style: "font-weight: bold; font-size: 24px; padding-bottom: 20px");
			Write(o.Name);
		}
	}
}
