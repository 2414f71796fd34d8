/*
 * Posts a payslip in the employee's currency: earnings are debited, deductions credited, each
 * contribution posted as an equal debit and credit, and the employee clearing account credited
 * last with the net owed.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("3cc5b18a-45bd-4128-8bb0-7ccdfff4c9ac")]
public class Payslip : Transaction
{
    [ProtoMember(1)] public Guid? employee;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
    [ProtoMember(5)] public string Reference;
    [ProtoMember(6)] public string Description;
    [ProtoMember(7)] public Earned[] Earnings;
    [ProtoMember(8)] public Deduction[] Deductions;
    [ProtoMember(9)] public Contribution[] Contributions;

    /// <summary>
    /// When posted, a null Units counts as one unit, so the line's amount is just its UnitPrice.
    /// </summary>
    [ProtoContract]
    public class Earned
    {
        [ProtoMember(1)] public Guid Item;
        [ProtoMember(2)] public decimal? Units;
        [ProtoMember(3)] public decimal UnitPrice;
    }

    [ProtoContract]
    public class Deduction
    {
        [ProtoMember(1)] public Guid Item;
        [ProtoMember(2)] public decimal DeductionAmount;
    }

    [ProtoContract]
    public class Contribution
    {
        [ProtoMember(1)] public Guid Item;
        [ProtoMember(2)] public decimal ContributionAmount;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// In the employee's currency: each earning debited to its item's account, each deduction
    /// credited to its own, each contribution's expense debited and what is owed for it credited;
    /// the employee clearing account is credited with what the employee is owed, earnings less deductions.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        // The local of the same name hides the field, so the field must be read as this.employee;
        // if no employee is found, the currency and the contact name are null.
        var employee = database.SingleOrDefault<Employee>(this.employee);
        var posting = new Posting(database, this, Date, employee?.Currency, ExchangeRate, ExchangeRateIsInverse);
        // This running net goes up by each rounded earning and down by each deduction;
        // contributions never change it.
        var owed = 0m;
        foreach (var x in (Earnings ?? []).Where(x => x != null))
        {
            var item = database.SingleOrDefault<PayslipEarningsItem>(x.Item);
            // For example, a null Units at 1200 gives 1200, and Units 2 at 750 gives 1500, each
            // rounded by the posting currency.
            var amount = posting.Currency.Round(x.Units.GetValueOrDefault(1) * x.UnitPrice);
            posting.Add(item?.Account, amount).PayslipEarningsItem = item;
            owed += amount;
        }
        foreach (var x in (Deductions ?? []).Where(x => x != null))
        {
            var item = database.SingleOrDefault<PayslipDeductionItem>(x.Item);
            posting.Add(item?.Account, -x.DeductionAmount).PayslipDeductionItem = item;
            owed -= x.DeductionAmount;
        }
        foreach (var x in (Contributions ?? []).Where(x => x != null))
        {
            var item = database.SingleOrDefault<PayslipContributionItem>(x.Item);
            // The debit and the credit cancel, so contributions add nothing to owed or to the
            // balancing line.
            posting.Add(item?.ExpenseAccount, x.ContributionAmount).PayslipContributionItem = item;
            posting.Add(item?.LiabilityAccount, -x.ContributionAmount).PayslipContributionItem = item;
        }
        // For example, earnings of 1500 and 1200 less a 300 deduction give owed 2400, posted as
        // -2400, so the 2700 of debits equal the 300 plus 2400 of credits.
        posting.Add(AccountKeys.EmployeeClearingAccount, -owed).IsBalancing = true;
        // The employee and the employee's name are set as Employee and Contact on the transactions
        // that Finish hands to this callback.
        return posting.Finish(x => (x.Employee, x.Contact) = (employee, employee?.Name));
    }
}
