/*
 * Shows a single supplier record, offering an edit form, attachments and copying to a customer.
 */
using System;

using TwoAccountsWebdotNet.Model;

using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Suppliers
{
    [ProtoContract]
    internal sealed class SupplierView : NakedView<TwoAccountsWebdotNet.Model.Supplier>
    {
        protected override Form GetEditHandler() 
        {
            // The edit form opens the same record by passing on this view's FileID and Key.
            return new SupplierForm() { FileID = FileID, Key = Key };
        }

        protected override bool CanHaveAttachments() { return true; }

        protected override Type[] GetCopyToOptions()
        {
            return [typeof(Customer)];
        }
    }
}
