/*
 * Lists the general-ledger transactions in accounts-payable accounts that belong to one supplier,
 * chosen by the serialized Supplier key, by overriding TransactionViewer's hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Suppliers
{
    [ProtoContract()]
    internal sealed class SupplierTransactions : TransactionViewer
    {
        [ProtoMember(1)]
        public Guid Supplier;

        protected override bool MultipleByOne() { return true; }

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // An entry with no supplier yields a null key, which never equals the Guid, so such
            // entries drop out rather than throw.
            return (from x in new GeneralLedger(FileID) where x.GeneralLedgerAccount.IsAccountsPayable && x.Supplier?.Key == Supplier select x);
        }
    }
}
