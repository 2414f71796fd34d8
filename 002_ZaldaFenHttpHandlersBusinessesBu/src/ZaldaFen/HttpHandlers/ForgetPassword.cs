/*
 * Provides the administrator password-reset page and carries out the reset it submits. Get renders
 * a self-contained HTML page whose form posts back to the same URL with a fixed, read-only
 * username and an email field. Post checks both fields against the administrator User stored in
 * the application data and generates a random 32-character password. It emails that password
 * through the SMTP settings kept on the same User, and only then replaces the BCrypt hash in the
 * "password" file under ApplicationData.BaseDirectory. Failed checks answer either with a redirect
 * to Default flagged as an error or with a small page that shows an alert and reloads.
 */
using Microsoft.Extensions.Primitives;
using ProtoBuf;
using System;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Users;

namespace ZaldaFen.HttpHandlers
{
    [ProtoContract]
    internal sealed class ForgetPassword : HttpHandler
    {
        /// <summary>
        /// Writes the whole page in one call. The form has no action attribute, so the browser
        /// posts to this handler's own URL and reaches Post. The footer embeds the current year and
        /// this assembly's version.
        /// </summary>
        public override async Task Get()
        {
            var file = $"<html><head> <title>{Strings.ForgetPassword} | T and O Accounts web - Cloud Accounting Software</title> <meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge,chrome=1\"><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"> <title>Forget Password | T and O Accounts web - Cloud Accounting Software</title><link rel=\"shortcut icon\" type=\"image/x-icon\" href=\"https://raw.githubusercontent.com/example-owner/accountingapp/main/icon_image_256X256.png\"><link rel=\"stylesheet\" type=\"text/css\" href=\"resources/fontawesome6/css/fontawesome.css\"><link rel=\"stylesheet\" type=\"text/css\" href=\"resources/fontawesome6/css/solid.css\"><link rel=\"stylesheet\" type=\"text/css\" href=\"resources/tailwind/output.css\"><style></style> </head><body><div class=\"bg-white border border-neutral-300 shadow p-16 font-bold text-center mx-auto max-w-max\" style=\"padding: 30px;text-align: center;border-color: #b8bdc2;margin: 18px;border-radius: 10px;font-weight: 500;box-shadow: rgb(237 234 234 / 67%) 0px 0px 8px 10px inset;border: solid rgb(214 216 221);border-width: 1px;\"><h2 style=\" text-align: left; margin-bottom: 18px; \"> Forget Password </h2><div style=\"padding-left: 0px;\"> <ul style=\"border: solid; border-width: 1px; border-radius: 10px; border-color: #dddddd; border-collapse: separate; padding: 15px;\">    <li style=\"text-align: justify;list-style: none;margin-bottom: 10px;color: #1a73e8;font-weight: bold;\"> Desktop User </li> <li style=\"text-align: start;list-style-position: inside;margin-bottom: 10px; font-size: 12px;\">To reset <strong>Administrator</strong> password click <strong>Forget Password</strong> from desktop interface. </li><li style=\"text-align: justify;list-style: none;margin-bottom: 10px;color: #1a73e8;font-weight: bold;\"> Cloud User </li>  <li style=\"text-align: start;   list-style-position: inside;  padding-bottom: 5px;   padding-right: 10px; font-size: 12px;\"> If you are in self hosting please set your own email server <b>SMTP port</b>, <b>SMTP host</b>, <b>email address</b>, and <b>SMTP password</b> in <b><a href=\"/change-password-form\"> Change Password </a></b>. New password will be sent to your <strong>Administrator</strong> email from email address entered in <b><a href=\"/change-password-form\"> Change Password </a></b>. Email credentials in <b><a href=\"/change-password-form\"> Change Password </a></b> and credentials in <b>Settings > Email Settings > SMTP server</b> might be same. Details on <a href=\"https://cloud-ledger.example/guides\"> Guides </a> section. </li> <!--<li style=\"text-align: start;   list-style-position: inside;   border: solid;   border-width: 1px;   padding-left: 10px;   padding-top: 5px;   padding-bottom: 5px;   padding-right: 10px; margin-top: 5px; font-size: 12px;\"> If you host from <a href=\"https://cloud-ledger.example/\">Two Accounts web</a> hosting service password reset email will be sent from Two Accounts web email address. </li>-->  </ul> <form method=\"POST\" style=\"text-align: left;font-size: 12px;margin-top: 15px;border: solid;border-width: 1px;border-radius: 10px;border-color: #dddddd;border-collapse: separate;padding: 15px;\"><div class=\"flex flex-col space-y-8\"><div><label class=\"block mb-3 text-sm font-semibold text-gray-900 dark:text-gray-400\" style=\"font-size: 100%\">Username</label><input type=\"text\" class=\"bg-white shadow-inner border border-gray-300 text-gray-900 rounded-lg focus:ring-blue-500 focus:border-blue-500 block w-full p-3 dark:bg-gray-700 dark:border-gray-600 dark:placeholder-gray-400 dark:text-white dark:focus:ring-blue-500 dark:focus:border-blue-500 read-only:bg-neutral-100 read-only:text-neutral-500\" style=\"font-size: 100% \" name=\"Username\" value=\"administrator\" readonly=\"readonly\"></div><div><label class=\"block mb-3 text-sm font-semibold text-gray-900 dark:text-gray-400\" style=\"font-size: 100%\">Email</label><input type=\"email\" class=\"bg-white shadow-inner border border-gray-300 text-gray-900 rounded-lg focus:ring-blue-500 focus:border-blue-500 block w-full p-3 dark:bg-gray-700 dark:border-gray-600 dark:placeholder-gray-400 dark:text-white dark:focus:ring-blue-500 dark:focus:border-blue-500\" style=\"font-size: 100%;margin-bottom: 10px;\" name=\"Email\"> <span style=\" \"> Enter your user account's email address, it will send you new password. Please add a valid email address in <a href=\"/change-password-form\"> Change Password </a> after very first login. If you face any complexity during password resetting contact us. </span> </div><div style=\" padding-top: 0px; \"><button class=\"bg-[#428bca] text-white border border-[#357ebd] font-bold rounded-md py-3 px-4 box-shadow-inset-opacity-50 hover:no-underline hover:bg-[#3276b1] hover:border-[#285e8e] hover:text-white focus:no-underline focus:bg-[#3276b1] focus:border-[#285e8e] focus:text-white disabled:opacity-50 active:shadow-inner\" style=\"font-weight: bold;padding: 10px;cursor: pointer;\" target=\"_blank\">Send Password Reset Email</button></div></div></form>  </div> </div> <div class=\"print:hidden font-bold text-center text-neutral-400 text-shadow dark:text-shadow-none\" style=\"font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;border-top: 1px solid #eeeeee;\"><a href=\"https://cloud-ledger.example/\" style=\" color: #0284c7; text-decoration: none; \" target=\"_blank\"> &#169; {DateTime.Now.Year} Two Accounts <sup style=\"font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;\">web</sup> | Cloud Accounting Software </a>{typeof(ForgetPassword).Assembly.GetName().Version}</div><script> </script></body></html>";
            Write(file);
        }

