using HttpFramework;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using ZaldaFen.Attributes;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Extensions;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using System.Buffers.Text;
using TwoAccountsWebdotNet.Model;
using static ZaldaFen.Extensions.TabsExtensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Extensions
{
	[ProtoBuf.ProtoContract]
	[NamespaceEntry]
	internal sealed class Extensions : Table
	{
		internal override string GetTitle() => Strings.Extensions;

		internal override bool IsEmpty(Item[] tabs) => !ApplicationData.Get(FileID).OfType<Model.Extension>().Any();

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton()
				{
					Name = Strings.NewExtension,
					HttpHandler = new ExtensionForm() { FileID = FileID }
				}
			};
		}

		protected override Column[] GetColumns() => new Column[]
		{
			new Column("name") {Name=Strings.Name }
		};

		protected override IEnumerable<Row> GetRows()
		{
			var extensions = ApplicationData.Get(FileID).OfType<Model.Extension>().OrderBy(x => x.Name).ToArray();
			var rows = new Row[extensions.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				rows[i] = new Row();
				rows[i].Inactive = extensions[i].Inactive;
				rows[i].Edit = new ExtensionForm()
				{
					FileID = FileID,
					Key = extensions[i].Key
				};
				rows[i].View = new ExtensionView()
				{
					FileID = FileID,
					Key = extensions[i].Key
				};
				rows[i].Cells = new Cell[]
				{
					new Cell()
					{
						Value=extensions[i].Name
					}
				};
			}
			return rows;
		}
	}
}
