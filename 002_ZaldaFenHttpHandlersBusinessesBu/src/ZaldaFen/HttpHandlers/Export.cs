/*
 * Serves a JSON snapshot of selected object types from every application database. Get walks each
 * name from ApplicationData.GetAll and opens that database. For each type in a fixed list it calls
 * GetObjects, which collects that type's objects keyed by their Key. The per-type dictionaries are
 * keyed by the type's guid and grouped under a key cut from the database name, and the whole
 * nested map is serialized into one response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Users;
using Object = TwoAccountsWebdotNet.Model.Object;

namespace ZaldaFen.HttpHandlers
{
    [ProtoContract]
    internal sealed class Export : HttpHandler
    {
        public override Task Get()
        {
            // When Program.DiscourseContext is false the handler completes without setting a
            // content type or writing anything.
            if (!Program.DiscourseContext)
            {
                return Task.CompletedTask;
            }

            var allOrganization = new Dictionary<string, Dictionary<Guid, Dictionary<Guid, Object>>>();
            foreach (var dbName in ApplicationData.GetAll())
            {
                var databaseOfT = ApplicationData.Get(dbName);
                var listOfT = new List<Tuple<Guid, Dictionary<Guid, Object>>>
                {
                    GetObjects<BaseCurrency>(databaseOfT),
                    GetObjects<DateAndNumberFormat>(databaseOfT),
                    GetObjects<ReportOptimization2>(databaseOfT),
                    GetObjects<ReportOptimizationLabel>(databaseOfT),
                    GetObjects<TaxCodeReportingCategory>(databaseOfT),
                    GetObjects<TaxAmountReportingCategory>(databaseOfT),
                    GetObjects<TaxAmountReversedReportingCategory>(databaseOfT),
                    GetObjects<TaxCode>(databaseOfT),
                    GetObjects<CustomField>(databaseOfT),
                    GetObjects<Extension>(databaseOfT),
                    GetObjects<ProfitAndLossStatementAccount>(databaseOfT),
                    GetObjects<ProfitAndLossStatementGroup>(databaseOfT),
                    GetObjects<Subtotal>(databaseOfT),
                    GetObjects<BalanceSheetAccount>(databaseOfT),
                    GetObjects<BalanceSheetGroup>(databaseOfT),
                    GetObjects<PayslipEarningsItem>(databaseOfT),
                    GetObjects<PayslipDeductionItem>(databaseOfT),
                    GetObjects<PayslipContributionItem>(databaseOfT),
                    GetObjects<PayslipEarningsItemReportingCategory>(databaseOfT),
                    GetObjects<PayslipDeductionItemReportingCategory>(databaseOfT),
                    GetObjects<PayslipContributionItemReportingCategory>(databaseOfT),
                    GetObjects<SubAccount>(databaseOfT)
                };
                // Keeps the text after the first '[' and strips every ']', so "Books[Org1]" yields
                // "Org1". With no '[' IndexOf gives -1, the start becomes 0, and the whole name is
                // kept minus any ']'.
                var key = dbName.Substring(dbName.IndexOf('[') + 1).Replace("]", string.Empty);
                // Add throws if two database names reduce to the same key, and ToDictionary throws
                // if two entries share a type guid, so such collisions fail the whole export.
                allOrganization.Add(key, listOfT.ToDictionary(x => x.Item1, x => x.Item2));
            }

            // Null and default-valued members are left out of the output, and member serialization
            // is delegated to CustomContractResolver.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                ContractResolver = new CustomContractResolver()
            };
            var json = JsonConvert.SerializeObject(allOrganization, Formatting.Indented, settings);
            Response.ContentType = "application/json";
            Write(json);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Filters the database to instances of T and upcasts them so every type shares one
        /// dictionary shape. It then pairs that dictionary with the guid Object.GetGuidByType gives
        /// for T. Two objects with the same Key make ToDictionary throw.
        /// </summary>
        private static Tuple<Guid, Dictionary<Guid, Object>> GetObjects<T>(Database database)
            where T : Object => new Tuple<Guid, Dictionary<Guid, Object>>(Object.GetGuidByType(typeof(T)), database.OfType<T>().Cast<Object>().ToDictionary(x => x.Key, x => x));
    }
}
