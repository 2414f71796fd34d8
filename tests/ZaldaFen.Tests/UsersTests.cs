/*
 * Drives the user, password and impersonation pages through a client of its own that neither
 * follows redirects nor keeps cookies. Every request therefore carries only the session cookie and
 * client address the test passes, and redirects are checked through their Location header. A
 * session cookie is the user's short key followed by a short session key, and Store writes such a
 * user straight into the users database so a test can act as them without logging in. The
 * administrator's hash is kept in a password file, while other users keep theirs in their record.
 * One test runs a local SMTP server to catch the reset mail.
 */
using HttpFramework;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers;
using ZaldaFen.HttpHandlers.Businesses.Business.Folders;
using ZaldaFen.HttpHandlers.Profile;
using ZaldaFen.HttpHandlers.Users;

[Collection(nameof(Server))]
public class UsersTests(Server server)
{
    /// <summary>
    /// The file's whole text is the administrator's bcrypt hash, which the tests read back after
    /// each request.
    /// </summary>
    static string passwordFile => Path.Combine(ApplicationData.BaseDirectory, "password");

    // Its own client: no cookie jar, so a cookie set here never follows the other tests' requests.
    readonly HttpClient client = new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = server.Client.BaseAddress };

    /// <summary>
    /// A request without a session sends no cookie, and the tests treat it as the administrator's:
    /// the delete and create tests succeed that way. X-Real-IP gives the client address that the
    /// forget-password limit counts.
    /// </summary>
    Task<HttpResponseMessage> Send(HttpMethod method, string url, Dictionary<string, string> form = null, string session = null, string ip = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = form == null ? null : new FormUrlEncodedContent(form) };
        if (session != null) request.Headers.Add("Cookie", "session=" + session);
        if (ip != null) request.Headers.Add("X-Real-IP", ip);
        return client.SendAsync(request);
    }

    /// <summary>
    /// Email and SMTP port are the only fields the tests vary. The forgotten-password test passes
    /// the port of its own SMTP server.
    /// </summary>
    static Dictionary<string, string> AdministratorForm(string password, string email = "admin@example.com", int port = 2525) => new()
    {
        ["Email"] = email, ["Password"] = password, ["SmtpEmail"] = "mailer@example.com",
        ["SmtpServer"] = "localhost", ["Port"] = port.ToString(), ["SmtpPassword"] = "secret", ["EnableSsl"] = "False",
    };

    /// <summary>
    /// Writes the user through ApplicationData.Process with a new key, a lowercase username and the
    /// given session keys, bypassing the users page. Callers join the returned key with a session
    /// key to build a cookie.
    /// </summary>
    static User Store(string name, UserType type = UserType.Restricted, params Guid[] sessions)
    {
        var user = new User { Key = Guid.NewGuid(), Name = name, Username = name.ToLowerInvariant(), Type = type, Sessions = sessions.Select(x => new Session { Key = x }).ToList() };
        ApplicationData.Process(ApplicationData.Users, user);
        return user;
    }

    /// <summary>
    /// Returns null once the key is gone, which the delete test relies on.
    /// </summary>
    static User Stored(Guid key) => ApplicationData.Get(ApplicationData.Users).SingleOrDefault<User>(key);

    [Fact]
    public async Task ChangingTheAdministratorPasswordStoresANewHash()
    {
        // The first post sets a known hash, so the second can show that the old password no longer
        // verifies.
        await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), AdministratorForm("first-Password1"));
        Assert.True(BCrypt.Net.BCrypt.Verify("first-Password1", File.ReadAllText(passwordFile)));
        var response = await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), AdministratorForm("second-Password2"));
        Assert.Equal("/businesses", response.Headers.Location?.ToString().Split('?')[0]);
        var hash = File.ReadAllText(passwordFile);
        Assert.True(BCrypt.Net.BCrypt.Verify("second-Password2", hash));
        Assert.False(BCrypt.Net.BCrypt.Verify("first-Password1", hash));
        // The administrator's email is stored in the administrator's user record, not in the
        // password file.
        Assert.Equal("admin@example.com", Stored(HttpHandler.Administrator).Email);
    }

    [Fact]
    public async Task PasswordRules()
    {
        await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), AdministratorForm("kept-Password"));
        var hash = File.ReadAllText(passwordFile);
        // An invalid e-mail address stops the change; a blank password leaves the hash as it is.
        Assert.Contains("Invalid Email Address", await (await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), AdministratorForm("other", "not-an-address"))).Content.ReadAsStringAsync());
        await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), AdministratorForm(""));
        Assert.Equal(hash, File.ReadAllText(passwordFile));
        Assert.Equal("admin@example.com", Stored(HttpHandler.Administrator).Email);

        // A user's own password goes into the user's record, and only the session that changed it stays.
        var (here, elsewhere) = (Guid.NewGuid(), Guid.NewGuid());
        var user = Store("Rita", UserType.Restricted, here, elsewhere);
        // The cookie is Rita's key plus one of her two sessions. Her page shows her name and none
        // of the administrator's SMTP fields.
        var page = await (await Send(HttpMethod.Get, new ChangePasswordForm().ToUrl(), session: user.Key.ToShortString() + here.ToShortString())).Content.ReadAsStringAsync();
        Assert.Contains("Rita", page);
        Assert.DoesNotContain("SmtpServer", page);
        await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), new() { ["Password"] = "rita-Password" }, user.Key.ToShortString() + here.ToShortString());
        Assert.True(BCrypt.Net.BCrypt.Verify("rita-Password", Stored(user.Key).Password));
        Assert.Equal([here], Stored(user.Key).Sessions.Select(x => x.Key));
        // A user's change leaves the administrator's hash untouched.
        Assert.Equal(hash, File.ReadAllText(passwordFile));
    }

    [Fact]
    public async Task TheAdministratorChangesThePasswordWithTheEmailFieldsLeftEmpty()
    {
        // Both email fields are blank, yet the password is still saved and the form redirects as
        // usual.
        var form = AdministratorForm("no-Email1", email: "");
        form["SmtpEmail"] = "";
        var response = await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), form);
        Assert.Equal("/businesses", response.Headers.Location?.ToString().Split('?')[0]);
        Assert.True(BCrypt.Net.BCrypt.Verify("no-Email1", File.ReadAllText(passwordFile)));
    }

    [Fact]
    public async Task ForgottenPasswordIsMailedThroughTheAdministratorsSmtpServer()
    {
        // Port 0 lets the operating system pick a free port. The listener is stopped so the SMTP
        // process can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // With -u, Python writes output unbuffered, so lines arrive promptly. With -n, aiosmtpd
        // does not try to change user. Its default debugging handler prints each received message
        // to standard output, which is collected below.
        using var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l localhost:{port}") { RedirectStandardOutput = true })!;
        var received = new StringBuilder();
        // Output arrives on another thread, so the appends and the reads below share a lock.
        smtp.OutputDataReceived += (_, e) => { lock (received) received.AppendLine(e.Data); };
        smtp.BeginOutputReadLine();
        try
        {
            // Waits up to 50 tries, 100 ms apart (about 5 seconds), for the server to accept
            // connections.
            for (var i = 0; i < 50 && !await Listens(port); i++) await Task.Delay(100);
            await Send(HttpMethod.Post, new ChangePasswordForm().ToUrl(), AdministratorForm("before-Reset", port: port));
            var form = new Dictionary<string, string> { ["Username"] = "administrator", ["Email"] = "someone@example.com" };
            // An email that is not the administrator's is answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, new ForgetPassword().ToUrl(), form, ip: "10.0.0.1")).StatusCode);

            form["Email"] = "admin@example.com";
            var response = await Send(HttpMethod.Post, new ForgetPassword().ToUrl(), form, ip: "10.0.0.1");
            Assert.Contains("\"success\":true", await response.Content.ReadAsStringAsync());
            string mail;
            // Polls for the debugging handler's END MESSAGE marker. After 50 tries the loop stops,
            // and the assertions below run on whatever has arrived.
            for (var i = 0; ; i++)
            {
                lock (received) mail = received.ToString();
                if (mail.Contains("END MESSAGE") || i == 50) break;
                await Task.Delay(100);
            }
            Assert.Contains("To: admin@example.com", mail);
            // The body is base64 after the headers; the password in it is the one now stored.
            var body = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(mail[mail.IndexOf("\n\n")..].Split('\n').TakeWhile(x => !x.Contains("END MESSAGE")).Select(x => x.Trim()))));
            // The new password is a run of word characters inside a strong tag. The same body
            // carries the link that applies it.
            var password = Regex.Match(body, @"New Password: <strong>(\w+)</strong>").Groups[1].Value;
            // The password stays as it was until the link mailed with the new one is followed.
            Assert.True(BCrypt.Net.BCrypt.Verify("before-Reset", File.ReadAllText(passwordFile)));
            Assert.Contains("The new password is set.", await (await Send(HttpMethod.Get, Regex.Match(body, "href='([^']*/forget-password[^']*)'").Groups[1].Value)).Content.ReadAsStringAsync());
            var hash = File.ReadAllText(passwordFile);
            Assert.True(BCrypt.Net.BCrypt.Verify(password, hash));
            Assert.False(BCrypt.Net.BCrypt.Verify("before-Reset", hash));
        }
        finally
        {
            // The SMTP process is killed even when an assertion fails, so it never outlives the
            // test.
            smtp.Kill();
        }
    }

    /// <summary>
    /// A successful connection means the port is listening. A refused connection raises
    /// SocketException and counts as not yet listening.
    /// </summary>
    static async Task<bool> Listens(int port)
    {
        try { using var client = new TcpClient(); await client.ConnectAsync(IPAddress.Loopback, port); return true; }
        catch (SocketException) { return false; }
    }

    [Fact]
    public async Task TheEleventhForgetPasswordRequestOfADayGetsTheLimitPage()
    {
        // Ten GETs from one address are served, and the eleventh gets 429 with the limit page.
        // Another address is still served, so the count is kept per client address.
        for (var i = 0; i < 10; i++)
            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "/forget-password", ip: "10.0.0.2")).StatusCode);
        var response = await Send(HttpMethod.Get, "/forget-password", ip: "10.0.0.2");
        Assert.Equal(HttpStatusCode.TooManyRequests, response.StatusCode);
        Assert.Contains("You have reached a limit for resetting password", await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "/forget-password", ip: "10.0.0.3")).StatusCode);
    }

    [Fact]
    public async Task OnlyTheAdministratorDeletesAUser()
    {
        var session = Guid.NewGuid();
        var reader = Store("Reader", UserType.Reader, session);
        var user = Store("Doomed");
        // A reader's delete is redirected to the users list just like a success, but the user
        // remains. The redirect alone therefore does not show that a delete happened.
        var response = await Send(HttpMethod.Post, new DeleteUser { Key = user.Key }.ToUrl(), session: reader.Key.ToShortString() + session.ToShortString());
        Assert.Equal("/users", response.Headers.Location?.ToString().Split('?')[0]);
        Assert.NotNull(Stored(user.Key));

        // Without a cookie the request acts as the administrator: the GET shows the confirmation
        // and the POST removes the user.
        Assert.Contains("Are you sure?", await (await Send(HttpMethod.Get, new DeleteUser { Key = user.Key }.ToUrl())).Content.ReadAsStringAsync());
        response = await Send(HttpMethod.Post, new DeleteUser { Key = user.Key }.ToUrl());
        Assert.Equal("/users", response.Headers.Location?.ToString().Split('?')[0]);
        Assert.Null(Stored(user.Key));
    }

    [Fact]
    public async Task TheAdministratorCreatesAUserOnTheUsersPage()
    {
        // Businesses grants access per FileID. b1 is listed with full access, and b2 is not
        // listed, so it has none.
        var json = """{"Name":"Nia","Username":"nia","Type":"Reader","Businesses":[{"FileID":"b1","FullAccess":true}]}""";
        var response = await Send(HttpMethod.Post, new Users().ToUrl(), new() { ["Json"] = json });
        Assert.Equal("/users", response.Headers.Location?.ToString().Split('?')[0]);
        var nia = ApplicationData.Get(ApplicationData.Users).OfType<User>().Single(x => x.Username == "nia");
        Assert.Equal(("Nia", UserType.Reader), (nia.Name, nia.Type));
        Assert.True(new UserPermissions(nia, "b1").FullAccess);
        Assert.False(new UserPermissions(nia, "b2").FullAccess);

        // The list shows the administrator too, and what acts on Nia.
        var page = await (await Send(HttpMethod.Get, new Users().ToUrl())).Content.ReadAsStringAsync();
        Assert.Contains("<td>administrator</td>", page);
        // URLs are HTML-encoded to match how they appear inside href attributes. Nia gets an
        // impersonate link, while the administrator gets no delete link.
        Assert.Contains(WebUtility.HtmlEncode(new Impersonate { User = nia.Key }.ToUrl()), page);
        Assert.DoesNotContain(WebUtility.HtmlEncode(new DeleteUser { Key = HttpHandler.Administrator }.ToUrl()), page);

        // A user who is not the administrator creates no user.
        var session = Guid.NewGuid();
        var reader = Store("Reader", UserType.Reader, session);
        // The reader posts the same JSON under another username, and no user is created.
        await Send(HttpMethod.Post, new Users().ToUrl(), new() { ["Json"] = json.Replace("nia", "nib") }, reader.Key.ToShortString() + session.ToShortString());
        Assert.DoesNotContain(ApplicationData.Get(ApplicationData.Users).OfType<User>(), x => x.Username == "nib");
    }

    [Fact]
    public async Task TheFrameLinksTheUsersPageAndTheForgottenPasswordForTheAdministratorOnly()
    {
        // Both links are matched by their start up to the query string, as the frame writes them.
        var (users, forgotten) = ("href=\"/users?", "href=\"/forget-password?");
        var page = await (await Send(HttpMethod.Get, "/")).Content.ReadAsStringAsync();
        Assert.Contains(users, page);
        Assert.Matches("href=\"/change-password-form[^\"]*\">Administrator</a>", page);
        Assert.Contains(forgotten, await (await Send(HttpMethod.Get, new ChangePasswordForm().ToUrl())).Content.ReadAsStringAsync());

        var session = Guid.NewGuid();
        var uma = Store("Uma", UserType.Restricted, session).Key.ToShortString() + session.ToShortString();
        // A restricted user's frame uses their own name for the password link and omits the users
        // link. Their password form also lacks the forgotten-password link.
        page = await (await Send(HttpMethod.Get, "/", session: uma)).Content.ReadAsStringAsync();
        Assert.DoesNotContain(users, page);
        Assert.Matches("href=\"/change-password-form[^\"]*\">Uma</a>", page);
        Assert.DoesNotContain(forgotten, await (await Send(HttpMethod.Get, new ChangePasswordForm().ToUrl(), session: uma)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ImpersonatingAUserGivesANewSessionOfThatUser()
    {
        var user = Store("Ivy");
        var response = await Send(HttpMethod.Get, new Impersonate { User = user.Key }.ToUrl());
        // Impersonating adds exactly one session to Ivy's record.
        var session = Assert.Single(Stored(user.Key).Sessions).Key;
        // The last cookie set is the one the browser keeps: Ivy's session in front of the administrator's.
        var administrator = Assert.Single(Stored(HttpHandler.Administrator).Sessions, x => response.Headers.GetValues("Set-Cookie").First().Contains(x.Key.ToShortString())).Key;
        // The last cookie joins four short keys: Ivy's key and session, then the administrator's
        // key and the session that the first cookie carried.
        Assert.StartsWith("session=" + user.Key.ToShortString() + session.ToShortString() + HttpHandler.Administrator.ToShortString() + administrator.ToShortString() + ";", response.Headers.GetValues("Set-Cookie").Last());

        // With that cookie the requests are Ivy's, who may not impersonate anyone.
        var ivy = user.Key.ToShortString() + session.ToShortString();
        Assert.Contains("Ivy", await (await Send(HttpMethod.Get, new ChangePasswordForm().ToUrl(), session: ivy)).Content.ReadAsStringAsync());
        // What Ivy saves in a business is hers in its history.
        var business = await server.NewBusiness();
        // The folder is saved with Ivy's two-key cookie. The business's change table must record
        // it under her username, and the change is found as the one whose object is a folder.
        await Send(HttpMethod.Post, new FolderForm { FileID = business }.ToUrl(), new() { ["Json"] = """{"Description":"Ivy's"}""" }, ivy);
        using (var db = ApplicationData.SQLiteConnection(business))
            Assert.Equal("ivy", db.Table<ApplicationData.Change>().ToArray().Single(x => ApplicationData.Get(business).SingleOrDefault<Folder>(x.Object) != null).User);
        var other = Store("Other");
        // Ivy's cookie has no administrator part, so she is sent to the users list. No cookie is
        // set, and Other gets no session.
        response = await Send(HttpMethod.Get, new Impersonate { User = other.Key }.ToUrl(), session: ivy);
        Assert.Equal("/users", response.Headers.Location?.ToString().Split('?')[0]);
        Assert.False(response.Headers.Contains("Set-Cookie"));
        Assert.True(Stored(other.Key).Sessions is null or []);
    }
}