        /// <summary>
        /// Checks run in a fixed order: form content, username, email, then sending. Each branch
        /// either writes a page or redirects, and only the final branch changes any stored state.
        /// </summary>
        public override async Task Post()
        {
            // Requests without form content return without writing a body, since the fields below
            // can only be read from a form.
            if (!Request.HasFormContentType)
            {
                return;
            }

            // Reading the form is the only awaited step; the mail send further down is
            // synchronous.
            var form = await Request.ReadFormAsync();
            // Reads the administrator record from the database named by Guid.Empty in "N" format,
            // under the key Users.Users.Administrator. Its Email and SMTP fields drive every later
            // step.
            var administrator = ApplicationData.Get(Guid.Empty.ToString("N")).SingleOrDefault<User>(Users.Users.Administrator);
            // Casting StringValues to string gives null for a missing field and a comma-joined
            // string for a repeated one, so the blank checks below see null rather than throwing.
            var data = new FormData
            {
                Username = (string)form["Username"],
                Email = (string)form["Email"]
            };
            // A blank username sends the browser back to Default with its Error flag set instead
            // of showing an alert.
            if (string.IsNullOrWhiteSpace(data.Username))
            {
                Response.Redirect(new Default
                {
                    Error = true
                }.ToUrl());
            }
            else if (!data.Username.Equals("administrator".ToLowerInvariant()))
            {
                // Only the exact lowercase string passes, because string Equals is ordinal and
                // case-sensitive, so "Administrator" lands here. The script alerts and then
                // reloads the page, which issues a fresh GET.
                Write("""
                <!DOCTYPE html> <html> <body>  <script type="text/javascript">alert("Invalid user name."); window.location.href = window.location.href </script> </body> </html>
                """);
            }
            else
            {
                // A blank email takes the same error redirect as a blank username.
                if (string.IsNullOrWhiteSpace(data.Email))
                {
                    Response.Redirect(new Default
                    {
                        Error = true
                    }.ToUrl());
                }
                else
                {
                    // The entered email must match the stored administrator email exactly,
                    // including case.
                    if (!data.Email.Equals(administrator.Email))
                    {
                        Write("<!DOCTYPE html> <html> <body>  <script type=\"text/javascript\">alert(\"This email address is not associated with Administrator account. Please enter a valid email address!\"); window.location.href = window.location.href </script> </body> </html>");
                    }
                    else if (data.Email.Equals(administrator.Email))
                    {
                        // The GUID's 32 hex digits, with dashes removed, form the base of the new
                        // password.
                        var guid = Guid.NewGuid();
                        var password = guid.ToString().Replace("-", "");
                        // Each character independently has a 1-in-2 chance from
                        // RandomNumberGenerator of having its case flipped, and digits stay
                        // unchanged under ToUpper and ToLower. For example "3fa85f64…" might
                        // become "3Fa85F64…". The Select is lazy, so the random choices are made
                        // once, when ToArray runs on the next line.
                        var chars = password.Select(x => RandomNumberGenerator.GetInt32(2) == 0 ? char.IsUpper(x) ? char.ToLower(x).ToString().First() : char.ToUpper(x).ToString().First() : x);
                        password = new string(chars.ToArray());

                        try
                        {
                            // The message and the client are both disposed at the end of the try
                            // block, whether sending succeeds or throws.
                            using var smtpMessage = new MailMessage();
                            using var smtpClient = new SmtpClient();
                            // Mail goes from the stored SMTP address to the administrator's own
                            // email, and that same SMTP address is used as the login name with the
                            // stored SMTP password.
                            smtpMessage.From = new MailAddress(administrator.SmtpEmail);
                            smtpMessage.To.Add(new MailAddress(administrator.Email));
                            smtpMessage.Subject = "Forget password - Two Accounts web | Cloud Accounting Software";
                            smtpMessage.IsBodyHtml = true;
                            smtpMessage.Body = "<div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\">Hello </span><span style=\"font-size: medium; font-weight: bold;\">Administrator</span><span style=\"font-size: medium;\">,&nbsp;</span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\">Greetings from <a href=\"https://cloud-ledger.example/\" target=\"_blank\" style=\"font-weight: bold;\">Two Accounts web | Cloud Accounting Software.</a></span></div><div><span style=\"font-size: medium;\"><br></span></div><div><br></div><div><span style=\"font-size: medium; font-weight: bold;\">New Password : </span>" + password + " </div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\">If you did not request a password reset contact us immediately. If you face any complexity during password resetting contact us.</span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\">Sincerely,</span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\">Support Team</span></div><div><span style=\"font-size: medium; font-weight: bold;\"><a href=\"https://cloud-ledger.example/\" target=\"_blank\">Two Accounts web | Cloud Accounting Software</a></span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\">☎️: +10000000001, +10000000002</span></div><div><span style=\"font-size: medium;\">📬: sales@cloud-ledger.example, support@cloud-ledger.example, info@cloud-ledger.example</span></div><div><span style=\"font-size: medium;\">🌐: https://www.cloud-ledger.example</span></div><div><span style=\"font-size: medium;\"><br></span></div><div><span style=\"font-size: medium;\"><br></span></div>";
                            // Port and SSL come from the stored record through Convert. A value
                            // that cannot be converted throws inside the try and is reported by
                            // the catch.
                            smtpClient.Port = System.Convert.ToInt32(administrator.Port);
                            smtpClient.Host = administrator.SmtpServer;
                            smtpClient.EnableSsl = System.Convert.ToBoolean(administrator.SSL);
                            // Timeout is in milliseconds: 30 seconds becomes 30000.
                            smtpClient.Timeout = (int)TimeSpan.FromSeconds(30.0).TotalMilliseconds;
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new System.Net.NetworkCredential(administrator.SmtpEmail, administrator.SmtpPassword);
                            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            // Send blocks until the server accepts the message or an exception is
                            // thrown.
                            smtpClient.Send(smtpMessage);
                            // The new hash is written only after Send returns, so a mailing
                            // failure leaves the previous password file as it was. The file holds
                            // a BCrypt hash, not the password itself.
                            System.IO.File.WriteAllText(System.IO.Path.Combine(ApplicationData.BaseDirectory, "password"), BCrypt.Net.BCrypt.HashPassword(password));
                            // The confirmation alert names the address the password was sent to
                            // and then reloads the page.
                            var write = "'<!DOCTYPE html> <html> <body>  <script type=\"text/javascript\">alert(\"New password sent to this " + administrator.Email + " email. If you do not see this email in your inbox, check your spam or junk mail folder. Please mark it as Not Span or Junk!\"); window.location.href = window.location.href </script> </body> </html>";
                            Write(write);
                        }
                        catch (Exception ex)
                        {
                            // Any exception from building, sending or saving ends here, and its
                            // message is shown in a red box. If the failure came before the file
                            // write, no new password has been stored.
                            var Write_exception = "<html><head> <title>" + Strings.ForgetPassword + " | T and O Accounts web - Cloud Accounting Software</title></head> <div style=\"border-radius: 10px;padding: 10px;text-align: center;font-weight: bold;color: #ff0000;background-color: #f8d7da;border-color: #f5c6cb;\">" + ex.Message + "</div></html>";
                            Write(Write_exception);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the two posted fields so the checks above read them from one place.
        /// </summary>
        public sealed class FormData
        {
            public string Username;
            public string Email;
        }
    }
}
