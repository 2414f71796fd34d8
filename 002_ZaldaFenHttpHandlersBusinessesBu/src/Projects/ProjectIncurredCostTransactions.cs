/*
 * Lists the direct costs of one project: general-ledger transactions tagged with the project and
 * flagged as project cost. Titles use the project name and the direct-costs label.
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
    sealed class ProjectIncurredCostTransactions : ZaldaFen.HttpHandlers.TransactionViewer
    {
        [ProtoMember(1)]
        public System.Guid Project;
        internal override string GetTitle()
        {
            return ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.Project>(Project)?.GetName() + " — " + Strings.DirectCosts;
        }
        protected override IEnumerable<TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedgerTransaction> GetTransactions()
        {
            // Unlike the income viewer, the ledger first goes through
            // CalculateInventoryCostOfGoodsSold, and only then is it filtered on IsProjectCost.
            return new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().Where(x => x.Project?.Key == Project && x.IsProjectCost);
        }
    }
}
