namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a payment. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class PaymentForm : NakedVueForm<Model.Payment>
{
  /// <summary>Made from a supplier (Source), the payment to the tax office of the tax withheld from it: a line on withholding tax payable for that supplier.</summary>
  [ProtoMember(1)] public bool WithholdingTaxPayable;
  /// <summary>A new payment to employees (EmployeesAmountToPay): it starts with a line on the employee clearing account, whose employee the user names.</summary>
  [ProtoMember(2)] public bool EmployeeClearingAccount;

  protected override void InnerGet2()
  {
    if (EmployeeClearingAccount && Key == null && Data == null)
    {
      var stream = new System.IO.MemoryStream();
      Serializer.Serialize(stream, new Model.Payment { Lines = [new() { Account = Model.Master.AccountKeys.EmployeeClearingAccount }] });
      Data = stream.ToArray();
    }
    base.InnerGet2();
  }

  protected override void OnSource(Model.Payment form, Model.Object source)
  {
    if (source == null) return;
    if (WithholdingTaxPayable && source is Model.Supplier supplier)
    {
      (form.Payee, form.Supplier) = (Model.Enums.PayerPayeeType.Supplier, supplier.Key);
      form.Lines = [new() { Account = Model.Object.GetGuidByType(typeof(Model.BalanceSheetWithholdingTaxPayableAccount)) }];
      return;
    }
    if (source is Model.PurchaseInvoice invoice)
    {
      // Paid against a purchase invoice: one payable line of what is still owed on it (its payable lines are credits).
      var due = -new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices(invoice.Supplier is Guid s ? [s] : [])
        .Where(x => x.GeneralLedgerAccount.IsAccountsPayable && x.Supplier?.Key == invoice.Supplier && x.PurchaseInvoice?.Key == invoice.Key).Sum(x => x.AccountAmount);
      (form.Payee, form.Supplier, form.QuantityColumn, form.UnitPriceColumn) = (Model.Enums.PayerPayeeType.Supplier, invoice.Supplier, false, false);
      form.Lines = [new() { Account = Model.Master.AccountKeys.AccountsPayable, AccountsPayableSupplier = invoice.Supplier, AccountsPayablePurchaseInvoice = invoice.Key, Amount = due }];
      return;
    }
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.Payment>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
