/*
 * Keeps which tabs one business shows, one bool a tab, serialized by protobuf under member numbers
 * 1 to 36. A record saved before a field existed reads that field as false, so that tab is hidden.
 */
namespace TwoAccountsWebdotNet.Model;

/// <summary>Which tabs a business shows (CustomizeMenu): a field a tab, named as the tab's page.</summary>
[ProtoContract, Guid("1d32a28e-1232-4c36-8a8a-474ecab42670")]
public class Tabs : Object
{
    /// <summary>
    /// The ProtoMember numbers, not the field names or their order, key the stored values, so
    /// changing a number reads old records into the wrong tab.
    /// </summary>
    [ProtoMember(1)] public bool BankAndCashAccounts;
    [ProtoMember(2)] public bool Receipts;
    [ProtoMember(3)] public bool Payments;
    [ProtoMember(4)] public bool InterAccountTransfers;
    [ProtoMember(5)] public bool BankReconciliations;
    [ProtoMember(6)] public bool ExpenseClaims;
    [ProtoMember(7)] public bool Customers;
    [ProtoMember(8)] public bool SalesQuotes;
    [ProtoMember(9)] public bool SalesOrders;
    [ProtoMember(10)] public bool SalesInvoices;
    [ProtoMember(11)] public bool CreditNotes;
    [ProtoMember(12)] public bool LatePaymentFees;
    [ProtoMember(13)] public bool BillableTime;
    [ProtoMember(14)] public bool WithholdingTaxReceipts;
    [ProtoMember(15)] public bool DeliveryNotes;
    [ProtoMember(16)] public bool Suppliers;
    [ProtoMember(17)] public bool PurchaseQuotes;
    [ProtoMember(18)] public bool PurchaseOrders;
    [ProtoMember(19)] public bool PurchaseInvoices;
    [ProtoMember(20)] public bool DebitNotes;
    [ProtoMember(21)] public bool GoodsReceipts;
    [ProtoMember(22)] public bool Projects;
    [ProtoMember(23)] public bool InventoryItems;
    [ProtoMember(24)] public bool InventoryTransfers;
    [ProtoMember(25)] public bool InventoryWriteOffs;
    [ProtoMember(26)] public bool ProductionOrders;
    [ProtoMember(27)] public bool Employees;
    [ProtoMember(28)] public bool Payslips;
    [ProtoMember(29)] public bool Investments;
    [ProtoMember(30)] public bool FixedAssets;
    [ProtoMember(31)] public bool DepreciationEntries;
    [ProtoMember(32)] public bool IntangibleAssets;
    [ProtoMember(33)] public bool AmortizationEntries;
    [ProtoMember(34)] public bool CapitalAccounts;
    [ProtoMember(35)] public bool SpecialAccounts;
    /// <summary>
    /// A further tab takes number 37; reusing a number already stored would give the new tab an old
    /// tab's saved value.
    /// </summary>
    [ProtoMember(36)] public bool Folders;
}
