/*
 * Lists expense claims as rows whose columns come from the Get methods, each of which receives the
 * whole row array and returns one value per row in the same order. The header adds a link to the
 * payers list, and the two form classes edit a single claim or payer.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.ExpenseClaims;

/// <summary>The expense claims tab: the claims, who paid each and its amount, and the payers' list above.</summary>
[ProtoContract]
[Guid("6d3bd873-9289-4bc6-9954-b7180e721f16")]
sealed class ExpenseClaims : NakedObjectsWithAutomaticRows<ExpenseClaim>
{
    /// <summary>
    /// Writes the payers link first and the base header after it, so the link sits above the rest
    /// of the header. Referrer passes this page's URL to the payers page.
    /// </summary>
    protected override void OnHeaderSection(Context context)
    {
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new ExpenseClaimsPayers { FileID = FileID, Referrer = ToUrl() }.ToUrl()))
            Write(Strings.ExpenseClaimsPayers);
        base.OnHeaderSection(context);
    }

    [Default, WhitespaceNoWrap, Center, MinWidth]
    [Guid("745e2fe3-335a-4707-aa49-97c139e34d06")]
    public DateTime[] GetDate(ExpenseClaim[] rows) => rows.Select(x => x.Date).ToArray();

    [Default]
    [Guid("ce65913b-1d11-46ee-8431-1abfe0fad294")]
    public string[] GetReference(ExpenseClaim[] rows) => rows.Select(x => x.Reference).ToArray();

    [Default]
    [Guid("d38aff1a-c251-40cf-9499-14f202b45860")]
    public string[] GetPaidBy(ExpenseClaim[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A payer that cannot be found, or that is not a named object, gives a null name for that
        // row rather than an error.
        return rows.Select(x => (database.SingleOrDefault<Model.Object>(x.PaidBy) as NamedObject)?.GetName()).ToArray();
    }

    [Default]
    [Guid("a393a26b-e280-49d4-8ea2-8785a7fda764")]
    public string[] GetDescription(ExpenseClaim[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the claim owes its payer: its total, in its currency.</summary>
    [Default, Right, Bold, Sum]
    [Guid("8f1c210e-13e4-48d3-9df6-a301fb198d5f")]
    public Tuple<decimal, Currency>[] GetAmount(ExpenseClaim[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Each claim must yield exactly one balancing ledger transaction, or Single throws. The
        // reversed amount of that transaction is what the claim owes, in the claim's own currency.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }
}

/// <summary>The form of an expense claim.</summary>
[ProtoContract]
sealed class ExpenseClaimForm : NakedVueForm<ExpenseClaim>
{
    protected override bool CanHaveImage() => true;
}

/// <summary>Those, not employees, who pay expenses for the business and claim them back.</summary>
[ProtoContract]
[Guid("3bed31de-a1de-4877-a263-d35d3767c954")]
sealed class ExpenseClaimsPayers : NakedObjectsWithAutomaticRows<ExpenseClaimsPayer>
{
    [Default]
    [Guid("7d7bf3c3-eb5d-4529-ac92-f08489d50307")]
    public string[] GetName(ExpenseClaimsPayer[] rows) => rows.Select(x => x.Name).ToArray();
}

[ProtoContract]
sealed class ExpenseClaimsPayerForm : NakedVueForm<ExpenseClaimsPayer>
{
}
