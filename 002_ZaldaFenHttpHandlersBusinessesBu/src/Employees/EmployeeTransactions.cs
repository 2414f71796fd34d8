/*
 * Lists the general ledger entries posted to employee clearing accounts for one employee, newest
 * first, and titles the page with that employee's name and code.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Employees
{
    [ProtoContract]
    internal sealed class EmployeeTransactions : TransactionViewer
    {
        [ProtoMember(1)]
        public Guid Employee;

        /// <summary>
        /// Because of the null-conditionals, a missing file or employee still yields a title, just
        /// with nothing before the dash.
        /// </summary>
        internal override string GetTitle() => $"{ApplicationData.Get(FileID)?.SingleOrDefault<Employee>(Employee)?.NameWithCode} — {Strings.Balance}";

        protected override bool MultipleByOne() => true;

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => new GeneralLedger(FileID)
            .Where(x => x.GeneralLedgerAccount.IsEmployeeClearingAccount && x.Employee?.Key == Employee)
            .OrderByDescending(x => x.Date).ToArray();
    }
}
