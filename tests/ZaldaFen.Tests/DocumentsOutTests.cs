/*
 * Integration tests that work the program's pages as a browser would and check what comes out:
 * themed printing, PDFs, e-mail, footers, extensions and backups. Each test first makes its own
 * business through NewBusiness, which stores the settings records the later steps read. It then
 * fetches a page and takes links, form actions, script URLs or the JSON model from its HTML. It
 * posts back, then checks the stored records through ApplicationData or the bytes, mail and files
 * produced. External helpers (pdftotext, a Python SMTP server, a local Drive script) run as child
 * processes on free loopback ports and are waited on until they accept connections.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp.Html.Parser;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Attachments;
using ZaldaFen.HttpHandlers.Businesses.Business.InterAccountTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Themes;

/// <summary>A document printed, made a PDF, e-mailed with its footers and theme; the settings pages these use.</summary>
[Collection(nameof(Server))]
public class DocumentsOutTests(Server server)
{
    /// <summary>
    /// Builds an empty record keyed by the GUID that GetGuidByType gives its type, so every call
    /// for the same type carries the same key; later steps build a fresh one this way to address
    /// the record NewBusiness stored rather than a new one.
    /// </summary>
    static T Singleton<T>() where T : TwoAccountsWebdotNet.Model.Object, new() => new() { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(T)) };

    /// <summary>A new business, with the settings records that Pdf, SendEmail and GDriveBackup read.</summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        // The three settings records carry only their keys here, so each starts at its defaults;
        // tests that need real values build them again through Singleton and process them.
        ApplicationData.Process(business, [Singleton<PDFsettings>(), Singleton<EmailSettings>(), Singleton<GoogleDriveIntegration>()]);
        return business;
    }

    static InterAccountTransfer Transfer(string business, string reference = "IAT-7")
    {
        // Credit and debit are both 1234.5, which the e-mail tests look for as "1,234.50"; the
        // default reference "IAT-7" is what the backup tests find in the copied file.
        var transfer = new InterAccountTransfer { Key = Guid.NewGuid(), Date = new DateTime(2026, 3, 1), Reference = reference, Description = "To the reserve", CreditAmount = 1234.5m, DebitAmount = 1234.5m };
        ApplicationData.Process(business, transfer);
        return transfer;
    }

    /// <summary>A sales invoice INV-42 to Acme Ltd for 2 × 617.25 = 1,234.50.</summary>
    static SalesInvoice Invoice(string business)
    {
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Acme Ltd", Email = "ap@acme.test" };
        // One line of 2 at 617.25 gives 2 × 617.25 = 1234.50, the amount the PDF test matches
        // after "Total"; the invoice points to the customer only by key.
        var invoice = new SalesInvoice { Key = Guid.NewGuid(), Customer = customer.Key, IssueDate = new DateTime(2026, 3, 1), Reference = "INV-42", Lines = [new() { LineDescription = "Consulting", Qty = 2, SalesUnitPrice = 617.25m }] };
        // Customer and invoice go in one call, so the key the invoice refers to exists when it is
        // stored.
        ApplicationData.Process(business, [customer, invoice]);
        return invoice;
    }

    /// <summary>
    /// The forms post their whole record as one url-encoded field named Json, the way the pages'
    /// scripts submit it.
    /// </summary>
    static Task<HttpResponseMessage> PostJson(HttpClient client, string url, string json) =>
        client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));

    /// <summary>
    /// Compares links by route alone: "/theme-form?x=1" becomes "/theme-form", because the query
    /// strings carry per-business values a test cannot know ahead.
    /// </summary>
    static string Path(string url) => url.Split('?')[0];

    /// <summary>
    /// Takes every double-quoted href and HTML-decodes it, so "&amp;amp;" between query parameters
    /// becomes "&amp;" before the link is requested.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>The address of the business's Settings item at path, as the Settings page links it.</summary>
    async Task<string> SettingsItem(string business, string path) => Links(await server.Client.GetStringAsync(new Settings { FileID = business }.ToUrl())).Single(x => Path(x) == path);

    /// <summary>The record a form's page starts its Vue model from, as JSON.</summary>
    static string Model(string page) => Newtonsoft.Json.JsonConvert.DeserializeObject<string>(Regex.Match(page, @"JSON\.parse\((""(?:[^""\\]|\\.)*"")\)").Groups[1].Value);

    /// <summary>What the page's PDF and E-mail buttons send: the printed part of the page.</summary>
    static string Printable(string page) => new HtmlParser().ParseDocument(page).GetElementById("printable-content")!.InnerHtml;

    static int FreePort()
    {
        // Port 0 lets the operating system pick an unused loopback port; stopping the listener
        // frees it for the child process that is started next.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static async Task Listening(int port)
    {
        // Up to 100 tries, 100 ms apart, about ten seconds in all; after the last failure it
        // returns without throwing, so a server that never came up fails at its first use.
        for (var i = 0; i < 100; i++)
        {
            try { using var client = new TcpClient(); await client.ConnectAsync(IPAddress.Loopback, port); return; }
            catch (SocketException) { await Task.Delay(100); }
        }
    }

    [Fact]
    public async Task ASalesInvoicePrintsWithTheDefaultThemeAndWithACustomThemeThatChangesItsLayout()
    {
        var business = await NewBusiness();
        var invoice = Invoice(business);
        var view = new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl();
        // Only the printed part is kept, so text elsewhere on the page, such as menus, cannot
        // satisfy the checks below.
        var plain = Printable(await server.Client.GetStringAsync(view));
        // The default theme: the title, the business beside the recipient, the table of lines.
        Assert.Contains("Sales Invoice", plain);
        // The BusinessName element belongs to the default theme's layout; its absence later shows
        // a custom theme took over.
        Assert.Contains("id=\"BusinessName\"", plain);
        Assert.Contains("INV-42", plain);
        Assert.Contains("Acme Ltd", plain);

        // A theme made on the Themes page, chosen for the invoice, lays it out its own way.
        var themes = await server.Client.GetStringAsync(new Themes { FileID = business }.ToUrl());
        var newTheme = Links(themes).First(x => Path(x) == "/theme-form");
        // The C# escapes give JSON \" and so plain quotes in the template, which loops over the
        // table's rows printing each row's first cell, then the reference; one line "Consulting"
        // yields the exact markup asserted below.
        await PostJson(server.Client, newTheme, "{\"Name\":\"Rows first\",\"Template\":\"<ol id=\\\"rows\\\">{% for row in table.rows %}<li>{{ row.cells[0].text }}</li>{% endfor %}</ol><h1>{{ reference }}</h1>\"}");
        // Single also checks the post made exactly one theme.
        var theme = ApplicationData.Get(business).OfType<Theme>().Single();
        Assert.Contains("Rows first", await server.Client.GetStringAsync(new Themes { FileID = business }.ToUrl()));
        // Both the flag and the theme key are set, and the invoice is processed again under its
        // existing key.
        invoice.HasSalesInvoiceCustomTheme = true;
        invoice.SalesInvoiceCustomTheme = theme.Key;
        ApplicationData.Process(business, invoice);
        var themed = Printable(await server.Client.GetStringAsync(view));
        // Equality after Trim, not Contains, shows nothing of the default layout surrounds the
        // custom output.
        Assert.Equal("<ol id=\"rows\"><li>Consulting</li></ol><h1>INV-42</h1>", themed.Trim());
        Assert.DoesNotContain("BusinessName", themed);
    }

    [Fact]
    public async Task NewThemeOpensWithTheDefaultTemplateAndAThemeSavedFromItPrintsAnInvoice()
    {
        var business = await NewBusiness();
        var invoice = Invoice(business);
        var newTheme = Links(await server.Client.GetStringAsync(new Themes { FileID = business }.ToUrl())).First(x => Path(x) == "/theme-form");
        // Model pulls the string literal handed to JSON.parse in the page script and unescapes it,
        // giving the form's starting record.
        var model = Newtonsoft.Json.Linq.JObject.Parse(Model(await server.Client.GetStringAsync(newTheme)));
        Assert.False(string.IsNullOrWhiteSpace((string)model["Template"]));
        model["Name"] = "Default copy";
        // The model goes back unchanged except for Name, so the saved Template must equal the one
        // the form opened with.
        await PostJson(server.Client, newTheme, model.ToString());
        var theme = ApplicationData.Get(business).OfType<Theme>().Single();
        Assert.True(theme.Template == (string)model["Template"]);
        invoice.HasSalesInvoiceCustomTheme = true;
        invoice.SalesInvoiceCustomTheme = theme.Key;
        ApplicationData.Process(business, invoice);
        // The invoice prints as the theme lays it out, in place of the default theme.
        var page = await server.Client.GetStringAsync(new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl());
        // The raw template text appears somewhere in the page, while the printed part lacks the
        // default layout's BusinessName element.
        Assert.True(page.Contains(theme.Template) && !Printable(page).Contains("id=\"BusinessName\""));
    }

    [Fact]
    public async Task DownloadPdfReturnsAPdfWhoseTextHoldsTheDocumentsReferenceAndTotal()
    {
        var business = await NewBusiness();
        var invoice = Invoice(business);
        var page = await server.Client.GetStringAsync(new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl());
        // The PDF button posts the printed part to /pdf, which answers with where to download the file.
        var pdf = Regex.Match(page, "fetch\\('(/pdf\\?[^']*)'").Groups[1].Value;
        var made = await server.Client.PostAsync(pdf, new FormUrlEncodedContent(new Dictionary<string, string> { ["Html"] = Printable(page) }));
        // The reply's body is not the PDF but the address to download it from.
        var download = await made.Content.ReadAsStringAsync();
        // The body is passed as the failure message so a server error shows what came back.
        Assert.True(Path(download) == "/download-pdf", download);
        var file = await server.Client.GetAsync(download);
        Assert.Equal("application/pdf", file.Content.Headers.ContentType?.MediaType);
        // The file name is percent-encoded, spaces as %20, and is built from the title, the
        // reference and the customer's name.
        Assert.Contains("Sales%20Invoice%20INV-42%20-%20Acme%20Ltd.pdf", file.Content.Headers.GetValues("Content-Disposition").Single());
        var bytes = await file.Content.ReadAsByteArrayAsync();
        // Every PDF file begins with the four ASCII bytes "%PDF".
        Assert.Equal("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
        var text = PdfText(bytes);
        Assert.Contains("INV-42", text);
        // \s+ accepts whatever spacing pdftotext puts between label and amount.
        Assert.Matches("Total\\s+1,234.50", text);

        // Reached under a name that the server cannot look up itself, as behind a proxy, the PDF is made all the same.
        made = await ByName().PostAsync(pdf, new FormUrlEncodedContent(new Dictionary<string, string> { ["Html"] = Printable(page) }));
        // The download address from the by-name request is fetched with the ordinary client.
        Assert.Contains("INV-42", PdfText(await server.Client.GetByteArrayAsync(await made.Content.ReadAsStringAsync())));
    }

    /// <summary>A client that reaches the program under the name accounts.invalid.</summary>
    HttpClient ByName() => new(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = server.Client.BaseAddress, DefaultRequestHeaders = { Host = "accounts.invalid" } };

    [Fact]
    public async Task PdfIsMadeWhenThePathOfTheTemporaryFolderHoldsASpace()
    {
        var business = await NewBusiness();
        var invoice = Invoice(business);
        var page = await server.Client.GetStringAsync(new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl());
        var pdf = Regex.Match(page, "fetch\\('(/pdf\\?[^']*)'").Groups[1].Value;
        // The old value is kept so it can be put back; it may be null, and setting null removes
        // the variable again.
        var temp = Environment.GetEnvironmentVariable("TMPDIR");
        // CreateTempSubdirectory adds random characters after the prefix, so the folder name holds
        // a space and differs on each run.
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateTempSubdirectory("with space").FullName);
        // Declared outside the try so the assertion after the finally can read it.
        byte[] bytes;
        try
        {
            var download = await (await server.Client.PostAsync(pdf, new FormUrlEncodedContent(new Dictionary<string, string> { ["Html"] = Printable(page) }))).Content.ReadAsStringAsync();
            bytes = await server.Client.GetByteArrayAsync(download);
        }
        finally
        {
            // Environment variables are process-wide, so the finally restores TMPDIR even when a
            // request throws, leaving later tests with the original value.
            Environment.SetEnvironmentVariable("TMPDIR", temp);
        }
        Assert.Contains("INV-42", PdfText(bytes));
    }

    /// <summary>The text of a PDF, by poppler's pdftotext.</summary>
    static string PdfText(byte[] pdf)
    {
        // GetTempFileName creates an empty file, which the PDF bytes then overwrite.
        var path = System.IO.Path.GetTempFileName();
        File.WriteAllBytes(path, pdf);
        // "-" as the output file makes pdftotext write the text to standard output, which is
        // redirected so it can be read here.
        using var process = Process.Start(new ProcessStartInfo("pdftotext", $"{path} -") { RedirectStandardOutput = true })!;
        // Reading to the end before WaitForExit keeps a full output pipe from stalling the child
        // while this thread waits.
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        File.Delete(path);
        return text;
    }

    /// <summary>A local SMTP server (Debian's aiosmtpd) that keeps what it receives in a maildir, the envelope's recipients in X-RcptTo.</summary>
    sealed class Smtp : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Port is chosen by the time the
        /// command line is built.
        /// </summary>
        public readonly int Port = FreePort();
        /// <summary>
        /// Only the parent folder is created here; the checks in Message allow for "mail" and its
        /// "new" folder not existing yet.
        /// </summary>
        readonly string maildir = System.IO.Path.Combine(Directory.CreateTempSubdirectory().FullName, "mail");
        readonly Process process;

        /// <param name="tls">aiosmtpd's options for STARTTLS, if any.</param>
        public Smtp(string tls = "") => process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -l localhost:{Port} {tls} -c aiosmtpd.handlers.Mailbox {maildir}"))!;

        /// <summary>
        /// Waits until a delivered message shows up, then loads it into MimeKit.
        /// </summary>
        public async Task<MimeKit.MimeMessage> Message()
        {
            var received = System.IO.Path.Combine(maildir, "new");
            // Polls up to 100 times, 100 ms apart, until the maildir's "new" folder exists and
            // holds a file.
            for (var i = 0; i < 100 && !(Directory.Exists(received) && Directory.EnumerateFiles(received).Any()); i++)
                await Task.Delay(100);
            // Single throws when no message arrived in time or more than one did; each test starts
            // its own server, so one send gives one file.
            return MimeKit.MimeMessage.Load(Directory.EnumerateFiles(received).Single());
        }

        /// <summary>
        /// Kill ends the Python process when the test's using block closes.
        /// </summary>
        public void Dispose() => process.Kill();
    }

    /// <summary>
    /// The record has the settings type's fixed key, so it addresses the one NewBusiness stored;
    /// fields not set here, such as SendCopy, keep their defaults.
    /// </summary>
    static void MailSettings(string business, int port, bool doNotVerifyTLSCertificate = false)
    {
        var settings = Singleton<EmailSettings>();
        settings.EmailAddress = "accounts@business.test";
        settings.SmtpServer = "localhost";
        settings.Port = port;
        settings.DoNotVerifyTLSCertificate = doNotVerifyTLSCertificate;
        ApplicationData.Process(business, settings);
    }

    /// <summary>The page's e-mail form as the browser posts it, with the printed part and what <paramref name="change"/> sets.</summary>
    static async Task<HttpResponseMessage> SendForm(HttpClient client, string page, Action<Dictionary<string, List<string>>> change = null)
    {
        // The e-mail form is found by its id; its fields and action come from the page the server
        // rendered.
        var form = new HtmlParser().ParseDocument(page).GetElementById("email-form")!;
        var fields = new Dictionary<string, List<string>>();
        // Like a browser, unchecked checkboxes are skipped, and a name seen more than once
        // collects all its values in one list.
        foreach (var input in form.QuerySelectorAll("input[name], textarea[name]"))
            if (input.GetAttribute("type") != "checkbox" || input.HasAttribute("checked"))
                (fields.TryGetValue(input.GetAttribute("name")!, out var list) ? list : fields[input.GetAttribute("name")!] = []).Add(input.GetAttribute("value") ?? input.TextContent);
        // The printed part is added as Html after the form's own fields, replacing any field of
        // that name.
        fields["Html"] = [Printable(page)];
        // The change runs last so a test can overwrite any prefilled field, such as To or
        // Attachments.
        change?.Invoke(fields);
        // The action is HTML-decoded, and each list is flattened into repeated key-value pairs, so
        // several ticked attachments post as repeated Attachments fields.
        return await client.PostAsync(WebUtility.HtmlDecode(form.GetAttribute("action")), new FormUrlEncodedContent(fields.SelectMany(x => x.Value.Select(v => new KeyValuePair<string, string>(x.Key, v)))));
    }

    [Fact]
    public async Task SendEmailDeliversTheDocumentWithItsPdfAndTheEmailsTabListsItWithItsAttachment()
    {
        var business = await NewBusiness();
        var invoice = Invoice(business);
        using var smtp = new Smtp();
        // Starting the server, waiting for it to listen and then storing the settings means the
        // send never meets a closed port.
        await Listening(smtp.Port);
        MailSettings(business, smtp.Port);
        // PDF settings, under Settings' item of the printed documents: ticked and saved, the form opens ticked.
        var documents = Regex.Match(await server.Client.GetStringAsync(new Settings { FileID = business }.ToUrl()), "href=\"([^\"]*)\">PDF settings, themes and extensions<").Groups[1].Value;
        var pdfForm = Links(await server.Client.GetStringAsync(WebUtility.HtmlDecode(documents))).Single(x => Path(x) == "/pdfsettings-form");
        await PostJson(server.Client, pdfForm, "{\"Enabled\":true}");
        // The form's model sits JSON-encoded inside a script string, so its quotes appear as \";
        // the C# literal matches \"Enabled\":true.
        Assert.Contains("\\\"Enabled\\\":true", await server.Client.GetStringAsync(pdfForm));
        var upload = new ByteArrayContent("signed order"u8.ToArray());
        upload.Headers.Add("X-File-Name", "order.txt");
        upload.Headers.Add("X-File-Type", "text/plain");
        // The raw bytes are the file, named and typed by the two headers; Source ties the
        // attachment to the invoice.
        await server.Client.PostAsync(new NewAttachment { FileID = business, Source = invoice.Key }.ToUrl(), upload);
        var attachment = ApplicationData.Get(business).OfType<Attachment>().Single();

        var page = await server.Client.GetStringAsync(new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl());
        // The form comes filled in with the customer's address and the invoice's subject; the user ticks the attachment.
        var sent = await SendForm(server.Client, page, x => x["Attachments"] = [attachment.Key.ToString()]);
        Assert.True(sent.StatusCode == HttpStatusCode.OK, await sent.Content.ReadAsStringAsync());
        var mail = await smtp.Message();
        // The SMTP server writes the envelope recipients to X-RcptTo, so this checks who the mail
        // was actually delivered to, not just its To header.
        Assert.Equal("ap@acme.test", mail.Headers["X-RcptTo"]);
        Assert.Equal("Sales Invoice INV-42", mail.Subject);
        // Order matters: the generated PDF comes first, the uploaded file second.
        Assert.Equal(["Sales Invoice INV-42.pdf", "order.txt"], mail.Attachments.OfType<MimeKit.MimePart>().Select(x => x.FileName));
        using (var pdf = new MemoryStream())
        {
            // DecodeTo undoes the part's transfer encoding, giving the raw PDF bytes.
            mail.Attachments.OfType<MimeKit.MimePart>().First().Content.DecodeTo(pdf);
            Assert.Contains("INV-42", PdfText(pdf.ToArray()));
        }

        // Settings' Emails item: the mail, whose page links its PDF and the attachment sent with it.
        var emails = await server.Client.GetStringAsync(await SettingsItem(business, "/emails"));
        Assert.Contains("Sales Invoice INV-42", emails);
        // The Emails list links one page per sent mail; Single also checks only one mail was
        // recorded.
        var email = await server.Client.GetStringAsync(Links(emails).Single(x => Path(x) == "/email-view"));
        Assert.Contains("ap@acme.test", email);
        var archived = await server.Client.GetAsync(Links(email).Single(x => Path(x) == "/email-attachment-view"));
        Assert.Equal("%PDF", Encoding.ASCII.GetString(await archived.Content.ReadAsByteArrayAsync(), 0, 4));
        var file = await server.Client.GetAsync(Links(email).Single(x => Path(x) == "/blob"));
        Assert.Equal("signed order", await file.Content.ReadAsStringAsync());
    }

    /// <summary>A Mushak form is mailed as the mail's body.</summary>
    [Fact]
    public async Task SendEmailMailsAMushakFormAsItsBody()
    {
        var business = await NewBusiness();
        var invoice = Invoice(business);
        // The form refers to the customer and the invoice by key, so the invoice's reference shows
        // up in the mailed form.
        var mushak = new Mushak63 { Key = Guid.NewGuid(), Reference = "M63-9", Customer = invoice.Customer, SalesInvoice = invoice.Key };
        var pdfSettings = Singleton<PDFsettings>();
        pdfSettings.Enabled = true;
        // PDF output is switched on by storing the settings record directly, without going through
        // its form.
        ApplicationData.Process(business, [mushak, pdfSettings]);
        using var smtp = new Smtp();
        await Listening(smtp.Port);
        MailSettings(business, smtp.Port);
        var page = await server.Client.GetStringAsync(new ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak63s.Mushak63View { FileID = business, Key = mushak.Key }.ToUrl());
        // Sent with its PDF, which carries the Mushak logo, by a user who reaches the program under another name.
        var sent = await SendForm(ByName(), page, x => x["To"] = ["ap@acme.test"]);
        Assert.True(sent.StatusCode == HttpStatusCode.OK, await sent.Content.ReadAsStringAsync());
        var mail = await smtp.Message();
        Assert.Contains("Tax Invoice", mail.HtmlBody);
        Assert.Contains("INV-42", mail.HtmlBody);
        // Assert.Single fails unless exactly one file is attached; that file must be the PDF.
        Assert.EndsWith(".pdf", Assert.Single(mail.Attachments.OfType<MimeKit.MimePart>()).FileName);
    }

    [Fact]
    public async Task SendEmailAddressesEachRecipientTheCopyAndTheRepliesAndRefusesAMailWithoutRecipient()
    {
        var business = await NewBusiness();
        var transfer = Transfer(business);
        using var smtp = new Smtp();
        await Listening(smtp.Port);
        // The e-mail settings as the user fills them in on their form, which the Settings page lists.
        var form = await SettingsItem(business, "/email-settings-form");
        Assert.Contains("Smtp Server", await server.Client.GetStringAsync(form));
        // Doubled braces in the interpolated string are literal JSON braces; the settings turn on
        // a copy to a second address and two reply-to addresses given comma-separated.
        await PostJson(server.Client, form, $"{{\"EmailAddress\":\"accounts@business.test\",\"SmtpServer\":\"localhost\",\"Port\":{smtp.Port},\"SendCopy\":true,\"SendCopyEmail\":\"archive@business.test\",\"ReceiveRepliesAtADifferentAddressThanYouSendFrom\":true,\"ReplyTo\":\"sales@business.test,help@business.test\"}}");
        var page = await server.Client.GetStringAsync(new InterAccountTransferView { FileID = business, Key = transfer.Key }.ToUrl());
        // A To made only of separators and spaces leaves no address, and the server answers 500
        // with the message checked below.
        var refused = await SendForm(server.Client, page, x => x["To"] = [" ; "]);
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Equal("A recipient must be specified.", await refused.Content.ReadAsStringAsync());

        // Commas and semicolons both part addresses; an attachment key that is no attachment is left out.
        var sent = await SendForm(server.Client, page, x => { x["To"] = ["a@client.test, b@client.test;c@client.test"]; x["Attachments"] = [Guid.NewGuid().ToString()]; });
        Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
        var mail = await smtp.Message();
        Assert.Equal(["a@client.test", "b@client.test", "c@client.test"], mail.To.Mailboxes.Select(x => x.Address));
        // The envelope holds the three To addresses plus the copy address; spaces are removed
        // because the header may list them with spaces.
        Assert.Equal("a@client.test,b@client.test,c@client.test,archive@business.test", mail.Headers["X-RcptTo"].Replace(" ", ""));
        // The copy address is in neither To nor Bcc, so it reaches the server only through the
        // envelope.
        Assert.Empty(mail.Bcc);
        Assert.Equal(["sales@business.test", "help@business.test"], mail.ReplyTo.Mailboxes.Select(x => x.Address));
        Assert.Equal("accounts@business.test", mail.From.Mailboxes.Single().Address);
        // Without server-side PDFs the document is the mail's body (MJML made HTML) and nothing is attached.
        Assert.Empty(mail.Attachments);
        Assert.Contains("IAT-7", mail.HtmlBody);
        Assert.Contains("1,234.50", mail.HtmlBody);
        // Sent mails are kept in the business's own SQLite database; the recipients are stored
        // joined with semicolons.
        using var connection = ApplicationData.SQLiteConnection(business);
        var email = connection.Table<ApplicationData.Email>().Single();
        Assert.Equal("a@client.test;b@client.test;c@client.test", email.Recipient);
        // No PDF was made, so the stored mail has no attachment.
        Assert.Null(email.Attachment);
        Assert.Contains("IAT-7", email.Content);
    }

    [Fact]
    public async Task SendEmailSendsThroughAServerWithASelfSignedCertificateThatTheSettingsDoNotVerify()
    {
        var business = await NewBusiness();
        var transfer = Transfer(business);
        var folder = Directory.CreateTempSubdirectory().FullName;
        using (var rsa = System.Security.Cryptography.RSA.Create(2048))
        {
            // An RSA 2048 key and a self-signed certificate for CN=localhost, valid from a day
            // before now to a day after, are written as PEM files for the SMTP server's STARTTLS.
            var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=localhost", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            File.WriteAllText(System.IO.Path.Combine(folder, "cert.pem"), certificate.ExportCertificatePem());
            File.WriteAllText(System.IO.Path.Combine(folder, "key.pem"), rsa.ExportPkcs8PrivateKeyPem());
        }
        // The extra options make the SMTP server offer STARTTLS with that certificate.
        using var smtp = new Smtp($"--tlscert {folder}/cert.pem --tlskey {folder}/key.pem");
        await Listening(smtp.Port);
        // With verification off, the send is expected to succeed even though no trusted authority
        // signed the certificate.
        MailSettings(business, smtp.Port, doNotVerifyTLSCertificate: true);
        var page = await server.Client.GetStringAsync(new InterAccountTransferView { FileID = business, Key = transfer.Key }.ToUrl());
        var sent = await SendForm(server.Client, page, x => x["To"] = ["a@client.test"]);
        Assert.True(sent.StatusCode == HttpStatusCode.OK, await sent.Content.ReadAsStringAsync());
        Assert.Contains("IAT-7", (await smtp.Message()).HtmlBody);
    }

    [Fact]
    public async Task AFooterDefinedForSalesInvoicesShowsOnTheInvoice()
    {
        var business = await NewBusiness();
        var footers = await server.Client.GetStringAsync(new Footers { FileID = business }.ToUrl());
        // Each footer list offers New, which opens its form.
        foreach (var footerList in Links(footers).Where(x => Path(x).EndsWith("-footers")))
            Assert.Contains(Path(footerList)[..^1] + "-form", Links(await server.Client.GetStringAsync(footerList)).Select(Path));
        var list = Links(footers).Single(x => Path(x) == "/sales-invoice-footers");
        var newFooter = Links(await server.Client.GetStringAsync(list)).Single(x => Path(x) == "/sales-invoice-footer-form");
        // The form is opened first, as a user would, before it is posted.
        await server.Client.GetStringAsync(newFooter);
        // The content is Markdown; the invoice later shows it rendered as HTML with **in full** in
        // a strong element.
        await PostJson(server.Client, newFooter, "{\"Name\":\"Thanks\",\"Content\":\"Paid **in full**, with thanks.\"}");
        var footer = ApplicationData.Get(business).OfType<SalesInvoiceFooter>().Single();
        Assert.Contains("Thanks", await server.Client.GetStringAsync(list));
        var invoice = Invoice(business);
        var view = new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl();
        // Before the footer is picked on the invoice, its text must not appear.
        Assert.DoesNotContain("in full", await server.Client.GetStringAsync(view));
        invoice.HasSalesInvoiceFooters = true;
        // Both the flag and the list of footer keys are set before the invoice is processed again.
        invoice.SalesInvoiceFooters = [footer.Key];
        ApplicationData.Process(business, invoice);
        Assert.Contains("<p>Paid <strong>in full</strong>, with thanks.</p>", Printable(await server.Client.GetStringAsync(view)));
    }

    [Fact]
    public async Task AnExtensionIsSavedAndListed()
    {
        var business = await NewBusiness();
        var extensions = new Extensions { FileID = business }.ToUrl();
        var newExtension = Links(await server.Client.GetStringAsync(extensions)).First(x => Path(x) == "/extension-form");
        // Only Name is posted; the test then checks the record, the list and the record's own view
        // page.
        await PostJson(server.Client, newExtension, "{\"Name\":\"Stock alerts\"}");
        var extension = ApplicationData.Get(business).OfType<Extension>().Single();
        Assert.Equal("Stock alerts", extension.Name);
        var list = await server.Client.GetStringAsync(extensions);
        Assert.Contains("Stock alerts", list);
        Assert.Contains("Stock alerts", await server.Client.GetStringAsync(Links(list).First(x => Path(x) == "/extension-view")));
    }

    /// <summary>Posts the backup page's choices to url (Backup or GDriveBackup) until the copy is made; the address to get it from.</summary>
    async Task<string> MakeBackup(string url, bool all)
    {
        // A new Key for each backup; Name "Copy" becomes the downloaded file's name.
        var form = new Dictionary<string, string> { ["Key"] = Guid.NewGuid().ToString(), ["Name"] = "Copy" };
        if (all)
            form["History"] = form["Emails"] = form["Attachments"] = "true";
        // The same form is posted again until the answer is non-empty, up to 100 times, 100 ms
        // apart; after that the method returns null.
        for (var i = 0; i < 100; i++)
        {
            var answer = await (await server.Client.PostAsync(url, new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();
            if (answer != "")
                return answer;
            await Task.Delay(100);
        }
        return null;
    }

    /// <summary>The records of a business file.</summary>
    static TwoAccountsWebdotNet.Model.Object[] Records(string path)
    {
        // A backup is an SQLite file; each ApplicationData.Object row is turned back into a model
        // object from its ContentType and Content.
        using var connection = new SQLite.SQLiteConnection(path);
        return connection.Table<ApplicationData.Object>().ToArray().Select(x => ApplicationData.Deserialize(x.ContentType, x.Content)).ToArray();
    }

    static bool HasTable(string path, string table)
    {
        using var connection = new SQLite.SQLiteConnection(path);
        // The table name is passed as a parameter; a count of exactly one means the table exists.
        return connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", table) == 1;
    }

    [Fact]
    public async Task BackupDownloadReturnsAFileThatOpensAsTheBusiness()
    {
        var business = await NewBusiness();
        Transfer(business);
        var page = await server.Client.GetStringAsync(await SettingsItem(business, "/backup"));
        // The page is decoded before matching so the captured URL has plain "&" between
        // parameters; the regex takes the argument of backup('/backup?...').
        var backup = Regex.Match(WebUtility.HtmlDecode(page), "backup\\('(/backup\\?[^']*)'").Groups[1].Value;
        var download = await MakeBackup(backup, all: true);
        Assert.Equal("/backup-download", Path(download));
        // The download is fetched by a POST with no body.
        var file = await server.Client.PostAsync(download, null);
        // filename* is the UTF-8 form of the Content-Disposition file name.
        Assert.Contains("filename*=UTF-8''Copy.LanlaToWebdotNet", file.Content.Headers.GetValues("Content-Disposition").Single());
        var path = System.IO.Path.GetTempFileName();
        await File.WriteAllBytesAsync(path, await file.Content.ReadAsByteArrayAsync());
        var records = Records(path);
        Assert.Equal(ApplicationData.Get(business).Single<BusinessDetails>().Name, records.OfType<BusinessDetails>().Single().Name);
        Assert.Equal("IAT-7", records.OfType<InterAccountTransfer>().Single().Reference);
        // The Change table is present because History was included.
        Assert.True(HasTable(path, "Change"));
    }

    /// <summary>
    /// CallerFilePath supplies this source file's path at build time; two folders up from its
    /// folder is where stubs is looked for.
    /// </summary>
    static string Stubs([System.Runtime.CompilerServices.CallerFilePath] string file = "") => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file)!, "..", "..", "stubs");

    [Fact]
    public async Task GoogleDriveBackupUploadsTheBusinessLessWhatTheUserLeavesOutToTheDriveStandIn()
    {
        var business = await NewBusiness();
        var transfer = Transfer(business);
        var upload = new ByteArrayContent("scan"u8.ToArray());
        upload.Headers.Add("X-File-Name", "scan.pdf");
        // The attachment is tied to the transfer; the checks at the end show it is not in the
        // uploaded copy.
        await server.Client.PostAsync(new NewAttachment { FileID = business, Source = transfer.Key }.ToUrl(), upload);
        // The service account's key, where the program reads it, and the Drive settings naming the stand-in.
        using (var rsa = System.Security.Cryptography.RSA.Create(2048))
        {
            var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=backup", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // The key is written as a password-protected PKCS#12 file in .credentials under the
            // test's base directory; the settings below carry the same password.
            Directory.CreateDirectory(System.IO.Path.Combine(AppContext.BaseDirectory, ".credentials"));
            await File.WriteAllBytesAsync(System.IO.Path.Combine(AppContext.BaseDirectory, ".credentials", "credentials.p12"), certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pkcs12, "p12-secret"));
        }
        var port = FreePort();
        var store = Directory.CreateTempSubdirectory().FullName;
        // The local Drive script gets the port to listen on and the folder to store uploads in.
        using var drive = Process.Start("/usr/bin/python3", $"{System.IO.Path.Combine(Stubs(), "GoogleDrive", "drive_standin.py")} {port} {store}");
        try
        {
            await Listening(port);
            var settings = Singleton<GoogleDriveIntegration>();
            settings.ServiceAccountEmail = "backup@project.test";
            settings.P12Password = "p12-secret";
            settings.FolderId = "folder-1";
            // Both the token endpoint and the Drive API base point at the local script's port.
            settings.TokenServerUrl = $"http://localhost:{port}/token";
            settings.DriveBaseUri = $"http://localhost:{port}/drive/v3/";
            ApplicationData.Process(business, settings);

            var page = await server.Client.GetStringAsync(new Backup { FileID = business }.ToUrl());
            // Decoded first, as in the backup test; the regex captures the argument of
            // backup('/gdrive-backup?...').
            var url = Regex.Match(WebUtility.HtmlDecode(page), "backup\\('(/gdrive-backup\\?[^']*)'").Groups[1].Value;
            // all: false posts no History, Emails or Attachments, and the returned address is then
            // posted to start the upload and return its result page.
            var uploaded = await (await server.Client.PostAsync(await MakeBackup(url, all: false), null)).Content.ReadAsStringAsync();
            Assert.Contains("Successfully uploaded to Google Drive.", uploaded);
            // The result page shows the uploaded file's id after "File ID :", which the script
            // also uses as the stored file's name.
            var id = Regex.Match(uploaded, "File ID :</strong> (\\w+)").Groups[1].Value;
            // The script keeps each upload's metadata in a JSON file named by the id, beside the
            // uploaded bytes.
            var metadata = System.Text.Json.JsonDocument.Parse(File.ReadAllText(System.IO.Path.Combine(store, id + ".json"))).RootElement;
            Assert.Equal("backup@project.test", metadata.GetProperty("account").GetString());
            Assert.Equal("folder-1", metadata.GetProperty("metadata").GetProperty("parents")[0].GetString());
            var path = System.IO.Path.Combine(store, id);
            Assert.Equal("IAT-7", Records(path).OfType<InterAccountTransfer>().Single().Reference);
            // History, e-mails and attachments were left out.
            Assert.False(HasTable(path, "Change"));
            Assert.False(HasTable(path, "Emails"));
            Assert.Empty(Records(path).OfType<Attachment>());
        }
        finally
        {
            // The script is killed in finally so it stops even when an assertion fails.
            drive.Kill();
        }
    }
}
