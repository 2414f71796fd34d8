/*
 * Saves a mushak 6.7 record through the base Vue form, for administrators only.
 */
using HttpFramework;
using ProtoBuf;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s;

/// <summary>
/// A form to save a mushak 6.7
/// </summary>
[ProtoContract()]
[Attributes.SettingsItemScreenshot("fa-scroll-old", "Mushak67s")] // from Mushak67Form.2.cs, the repeat left out
internal sealed class Mushak67Form : NakedVueForm<Mushak67>
{
	public override Task ProcessRequest()
	{
		// Non-administrators get a completed task, so the base form never runs.
		if (!IsAdministrator())
			return Task.CompletedTask;

		return base.ProcessRequest();
	}
}
