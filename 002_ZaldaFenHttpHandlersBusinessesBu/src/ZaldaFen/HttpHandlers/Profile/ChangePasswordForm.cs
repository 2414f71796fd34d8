/*
 * Renders and processes the profile page where the signed-in user changes their password and
 * reviews where they are logged in, while the administrator also edits a contact email and SMTP
 * settings. InnerGet writes one POST form for the profile fields and, for each stored session, a
 * small POST form carrying only a hidden Session key. InnerPost reads either kind into FormData
 * and branches on whether Session parsed: a session key removes that one session, otherwise the
 * posted fields update the user and are saved through ApplicationData.Process. A password change
 * also drops every session except the one named in the request's session cookie.
 */
using BCrypt.Net;
using HttpFramework;
using HttpFramework.Html;
using Microsoft.AspNetCore.Http;
using ProtoBuf;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Misc;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Users;

namespace ZaldaFen.HttpHandlers.Profile
{
  [ProtoContract]
  internal sealed class ChangePasswordForm : Template
  {
    /// <summary>
    /// Holds the raw posted values; the strings may be null or blank when a field is absent, and
    /// Session is non-null only when the posted Session field parses as a Guid, which marks a
    /// single-session logout request.
    /// </summary>
    public sealed class FormData
    {
      public string Email,
                    Password;
      public Guid? Session;
      public string SmtpServer,
              Port,
              SmtpPassword,
              SSL,
                    SmtpEmail;
    }

