/*
 * Lists the business files with links to open, rebuild or reindex each one, and creates a new
 * business from a posted name. The GET of Businesses goes through ApplicationData.GetAll() and
 * shows each file by the name in its BusinessDetails. Its POST writes a new file holding the
 * details, one instance of each singleton type and a suspense account, then redirects back to the
 * list. Rebuild and Reindex carry a file identifier in their Business member. Each shows a
 * confirmation form on GET and, on POST, runs SQLite maintenance on that file before returning to
 * the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using HttpFramework;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses
{
    /// <summary>The program's start page: the business files, each with its tools, and a form that creates a business.</summary>
    [ProtoBuf.ProtoContract]
    internal sealed class Businesses : Template
    {
        /// <summary>
        /// Builds the page synchronously. Each element helper sits in a using block, so the HTML
        /// nesting follows the C# scopes.
        /// </summary>
        protected override Task InnerGet()
        {
            using (Div(@class: "bg-white border border-neutral-300 shadow p-16 mx-auto max-w-prose"))
            {
                using (Table())
                {
                    foreach (var business in ApplicationData.GetAll())
                    {
                        using (Tr())
                        {
                            // The link text is the name from the first BusinessDetails record in
                            // the file. It falls back to the file identifier when the file has no
                            // such record or its name is null.
                            using (Td())
                            using (A(new Business.TwoAccountsInit { FileID = business }.ToUrl()))
                                Write(ApplicationData.Get(business).OfType<BusinessDetails>().FirstOrDefault()?.Name ?? business);
                            using (Td())
                            using (A(new Rebuild { Business = business }.ToUrl()))
                                Write("Rebuild");
                            using (Td())
                            using (A(new Reindex { Business = business }.ToUrl()))
                                Write("Reindex");
                        }
                    }
                }
                Hr();
                using (PostForm())
                {
                    // The field name "Name" must match the key InnerPost reads with form["Name"];
                    // renaming one without the other leaves new businesses without a name.
                    InputText(name: "Name", placeholder: Strings.Name);
                    using (SuccessButton())
                        Write("Create");
                }
                Hr();
                using (A(new LicenseInformation().ToUrl()))
                    Write("License information");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The records a business holds one of, keyed by its type, besides its details: the pages read them
        /// with Single&lt;T&gt;(), which throws for a missing one, so a new business holds each from the start.
        /// (The built-in accounts are Query.GeneralLedgerAccounts' until the business stores them.)
        /// </summary>
        static readonly Type[] Singletons = [typeof(BaseCurrency), typeof(DateAndNumberFormat), typeof(LockDate), typeof(PDFsettings), typeof(EmailSettings), typeof(GoogleDriveIntegration),
            typeof(CustomerStatementsUnpaidInvoices), typeof(CustomerStatementsTransactions), typeof(SupplierStatementsTransactions), typeof(SupplierStatementsUnpaidInvoices),
            typeof(EmailTemplateForCreditNote), typeof(EmailTemplateForCustomerStatement), typeof(EmailTemplateForDeliveryNote),
            typeof(EmailTemplateForPayment), typeof(EmailTemplateForReceipt), typeof(EmailTemplateForSalesOrder), typeof(EmailTemplateForSalesQuote),
            typeof(EmailTemplateForPurchaseQuote), typeof(EmailTemplateForPurchaseOrder), typeof(EmailTemplateForPurchaseInvoice),
            typeof(Equity),
            // The templates new delivery notes and goods receipts start from (SalesOrderQtyToDeliver, PurchaseOrderQtyToReceive).
            typeof(DeliveryNote), typeof(GoodsReceipt)];

        /// <summary>Creates a business file holding the business's details and its other singletons.</summary>
        protected override async Task InnerPost()
        {
            var form = await Request.ReadFormAsync();
            // The details are keyed by their type, in the same way as the singletons below, so
            // every business holds its details under the same key.
            var details = new BusinessDetails { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BusinessDetails)), Name = form["Name"] };
            // Activator.CreateInstance needs a parameterless constructor on each type, and the
            // cast needs each type to derive from Model.Object. A type failing either throws here,
            // before anything is written.
            var singletons = Singletons.Select(x => (TwoAccountsWebdotNet.Model.Object)Activator.CreateInstance(x)).ToArray();
            foreach (var singleton in singletons)
                singleton.Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(singleton.GetType());
            // The suspense account too, which the payments' tax and account update reads with Single<T>().
            var suspense = new BalanceSheetSuspenseAccount { Key = TwoAccountsWebdotNet.Model.Master.AccountKeys.Suspense, Group = TwoAccountsWebdotNet.Model.Master.ChartOfAccountGroups.Assets };
            // The new file gets a fresh GUID in "N" format (32 hex digits, no hyphens) as its
            // identifier, so it cannot clash with an existing file. The visible name lives only in
            // the details record.
            ApplicationData.Process(Guid.NewGuid().ToString("N"), [details, .. singletons, suspense]);
            // Redirecting to this page's own URL after the post shows the list again, now with the
            // new business in it.
            Response.Redirect(ToUrl());
        }
    }

    [ProtoBuf.ProtoContract]
    internal sealed class Rebuild: Template
    {
        /// <summary>
        /// The file identifier as returned by ApplicationData.GetAll(), set by the Rebuild link on
        /// the list page.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public string Business;
        protected override Task InnerGet()
        {
            using (Div(@class: "bg-white border border-neutral-300 shadow p-16 mx-auto max-w-prose"))
            {
                using (PostForm())
                {
                    using (Div(@class: "flex flex-col space-y-8"))
                    {
                        using (Div(@class: "text-3xl font-bold"))
                        {
                            Write(Business);
                        }
                        Hr();
                        using (Div())
                        {
                            Write("Rebuild the database file it into a minimal amount of disk space.");
                        }
                        using (Div())
                        {
                            using (SuccessButton())
                            {
                                Write("Rebuild");
                            }
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }
        protected override Task InnerPost()
        {
            // For an unknown identifier nothing is touched, and the user is still sent back to the
            // list.
            if (ApplicationData.Exists(Business))
            {
                using (var connection = ApplicationData.SQLiteConnection(Business))
                {
                    var status = connection.QueryScalars<string>("PRAGMA integrity_check");
                    // On any other result the problems are printed and the method returns early.
                    // No blobs are deleted, no VACUUM runs and there is no redirect.
                    if (!(status.Count == 1 && status[0] == "ok"))
                    {
                        using (H1())
                        {
                            Write("Error");
                        }
                        foreach (var s in status)
                        {
                            using (Div())
                            {
                                Write(s);
                            }
                        }
                        return Task.CompletedTask;
                    }
                    // Removes blob rows that no Attachment in the business refers to. For example,
                    // with blobs A, B and C and attachments keyed A and C, only B is deleted.
                    var keys = connection.QueryScalars<Guid>("SELECT Key FROM Blobs");
                    // A HashSet keeps each membership test constant time however many blobs there
                    // are.
                    var used = new System.Collections.Generic.HashSet<Guid>(ApplicationData.Get(Business).OfType<Attachment>().Select(x => x.Key));
                    foreach (var key in keys)
                    {
                        if (!used.Contains(key))
                        {
                            connection.Delete<ApplicationData.Blob>(key);
                        }
                    }
                    // VACUUM runs after the deletions and rewrites the file without its freed
                    // pages; the deletions alone would not make the file smaller.
                    connection.Execute("VACUUM");
                }
            }
            Response.Redirect(new Businesses().ToUrl());
            return Task.CompletedTask;
        }
    }

    [ProtoBuf.ProtoContract]
    internal sealed class Reindex: Template
    {
        /// <summary>
        /// The file identifier, set by the Reindex link on the list page.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public string Business;
        protected override Task InnerGet()
        {
            using (Div(@class: "bg-white border border-neutral-300 shadow p-16 mx-auto max-w-prose"))
            {
                using (PostForm())
                {
                    using (Div(@class: "flex flex-col space-y-8"))
                    {
                        using (Div(@class: "text-3xl font-bold"))
                        {
                            Write(Business);
                        }
                        Hr();
                        using (Div())
                        {
                            Write("Reindex database will delete and recreate indices from scratch.");
                        }
                        using (Div())
                        {
                            using (SuccessButton())
                            {
                                Write("Reindex");
                            }
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }
        protected override Task InnerPost()
        {
            // A missing file is skipped, and the redirect happens as usual.
            if (ApplicationData.Exists(Business))
            {
                using (var connection = ApplicationData.SQLiteConnection(Business))
                {
                    // REINDEX with no argument rebuilds every index in the database.
                    connection.Execute("REINDEX");
                }
            }
            Response.Redirect(new Businesses().ToUrl());
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Declares no members of its own and derives from HttpHandler instead of Template.
    /// </summary>
    [ProtoBuf.ProtoContract]
    internal sealed class ResetFolder: HttpHandler
    {
    }
}
