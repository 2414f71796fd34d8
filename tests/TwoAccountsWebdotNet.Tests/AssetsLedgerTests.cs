/*
 * Checks the general ledger postings of payslips, asset and investment payments and receipts, and
 * revaluations, along with the ledger's disposal and realized-gain steps, all in one named data
 * set. Each test saves records through ApplicationData. It then either asks one document for its
 * own ledger lines or builds a GeneralLedger over the saved data and runs one step on it. Amounts
 * are read as signed base amounts, debits positive and credits negative, and the Sum helper nets
 * them per account.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Tests;

/// <summary>The postings of payslips, asset and investment documents, and the ledger's disposal and realized-gain steps.</summary>
public class AssetsLedgerTests
{
    /// <summary>
    /// Name of the data set that every Process, Get and GeneralLedger call here reads and writes.
    /// </summary>
    const string Business = "assets";
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };
    readonly ProfitAndLossStatementAccount wages = new() { Key = Guid.NewGuid(), Name = "Wages" };
    readonly BalanceSheetAccount taxWithheld = new() { Key = Guid.NewGuid(), Name = "Income tax withheld" };
    readonly ProfitAndLossStatementAccount pension = new() { Key = Guid.NewGuid(), Name = "Pension expense" };
    readonly BalanceSheetAccount pensionOwed = new() { Key = Guid.NewGuid(), Name = "Pension owed" };
    readonly Employee employee = new() { Key = Guid.NewGuid(), Name = "Ann" };
    readonly FixedAsset van = new() { Key = Guid.NewGuid(), Name = "Van" };
    readonly IntangibleAsset patent = new() { Key = Guid.NewGuid(), Name = "Patent" };
    readonly Investment shares = new() { Key = Guid.NewGuid(), Name = "Shares" };

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It points
    /// BaseDirectory at a new temporary directory before Refresh and before the shared records are
    /// processed, so those records are written into that new directory.
    /// </summary>
    public AssetsLedgerTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
        ApplicationData.Process(Business, [bank, wages, taxWithheld, pension, pensionOwed, employee, van, patent, shares]);
    }

    /// <summary>
    /// Documents must be saved here before a GeneralLedger built afterwards can see them.
    /// </summary>
    static void Save(params Model.Object[] records) => ApplicationData.Process(Business, records);

    /// <summary>
    /// Builds a new ledger over what has been saved so far. The disposal test calls it twice, so
    /// each read sees the data as it then stands.
    /// </summary>
    static GeneralLedger Ledger() => new(Business);

    /// <summary>
    /// Nets one account: debits add and credits subtract, so an account that has been cleared sums
    /// to zero.
    /// </summary>
    static decimal Sum(IEnumerable<GeneralLedgerTransaction> lines, Guid account) => lines.Where(x => x.GeneralLedgerAccount.Key == account).Sum(x => x.BaseAmount);

    /// <summary>
    /// Builds a one-line payment from the bank. The optional callback sets extra fields on that
    /// line, such as the asset, investment quantity or project, before the payment is saved or
    /// posted.
    /// </summary>
    Payment Buy(DateTime date, Guid account, decimal amount, Action<Payment.Line> line = null)
    {
        var payment = new Payment { Key = Guid.NewGuid(), Date = date, PaidFrom = bank.Key, Lines = [new() { Account = account, Amount = amount }] };
        line?.Invoke(payment.Lines[0]);
        return payment;
    }

    /// <summary>
    /// Receipt counterpart of Buy, paid into the bank. The callback is called without a null check,
    /// and every caller passes one.
    /// </summary>
    Receipt Sell(DateTime date, Guid account, decimal amount, Action<Receipt.Line> line)
    {
        var receipt = new Receipt { Key = Guid.NewGuid(), Date = date, ReceivedIn = bank.Key, Lines = [new() { Account = account, Amount = amount }] };
        line(receipt.Lines[0]);
        return receipt;
    }

    [Fact]
    public void PayslipCreditsTheEmployeeHisEarningsLessDeductionsAndPostsTheContributionsApart()
    {
        var salary = new PayslipEarningsItem { Key = Guid.NewGuid(), Name = "Salary", Account = wages.Key };
        var incomeTax = new PayslipDeductionItem { Key = Guid.NewGuid(), Name = "Income tax", Account = taxWithheld.Key };
        var contribution = new PayslipContributionItem { Key = Guid.NewGuid(), Name = "Pension", ExpenseAccount = pension.Key, LiabilityAccount = pensionOwed.Key };
        Save(salary, incomeTax, contribution);
        // Earnings are 2 × 1000 plus 500 with no Units, 2500 in all, so the assertion treats a
        // missing Units as one. Less the 300 deducted, that leaves 2200 credited to the employee.
        // The 200 contribution goes to expense and liability apart from what the employee is owed.
        var lines = new Payslip
        {
            Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 31), employee = employee.Key,
            Earnings = [new() { Item = salary.Key, Units = 2, UnitPrice = 1000 }, new() { Item = salary.Key, UnitPrice = 500 }],
            Deductions = [new() { Item = incomeTax.Key, DeductionAmount = 300 }],
            Contributions = [new() { Item = contribution.Key, ContributionAmount = 200 }],
        }.GetGeneralLedgerTransactions(ApplicationData.Get(Business));

        var owed = Assert.Single(lines, x => x.IsBalancing);
        Assert.True(owed.GeneralLedgerAccount.IsEmployeeClearingAccount);
        Assert.Equal((-2200m, employee.Key), (owed.BaseAmount, owed.Employee.Key));
        Assert.Equal((2500m, -300m, 200m, -200m), (Sum(lines, wages.Key), Sum(lines, taxWithheld.Key), Sum(lines, pension.Key), Sum(lines, pensionOwed.Key)));
        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
    }

    [Fact]
    public void DisposalTakesOffCostAndDepreciationUntilItsDateAndPostsTheGain()
    {
        var depreciation = new DepreciationEntry { Key = Guid.NewGuid(), Date = new DateTime(2026, 6, 30), Lines = [new() { FixedAsset = van.Key, Amount = 300 }] };
        // The van costs 1000 on 5 January, is depreciated 300 by 30 June and is sold for 800 on 1
        // July.
        Save(Buy(new DateTime(2026, 1, 5), AccountKeys.FixedAssets, 1000, x => x.FixedAsset = van.Key), depreciation,
            Sell(new DateTime(2026, 7, 1), AccountKeys.FixedAssets, 800, x => x.FixedAsset = van.Key));
        // Depreciation after the disposal date is no part of what is disposed of.
        Save(new DepreciationEntry { Key = Guid.NewGuid(), Date = new DateTime(2026, 12, 31), Lines = [new() { FixedAsset = van.Key, Amount = 50 }] });
        // The depreciation entry posts its 300 as a credit to accumulated depreciation.
        Assert.Equal(-300m, Sum(depreciation.GetGeneralLedgerTransactions(ApplicationData.Get(Business)), AccountKeys.FixedAssetsAccumulatedDepreciation));
        // Disposal is driven by the asset record's own flag and date, which must be saved before
        // the ledger is built.
        van.DisposedFixedAsset = true;
        van.DisposalDate = new DateTime(2026, 7, 1);
        Save(van);

        // Only lines tied to a fixed asset are kept, which drops the bank lines.
        var lines = Ledger().DisposeFixedAssets().Where(x => x.FixedAsset != null).ToArray();

        // By the disposal date the cost account nets to zero, and of the accumulated depreciation
        // only the 50 posted after disposal remains.
        Assert.Equal((0m, -50m), (Sum(lines.Where(x => x.Date <= van.DisposalDate), AccountKeys.FixedAssets), Sum(lines, AccountKeys.FixedAssetsAccumulatedDepreciation)));
        // The gain is 800 received against a book value of 1000 − 300 = 700, so 100, credited as
        // −100. The step adds this line itself, so it has no Transaction and takes the disposal
        // date.
        var gain = Assert.Single(lines, x => x.GeneralLedgerAccount.Key == AccountKeys.GainLossOnDisposalOfFixedAssets);
        Assert.Equal((-100m, van.DisposalDate.Value, (Transaction)null), (gain.BaseAmount, gain.Date, gain.Transaction));
        // The step's whole output, over all assets, still balances.
        Assert.Equal(0, Ledger().DisposeFixedAssets().Sum(x => x.BaseAmount));
    }

    [Fact]
    public void AnAssetNotDisposedOfKeepsItsCost()
    {
        // The patent is bought for 600 and amortized 120, and it is never marked as disposed of.
        Save(Buy(new DateTime(2026, 1, 5), AccountKeys.IntangibleAssets, 600, x => x.IntangibleAsset = patent.Key),
            new AmortizationEntry { Key = Guid.NewGuid(), Date = new DateTime(2026, 12, 31), Lines = [new() { IntangibleAsset = patent.Key, Amount = 120 }] });

        var lines = Ledger().DisposeIntangibleAssets().Where(x => x.IntangibleAsset?.Key == patent.Key).ToArray();

        // Cost, accumulated amortization and amortization expense stand as posted.
        Assert.Equal((600m, -120m, 120m), (Sum(lines, AccountKeys.IntangibleAssets), Sum(lines, AccountKeys.IntangibleAssetsAccumulatedAmortization), Sum(lines, AccountKeys.Amortization)));
        // The step adds no line of its own, meaning no line without a Transaction, for an asset
        // that is not disposed of.
        Assert.DoesNotContain(lines, x => x.Transaction == null);
    }

    [Fact]
    public void ASaleRealizesWhatItBroughtInOverTheAverageCostOfWhatItSold()
    {
        // Buying 10 shares for 1000 and then 10 for 1400 gives 20 at an average cost of 2400 / 20
        // = 120. Then 5 are sold for 700.
        Save(Buy(new DateTime(2026, 1, 5), AccountKeys.Investments, 1000, x => (x.Investment, x.Qty) = (shares.Key, 10)),
            Buy(new DateTime(2026, 2, 5), AccountKeys.Investments, 1400, x => (x.Investment, x.Qty) = (shares.Key, 10)),
            Sell(new DateTime(2026, 3, 5), AccountKeys.Investments, 700, x => (x.Investment, x.Qty) = (shares.Key, 5)));

        var lines = Ledger().CalculateRealizedInvestmentGains().Where(x => x.Investment != null).ToArray();

        var gains = lines.Where(x => x.RealizedInvestmentGains.HasValue).ToArray();
        // Each gain line carries 100, which is 700 less 5 × 120, and the capital gains account
        // takes it as a credit of −100.
        Assert.Equal((100m, -100m), (gains.Select(x => x.RealizedInvestmentGains.Value).Distinct().Single(), Sum(gains, Model.Object.GetGuidByType(typeof(ProfitAndLossStatementCapitalGainsOnInvestments)))));
        // What is left at cost is the average cost of the 15 still held.
        Assert.Equal((1800m, 15m), (Sum(lines, AccountKeys.Investments), lines.Sum(x => x.Qty ?? 0)));
    }

    [Fact]
    public void RevaluationPostsTheUnrealizedGainToTheMarketValueIncrement()
    {
        // The document is posted without being saved, so only its own line and the shared
        // investment are used.
        var lines = new InvestmentRevaluation { Key = Guid.NewGuid(), Date = new DateTime(2026, 12, 31), Lines = [new() { Investment = shares.Key, UnrealizedGains = 250 }] }
            .GetGeneralLedgerTransactions(ApplicationData.Get(Business));

        // The 250 unrealized gain is debited to the market value increment and credited to
        // unrealized gains.
        Assert.Equal((250m, -250m), (Sum(lines, Model.Object.GetGuidByType(typeof(BalanceSheetInvestmentsMarketValueIncrement))),
            Sum(lines, Model.Object.GetGuidByType(typeof(ProfitAndLossStatementUnrealizedInvestmentGainsLosses)))));
        Assert.All(lines, x => Assert.Equal(shares.Key, x.Investment.Key));
    }

    [Fact]
    public void ABankLineOnTheCapitalAccountsAccountBelongsToItsCapitalAccount()
    {
        var owner = new CapitalAccount { Key = Guid.NewGuid(), Name = "Owner" };
        Save(owner);
        // A receipt of 5000 on the capital accounts line, tagged with the owner's capital account.
        var lines = Sell(new DateTime(2026, 1, 2), AccountKeys.CapitalAccounts, 5000, x => x.CapitalAccount = owner.Key).GetGeneralLedgerTransactions(ApplicationData.Get(Business));

        // Exactly one line lands on the capital accounts control account, and it credits the 5000
        // to the owner.
        var share = Assert.Single(lines, x => x.GeneralLedgerAccount.IsControlAccountForCapitalAccounts);
        Assert.Equal((-5000m, owner.Key), (share.BaseAmount, share.CapitalAccount.Key));
    }

    [Fact]
    public void AProjectCostIsADebitToProfitAndLossAndItsIncomeACredit()
    {
        var project = new Project { Key = Guid.NewGuid(), Name = "Bridge" };
        Save(project);
        // Both documents use the same account, so only the side differs: the payment's project
        // line is a debit and the receipt's is a credit.
        var cost = Buy(new DateTime(2026, 1, 2), wages.Key, 400, x => x.Project = project.Key).GetGeneralLedgerTransactions(ApplicationData.Get(Business));
        var income = Sell(new DateTime(2026, 1, 3), wages.Key, 900, x => x.Project = project.Key).GetGeneralLedgerTransactions(ApplicationData.Get(Business));

        Assert.True(cost.Single(x => x.Project != null).IsProjectCost);
        Assert.False(income.Single(x => x.Project != null).IsProjectCost);
        // The payment's balancing line is never flagged as a project cost, even though the
        // document carries a project line.
        Assert.DoesNotContain(cost, x => x.IsBalancing && x.IsProjectCost);
    }
}