    /// <summary>
    /// Builds the page only when GetCurrentUser returns a user; otherwise only the empty card div
    /// is written, and the method completes synchronously either way.
    /// </summary>
    protected override Task InnerGet()
    {
      using (var form = Div(css: "bg-white border border-neutral-300 shadow p-16 mx-auto max-w-prose"))
      {
        var user = GetCurrentUser();
        if (user != null)
        {
          using (PostForm())
          {
            using (Div(null, "flex flex-col space-y-8"))
            {
              using (Div(css: "text-3xl font-bold"))
                Write(user.Name);

              Hr();
              using (Div())
              {
                using (Label())
                  Write(Strings.Username);

                // Shown read-only and without a field name, so the username is never posted back
                // and cannot be changed here.
                InputText(text: user.Username, enabled: false);
              }

              // user2 drives every administrator check below; the email field, forgotten-password
              // link and SMTP block appear only when its key equals Users.Users.Administrator.
              var user2 = GetCurrentUser();
              if (user2.Key == Users.Users.Administrator)
              {
                using (Div())
                {
                  using (Label())
                    Write(Strings.Email);

                  // A blank stored email leaves the field empty with a placeholder instead of a
                  // value.
                  if (!string.IsNullOrWhiteSpace(user2.Email))
                  {
                    var email = user2.Email;
                    InputText("Email", text: email);
                  }
                  else
                  {
                    InputText("Email", " Email Address");
                  }
                }

              }

              using (Div())
              {
                using (Label())
                  Write(Strings.Password);

                InputPassword("Password", " ************");
                // Only the administrator's password is mailed anew.
                if (user2.Key == Users.Users.Administrator)
                  using (A(new ForgetPassword().ToUrl()))
                    Write(Strings.ForgetPassword);
              }

              ////////////////// SMTP DATA
              if (user2.Key == Users.Users.Administrator)
              {
                using (Div())
                {
                  using (Label())
                  Write(Strings.SmtpServerInfoText);
                  using (Div())
                  {
                    using (Label())
                      Write("&nbsp;&nbsp;");
                    using (Div())
                    {
                      using (Div(null, "form-group", "width: 300px"))
                      {
                        using (Div(null, "input-group", "width: 1px;"))
                        {
                          using (Span("input-group-addon input-sm"))
                            Write(Strings.EmailAddress);
                          InputText(@class: "form-control input-sm", style: "min-width: 300px", name: "SmtpEmail", text: user2.SmtpEmail);
                        }
                      }
                    }
                  }
                  using (Div(null, "flex space-x-2 rtl:space-x-reverse"))
                  {
                    using (Div())
                    {
                      using (Div(null, "form-group", "width: 300px"))
                      {
                        using (Div(null, "input-group", "width: 1px;"))
                        {
                          using (Span("input-group-addon input-sm"))
                            Write(Strings.Hostname);
                          InputText(@class: "form-control input-sm", style: "min-width: 300px", name: "SmtpServer", text: user2.SmtpServer);
                        }
                      }
                    }
                    using (Div())
                    {
                      using (Div(null, "form-group", "width: unset"))
                      {
                        using (Div(null, "input-group", "width: 1px;"))
                        {
                          using (Span("input-group-addon input-sm"))
                            Write(Strings.Port);
                          // Offers one option per SmtpPort member, valued by the member's integer,
                          // so a member worth 25 would post "25"; it is preselected only when that
                          // string equals the stored Port exactly.
                          using (Select("form-control input-sm", "width: auto", "Port"))
                          {
                            foreach (var port in Enum.GetValues(typeof(SmtpPort)))
                            {
                              var value = ((int)port).ToString();
                              var title = Strings.GetPropertyValue(port.ToString());
                              Option(value: value,
                                         selected: value == user2.Port,
                                         title: value);
                            }
                          }
                        }
                      }
                    }
                    using (Div())
                    {
                      using (Div(null, "form-group", "width: unset"))
                      {
                        using (Div(null, "input-group", "width: 1px;"))
                        {
                          using (Span("input-group-addon input-sm"))
                            Write(Strings.Password);
                          // The stored SMTP password is never echoed into the page; leaving this
                          // blank keeps the stored one when posted.
                          InputPassword(@class: "form-control input-sm", style: "width: 300px", name: "SmtpPassword", placeholder: "********");
                        }
                      }
                    }
                    using (Div())
                    {
                      using (Div(null, "form-group", "width: unset"))
                      {
                        using (Div(null, "input-group", "width: 1px;"))
                        {
                          using (Span("input-group-addon input-sm"))
                            Write("SSL");
                          // Posted under the name EnableSsl; the option equal to bool.ToString of
                          // the stored SSL flag, "True" or "False", is preselected.
                          using (Select("form-control input-sm", "width: auto", "EnableSsl"))
                          {
                            Option(value: "True", selected: "True" == user2.SSL.ToString(), title: "True");
                            Option(value: "False", selected: "False" == user2.SSL.ToString(), title: "False");
                          }
                        }
                      }
                    }
                  }
                }
              }

              using (Div())
              {
                using (SuccessButton())
                  Write(Strings.Update);
              }
            }
          }
          // The session table is written only when the user has a session list.
          if (user.Sessions != null)
          {
            Hr();
            using (Div(null, "flex flex-col space-y-8 mt-8"))
            {
              using (Div(css: "text-neutral-500"))
              using (Label())
                Write(Strings.Where_you_are_logged_in);

              using (var sessions = Table(css: "w-full print:w-full print:p-0 lg:min-w-[600px] table-striped table-hover",
                                           style: "border: solid; border-width: 1px; border-radius: 10px; border-color: #dddddd; border-collapse: separate; padding: 10px;"))
              {
                using (Tr())
                {
                  using (Th(css: "ltr:text-left rtl:text-right", style: "padding: 10px;"))
                    Write(Strings.DeviceLoggedIn);
                  using (Th(css: "ltr:text-left rtl:text-right", style: "padding: 10px;"))
                    Write(Strings.Date);
                  using (Th(css: "ltr:text-left rtl:text-right", style: "padding: 10px;text-align: end;"))
                    Write(Strings.Logout);
                }

                // Reads characters 22 through 43 of the session cookie as the short-string form of
                // the current session key; a cookie shorter than 44 characters makes Substring
                // throw.
                var currentSessionKey = GuidShortString.FromShortString(Request.Cookies["session"].Substring(22, 22));

                // Newest sessions are listed first.
                foreach (var session in user.Sessions.OrderByDescending(x => x.Timestamp))
                {
                  using (Tr())
                  {
                    // The current session is labelled ThisComputer instead of its user agent, so
                    // the parsing script below leaves that row alone.
                    if (session.Key == currentSessionKey)
                    {
                      using (Td(@class: "font-bold", style: "padding: 10px"))
                        Write(Strings.ThisComputer);
                      using (Td(style: "padding: 10px"))
                      {
                        // The stored timestamp is converted to the server's local time zone before
                        // it is formatted.
                        var datetime = TimeZoneInfo.ConvertTime(session.Timestamp, TimeZoneInfo.Local);
                        Write(datetime.ToString("dddd, dd MMMM yyyy HH:mm:ss tt"));
                      }
                    }
                    else
                    {

                      // The user agent is HTML-encoded and tagged with the userAgent class so the
                      // script below can replace it with a readable browser and OS description.
                      using (Td(@class: "userAgent", style: "padding: 10px"))
                        Write(System.Net.WebUtility.HtmlEncode(session.UserAgent));
                      using (Td(style: "padding: 10px"))
                      {
                        var datetime = TimeZoneInfo.ConvertTime(session.Timestamp, TimeZoneInfo.Local);
                        Write(datetime.ToString("dddd, dd MMMM yyyy HH:mm:ss tt"));
                      }

                    }

                    // Each row has its own form whose only field is the hidden session key, so
                    // submitting it reaches InnerPost's logout branch with no profile fields.
                    using (Td(@class: "font-bold", style: "text-align: end;"))
                      using (PostForm())
                      {
                        InputHidden("Session", session.Key.ToString());
                        Write("<button class=\"btn btn-default\" style=\"font-size: 14px;padding: 5px;padding-left: 10px;padding-right: 10px;border-radius: 10px;\">" + Strings.Logout + "</button>");
                      }

                  }

                }
              }

            }
          }
          // ua-parser must load before the inline script, which constructs UAParser.
          Script(
              "resources/uaparser/ua-parser.js");
          using (Script())
          {
            // Replaces each userAgent cell's text with the browser name and version, an em dash,
            // then the OS name and version.
            Write("var elements =  document.getElementsByClassName('userAgent');");
            Write("for (var i = 0; i < elements.length; i++) {");
            Write("var e = elements[i];");
            Write("var parser = new UAParser(e.innerHTML);");
            Write("var result = parser.getResult();");
            Write("e.innerHTML = result.browser.name+' '+result.browser.version+' &mdash; '+result.os.name+' '+result.os.version;");
            Write("}");
          }

          // Shades the cells of odd table rows grey.
          Write("<script>document.querySelectorAll('.table-striped > tbody > tr:nth-child(odd) > td').forEach((e, index) => { e.style.background = '#f3f3f3'; });</script>");
        }
      }

      return Task.CompletedTask;
    }

