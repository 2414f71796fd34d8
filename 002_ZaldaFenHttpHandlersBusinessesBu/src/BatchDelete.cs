/*
 * Takes a comma-separated list of Guids from the posted form field Keys and passes them, with the
 * user name, to ApplicationData.Process for FileID. When a lock date is set, transactions with any
 * general ledger entry dated on or before it are dropped from the list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    [ProtoContract]
    sealed class BatchDelete : BusinessHandler
    {
        public override async Task Post()
        {			
			var form = await Request.ReadFormAsync();
			if (!form.ContainsKey("Keys"))
				return;
			var keysStr = form["Keys"].ToString();
			if (String.IsNullOrWhiteSpace(keysStr))
				return;
			// Guid.Parse throws on any malformed or blank entry, such as the empty middle part of
			// "a,,b".
			var keys = keysStr.Split(',').Select(x => Guid.Parse(x)).ToList();
			var operation = true;
			LockDate lockDate = ApplicationData.Get(FileID).Single<LockDate>();
            if (lockDate.GetLockDate() != null)
            {

                // Iterates a copy so keys can be removed inside the loop, and keys of missing
                // objects or non-transactions stay.
                foreach (Guid key in keys.ToArray())
                {
                    var o = ApplicationData.Get(FileID).SingleOrDefault(key);
                    if (o is TwoAccountsWebdotNet.Model.Transaction t)
                    {
                        if(t.GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Any(x => x.Date <= lockDate.GetLockDate()))
                        {
                            keys.Remove(key);
                        }
                    }
                }
            }
			
			if(operation) ApplicationData.Process(FileID, keys.ToArray(), GetUserName());
        }
    }
}
