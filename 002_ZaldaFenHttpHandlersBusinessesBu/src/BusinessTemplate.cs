using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    /// <summary>
    /// A page inside one business: the business's name and tabs above what InnerGet2 writes, or
    /// that alone when ContentOnly. POST goes to InnerPost.
    /// </summary>
    internal abstract class BusinessTemplate : BusinessHandler
    {
        /// <summary>The URL of the page that led here, to return to.</summary>
        [InheritedProtoMember(101)]
        public string Referrer;

        [InheritedProtoMember(102)]
        public bool? ContentOnly;

        internal virtual string GetTitle() => "";

        /// <summary>Whether the page has nothing to show yet.</summary>
        internal virtual bool IsEmpty(TabsExtensions.Item[] tabs) => false;

        /// <summary>A box of the page.</summary>
        public HttpFramework.Html.Element Panel(string @class) => Div(@class: @class);

        /// <summary>The heading of a box.</summary>
        public HttpFramework.Html.Element Header() => Element("h2");

        protected virtual void InnerGet2()
        {
        }

        protected virtual Task InnerPost() => Task.CompletedTask;

        public override Task Get()
        {
            if (!ApplicationData.Exists(FileID))
            {
                Response.Redirect(new Businesses().ToUrl());
                return Task.CompletedTask;
            }
            if (ApplicationData.NewVersionRequired(FileID))
            {
                Response.Redirect(new NewVersionRequired { FileID = FileID }.ToUrl());
                return Task.CompletedTask;
            }
            if (ContentOnly == true)
            {
                InnerGet2();
                return Task.CompletedTask;
            }
            Write($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{System.Net.WebUtility.HtmlEncode(GetTitle())}</title><style>.hidden {{ display: none }} .btn-group:focus-within > .dropdown-menu {{ display: block; top: 100% }}</style>");
            // Font Awesome and Bootstrap, as SiteMap links them; a dropdown of Bootstrap opens while its button has the focus.
            Link("stylesheet", "text/css", $"/resources/fontawesome6/fontawesome.css?{typeof(Template).Assembly.GetName().Version}");
            Link("stylesheet", "text/css", $"/resources/bootstrap5/css/bootstrap.css?{typeof(Template).Assembly.GetName().Version}");
            Write("</head><body>");
            using (Div(@class: "p-4 print:hidden"))
            {
                using (A(new Businesses().ToUrl()))
                    Write("RentaVex");
                Write(" &rsaquo; ");
                using (A(new TwoAccountsInit { FileID = FileID }.ToUrl()))
                    Write(ApplicationData.Get(FileID).OfType<BusinessDetails>().FirstOrDefault()?.Name);
                Template.WriteMenu(this);
            }
            // The tabs; one whose page has nothing in it yet is set apart.
            var tabs = this.GetTabs(false).Where(x => x.Type != null).ToArray();
            using (Ul(@class: "tabs print:hidden"))
            {
                // The Summary tab comes first, whatever tabs the business shows.
                using (Li(@class: this is Summary.BusinessSummaryView ? "active" : null))
                using (A(new Summary.BusinessSummaryView { FileID = FileID }.ToUrl()))
                    Write(TwoAccountsWebdotNet.Globalization.Strings.Summary);
                foreach (var tab in tabs)
                {
                    var page = (BusinessTemplate)System.Activator.CreateInstance(tab.Type);
                    page.FileID = FileID;
                    using (Li(@class: tab.Type == GetType() ? "active" : page.IsEmpty(tabs) ? "text-muted" : null))
                    using (A(page.ToUrl()))
                        Write(tab.GetTitle());
                }
                // Reports and Settings come last, whatever tabs the business shows.
                using (Li(@class: this is Reports.Reports ? "active" : null))
                using (A(new Reports.Reports { FileID = FileID }.ToUrl()))
                    Write(TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue("Reports"));
                using (Li(@class: this is Settings.Settings ? "active" : null))
                using (A(new Settings.Settings { FileID = FileID }.ToUrl()))
                    Write(TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue("Settings"));
            }
            // The title leads a row with its end after it, which a view's in-line edit script finds in
            // the form it opens (the first 'flex justify-between'): it adds to the title and hides the end.
            using (Div(@class: "flex justify-between"))
            {
                using (H1())
                    Write(GetTitle());
                using (Div())
                {
                }
            }
            InnerGet2();
            Write("</body></html>");
            return Task.CompletedTask;
        }

        public override Task Post() => InnerPost();
    }
}
