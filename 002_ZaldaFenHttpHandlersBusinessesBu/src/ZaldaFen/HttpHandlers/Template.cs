using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers
{
    /// <summary>A page outside a business: the program's frame around what InnerGet and InnerPost write.</summary>
    public abstract class Template : HttpHandler
    {
        public override async Task Get()
        {
            WriteHeader();
            await InnerGet();
            Write("</body></html>");
        }

        public override async Task Post()
        {
            WriteHeader();
            await InnerPost();
            Write("</body></html>");
        }

        protected virtual Task InnerGet() => Task.CompletedTask;

        protected virtual Task InnerPost() => Task.CompletedTask;

        void WriteHeader()
        {
            Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>RentaVex</title></head><body>");
            using (Div(@class: "p-4"))
            {
                using (A(new Businesses.Businesses().ToUrl()))
                    Write("RentaVex");
                WriteMenu(this);
            }
        }

        /// <summary>
        /// What the frames of the pages outside and inside a business show after "RentaVex": the user, whose
        /// page changes the password, the users for the administrator, and the language, which returns here.
        /// </summary>
        internal static void WriteMenu(HttpHandler page)
        {
            var user = page.GetCurrentUser();
            page.Write(" | ");
            using (page.A(new Profile.ChangePasswordForm().ToUrl()))
                page.Write(user.Name);
            if (user.Type == Model.UserType.Admin)
            {
                page.Write(" | ");
                using (page.A(new Users.Users().ToUrl()))
                    page.Write(TwoAccountsWebdotNet.Globalization.Strings.Users);
            }
            using (page.Element("form", ("method", "POST"), ("action", new SwitchLanguage().ToUrl()), ("style", "display: inline")))
            {
                page.InputHidden("Location", page.Request.Path + page.Request.QueryString);
                page.Write(" | ");
                using (page.Select(name: "Language", onchange: "this.form.submit()"))
                    foreach (var language in TwoAccountsWebdotNet.Globalization.Languages.GetLanguages())
                        page.Option(value: language.NativeName, text: language.NativeName, selected: language.Code == TwoAccountsWebdotNet.Globalization.Languages.GetLanguage());
            }
        }
    }
}
