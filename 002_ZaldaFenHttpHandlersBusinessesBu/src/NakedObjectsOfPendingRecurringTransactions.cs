using System;
using System.Linq;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The recurring transactions of type T (RecurringPayment, RecurringSalesInvoice ...) that are due:
/// whose next issue date is today or before. Each row makes the transaction it stands for (a
/// Payment for a RecurringPayment) in its form, filled from it; the count shows as a banner on the tab.
/// </summary>
internal abstract class NakedObjectsOfPendingRecurringTransactions<T> : NakedObjectsWithAutomaticRows<T> where T : TwoAccountsWebdotNet.Model.Object, new()
{
    static DateTime? NextIssueDate(T row) => (DateTime?)typeof(T).GetField("NextIssueDate")?.GetValue(row);

    protected override T[] OnGetRows(T[] rows) => rows.Where(x => NextIssueDate(x) <= DateTime.Today).OrderBy(NextIssueDate).ToArray();

    public override int GetContextCount() => OnGetRows(TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<T>()).Length;

    /// <summary>The form of a new transaction made from each row.</summary>
    [NakedObjects.Default, NakedObjects.Priority(-1), NakedObjects.Guid("b436eaaa-42cc-4944-9c07-b7d463292ffa")]
    public BusinessTemplate[] GetNew(T[] rows)
    {
        var type = typeof(TwoAccountsWebdotNet.Model.Object).Assembly.GetType(typeof(T).Namespace + "." + typeof(T).Name.Replace("Recurring", ""));
        return rows.Select(x =>
        {
            var form = type == null ? null : ZaldaFen.HttpHandlers.Businesses.Business.Form.GetEdit((TwoAccountsWebdotNet.Model.Object)Activator.CreateInstance(type), FileID, ToUrl());
            if (form != null)
            {
                // The form starts as the recurring transaction made into the transaction it stands for.
                var transaction = Activator.CreateInstance(type);
                Copy(x, transaction);
                // It is dated the recurring transaction's next issue date.
                (type.GetField("IssueDate") ?? type.GetField("Date"))?.SetValue(transaction, NextIssueDate(x));
                using var stream = new System.IO.MemoryStream();
                ProtoBuf.Serializer.NonGeneric.Serialize(stream, transaction);
                (form.Key, form.Source, form.Data) = (null, x.Key, stream.ToArray());
            }
            return (BusinessTemplate)form;
        }).ToArray();
    }

    /// <summary>Copies the fields that <paramref name="to"/> has of the same name and type.</summary>
    protected static void Copy(object from, object to)
    {
        foreach (var field in from.GetType().GetFields())
            if (to.GetType().GetField(field.Name) is { } target && target.FieldType == field.FieldType && field.Name != "Key")
                target.SetValue(to, field.GetValue(from));
    }
}
