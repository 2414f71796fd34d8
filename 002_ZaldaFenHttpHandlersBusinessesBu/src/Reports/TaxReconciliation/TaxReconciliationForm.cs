using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    /// <summary>New tax reconciliation (FileID only) or one to edit (Key): its periods and basis.</summary>
    [ProtoContract]
    sealed class TaxReconciliationForm : NakedVueForm<TwoAccountsWebdotNet.Model.TaxReconciliation>
    {
    }
}
