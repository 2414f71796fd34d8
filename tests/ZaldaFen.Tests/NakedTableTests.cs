/*
 * Checks that a NakedTable's reflection builder turns each Get method into a column of the kind
 * its return element type calls for, then renders one row to check each column's cell. Entries
 * hands its Entered rows and the built columns to the base InnerGet3. The test wires the page to a
 * DefaultHttpContext whose body is a MemoryStream, so after Get and Flush the written page can be
 * read back as UTF-8.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Folders;

[Collection(nameof(Server))]
public class NakedTableTests(Server server)
{
    /// <summary>
    /// Its values reach the page by name, as the Sent cell shows.
    /// </summary>
    public enum Stage { Draft, Sent }

    /// <summary>
    /// The row type; the page reads its fields only through the Get methods of Entries.
    /// </summary>
    public sealed class Entry
    {
        public string Name;
        public decimal Amount;
        public DateTime Date;
        public Stage Stage;
    }

    /// <summary>
    /// An element type of no column kind: the builder makes columns of Net and Note, and the
    /// expected columns have none for Skipped.
    /// </summary>
    public sealed class Totals
    {
        public decimal Net;
        public string Note;
        public Guid Skipped;
    }

    /// <summary>A NakedTable whose columns the reflection builder makes from its Get methods.</summary>
    [ProtoBuf.ProtoContract]
    sealed class Entries : NakedTable<Entry>
    {
        /// <summary>
        /// The rows to show, which the test sets before Get.
        /// </summary>
        public Entry[] Entered;

        /// <summary>
        /// Rows and Columns are set first, so the base call sees them.
        /// </summary>
        protected override void InnerGet3()
        {
            Rows = Entered;
            Columns = GetColumns();
            base.InnerGet3();
        }

        public string[] GetName(Entry[] rows) => rows.Select(x => x.Name).ToArray();
        public decimal[] GetAmount(Entry[] rows) => rows.Select(x => x.Amount).ToArray();
        public DateTime[] GetDate(Entry[] rows) => rows.Select(x => x.Date).ToArray();
        /// <summary>
        /// Flags a row whose amount is over 100; the 1,234.5 row is flagged, so its cell shows the
        /// paperclip icon.
        /// </summary>
        public bool[] GetAttachments(Entry[] rows) => rows.Select(x => x.Amount > 100).ToArray();
        /// <summary>
        /// A bool method of another name: the builder makes no column of it, as the expected
        /// columns show.
        /// </summary>
        public bool[] GetChecked(Entry[] rows) => rows.Select(x => true).ToArray();
        public Stage[] GetStage(Entry[] rows) => rows.Select(x => x.Stage).ToArray();
        /// <summary>
        /// Each row links to the Folders page of the same business, the href the test looks for.
        /// </summary>
        public BusinessTemplate[] GetEdit(Entry[] rows) => rows.Select(x => new Folders { FileID = FileID }).ToArray();
        /// <summary>
        /// Net is half the amount: 1,234.5 / 2 = 617.25, the figure the page must show.
        /// </summary>
        public Totals[] GetTotals(Entry[] rows) => rows.Select(x => new Totals { Net = x.Amount / 2, Note = "note " + x.Name }).ToArray();
    }

    [Fact]
    public async Task TheReflectionBuilderMapsEachTypeToItsColumn()
    {
        var business = await server.NewBusiness();
        var date = new DateTime(2026, 3, 1);
        // The ampersand in the name checks that cell text comes out HTML-encoded.
        var page = new Entries { FileID = business, ContentOnly = true, Entered = [new Entry { Name = "Acme & Co", Amount = 1234.5m, Date = date, Stage = Stage.Sent }] };

        // A bool makes a column only as GetAttachments; an element type of no column kind gives a
        // column for each of its instance fields that has one.
        var columns = page.GetColumns().ToDictionary(x => x.GetField()?.Name ?? x.GetMethod().Name, x => x.GetType().Name);
        Assert.Equal(new Dictionary<string, string>
        {
            ["GetName"] = "StringColumn", ["GetAmount"] = "DecimalColumn", ["GetDate"] = "DateColumn", ["GetAttachments"] = "AttachmentColumn",
            ["GetStage"] = "EnumColumn", ["GetEdit"] = "EditColumn", ["Net"] = "DecimalColumn", ["Note"] = "StringColumn",
        }, columns);

        // A MemoryStream body lets the test read back what the page writes.
        var context = new DefaultHttpContext();
        context.Response.Body = new MemoryStream();
        (page.Request, page.Response, page.Features) = (context.Request, context.Response, context.Features);
        await page.Get();
        await page.Flush();
        var html = Encoding.UTF8.GetString(((MemoryStream)context.Response.Body).ToArray());
        Assert.Contains(">Acme &amp; Co<", html);
        // Expected numbers and dates go through the same formatting extensions rather than fixed
        // text, so the checks follow the current format.
        Assert.Contains($">{1234.5m.ToNumberString()}<", html);
        Assert.Contains($">{617.25m.ToNumberString()}<", html);
        Assert.Contains(">note Acme &amp; Co<", html);
        Assert.Contains(date.ToLocalShortDisplayString() + "</span>", html);
        Assert.Contains(">Sent</span>", html);
        Assert.Contains($"href=\"{new Folders { FileID = business }.ToUrl()}\"", html);
        Assert.Contains("<td class=\"text-center w-px\"><i class=\"fas fa-paperclip", html);
    }
}
