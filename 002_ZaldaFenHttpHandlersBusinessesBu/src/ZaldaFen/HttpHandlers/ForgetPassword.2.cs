/*
 * Handles the administrator's password reset in two steps. A POST first counts the attempt per
 * client per day, then checks that the form names the administrator and gives the administrator's
 * stored email. It then mails a freshly generated password with a link carrying a random token,
 * and writes that token and a BCrypt hash of the password to the password-reset file. A GET
 * carrying the matching token copies the hash into the password file and deletes the reset file; a
 * GET without it renders the form, whose script posts the fields back and shows the JSON reply.
 * The old password stays valid until the mailed link is followed.
 */
using BCrypt.Net;
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Net.Mail;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using AngleSharp.Dom;
using Microsoft.Extensions.Caching.Memory;

namespace ZaldaFen.HttpHandlers
{
    /// <summary>
    /// The mailed link comes from ToUrl on an instance of this class with only Token set; Get reads
    /// Token back to choose between applying a reset and showing the form.
    /// </summary>
    [ProtoContract]
    sealed class ForgetPassword(): HttpHandler
    {
        /// <summary>
        /// Static, so one gate is shared by every request to this handler. With a count of one it
        /// lets just one request at a time run the read, increment and write of the rate-limit
        /// counter, so two concurrent posts from one client cannot both read the same count and
        /// store the same incremented value.
        /// </summary>
        private static readonly SemaphoreSlim CounterLock = new SemaphoreSlim(1, 1);

        /// <summary>The token of the link mailed with a new password; following it sets that password.</summary>
        [ProtoMember(1)]
        public string Token;

