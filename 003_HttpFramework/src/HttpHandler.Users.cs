using Microsoft.AspNetCore.WebUtilities;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace HttpFramework
{
    public abstract partial class HttpHandler
    {
        /// <summary>The key of the administrator's record in the users store (ZaldaFen's Users page names it Users.Administrator).</summary>
        public static readonly Guid Administrator = new("f2b0a3c4-5d6e-4f70-8a9b-0c1d2e3f4a5b");

        /// <summary>
        /// The user of this request, a copy the handler may change and save. The cookie "session" holds
        /// the user key and a session key of that user as short strings (22 characters each; Impersonate
        /// puts another pair in front of it). The handlers read that cookie as always there. The desktop
        /// edition has no login page: a request without a session of a stored user is the one at the
        /// computer, the administrator, who gets a new session and its cookie (on this request too).
        /// </summary>
        public User GetCurrentUser()
        {
            var users = ApplicationData.Get(ApplicationData.Users);
            var cookie = Request.Cookies["session"];
            if (cookie?.Length >= 44)
            {
                var user = users.SingleOrDefault<User>(FromShortString(cookie[..22]));
                var key = FromShortString(cookie.Substring(22, 22));
                if (user?.Sessions?.Any(x => x.Key == key) == true)
                    return ProtoBuf.Serializer.DeepClone(user);
            }
            var administrator = users.SingleOrDefault<User>(Administrator) is { } stored ? ProtoBuf.Serializer.DeepClone(stored)
                : new User { Key = Administrator, Name = "Administrator", Username = "administrator", Type = UserType.Admin };
            var session = new Session { Key = Guid.NewGuid(), UserAgent = Request.Headers.UserAgent };
            (administrator.Sessions ??= []).Add(session);
            ApplicationData.Process(ApplicationData.Users, administrator);
            cookie = ToShortString(Administrator) + ToShortString(session.Key);
            Response.Cookies.Append("session", cookie, new() { HttpOnly = true, Expires = DateTime.UtcNow.AddYears(1) });
            Request.Headers.Cookie = "session=" + cookie;
            return ProtoBuf.Serializer.DeepClone(administrator);
        }

        // ZaldaFen.Extensions.GuidShortString's form: the 16 bytes in URL-safe base64 without padding.
        static Guid FromShortString(string value) => new(WebEncoders.Base64UrlDecode(value));

        static string ToShortString(Guid value) => WebEncoders.Base64UrlEncode(value.ToByteArray());

        /// <summary>The name written in the history of what this request changes.</summary>
        public string GetUserName() => GetCurrentUser().Username;

        public bool IsAdministrator() => GetCurrentUser().Type == UserType.Admin;

        public UserPermissions GetCurrentUserPermissions(string fileId) => new(GetCurrentUser(), fileId);

        /// <summary>Stops the request of a user who is not an administrator.</summary>
        public void EnsureCurrentUserNotRestricted()
        {
            if (!IsAdministrator()) throw new UnauthorizedAccessException();
        }
    }
}