    protected override async Task InnerPost()
    {
      var form = await Request.ReadFormAsync();
      // A Session value that fails Guid.TryParse becomes null, so the profile form, which has no
      // Session field, is handled as an update rather than a logout.
      var formData = new FormData
      {
        Email = form["Email"],
        Password = form["Password"],
        Session = Guid.TryParse(form["Session"], out var session) ?
                  session :null,
        SmtpServer = form["SmtpServer"],
        Port = form["Port"],
        SmtpPassword = form["SmtpPassword"],
        SSL = form["EnableSsl"],
                  SmtpEmail = form["SmtpEmail"]
      };

      var user = GetCurrentUser();

      // Single-device logout: removes the session with the posted key, saves the user and reloads
      // this page without touching any other field.
      if (user != null && formData.Session != null)
      {
        user.Sessions = user.Sessions.Where(x => x.Key != formData.Session).ToList();
        ApplicationData.Process(Guid.Empty.ToString("N"), user);
        Response.Redirect(ToUrl());
        return;
      }
      // Email and SMTP settings are processed only for the administrator.
      if (user != null && user.Key == Users.Users.Administrator)
      {
        var result = string.IsNullOrWhiteSpace(formData.Email) || Regex.IsMatch(formData.Email, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        if (!result)
        {
          // On rejection the email is cleared on the in-memory user and nothing is saved; the
          // response is a script that alerts and sends the browser back to /change-password-form,
          // then the method returns.
          user.Email = "";
          await Response.WriteAsync("<script> alert('Invalid Email Address!'); window.location.href = '/change-password-form'; </script>");
          await Response.CompleteAsync();
          return;
        }
        // The SMTP email gets the same check, reached only after the contact email passed.
        var result2 = string.IsNullOrWhiteSpace(formData.SmtpEmail) || Regex.IsMatch(formData.SmtpEmail, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        if (!result2)
        {
          user.SmtpEmail = "";
          await Response.WriteAsync("<script> alert('Invalid Smtp Email Address!'); window.location.href = '/change-password-form'; </script>");
          await Response.CompleteAsync();
          return;
        }
        // Only a non-blank, validated value overwrites the stored email.
        if (result && !string.IsNullOrWhiteSpace(formData.Email))
        {
        user.Email = formData.Email;
        }
        if (result2 && !string.IsNullOrWhiteSpace(formData.SmtpEmail))
        {
          user.SmtpEmail = formData.SmtpEmail;
        }
          if (user != null)
        {
          // Each SMTP field overwrites its stored value only when non-blank, so leaving a field
          // empty keeps its current setting.
          if (!string.IsNullOrWhiteSpace(formData.SmtpServer))
            user.SmtpServer = formData.SmtpServer;
          if (!string.IsNullOrWhiteSpace(formData.Port))
            user.Port = formData.Port;
          if (!string.IsNullOrWhiteSpace(formData.SmtpPassword))
            user.SmtpPassword = formData.SmtpPassword;
          if (string.IsNullOrWhiteSpace(formData.SmtpPassword))
            user.SmtpPassword = user.SmtpPassword;
          if (!string.IsNullOrWhiteSpace(formData.SSL))
          {
            // bool.Parse accepts only "True" or "False", case-insensitive with surrounding
            // whitespace, and throws FormatException otherwise; the select offers just those two.
            bool boolValue = bool.Parse(formData.SSL);
            user.SSL = Convert.ToBoolean(formData.SSL);
          }
          if (!string.IsNullOrWhiteSpace(formData.SmtpEmail))
          {
            user.SmtpEmail = formData.SmtpEmail;
          }
          // The administrator's changes are saved here, before any password handling and even when
          // the password field is blank.
          ApplicationData.Process(Guid.Empty.ToString("N"), user);
        }

      }
      // Session is always null at this point, because a parsed Session already returned above with
      // a non-null user, so the else branch is the one that runs.
      if (user != null)
      {
        if (formData.Session != null)
        {
          user.Sessions = user.Sessions.Where(x => x.Key != formData.Session).ToList();
          ApplicationData.Process(Guid.Empty.ToString("N"), user);
          Response.Redirect(ToUrl());
          return;
        }
        else
        {
          // A blank password leaves the stored password unchanged and saves nothing further.
          if (!string.IsNullOrWhiteSpace(formData.Password))
          {
            // Non-administrators keep the BCrypt hash on the user record; the administrator's hash
            // is written instead to the file "password" under ApplicationData.BaseDirectory,
            // replacing its contents.
            if (user.Key != Users.Users.Administrator)
            {
              user.Password = BCrypt.Net.BCrypt.HashPassword(formData.Password);
            }
            else
            {
              File.WriteAllText(Path.Combine(ApplicationData.BaseDirectory, "password"), BCrypt.Net.BCrypt.HashPassword(formData.Password));
            }

            // After a password change only the session whose key matches the cookie is kept,
            // logging out every other device; this needs the same 44-character cookie as the page.
            if (user.Sessions != null)
            {
              var sessionCookie = Request.Cookies["session"].ToString();
              var currentSessionKey = GuidShortString.FromShortString(sessionCookie.Substring(22, 22));
              user.Sessions = user.Sessions.Where(x => x.Key == currentSessionKey).ToList();
            }
            // Saves the new hash, for non-administrators, and the trimmed session list.
            ApplicationData.Process(Guid.Empty.ToString("N"), user);
          }
        }
      }


      // Every path that did not return earlier, including no signed-in user or a blank password,
      // ends on the Businesses page.
      Response.Redirect(new Businesses.Businesses().ToUrl());
    }
  }
}
