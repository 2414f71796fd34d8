using HttpFramework;
using System;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Themes
{
	[ProtoBuf.ProtoContract]
	internal sealed class ThemeView : View<Model.Theme>
	{
		protected override Form GetEditHandler()
		{
			return new ThemeForm()
			{
				FileID = FileID,
				Key = Key
			};
		}

		protected override Guid GetTheme() => Key;

		protected override CopyToOptions GetCopyToOptions() => new CopyToOptions();

		protected override View.ViewData GetViewData(Model.Theme o)
		{
			var data = new View.ViewData()
			{
				title = "Lorem Ipsum",
				reference = "1001",
				description = "Neque porro quisquam est qui dolorem ipsum quia dolor sit amet, consectetur, adipisci velit...",
				fields =
				{
					new View.ViewData.Field() { label = Strings.Reference, text = "1001" },
					new View.ViewData.Field() { label = Strings.Date, text = DateTime.Today.ToLocalShortDisplayString() }
				},
				recipient =
				{
					name = "Sample Company Ltd",
					address = "Address line First\nAddress line Second\n........."
				},
				table =
				{
					columns =
					{
						new View.ViewData.Column() { label = Strings.Item },
						new View.ViewData.Column() { label = Strings.Description },
						new View.ViewData.Column() { label = Strings.UnitPrice, nowrap = true, align = "right" },
						new View.ViewData.Column() { label = Strings.Qty, nowrap = true, align = "center" },
						new View.ViewData.Column() { label = Strings.Total, nowrap = true, align = "right" }
					}
				}
			};

			foreach (var item in new[] { "Item One", "Item Two", "Item Three" })
			{
				data.table.rows.Add(new View.ViewData.Row()
				{
					cells =
					{
						new View.ViewData.Cell() { text = item },
						new View.ViewData.Cell() { text = "Item description." },
						new View.ViewData.Cell() { text = "00.00" },
						new View.ViewData.Cell() { text = "00" },
						new View.ViewData.Cell() { text = "00000.00" }
					}
				});
			}

			data.table.totals.Add(new View.ViewData.Total() { label = Strings.Total, text = "00000.00", number = 0.00m });
			data.table.totals.Add(new View.ViewData.Total() { label = Strings.Amount_paid, text = "00000.00", number = 0.00m });
			data.table.totals.Add(new View.ViewData.Total() { label = Strings.BalanceDue, text = "00000.00", inherit_string = true, number = 0.00m });

			data.custom_fields.Add(new View.ViewData.CustomField()
			{
				label = Strings.CustomField,
				text = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Donec lorem justo, laoreet eget ligula facilisis, rhoncus consectetur quam. Fusce non rhoncus massa, at eleifend lacus. Curabitur molestie a sapien eget condimentum. Nunc sollicitudin lacus neque, nec fermentum quam lobortis in. Cras congue magna sit amet orci tristique pellentesque. Pellentesque ac tellus non orci fermentum pellentesque. Praesent aliquam sollicitudin aliquam. Donec hendrerit ipsum dui, ut tincidunt nibh efficitur sit amet."
			});

			return data;
		}

		protected override bool CanHaveAttachments() => false;
	}
}
