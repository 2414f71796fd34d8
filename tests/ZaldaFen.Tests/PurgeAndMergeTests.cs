/*
 * Tests purge and find-and-merge by running their handlers directly on a hand-built
 * DefaultHttpContext. Run sends a GET, or a form POST, calls ProcessRequest then Flush, and
 * returns the status, body and redirect target. FromUrl rebuilds the next handler from the Array
 * parameter of a redirect or iframe URL, so the purge test can go from the purge post to its
 * success page and then to the download. The downloaded bytes are opened as a SQLite file to check
 * which records were kept, dropped or added. The merge test reads the business's data after the
 * merge to check which item survives and where references now point.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Purge and find and merge. Startup.cs answers /purge, /purge-success and /purge-download with 404, and
/// no FindAndMerge page of a record type is in the build yet, so their handlers are run here as Startup
/// runs a handler: on a request of their own, then Flush.
/// </summary>
[Collection(nameof(Server))]
public class PurgeAndMergeTests(Server server)
{
    Task<string> NewBusiness() => server.NewBusiness();

    /// <summary>
    /// The key comes from the type itself, so each such record is the one record of its type in a
    /// business.
    /// </summary>
    static T Singleton<T>() where T : TwoAccountsWebdotNet.Model.Object, new() => new() { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(T)) };

    /// <summary>The handler's answer to a request: its status, what it wrote and where it redirects.</summary>
    static async Task<(int Status, byte[] Body, string Location)> Run(HttpFramework.HttpHandler handler, Dictionary<string, string> form = null)
    {
        var context = new DefaultHttpContext();
        context.Request.Method = form == null ? "GET" : "POST";
        if (form != null)
        {
            context.Request.ContentType = "application/x-www-form-urlencoded";
            context.Request.Body = new MemoryStream(await new FormUrlEncodedContent(form).ReadAsByteArrayAsync());
        }
        var body = new MemoryStream();
        context.Response.Body = body;
        // A Stopwatch is put among the features before they are handed to the handler.
        context.Features.Set(new Stopwatch());
        (handler.Request, handler.Response, handler.Features) = (context.Request, context.Response, context.Features);
        await handler.ProcessRequest();
        // Flush follows ProcessRequest, so what the handler produced is written into the captured
        // body before it is read.
        await handler.Flush();
        return (context.Response.StatusCode, body.ToArray(), context.Response.Headers.Location);
    }

    /// <summary>
    /// Takes the text between "&amp;Array=" and the next '&amp;' and deserializes it as T. A URL
    /// with no "&amp;Array=" leaves the split with one part, so indexing [1] throws.
    /// </summary>
    static T FromUrl<T>(string url) => (T)HttpFramework.Serialization.Deserialize2(typeof(T), url.Split("&Array=")[1].Split('&')[0]);

    /// <summary>
    /// Each entry gets a new key, and its date in yyyy-MM-dd form as its narration.
    /// </summary>
    static JournalEntry Entry(DateTime date, params JournalEntry.Line[] lines) => new() { Key = Guid.NewGuid(), Date = date, Narration = date.ToString("yyyy-MM-dd"), Lines = lines };

    [Fact]
    public async Task PurgeRemovesWhatIsSettledBeforeTheStartDateAndOffersTheTrimmedCopy()
    {
        // Confirms that the server itself answers /purge with 404, which is why Run is used
        // instead.
        Assert.Equal(HttpStatusCode.NotFound, (await server.Client.GetAsync("/purge")).StatusCode);
        var business = await NewBusiness();
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Acme" };
        var lockDate = Singleton<LockDate>();
        var earnings = Singleton<BalanceSheetRetainedEarningsAccount>();
        // Before the start date: 150 the customer owes, and a transfer to the bank; after it, a sale for cash.
        var owed = Entry(new DateTime(2025, 5, 1), new() { Account = AccountKeys.AccountsReceivable, AccountsReceivableCustomer = customer.Key, Debit = 150 }, new() { Account = AccountKeys.CapitalAccounts, Credit = 150 });
        var banked = Entry(new DateTime(2025, 6, 1), new() { Account = AccountKeys.CashAtBank, Debit = 40 }, new() { Account = AccountKeys.CapitalAccounts, Credit = 40 });
        var later = Entry(new DateTime(2026, 2, 1), new() { Account = AccountKeys.CashAtBank, Debit = 10 }, new() { Account = AccountKeys.CapitalAccounts, Credit = 10 });
        var oldReconciliation = new BankReconciliation { Key = Guid.NewGuid(), Date = new DateTime(2025, 12, 31) };
        var newReconciliation = new BankReconciliation { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 31) };
        var attachment = new Attachment { Key = Guid.NewGuid(), Object = banked.Key, Name = "deposit.pdf" };
        ApplicationData.Process(business, [customer, lockDate, earnings, owed, banked, later, oldReconciliation, newReconciliation, attachment]);
        // Three bytes stored as the blob of the attachment on the pre-start transfer.
        ApplicationData.InsertOrReplaceBlob(business, attachment.Key, [1, 2, 3]);

        // Purging with a start date of 2026-01-01 answers with a redirect to the success page.
        var purged = await Run(new Purge { FileID = business }, new() { ["Date"] = "2026-01-01" });
        Assert.Equal(StatusCodes.Status302Found, purged.Status);
        var success = FromUrl<PurgeSuccess>(purged.Location);
        var page = Encoding.UTF8.GetString((await Run(success)).Body);
        // The offered file's name joins the business, the start date and the file extension.
        Assert.Contains($"Downloading... <b>{business} - Start date - 2026-01-01.LanlaToWebdotNet</b>", page);
        // The download handler is rebuilt from the iframe's src, HTML-decoded first so its query
        // parts split on plain '&'.
        var download = FromUrl<PurgeDownload>(WebUtility.HtmlDecode(Regex.Match(page, "<iframe src=\"([^\"]*)\"").Groups[1].Value));
        var file = await Run(download);
        // The bytes go to a temporary file so SQLite can open them as a database.
        var path = Path.GetTempFileName();
        await File.WriteAllBytesAsync(path, file.Body);

        using var copy = new SQLite.SQLiteConnection(path);
        // Every stored row is turned back into its record by its content type.
        var records = copy.Table<ApplicationData.Object>().ToArray().Select(x => ApplicationData.Deserialize(x.ContentType, x.Content)).ToArray();
        var keys = records.Select(x => x.Key).ToHashSet();
        // Entries dated before the start date are gone, and the attachment goes with the entry it
        // was on.
        Assert.DoesNotContain(owed.Key, keys);
        Assert.DoesNotContain(banked.Key, keys);
        // The reconciliation dated 2025-12-31, before the start date, is dropped; the one dated
        // 2026-01-31 is kept.
        Assert.DoesNotContain(oldReconciliation.Key, keys);
        Assert.DoesNotContain(attachment.Key, keys);
        Assert.Contains(later.Key, keys);
        Assert.Contains(newReconciliation.Key, keys);
        // The customer is kept even though its only entry is gone, since the opening entry still
        // names it.
        Assert.Contains(customer.Key, keys);
        // The copy holds no blobs and has no Change table.
        Assert.Empty(copy.Table<ApplicationData.Blob>().ToArray());
        Assert.Equal(0, copy.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE name = 'Change'"));
        // What the removed entries left owing is carried into an opening entry on the start date, balanced in retained earnings.
        var opening = records.OfType<JournalEntry>().Single(x => x.Narration == "Starting balances");
        Assert.Equal(new DateTime(2026, 1, 1), opening.Date);
        var receivable = opening.Lines.Single(x => x.Account == AccountKeys.AccountsReceivable);
        // A credit of −150 is the debit of 150 the customer still owes, carried over from the
        // removed entry.
        Assert.Equal((customer.Key, -150m), (receivable.AccountsReceivableCustomer.Value, receivable.Credit));
        Assert.Equal(150m, opening.Lines.Single(x => x.Account == earnings.Key).Credit);
        var locked = records.OfType<LockDate>().Single();
        // The lock date becomes the day before the start date.
        Assert.Equal(new DateTime(2025, 12, 31), locked.GetLockDate());
        // The business itself is as it was; the download is offered once.
        Assert.NotNull(ApplicationData.Get(business).SingleOrDefault<JournalEntry>(owed.Key));
        // Requesting the success page again redirects instead of showing it.
        Assert.Equal(StatusCodes.Status302Found, (await Run(success)).Status);
    }

    /// <summary>
    /// A concrete find-and-merge over inventory items, so the generic handler can be run in these
    /// tests.
    /// </summary>
    [ProtoBuf.ProtoContract]
    sealed class ItemsFindAndMerge : FindAndMerge<InventoryItem>;

    [Fact]
    public async Task FindAndMergeJoinsTwoItemsOfOneCodeIntoTheMostReferencedOneAndRepointsTheOthersReferences()
    {
        var business = await NewBusiness();
        var bolt = new InventoryItem { Key = Guid.NewGuid(), ItemCode = "B-8", Name = "Bolt" };
        var boltM8 = new InventoryItem { Key = Guid.NewGuid(), ItemCode = "B-8", Name = "Bolt M8" };
        var nut = new InventoryItem { Key = Guid.NewGuid(), ItemCode = "N-8", Name = "Nut" };
        var bought = Entry(new DateTime(2026, 1, 5), new() { Account = AccountKeys.InventoryOnHand, InventoryItem = bolt.Key, Qty = 5, Debit = 50 }, new() { Account = AccountKeys.CashAtBank, Credit = 50 });
        var counted = Entry(new DateTime(2026, 1, 6), new() { Account = AccountKeys.InventoryOnHand, InventoryItem = boltM8.Key, Qty = 1, Debit = 10 }, new() { Account = AccountKeys.CapitalAccounts, Credit = 10 });
        var photo = new Attachment { Key = Guid.NewGuid(), Object = boltM8.Key, Name = "bolt.jpg" };
        ApplicationData.Process(business, [bolt, boltM8, nut, bought, counted, photo]);

        // The page lists items that share a code, so both bolts appear but Nut, whose code is
        // unique, does not; B-8 is prefilled as the code to merge.
        var page = Encoding.UTF8.GetString((await Run(new ItemsFindAndMerge { FileID = business })).Body);
        Assert.Contains("Bolt M8", page);
        Assert.DoesNotContain("Nut", page);
        Assert.Contains("name=\"Name\" value=\"B-8\"", page);

        // Posting the code B-8 merges its items and redirects.
        Assert.Equal(StatusCodes.Status302Found, (await Run(new ItemsFindAndMerge { FileID = business }, new() { ["Name"] = "B-8" })).Status);
        var database = ApplicationData.Get(business);
        // Bolt M8, which two records name, stays; Bolt goes, and the entry that named it names Bolt M8.
        Assert.Equal(new[] { boltM8.Key, nut.Key }.Order(), database.OfType<InventoryItem>().Select(x => x.Key).Order());
        Assert.Equal(boltM8.Key, database.SingleOrDefault<JournalEntry>(bought.Key).Lines[0].InventoryItem);
        // The cash line named no item and still names none.
        Assert.Null(database.SingleOrDefault<JournalEntry>(bought.Key).Lines[1].InventoryItem);
        Assert.Equal(boltM8.Key, database.SingleOrDefault<Attachment>(photo.Key).Object);
        // With no shared codes left, the page shows Empty.
        Assert.Contains("Empty", Encoding.UTF8.GetString((await Run(new ItemsFindAndMerge { FileID = business })).Body));
    }
}
