using TwoAccountsWebdotNet.Globalization;
using HttpFramework;
using HttpFramework.Html;
using ProtoBuf;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace ZaldaFen.HttpHandlers.Businesses {
	/// <summary>
	/// A new version is required page.
	/// </summary>
	[ProtoContract]
	sealed class NewVersionRequired : Template {
		/// <inheritdoc />
		protected override Task InnerGet() {
			using var div = Div(classes: "bg-white border border-neutral-300 shadow p-16 mx-auto max-w-prose");
			using (Div(classes: "flex flex-col space-y-8")) {
				using (Div(classes: "text-3xl font-bold")) {
					// FileID is written as given as the page heading. If it is null the heading is
					// empty.
					Write(value: FileID);
				}

				Hr();
				using (Div()) {
					Write(value: Strings.Upgrade_necessary);
				}

				using (Div())
				using (DefaultLink(href: new Businesses().ToUrl())) {
					Write(value: Strings.Back);
				}
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Gets or sets the file id.
		/// </summary>
		[ProtoMember(tag: 1)]
		public string FileID;
	}
}
