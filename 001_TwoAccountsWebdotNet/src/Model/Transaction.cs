using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>A document of the business: what it posts to the ledger, and how lists name it.</summary>
public abstract class Transaction : Object
{
    /// <summary>The lines the document posts; those of a document that posts (see IsGeneralLedgerTransaction) balance.</summary>
    public abstract GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database);

    /// <summary>False for documents whose lines carry quantities and no amounts (delivery notes, quotes, orders).</summary>
    public virtual bool IsGeneralLedgerTransaction() => true;

    /// <summary>Quotes and orders are no part of the ledger; their own pages read their lines.</summary>
    internal virtual bool IsInGeneralLedger => true;

    public virtual string GetTransactionName() => Globalization.Strings.GetPropertyValue(GetType().Name);

    public abstract string GetReference();

    public abstract string GetDescriptionOrNull();

    /// <summary>The reference, which is how a document is named in lists and on other documents.</summary>
    public string GetName() => GetReference();

    /// <summary>The title the user gave the document instead of the name of its kind, or null.</summary>
    public virtual string TransactionTitle => null;

    /// <summary>"Receipt R12 — deposit": the kind and reference, then the description if there is one.</summary>
    public string GetNameAndDescription() => string.Join(" — ", new[] { (GetTransactionName() + " " + GetReference()).Trim(), GetDescriptionOrNull() }.Where(x => !string.IsNullOrWhiteSpace(x)));
}
