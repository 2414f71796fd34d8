/*
 * Lists the general-ledger transactions tagged with one project that are not flagged as project
 * cost. The title is the project's name followed by the income label.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Projects
{
	[ProtoContract]
	[System.Serializable]
	sealed class ProjectIncomeTransactions : ZaldaFen.HttpHandlers.TransactionViewer
	{
		/// <summary>
		/// The project key, carried as protobuf field 1.
		/// </summary>
		[ProtoMember(1)]
		public System.Guid Project;
		internal override string GetTitle()
		{
			// If the file or project is not found, the null name concatenates as empty, so the
			// title is just the separator and label.
			return ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.Project>(Project)?.GetName() + " — " + Strings.Income;
		}
		protected override bool MultipleByOne()
		{
			return true;
		}
		protected override IEnumerable<TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedgerTransaction> GetTransactions()
		{
			return new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).Where(x => x.Project?.Key == Project && x.IsProjectCost == false);
		}
	}
}
