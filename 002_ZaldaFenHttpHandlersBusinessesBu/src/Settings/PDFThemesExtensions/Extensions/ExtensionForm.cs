using HttpFramework;
using System.Threading.Tasks;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Extensions
{
	[ProtoBuf.ProtoContract]
	internal sealed class ExtensionForm : NakedVueForm<Model.Extension>
	{
		public override Task ProcessRequest()
		{
			if (!IsAdministrator())
			{
				return Task.CompletedTask;
			}
			return base.ProcessRequest();
		}
	}
}
