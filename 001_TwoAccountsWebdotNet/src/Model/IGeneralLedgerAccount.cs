/*
 * Describes a ledger account by its key and name, with default members that compare the key with
 * AccountKeys to tell the control accounts apart.
 */
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet.Model;

/// <summary>An account of the chart of accounts, which ledger lines post to.</summary>
public interface IGeneralLedgerAccount
{
    Guid Key { get; }
    string Name { get; }
    string GetName();
    string GetCodeAndName();

    /// <summary>
    /// Each default compares only the key, so the answer follows the key rather than the
    /// implementing type, unless a type overrides it.
    /// </summary>
    bool IsAccountsReceivable => Key == AccountKeys.AccountsReceivable;
    bool IsAccountsPayable => Key == AccountKeys.AccountsPayable;
    bool IsInventoryOnHand => Key == AccountKeys.InventoryOnHand;
    bool IsCashAtBank => Key == AccountKeys.CashAtBank;
    bool IsEmployeeClearingAccount => Key == AccountKeys.EmployeeClearingAccount;
    bool IsControlAccountForFixedAssets => Key == AccountKeys.FixedAssets;
    bool IsControlAccountForFixedAssetsAccumulatedDepreciation => Key == AccountKeys.FixedAssetsAccumulatedDepreciation;
    bool IsControlAccountForIntangibleAssets => Key == AccountKeys.IntangibleAssets;
    bool IsControlAccountForIntangibleAssetsAccumulatedAmortization => Key == AccountKeys.IntangibleAssetsAccumulatedAmortization;
    bool IsControlAccountForInvestments => Key == AccountKeys.Investments;
    bool IsControlAccountForCapitalAccounts => Key == AccountKeys.CapitalAccounts;
    /// <summary>
    /// The one test made by type rather than key: true for ProfitAndLossStatementAccount and its
    /// subclasses.
    /// </summary>
    bool IsProfitAndLossAccount => this is ProfitAndLossStatementAccount;
}
