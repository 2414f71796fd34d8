/*
 * Edit form for project records, serializable through protobuf, with image upload enabled.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Projects
{
	[ProtoContract, System.Serializable]
	sealed class ProjectForm : ZaldaFen.HttpHandlers.NakedVueForm<TwoAccountsWebdotNet.Model.Project>
	{
		protected override bool CanHaveImage() => true;
	}
}
