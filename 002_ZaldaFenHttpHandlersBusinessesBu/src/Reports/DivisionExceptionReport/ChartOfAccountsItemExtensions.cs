using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DivisionExceptionReport
{
    static class ChartOfAccountsItemExtensions
    {
        /// <summary>The accounts of an item of the profit and loss statement: a group's, or an account that sits in no group itself.</summary>
        public static ChartOfAccountsModel.Account[] GetAllAccounts(this ChartOfAccountsModel.Item item) =>
            item switch { ChartOfAccountsModel.Group group => group.GetAllAccounts(), ChartOfAccountsModel.Account account => [account], _ => [] };
    }
}
