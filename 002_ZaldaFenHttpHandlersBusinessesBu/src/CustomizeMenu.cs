/*
 * Declares the Customize screen for Tabs as a sealed NakedVueForm<Tabs> with an empty body, so its
 * rendering and update behaviour all come from the generic base. The class exists to carry
 * metadata: a title pair of "Tabs" and "Customize", a default screenshot attribute, one LinkGuide
 * attribute per related section type, and a success-button screenshot labelled "Update". Adding or
 * removing a section from this screen's guide links means editing the attribute list rather than
 * any code.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

// Marks the form for protobuf-net serialization; the class itself declares no ProtoMember fields.
// The LinkGuide attributes below name thirty-six section types, from BankAndCashAccounts through
// Folders.
[ProtoContract]
[TitleAttribute(
    "Tabs",
    "Customize")]
[DefaultTabsAndCustomizeScreenshotAttribute]
[LinkGuide(typeof(BankAndCashAccounts.BankAndCashAccounts))]
[LinkGuide(typeof(Receipts.Receipts))]
[LinkGuide(typeof(Payments.Payments))]
[LinkGuide(typeof(InterAccountTransfers.InterAccountTransfers))]
[LinkGuide(typeof(BankReconciliations.BankReconciliations))]
[LinkGuide(typeof(ExpenseClaims.ExpenseClaims))]
[LinkGuide(typeof(Customers.Customers))]
[LinkGuide(typeof(SalesQuotes.SalesQuotes))]
[LinkGuide(typeof(SalesOrders.SalesOrders))]
[LinkGuide(typeof(SalesInvoices.SalesInvoices))]
[LinkGuide(typeof(CreditNotes.CreditNotes))]
[LinkGuide(typeof(LatePaymentFees.LatePaymentFees))]
[LinkGuide(typeof(BillableTime.BillableTime))]
[LinkGuide(typeof(WithholdingTaxReceipts.WithholdingTaxReceipts))]
[LinkGuide(typeof(DeliveryNotes.DeliveryNotes))]
[LinkGuide(typeof(Suppliers.Suppliers))]
[LinkGuide(typeof(PurchaseQuotes.PurchaseQuotes))]
[LinkGuide(typeof(PurchaseOrders.PurchaseOrders))]
[LinkGuide(typeof(PurchaseInvoices.PurchaseInvoices))]
[LinkGuide(typeof(DebitNotes.DebitNotes))]
[LinkGuide(typeof(GoodsReceipts.GoodsReceipts))]
[LinkGuide(typeof(Projects.Projects))]
[LinkGuide(typeof(InventoryItems.InventoryItems))]
[LinkGuide(typeof(InventoryTransfers.InventoryTransfers))]
[LinkGuide(typeof(InventoryWriteOffs.InventoryWriteOffs))]
[LinkGuide(typeof(ProductionOrders.ProductionOrders))]
[LinkGuide(typeof(Employees.Employees))]
[LinkGuide(typeof(Payslips.Payslips))]
[LinkGuide(typeof(Investments.Investments))]
[LinkGuide(typeof(FixedAssets.FixedAssets))]
[LinkGuide(typeof(DepreciationEntries.DepreciationEntries))]
[LinkGuide(typeof(IntangibleAssets.IntangibleAssets))]
[LinkGuide(typeof(AmortizationEntries.AmortizationEntries))]
[LinkGuide(typeof(CapitalAccounts.CapitalAccounts))]
[LinkGuide(typeof(SpecialAccounts.SpecialAccounts))]
[LinkGuide(typeof(Folders.Folders))]
[SuccessButtonScreenshot("Update")]
internal sealed class CustomizeMenu : NakedVueForm<Tabs>
{
}
