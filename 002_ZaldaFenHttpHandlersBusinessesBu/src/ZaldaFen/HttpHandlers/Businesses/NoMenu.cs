using HttpFramework;
using HttpFramework.Html;
using ProtoBuf;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace ZaldaFen.HttpHandlers.Businesses {
	/// <summary>
	/// User does not have a menu.
	/// </summary>
	[ProtoContract]
	sealed class NoMenu : Template {
		/// <inheritdoc />
		protected override Task InnerGet() {
			using var div = Div(classes: "bg-white border border-neutral-300 shadow p-16 font-bold text-center mx-auto max-w-max");
			// Unlike the Strings lookups on other pages, this message is fixed English text in
			// code.
			Write(
				"The administrator has not set up your permissions for this business. Contact your administrator to elevate your permissions.");
			return Task.CompletedTask;
		}
	}
}
