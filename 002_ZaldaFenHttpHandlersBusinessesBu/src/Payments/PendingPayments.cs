/*
 * Supplies the columns for the list of pending recurring payments; each method maps the given rows
 * to a parallel array in the same order, with one value per row.
 */
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments
{
	[ProtoBuf.ProtoContract]
	[Guid("917c431a-284a-4620-a04d-e2d021a02dff")]
	internal sealed class PendingPayments : NakedObjectsOfPendingRecurringTransactions<RecurringPayment>
	{

		[Default, MinWidth, Center, WhitespaceNoWrap]
		[Guid("65904893-d6c7-43fc-afc4-f0856de7ce1d")]
		public System.DateTime?[] GetNextIssueDate(RecurringPayment[] rows)
		{
			return rows.Select(x => x.NextIssueDate).ToArray();
		}

		[Default]
		[Guid("fbd5d62b-01e6-42a6-922a-6b1c2897b277")]
		public string[] GetAccount(RecurringPayment[] rows)
		{
			Database database = ApplicationData.Get(FileID);
			// Shows the paid-from account's code and name, or null when no account is found.
			return rows.Select(x => database.SingleOrDefault<BankOrCashAccount>(x.PaidFrom)?.GetCodeAndName()).ToArray();
		}

		[Default]
		[Guid("809eb953-5a8e-48a2-a78f-40d83e0441f5")]
		public string[] GetDescription(RecurringPayment[] rows)
		{
			return rows.Select(x => x.Description).ToArray();
		}
	}
}