        /// <summary>
        /// Applies a pending reset when Token matches; otherwise returns the request form page.
        /// </summary>
        public override async Task Get()
        {
            // The reset file holds two lines written by Post: the token, then the BCrypt hash of
            // the mailed password.
            var resetFile = Path.Combine(ApplicationData.BaseDirectory, "password-reset");
            // All four conditions must hold: a non-empty Token, an existing file, exactly two
            // lines (the list pattern fails for one or three), and a first line equal to Token by
            // ordinal comparison. Any failure falls through to the form, so a stale or wrong link
            // just shows the form again.
            if (!string.IsNullOrEmpty(Token) && File.Exists(resetFile) && File.ReadAllLines(resetFile) is [var token, var hash] && token == Token)
            {
                // Replaces the stored password with the hash as written, so from now on the mailed
                // password is the one that matches; the hash text is not checked here.
                File.WriteAllText(Path.Combine(ApplicationData.BaseDirectory, "password"), hash);
                // Removing the file makes the link single-use: a second visit finds no file and
                // gets the form.
                File.Delete(resetFile);
                base.Write($"<html><head><title>{Strings.ForgetPassword} | T and O Accounts web - Cloud Accounting Software</title></head><body><div style=\"border-radius: 10px;padding: 10px;text-align: center;font-weight: bold;color: #155724;background-color: #d4edda;\">The new password is set.</div></body></html>");
                return;
            }
            // Interpolated verbatim string: CSS and script braces are doubled to stay literal, and
            // the footer fills in the current year and this assembly's version. The script
            // intercepts submit, posts the form to the same URL with Accept: application/json, and
            // disables the button while waiting. It puts the reply's message into the success or
            // error box with innerHTML, so the HTML fragments in Post's messages render as markup.
            string forgetPasswordForm = $@"
<html>
<head>
    <title>{Strings.ForgetPassword} | T and O Accounts web - Cloud Accounting Software</title>
    <meta http-equiv=""X-UA-Compatible"" content=""IE=edge,chrome=1"">
    <meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <link rel=""shortcut icon"" type=""image/x-icon"" href=""https://assets.example/accountingapp/icon_image_256X256.png"">
    <link rel=""stylesheet"" type=""text/css"" href=""resources/fontawesome6/css/fontawesome.css"">
    <link rel=""stylesheet"" type=""text/css"" href=""resources/fontawesome6/css/solid.css"">
    <link rel=""stylesheet"" type=""text/css"" href=""resources/tailwind/output.css"">
    <style>
        .spinner {{
            display: none;
            width: 20px;
            height: 20px;
            border: 3px solid rgba(255,255,255,.3);
            border-radius: 50%;
            border-top-color: #fff;
            animation: spin 1s ease-in-out infinite;
            margin-left: 10px;
        }}
        @keyframes spin {{
            to {{ transform: rotate(360deg); }}
        }}
        .success-message {{
            display: none;
            background-color: #d4edda;
            color: #155724;
            padding: 10px;
            border-radius: 4px;
            margin-top: 10px;
        }}
        .error-message {{
            display: none;
            background-color: #f8d7da;
            color: #721c24;
            padding: 10px;
            border-radius: 4px;
            margin-top: 10px;
        }}
    </style>
</head>
<body>
<div class=""bg-white border border-neutral-300 shadow p-16 font-bold text-center mx-auto max-w-max"" style=""padding: 30px;text-align: center;border-color: #b8bdc2;margin: 18px;border-radius: 10px;font-weight: 500;box-shadow: rgb(237 234 234 / 67%) 0px 0px 8px 10px inset;border: solid rgb(214 216 221);border-width: 1px;"">
    <h2 style=""text-align: left; margin-bottom: 18px;""> Forget Password </h2>
    <div style=""padding-left: 0px;"">
        <ul style=""border: solid; border-width: 1px; border-radius: 10px; border-color: #dddddd; border-collapse: separate; padding: 15px;"">
            <li style=""text-align: justify;list-style: none;margin-bottom: 10px;color: #1a73e8;font-weight: bold;""> Desktop User </li>
            <li style=""text-align: start;list-style-position: inside;margin-bottom: 10px; font-size: 12px;"">To reset <strong>Administrator</strong> password click <strong>Forget Password</strong> from desktop interface. </li>
            <li style=""text-align: justify;list-style: none;margin-bottom: 10px;color: #1a73e8;font-weight: bold;""> Cloud User </li>
            <li style=""text-align: start; list-style-position: inside; padding-bottom: 5px; padding-right: 10px; font-size: 12px;""> If you are in self hosting please set your own email server <b>SMTP port</b>, <b>SMTP host</b>, <b>email address</b>, and <b>SMTP password</b> in <b><a href=""/change-password-form""> Change Password </a></b>. New password will be sent to your <strong>Administrator</strong> email from email address entered in <b><a href=""/change-password-form""> Change Password </a></b>. Email credentials in <b><a href=""/change-password-form""> Change Password </a></b> and credentials in <b>Settings > Email Settings > SMTP server</b> might be same. Details on <a href=""https://product.example/guides""> Guides </a> section. </li>
        </ul>
        <form id=""forgetPasswordForm"" method=""POST"" style=""text-align: left;font-size: 12px;margin-top: 15px;border: solid;border-width: 1px;border-radius: 10px;border-color: #dddddd;border-collapse: separate;padding: 15px;"">
            <div class=""flex flex-col space-y-8"">
                <div>
                    <label class=""block mb-3 text-sm font-semibold text-gray-900 dark:text-gray-400"" style=""font-size: 100%"">Username</label>
                    <input type=""text"" class=""bg-white shadow-inner border border-gray-300 text-gray-900 rounded-lg focus:ring-blue-500 focus:border-blue-500 block w-full p-3 dark:bg-gray-700 dark:border-gray-600 dark:placeholder-gray-400 dark:text-white dark:focus:ring-blue-500 dark:focus:border-blue-500 read-only:bg-neutral-100 read-only:text-neutral-500"" style=""font-size: 100%"" name=""Username"" value=""administrator"" readonly=""readonly"">
                </div>
                <div>
                    <label class=""block mb-3 text-sm font-semibold text-gray-900 dark:text-gray-400"" style=""font-size: 100%"">Email</label>
                    <input type=""email"" class=""bg-white shadow-inner border border-gray-300 text-gray-900 rounded-lg focus:ring-blue-500 focus:border-blue-500 block w-full p-3 dark:bg-gray-700 dark:border-gray-600 dark:placeholder-gray-400 dark:text-white dark:focus:ring-blue-500 dark:focus:border-blue-500"" style=""font-size: 100%;margin-bottom: 10px;"" name=""Email"" id=""emailInput"" required>
                    <span> Enter your user account's email address, it will send you new password. Please add a valid email address in <a href=""/change-password-form""> Change Password </a> after very first login. If you face any complexity during password resetting contact us. </span>
                </div>
                <div style=""padding-top: 0px;"">
                    <button type=""submit"" class=""bg-[#428bca] text-white border border-[#357ebd] font-bold rounded-md py-3 px-4 box-shadow-inset-opacity-50 hover:no-underline hover:bg-[#3276b1] hover:border-[#285e8e] hover:text-white focus:no-underline focus:bg-[#3276b1] focus:border-[#285e8e] focus:text-white disabled:opacity-50 active:shadow-inner"" style=""font-weight: bold;padding: 10px;cursor: pointer;"" id=""submitBtn"">
                        Send Password Reset Email
                        <span class=""spinner"" id=""spinner""></span>
                    </button>
                    <div class=""success-message"" id=""successMessage""></div>
                    <div class=""error-message"" id=""errorMessage""></div>
                </div>
            </div>
        </form>
    </div>
</div>
<div class=""print:hidden font-bold text-center text-neutral-400 text-shadow dark:text-shadow-none"" style=""font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;border-top: 1px solid #eeeeee;"">
    <a href=""https://product.example/"" style=""color: #0284c7; text-decoration: none;"" target=""_blank""> &#169; {DateTime.Now.Year} Two Accounts <sup style=""font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;"">web</sup> | Cloud Accounting Software </a>{GetType().Assembly.GetName().Version}
</div>
<script>
    document.getElementById('forgetPasswordForm').addEventListener('submit', function(e) {{
        e.preventDefault();
        
        const submitBtn = document.getElementById('submitBtn');
        const spinner = document.getElementById('spinner');
        const successMessage = document.getElementById('successMessage');
        const errorMessage = document.getElementById('errorMessage');
        const emailInput = document.getElementById('emailInput');
        
        // Reset messages
        successMessage.style.display = 'none';
        errorMessage.style.display = 'none';
        
        // Show loading state
        submitBtn.disabled = true;
        spinner.style.display = 'inline-block';
        
        // Get form data
        const formData = new FormData(this);
        
        // Send AJAX request
        fetch(window.location.href, {{
            method: 'POST',
            body: formData,
            headers: {{
                'Accept': 'application/json'
            }}
        }})
        .then(response => {{
            if (response.status === 429) {{
            	    const contentType = response.headers.get('content-type');
            	    if (contentType == 'text/html')
            	    {{
            	    	return response.text().then(text => {{
			      throw new Error(text || `Request failed with status <strong>${{response.status}}</strong>`);
			    }});
            	    }}
		    return response.json().then(data => {{
			if (!response.ok) {{
			    // Use server-provided message if available, otherwise generic error
			    throw new Error(data.message || `Request failed with status <strong>${{response.status}}</strong>`);
			}}
			return data;
		    }});
		}}
	    return response.json().then(data => {{
		if (!response.ok) {{
		    // Use server-provided message if available, otherwise generic error
		    throw new Error(data.message || `Request failed with status <strong>${{response.status}}</strong>`);
		}}
		return data;
	    }});
	}})
        .then(data => {{
            if (data.success) {{
                successMessage.innerHTML = data.message || 'Password reset email sent successfully!';
                successMessage.style.display = 'block';
                this.reset();
            }} else {{
                throw new Error(data.message || 'An error occurred');
            }}
        }})
        .catch(error => {{
            errorMessage.innerHTML = error.message;
            errorMessage.style.display = 'block';
        }})
        .finally(() => {{
            submitBtn.disabled = false;
            spinner.style.display = 'none';
        }});
    }});
</script>
</body>
</html>";
            base.Write(forgetPasswordForm);
        }
        /// <summary>
        /// Validates and counts a reset request and replies with JSON of the form { success,
        /// message }, which the form's script shows. Every message written after the count includes
        /// the attempts left today.
        /// </summary>
        public override async Task Post()
        {
            // ReadFormAsync below needs a form body; other content types stop here, before the
            // attempt counter is touched.
            if (!Request.HasFormContentType)
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.WriteAsJsonAsync(new { success = false, message = "Invalid form content type" });
                return;
            }
            // Shown as the remaining count when no counter store is registered, in which case no
            // limit is applied at all.
            var remainingInt = 10;
            // GetService returns null when the AspNetCoreRateLimit counter store is not in the
            // container, which skips the whole limit block.
            var rateLimitStore = (AspNetCoreRateLimit.IRateLimitCounterStore)Request.HttpContext.RequestServices.GetService(typeof(AspNetCoreRateLimit.IRateLimitCounterStore));
            if (rateLimitStore != null)
            {
                // This rule is only a local holder for the endpoint, period and limit used below
                // to build the key, the expiry and the threshold.
                var rules = new AspNetCoreRateLimit.RateLimitRule
                {
                    Endpoint = "POST:/forget-password",
                    Period = "1d",
                    Limit = 10
                };
                var ip = Request.HttpContext.Connection.RemoteIpAddress;
                string clientIp;
                if (ip != null)
                {
                    // An IPv4-mapped IPv6 address is reduced to its IPv4 form, so a client keeps
                    // one counter whichever form the connection reports.
                    clientIp = ip.IsIPv4MappedToIPv6
                        ? ip.MapToIPv4().ToString()
                        : ip.ToString();
                    // IPv6 loopback is folded into IPv4 loopback for the same reason.
                    if (clientIp == "::1")
                    {
                        clientIp = "127.0.0.1";
                    }
                }
                else
                {
                    // Every request without a remote address shares this one counter.
                    clientIp = "unknown";
                }
                var host = !Request.Headers.ContainsKey("X-Forwarded-Host")
                    ? Request.Host.ToString()
                    : Request.Headers["X-Forwarded-Host"].ToString();
                var counterId = $"{clientIp}_{rules.Endpoint}_{rules.Period}";
                AspNetCoreRateLimit.RateLimitCounter newCounter;
                // Held across the awaits of the get and the set; the finally releases it even if
                // the store throws.
                await CounterLock.WaitAsync();
                try
                {
                    // Null when there is no live entry for this key, such as the first post of the
                    // day.
                    var counter = await rateLimitStore.GetAsync(counterId);
                    // Count is null-propagated: no stored counter gives null + 1, which ?? turns
                    // into 1, and a stored count of 4 gives 5. Timestamp is reset on every post.
                    newCounter = new AspNetCoreRateLimit.RateLimitCounter
                    {
                        Timestamp = DateTime.UtcNow,
                        Count = counter?.Count + 1 ?? 1
                    };
                    // The expiry is parsed from Period: "1d" trimmed of 'd' is "1", so one day.
                    // This expiry is passed again on every post.
                    await rateLimitStore.SetAsync(counterId, newCounter,
                        TimeSpan.FromDays(int.Parse(rules.Period.TrimEnd('d'))));
                }
                finally
                {
                    CounterLock.Release();
                }
                // Example: the third post of the day stores 3 and leaves 7; the eleventh stores
                // 11, which exceeds 10 and is refused below.
                var remaining = (int)rules.Limit - (int)newCounter.Count;
                remainingInt = remaining;
                // Refused posts have already stored their increment above, so the count keeps
                // rising while the entry lives.
                if ((int)newCounter.Count > (int)rules.Limit)
                {
                    // The refusal body is JSON whose message is a full HTML page. The form's
                    // script reads it as JSON and places the message in the error box.
                    Response.StatusCode = StatusCodes.Status429TooManyRequests;
                    await Response.WriteAsJsonAsync(new
                    {
                        success = false,
                        message =
                        @"<html> <head><title>You have reached a limit for resetting password. | T and O Accounts web - Cloud Accounting Software</title> <link rel=""shortcut icon"" type=""image/x-icon"" href=""https://assets.example/accountingapp/icon_image_256X256.png""></head> <body> <div style=""border-radius: 10px;padding: 10px;text-align: center;font-weight: bold;color: #721c24;background-color: #f8d7da;border-color: #f5c6cb;"">You have reached a limit for resetting password. You are able to reset your password not more than 10 times per day. <a href=""https://product.example/"" target=""_blank"">Two Accounts web</a> limits password resetting to avoid web penetration, ip restriction, MITM, Brute Force, Dictionary etc attack. Change your password on a regular basis and keep it in a safe location.</div> <script type=""text/javascript"">alert(""You have reached a limit for resetting password. ""); </script> </body> </html>"
                    });
                    return;
                }
            }
            // The form is read only after the attempt was counted, so every post past the
            // content-type check uses one of the day's attempts, including posts rejected below.
            var form = await Request.ReadFormAsync();
            // The record's Email is what the submitted address must match, and its SMTP fields
            // supply the sender, server and credentials for the mail.
            var administrator = ApplicationData.Get(Guid.Empty.ToString("N")).SingleOrDefault<User>(Users.Users.Administrator); // mended: the untyped lookup returned a Model.Object, which has no Email
            var formData = new FormData
            {
                Username = form["Username"],
                Email = form["Email"]
            };
            // A missing field reads as null, so both absent and blank usernames land here.
            if (string.IsNullOrWhiteSpace(formData.Username))
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.WriteAsJsonAsync(new { success = false, message = $"Username is required. <strong>Remaining attempts today: {remainingInt}</strong>" });
                return;
            }
            // "administrator".ToLowerInvariant() is unchanged, and Equals is ordinal and
            // case-sensitive, so "Administrator" is rejected; the form's read-only field sends
            // exactly the accepted value.
            if (!formData.Username.Equals("administrator".ToLowerInvariant()))
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.WriteAsJsonAsync(new { success = false, message = $"Invalid username. <strong>Remaining attempts today: {remainingInt}</strong>" });
                return;
            }
            if (string.IsNullOrWhiteSpace(formData.Email))
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.WriteAsJsonAsync(new { success = false, message = $"Email is required. <strong>Remaining attempts today: {remainingInt}</strong>" });
                return;
            }
            // Exact, case-sensitive comparison with the stored address: a different letter case
            // counts as a mismatch.
            if (!formData.Email.Equals(administrator.Email))
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
                await Response.WriteAsJsonAsync(new { success = false, message = $"This email address is not associated with <strong>Administrator</strong> account. Please enter a valid email address! <strong>Remaining attempts today: {remainingInt}</strong>" });
                return;
            }
            // Any exception from here on, such as a port value Convert.ToInt32 cannot read or an
            // SMTP failure, becomes a 500 whose message is the exception text.
            try
            {
                // The new password is a fresh GUID's 32 hex digits with the hyphens removed.
                var guid = Guid.NewGuid();
                var password = guid.ToString().Replace("-", "");
                // Each character independently flips case with odds of one in two from the
                // cryptographic generator. Digits are unchanged by ToUpper and ToLower, and the
                // GUID text starts lowercase, so in effect each letter a–f becomes uppercase half
                // the time; for example "3f9a" may become "3F9a".
                var caseVariedStr = password.Select(x =>
                    RandomNumberGenerator.GetInt32(2) == 0 ? char.IsUpper(x) ? x.ToString().ToLower().First() : x.ToString().ToUpper().First() : x);
                password = new string(caseVariedStr.ToArray());
                // A separate GUID in N format (32 hex digits, no hyphens) is the link token,
                // unrelated to the password.
                var token = Guid.NewGuid().ToString("N");
                using MailMessage message = new MailMessage();
                using SmtpClient smtp = new SmtpClient();
                // The mail goes from the administrator's SMTP account to the administrator's
                // stored address, never to the typed address, though the typed address must
                // already equal it.
                message.From = new MailAddress(administrator.SmtpEmail);
                message.To.Add(new MailAddress(administrator.Email));
                message.Subject = "Forget password - Two Accounts web | Cloud Accounting Software";
                message.IsBodyHtml = true;
                // The body carries the plain password and the token link. The link uses this
                // request's scheme and host, so it points wherever the request arrived.
                message.Body = @$"<div style='font-family:'Poppins',Arial,sans-serif;background:#f7f9fc;padding:20px 0;margin:0'>
                <div style='margin:0 auto;background:#fff;border-radius:12px;overflow:hidden;box-shadow:0 4px 12px rgba(0,0,0,.1)'>
                    <!-- Header -->
                    <div style='background:linear-gradient(135deg,#6e8efb,#a777e3);padding:30px 20px;text-align:center;color:#fff'>
                        <div style='font-size:24px;font-weight:700;margin-bottom:10px'>Two Accounts <sup style='font-size: 15px;padding: 2px 5px;border-radius: 10px;border: solid;border-width: 1px;'>web</sup></div>
                        <div>Cloud & Desktop Accounting Software</div>
                    </div>
                    <!-- Content -->
                    <div style='padding:30px'>
                        <h1 style='color:#2d3748;font-size:22px;margin-top:0'>Hello Administrator,</h1>
                        <p style='margin-bottom:20px'>We've successfully processed your password reset request. Below is your new secure login credential:</p>
                        <div style='background:#f8f9fa;border-left:4px solid #6e8efb;padding:15px;margin:20px 0;font-size:18px;font-weight:600;color:#2d3748;border-radius:0 6px 6px 0'>
                            New Password: <strong>{password}</strong>
                        </div>
                        <p style='margin-bottom:25px'>It takes the place of your password when you follow <a href='{Request.Scheme}://{Request.Host}{new ForgetPassword { Token = token }.ToUrl()}'>this link</a>.</p>
                        <p style='margin-bottom:25px'>For security reasons, we recommend changing this password immediately after logging in.</p>
                        <div style='background:#fff8f0;padding:15px;border-radius:6px;font-size:14px;border-left:4px solid #f6ad55;margin-bottom:25px'>
                            <strong>Security Alert:</strong> If you didn't request this password reset, please contact our support team immediately.
                        </div>
                        <div style='height:1px;background:#e2e8f0;margin:25px 0'></div>
                        <h3 style='margin-bottom:15px'>Contact:</h3>
                        <div style='margin-top:20px'>
                            <div style='display:flex;align-items:center;margin-bottom:8px'>
                                <span style='margin-right:10px;color:#6e8efb'>📞</span>
                                <span>+15550100100, +15550100101</span>
                            </div>
                            <div style='display:flex;align-items:center;margin-bottom:8px'>
                                <span style='margin-right:10px;color:#6e8efb'>✉️</span>
                                <span>contact@product.example, support@product.example</span>
                            </div>
                            <div style='display:flex;align-items:center'>
                                <span style='margin-right:10px;color:#6e8efb'>🌐</span>
                                <span>https://product.example</span>
                            </div>
                        </div>
                    </div>
                    <!-- Footer -->
                    <div style='text-align:center;padding:20px;background:#f7f9fc;font-size:14px;color:#718096'>
                        <!-- Social Media Links -->
                        <div style='margin-bottom:15px'>
                            <a href='https://social.example/facebook' target='_blank' style='display:inline-block;margin:0 8px;text-decoration:none'>
                                <img src='https://cdn-icons-png.flaticon.com/512/124/124010.png' alt='Facebook' width='24' style='vertical-align:middle'>
                            </a>
                            <a href='https://social.example/youtube' target='_blank' style='display:inline-block;margin:0 8px;text-decoration:none'>
                                <img src='https://cdn-icons-png.flaticon.com/512/1384/1384060.png' alt='YouTube' width='24' style='vertical-align:middle'>
                            </a>
                        </div>
                        <p style='margin:0'>© {DateTime.Now.Year} Two Accounts <sup style='font-size: 10px;padding: 2px 5px;border-radius: 10px;border: solid;border-width: 1px;'>web</sup>. All rights reserved.</p>
                        <p style='margin:8px 0 0;font-size:12px'>
                            <a href='https://product.example/features' style='color:#718096;text-decoration:none;margin:0 8px'>Features</a> |
                            <a href='https://product.example/terms-of-service' style='color:#718096;text-decoration:none;margin:0 8px'>Terms of Service</a> |
                            <a href='https://product.example/contact' style='color:#718096;text-decoration:none;margin:0 8px'>Contact</a>
                        </p>
                    </div>
                </div>
            </div>";
                // Port and SSL go through Convert; a value it cannot convert throws and is
                // reported by the catch below.
                smtp.Port = Convert.ToInt32(administrator.Port);
                smtp.Host = administrator.SmtpServer;
                smtp.EnableSsl = Convert.ToBoolean(administrator.SSL);
                // Thirty seconds expressed as 30000, since Timeout takes milliseconds.
                smtp.Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
                // Default credentials are turned off, so only the administrator's SMTP email and
                // password below are used to authenticate.
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new System.Net.NetworkCredential(administrator.SmtpEmail, administrator.SmtpPassword);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Synchronous send: the request waits up to the timeout. The reset file is written
                // only after this returns, so a failed send leaves any earlier pending reset
                // untouched, and no token exists for a mail that was not sent.
                smtp.Send(message);
                // Overwrites any earlier pending reset, so only the newest mail's link works. The
                // password is stored only as a BCrypt hash, for Get to install.
                File.WriteAllLines(Path.Combine(ApplicationData.BaseDirectory, "password-reset"), [token, BCrypt.Net.BCrypt.HashPassword(password)]);
                // The status stays at its default of 200 here.
                await Response.WriteAsJsonAsync(new { success = true, message = $"A new password has been sent to <strong>{administrator.Email}</strong>. If you do not see this email in your inbox, check your spam or junk mail folder. Please mark it as Not Spam or Junk! <strong>Remaining attempts today: {remainingInt}</strong>" });
            }
            catch (Exception ex)
            {
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Response.WriteAsJsonAsync(new { success = false, message = ex.Message });
            }
        }

        /// <summary>
        /// Plain holder for the two posted fields; a missing field leaves its string null.
        /// </summary>
        public sealed class FormData
        {
            public string Username;
            public string Email;
        }
    }
}
