using HttpFramework;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using static ZaldaFen.Extensions.TabsExtensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Themes
{
	[ProtoBuf.ProtoContract]
	[NamespaceEntry]
	internal sealed class Themes : Table
	{
		internal override string GetTitle() => Strings.Themes;

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton()
				{
					Name = Strings.NewTheme,
					HttpHandler = new ThemeForm() { FileID = FileID }
				}
			};
		}

		internal override bool IsEmpty(Item[] tabs) => !ApplicationData.Get(FileID).OfType<Model.Theme>().Any();

		protected override Column[] GetColumns() => new Column[]
		{
			new Column("name") {Name=Strings.Name }
		};

		protected override IEnumerable<Row> GetRows()
		{
			var themes = ApplicationData.Get(FileID).OfType<Model.Theme>();
			var rows = new Row[themes.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				var theme = themes[i];
				rows[i] = new Row()
				{
					Inactive = theme.Inactive,
					Edit = new ThemeForm()
					{
						FileID = FileID,
						Key = theme.Key
					},
					View = new ThemeView()
					{
						FileID = FileID,
						Key = theme.Key
					},
					Cells = new Cell[]
					{
						new Cell()
						{
							Value=theme.Name
						}
					}
				};
			}
			return rows;
		}
	}
}
