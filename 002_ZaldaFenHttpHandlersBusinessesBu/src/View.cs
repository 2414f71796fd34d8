/*
 * Renders the read-only page for one stored business object of type T. The object is loaded by
 * FileID and Key, subclasses turn it into a ViewData model, and the base class adds business
 * details, custom fields and footers with merge tags filled in. InnerGet2 builds the full page: a
 * toolbar with edit, history, clone, copy-to, email, custom and record-navigation buttons, an
 * optional debit/credit journal table, the document body and an attachments footer. The body comes
 * from either the built-in GenericTemplate2 layout or a DotLiquid theme template. GetHtml emits
 * only the body, for requests that ask for content alone. Subclasses change the result only
 * through the protected virtual hooks.
 */
using HttpFramework;
using Markdig;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.BillableTime;
using ZaldaFen.HttpHandlers.Businesses.Business.CreditNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.DebitNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.DeliveryNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;
using ZaldaFen.HttpHandlers.Businesses.Business.InterAccountTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.JournalEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Payslips;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseQuotes;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsTransactions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsUnpaidInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsTransactions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsUnpaidInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions.Themes;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringInterAccountTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringJournalEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPayments;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPayslips;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPurchaseOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringReceipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringSalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringSalesOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringSalesQuotes;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// Generic base for document views. T must be a model Object with a parameterless constructor so
/// that SingleOrDefault&lt;T&gt; and the reflection in GetAndProcessViewData can work on it. Each
/// hook below has a neutral default, so a subclass overrides only what its document needs.
/// </summary>
internal abstract class View<T> : View where T : TwoAccountsWebdotNet.Model.Object, new()
{
    /// <summary>
    /// Builds the model that GenericTemplate2 or a theme template renders. It is called once per
    /// request, with the loaded object, from GetAndProcessViewData. For T = Theme the argument can
    /// be null, because that path does not stop on a missing object. The base class then fills in
    /// business, timestamp, custom field and footer data on the returned instance.
    /// </summary>
    protected virtual View.ViewData GetViewData(T o)
    {
        return null;
    }

    /// <summary>
    /// Returns the form used to edit this object. When it is null, the Edit, Inline edit, History
    /// and Clone buttons are all left out, because they are emitted inside the same null check.
    /// InnerGet2 changes the returned instance while it builds the Clone link, so an override
    /// should return a fresh instance on each call.
    /// </summary>
    protected virtual Form GetEditHandler()
    {
        return null;
    }

    /// <summary>
    /// Chooses which "Copy to" targets the dropdown offers. The default turns every flag off, so no
    /// dropdown appears. InnerGet2 can still clear some flags later when the matching tab is
    /// hidden.
    /// </summary>
    protected virtual CopyToOptions GetCopyToOptions()
    {
        return new();
    }

    /// <summary>
    /// A set of switches, one for each kind of new-record form that can be seeded from this object.
    /// Each flag is checked separately when the dropdown entries are written.
    /// </summary>
    public sealed class CopyToOptions
    {
        /// <summary>
        /// Stands for a whole group rather than one form. It enables the sales and purchase
        /// document entries, and each of those entries is further limited by the visibility of its
        /// own tab.
        /// </summary>
        public bool SalesAndPurchases;

        /// <summary>
        /// Each recurring flag adds a divider followed by a single entry, so turning on several
        /// recurring flags gives one entry per separated block.
        /// </summary>
        public bool RecurringReceipts;
        public bool RecurringPayments;
        public bool RecurringInterAccountTransfers;
        public bool RecurringSalesQuotes;
        public bool RecurringSalesOrders;
        public bool RecurringSalesInvoices;
        public bool RecurringPurchaseOrders;
        public bool RecurringPurchaseInvoices;
        public bool RecurringPayslips;

        public bool JournalEntries;
        public bool RecurringJournalEntries;
        public bool Payslips;

        public bool InterAccountTransfers;

        public bool Receipts;
        public bool Payments;

        public bool Themes;
        public bool BillableTime;

        /// <summary>
        /// True when at least one flag is set. InnerGet2 reads it twice: once to decide whether to
        /// check tabs at all, and again after clearing flags for hidden tabs. The dropdown button
        /// is drawn only if something is still enabled at the second check.
        /// </summary>
        public bool Any {
            get {
                return
                    this.SalesAndPurchases ||

                    this.Receipts ||
                    this.Payments ||
                    this.Payslips ||
                    this.InterAccountTransfers ||

                    this.RecurringPayments ||
                    this.RecurringReceipts ||
                    this.RecurringInterAccountTransfers ||
                    this.RecurringSalesQuotes ||
                    this.RecurringSalesOrders ||
                    this.RecurringSalesInvoices ||
                    this.RecurringPurchaseOrders ||
                    this.RecurringPurchaseInvoices ||
                    this.RecurringPayslips ||

                    this.JournalEntries ||
                    this.RecurringJournalEntries ||

                    this.Themes ||

                    this.BillableTime;
            }
        }
    }

    /// <summary>
    /// Returns an optional extra toolbar button shown after the email buttons. When it is null, no
    /// extra cell is emitted, and the email cell gets no right border style.
    /// </summary>
    protected virtual CustomButton GetCustomButton()
    {
        return null;
    }

    /// <summary>
    /// Describes the extra button. HttpHandler is the target, and its Referrer is overwritten with
    /// this view's URL before the link is built. Name is written out as the button text.
    /// </summary>
    public sealed class CustomButton
    {
        public BusinessTemplate HttpHandler;
        public string Name;
    }

    /// <summary>
    /// Returns the email template whose subject and body are rendered with DotLiquid against the
    /// view data. When it is null, the email buttons get the plain title and reference as the
    /// subject and an empty body.
    /// </summary>
    protected virtual IEmailTemplate GetEmailTemplate()
    {
        return null;
    }

    protected virtual Dictionary<int, string> GetEmailTemplateVariables()
    {
        return null;
    }

    /// <summary>
    /// When an override returns false, the whole attachments footer is skipped, including its
    /// styles, the list of existing attachments and the upload control. The theme attachment links
    /// drawn under the document are not affected.
    /// </summary>
    protected virtual bool CanHaveAttachments()
    {
        return true;
    }

    /// <summary>
    /// Builds the page title from up to three parts: the localized type name, the object's name,
    /// and the localized word for view. Blank parts are dropped before they are joined with an em
    /// dash. For example, a named object "Acme" of a type whose localized name is "Customer" yields
    /// "Customer — Acme — View", and an unnamed one yields "Customer — View".
    /// </summary>
    internal override string GetTitle()
    {
        // The type name is used as a key into the localized strings. A type with no matching entry
        // can give a blank value, which the join at the end then drops.
        string baseTitle = TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(typeof(T).Name);
        List<string> titleSegments = new() { baseTitle };

        Database database = ApplicationData.Get(this.FileID);
        // Both the database and the object can be missing. The null-conditional and the "as" cast
        // make either case, or a T that is not a NamedObject, skip the name segment instead of
        // throwing.
        NamedObject o = database?.SingleOrDefault<T>(this.Key) as NamedObject;
        // An object whose Key equals the fixed Guid that GetGuidByType gives its type is left
        // without a name segment. Only objects with their own keys contribute a name to the title.
        if (o != null && o.Key != TwoAccountsWebdotNet.Model.Object.GetGuidByType(o.GetType()))
        {
            titleSegments.Add(o.GetName());
        }
        titleSegments.Add(TwoAccountsWebdotNet.Globalization.Strings.View);
        return string.Join(" — ", titleSegments.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// Selects the theme used for the document body. The default makes GetHtml use the built-in
    /// GenericTemplate2 layout. In InnerGet2 the theme's Template text is looked up, and a missing
    /// or blank template also falls back to GenericTemplate2.
    /// </summary>
    protected virtual Guid GetTheme()
    {
        return Guid.Empty;
    }

    /// <summary>
    /// Loads the object and returns the fully populated ViewData. InnerGet2 and GetHtml both call
    /// it first, and both treat a null result as "nothing to show". It adds business details, the
    /// business logo URL, the object's custom fields from both storage formats, and footers with
    /// their merge tags resolved.
    /// </summary>
    private View.ViewData GetAndProcessViewData()
    {
        // Every lookup in this method calls ApplicationData.Get(FileID) again rather than keeping
        // the database in a variable. A FileID that does not resolve is not guarded here, unlike
        // in GetTitle.
        T o = ApplicationData.Get(this.FileID).SingleOrDefault<T>(this.Key);

        // Theme views continue even when no object exists yet, so GetViewData can build a sample
        // model. Every other type returns null here, which makes InnerGet2 redirect away.
        if (typeof(T) != typeof(Theme))
        {
            if (o == null)
            {
                return null;
            }
        }

        View.ViewData viewData = this.GetViewData(o);

        // The timestamp is copied only when the object exists. It later ends up in the hidden
        // Timestamp input written by GenericTemplate2.
        if (o != null)
        {
            viewData.timestamp = o.Timestamp;
        }

        // Single<BusinessDetails> assumes that exactly one business details record exists. Its
        // name, address and custom fields go into viewData.business for every document.
        BusinessDetails businessDetails = ApplicationData.Get(this.FileID).Single<BusinessDetails>();

        viewData.business.name = businessDetails.Name;

        // A blank business name falls back to the FileID, so the header always has some text in
        // the business name slot.
        if (string.IsNullOrWhiteSpace(viewData.business.name))
        {
            viewData.business.name = this.FileID;
        }

        viewData.business.address = businessDetails.Address;

        // A blank address is replaced by four placeholder lines. Each line joins the localized
        // words for address and line, separated by newline characters, which GenericTemplate2
        // later turns into <br /> tags.
        if (string.IsNullOrWhiteSpace(viewData.business.address))
        {
            viewData.business.address =
                TwoAccountsWebdotNet.Globalization.Strings.Address + " " + TwoAccountsWebdotNet.Globalization.Strings.Line + '\n' +
                TwoAccountsWebdotNet.Globalization.Strings.Address + " " + TwoAccountsWebdotNet.Globalization.Strings.Line + '\n' +
                TwoAccountsWebdotNet.Globalization.Strings.Address + " " + TwoAccountsWebdotNet.Globalization.Strings.Line + '\n' +
                TwoAccountsWebdotNet.Globalization.Strings.Address + " " + TwoAccountsWebdotNet.Globalization.Strings.Line
            ;
        }

        // Business-level custom fields use the dictionary format, so they go through
        // GetCustomFields with BusinessDetails as the type filter.
        viewData.business.custom_fields = this.GetCustomFields(typeof(BusinessDetails), businessDetails.CustomFields);

        // GetImage returns the logo's timestamp, or null when no logo is stored. The timestamp
        // becomes part of the logo URL, so the URL changes whenever the image changes.
        long? businessLogoTimestamp = ApplicationData.Get(this.FileID).GetImage(ApplicationData.Get(this.FileID).Single<BusinessDetails>().Key);

        if (businessLogoTimestamp.HasValue)
        {
            viewData.business.logo = new Settings.BusinessDetails.BusinessLogoView
            {
                FileID = this.FileID,
                Timestamp = businessLogoTimestamp.Value
            }.ToUrl();
        }

        // The object is read again here. All the reflection below works on this copy and on its
        // runtime type, while the earlier variable o is still the one used for merge-tag values.
        T o2 = ApplicationData.Get(this.FileID).SingleOrDefault<T>(this.Key);

        if (o2 != null)
        {
            // Custom fields are found by field name through reflection, because T itself does not
            // declare them. A type may have a Dictionary<Guid,string> named CustomFields, a
            // CustomFields object named CustomFields2, both, or neither. Results from both are
            // appended in that order.
            System.Reflection.FieldInfo fieldCustomFields = o2.GetType().GetField("CustomFields");

            if (fieldCustomFields != null)
            {
                viewData.custom_fields.AddRange(this.GetCustomFields(o2.GetType(), fieldCustomFields.GetValue(o2) as Dictionary<Guid, string>));
            }

            System.Reflection.FieldInfo fieldCustomFields2 = o2.GetType().GetField("CustomFields2");

            if (fieldCustomFields2 != null)
            {
                viewData.custom_fields.AddRange(this.GetCustomFields2(o2.GetType(), fieldCustomFields2.GetValue(o2) as TwoAccountsWebdotNet.Model.CustomFields));
            }

            // Footer fields follow a naming pattern built from the runtime type name. For a type
            // called SalesInvoice the code reads the bool field HasSalesInvoiceFooters and the
            // Guid[] field SalesInvoiceFooters. A missing field, or a value of the wrong type, is
            // treated as false or null.
            bool? hasFooters = o2.GetType().GetField("Has" + o2.GetType().Name + "Footers")?.GetValue(o2) as bool?;
            if (hasFooters.GetValueOrDefault())
            {
                // Footers are produced only when the flag is set and the key array is not empty.
                // Otherwise viewData.footers keeps whatever GetViewData put there.
                Guid[] footerKeys = o2.GetType().GetField(o2.GetType().Name + "Footers")?.GetValue(o2) as Guid[];
                if (footerKeys != null && footerKeys.Length > 0)
                {
                    List<string> footers = new List<string>();
                    foreach (Guid footerKey in footerKeys)
                    {
                        // Each key is resolved separately. Keys that no longer match a stored
                        // object are skipped, so footer order follows the key array minus the
                        // missing entries.
                        NamedObject footer = ApplicationData.Get(this.FileID).SingleOrDefault<NamedObject>(footerKey);

                        if (footer != null)
                        {
                            // The footer text is read from a field named Content. GetField is not
                            // null-checked here, so every object referenced as a footer is
                            // expected to have that field.
                            string footerContent = footer.GetType().GetField("Content").GetValue(footer) as string;
                            if (!string.IsNullOrWhiteSpace(footerContent))
                            {
                                // Finds every type in this assembly whose direct base type is
                                // NakedObjectsWithAutomaticRows<T>, meaning the list views for T,
                                // and creates one instance of each. Their columns supply the merge
                                // tags that can appear in a footer. This scan runs again for every
                                // footer that has content.
                                IEnumerable<object> instances = base.GetType().Assembly.GetTypes().Where(x => x.BaseType == typeof(NakedObjectsWithAutomaticRows<T>)).Select(x => Activator.CreateInstance(x));
                                foreach (NakedObjectsWithAutomaticRows<T> t in instances.OfType<NakedObjectsWithAutomaticRows<T>>().ToArray())
                                {
                                    // FileID must be set before GetColumns and
                                    // GetCustomFieldColumns are called, because the column set can
                                    // depend on the business file, such as its custom fields.
                                    t.FileID = FileID;
                                    var columns = new List<NakedObjects.Column>();
                                    columns.AddRange(t.GetColumns());
                                    columns.AddRange(t.GetCustomFieldColumns());
                                    // Only columns that can render as plain text and have a
                                    // non-blank MergeTag present in the footer are evaluated. For
                                    // example, if a footer contains a column's merge tag, that tag
                                    // is replaced by the column's plain-text value for this
                                    // object, and tags with no matching column are left as they
                                    // are.
                                    foreach (NakedObjects.Column column in columns)
                                    {
                                        if (column.CanConvertToPlainText)
                                        {
                                            if (!string.IsNullOrWhiteSpace(column.MergeTag) && footerContent.Contains(column.MergeTag))
                                            {
                                                // EnsureCells must run before GetValueAsPlainText so
                                                // the column has computed its cell for this object.
                                                // Both calls use the object loaded at the start of
                                                // the method.
                                                column.EnsureCells(new[] { o });
                                                string footerColumnValue = column.GetValueAsPlainText(o);
                                                footerContent = footerContent.Replace(column.MergeTag, footerColumnValue);
                                            }
                                        }
                                    }
                                }
                                // The text is added after every list type has had a chance to
                                // replace tags. A tag handled by an earlier list type is already
                                // gone before the next one looks for it.
                                footers.Add(footerContent);
                            }
                        }
                    }
                    // When the flag is set, this replaces any footers GetViewData supplied, even
                    // when every referenced footer was blank or missing and the array ends up
                    // empty.
                    viewData.footers = footers.ToArray();
                }
            }
        }

        return viewData;
    }

    /// <summary>
    /// Turns a dictionary of custom field values, keyed by field Key, into display entries for the
    /// given type. Definitions come from both the business file and the localization for the
    /// business country. Only definitions marked DisplayOnView and applicable to the type count.
    /// They are ordered by Position, and values that are blank or fail to parse are left out.
    /// </summary>
    protected View.CustomFields GetCustomFields(Type type, Dictionary<Guid, string> customFields)
    {
        // A null or empty dictionary returns an empty list straight away, without touching the
        // database.
        if (customFields == null)
        {
            return [];
        }

        if (customFields.Count == 0)
        {
            return [];
        }

        // The definitions stored in the business file come first. The country-specific ones are
        // appended after them, and the whole list is re-sorted by Position in the loop below.
        List<CustomField> domainCustomFields = ApplicationData.Get(this.FileID).OfType<CustomField>().Where(x => x.Contains(type) && x.DisplayOnView).ToList();
        BusinessDetails businessDetails = ApplicationData.Get(this.FileID).Single<BusinessDetails>();
        domainCustomFields.AddRange(TwoAccountsWebdotNet.Localizations.Localizations.Get(businessDetails.Country).OfType<CustomField>().Where(x => x.Contains(type) && x.DisplayOnView));
        View.CustomFields viewCustomFields = new();
        // Definitions are visited in ascending Position order. OrderBy is stable, so two
        // definitions with the same Position keep their stored-then-localized order.
        foreach (CustomField cf in domainCustomFields.OrderBy(x => x.Position).ToArray())
        {
            if (customFields.ContainsKey(cf.Key))
            {
                string value = customFields[cf.Key];

                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Date values are stored as year-month-day text. For example, "2024-03-15"
                    // splits into 2024, 3 and 15, passes the range checks, and becomes a DateTime
                    // shown in the local short format. Any part that is not a number, or any count
                    // other than three parts, drops the field without an error.
                    if (cf.Type == CustomFieldStyle.DatePicker)
                    {
                        string[] parts = value.Split('-');
                        if (parts.Length == 3)
                        {
                            if (int.TryParse(parts[0], out int year))
                            {
                                if (int.TryParse(parts[1], out int month))
                                {
                                    if (int.TryParse(parts[2], out int day))
                                    {
                                        // These range checks reject zero and negative parts, years
                                        // of 10000 or more, months above 12 and days above 31
                                        // before the DateTime is constructed.
                                        if (year > 0 && month > 0 && day > 0)
                                        {
                                            if (year < 10000 && month <= 12 && day <= 31)
                                            {
                                                DateTime d = new(year, month, day);

                                                viewCustomFields.Add(new()
                                                {
                                                    key = cf.Key.ToString(),
                                                    label = cf.Name,
                                                    text = d.ToLocalShortDisplayString(),
                                                    value = d,
                                                    displayAtTheTop = cf.ShowAtTheTop
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (cf.Type == CustomFieldStyle.Number)
                    {
                        // Numbers are parsed with the invariant culture and NumberStyles.Number,
                        // so "1,234.50" reads as 1234.50 on every server culture. Text that fails
                        // to parse drops the field. The display text is then re-formatted with
                        // ToNumberString.
                        if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal d))
                        {
                            viewCustomFields.Add(new()
                            {
                                key = cf.Key.ToString(),
                                label = cf.Name,
                                text = d.ToNumberString(),
                                value = d,
                                displayAtTheTop = cf.ShowAtTheTop
                            });
                        }
                    }
                    else
                    {
                        // Any other field style is shown as its stored text, without changes.
                        viewCustomFields.Add(new()
                        {
                            key = cf.Key.ToString(),
                            label = cf.Name,
                            text = value,
                            value = value,
                            displayAtTheTop = cf.ShowAtTheTop
                        });
                    }
                }
            }
        }
        return viewCustomFields;
    }

    /// <summary>
    /// Does the same job as GetCustomFields for the newer CustomFields container. Here the values
    /// are already typed, so no parsing is needed. Definitions come from the database's
    /// GetCustomFields for the type, filtered to DisplayOnView and ordered by Position. Unlike the
    /// dictionary version, the localization definitions are not added here.
    /// </summary>
    protected View.CustomFields GetCustomFields2(Type type, TwoAccountsWebdotNet.Model.CustomFields customFields)
    {
        if (customFields == null)
        {
            return [];
        }

        // An empty container is not short-circuited. Each definition is still visited and simply
        // produces no entry when its value is missing.
        List<ICustomField> domainCustomFields = ApplicationData.Get(this.FileID).GetCustomFields(type).Where(x => x.DisplayOnView).ToList();
        View.CustomFields viewCustomFields = new();
        foreach (ICustomField cf in domainCustomFields.OrderBy(x => x.Position).ToArray())
        {
            // Each type check below is independent, and at most one can match a given value.
            // Values of other types, or a null value, add nothing.
            object o = customFields.GetValue(cf);
            // Dates and decimals keep their typed value in the entry, so theme templates can
            // format them themselves. The text form uses the local short date and ToNumberString.
            if (o is DateTime)
            {
                DateTime d = (DateTime)o;
                viewCustomFields.Add(new()
                {
                    key = cf.Key.ToString(),
                    label = cf.Name,
                    text = d.ToLocalShortDisplayString(),
                    value = d,
                    displayAtTheTop = cf.ShowAtTheTop
                });
            }

            if (o is decimal)
            {
                decimal d = (decimal)o;
                viewCustomFields.Add(new()
                {
                    key = cf.Key.ToString(),
                    label = cf.Name,
                    text = d.ToNumberString(),
                    value = d,
                    displayAtTheTop = cf.ShowAtTheTop
                });
            }

            // Strings are added even when blank. GenericTemplate2 skips blank text when it renders
            // custom fields, but theme templates receive the entry.
            if (o is string)
            {
                string s = (string)o;
                viewCustomFields.Add(new()
                {
                    key = cf.Key.ToString(),
                    label = cf.Name,
                    text = s,
                    value = s,
                    displayAtTheTop = cf.ShowAtTheTop
                });
            }

            // Only a true checkbox is listed, shown as the localized yes. A false value produces
            // no entry at all.
            if (o is bool && ((bool)o) == true)
            {
                viewCustomFields.Add(new()
                {
                    key = cf.Key.ToString(),
                    label = cf.Name,
                    text = TwoAccountsWebdotNet.Globalization.Strings.Yes,
                    value = (bool)o,
                    displayAtTheTop = cf.ShowAtTheTop
                });
            }

            // Multi-value fields are joined with a comma and a space after blank items are
            // removed. For example, ["A", "", "B"] shows as "A, B", while value keeps the original
            // array. An empty array adds nothing.
            string[] strings = o as string[];
            if (strings != null)
            {
                if (strings.Length > 0)
                {
                    viewCustomFields.Add(new()
                    {
                        key = cf.Key.ToString(),
                        label = cf.Name,
                        text = string.Join(", ", strings.Where(x => !string.IsNullOrWhiteSpace(x))),
                        value = strings,
                        displayAtTheTop = cf.ShowAtTheTop
                    });
                }
            }
        }
        return viewCustomFields;
    }

    /// <summary>
    /// Writes only the document body, with no toolbar, styles or attachments. InnerGet2 uses it
    /// when ContentOnly is set. When GetAndProcessViewData returns null, nothing at all is written.
    /// </summary>
    internal override void GetHtml()
    {
        View.ViewData viewData = this.GetAndProcessViewData();

        if (viewData == null)
        {
            return;
        }

        string title = viewData.title ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(viewData.reference))
        {
            title += " " + viewData.reference;
        }
        title = title.Trim();

        string subject = title;

        if (viewData.recipient != null && !string.IsNullOrWhiteSpace(viewData.recipient.name))
        {
            subject += " - " + viewData.recipient.name;
        }

        Guid theme = this.GetTheme();

        // This path checks for the Guid.Empty sentinel directly. Any other theme value is rendered
        // through DotLiquid.
        if (theme == Guid.Empty)
        {
            this.GenericTemplate2(viewData);
        }
        else
        {
            // The view data is wrapped as a DotLiquid Hash, so templates reach its members by
            // name, such as business.name or table.rows.
            DotLiquid.Hash m = DotLiquid.Hash.FromAnonymousObject(viewData);
            string template = string.Empty;
            // A theme key with no stored Theme leaves the template text empty, so an empty string
            // is rendered instead of falling back to GenericTemplate2.
            Theme o2 = ApplicationData.Get(this.FileID).SingleOrDefault<Theme>(theme);
            if (o2 != null)
            {
                template = o2.Template;
            }
            DotLiquid.Template liquidTemplate = DotLiquid.Template.Parse(template);
            // Rendering uses the current thread culture, so template-side number and date
            // formatting follows the request's culture. CustomFilters are registered so that
            // templates can use the project's own filters.
            DotLiquid.RenderParameters rp = new(System.Threading.Thread.CurrentThread.CurrentCulture);
            rp.LocalVariables = m;
            rp.Filters = [typeof(CustomFilters)];
            base.Write(liquidTemplate.Render(rp));
        }
    }

    /// <summary>
    /// Handles the full view page. It calls GetAndProcessViewData first. It then writes, in order:
    /// print CSS; the toolbar with edit, copy-to, email, custom and navigation controls; the
    /// optional journal table; the document body from a theme or GenericTemplate2; links to the
    /// theme's attachments; the attachments footer; and the embedded script.
    /// </summary>
    protected override void InnerGet2()
    {
        // When ContentOnly is set, the page shell is skipped and only the rendered document body
        // is returned.
        if (this.ContentOnly == true)
        {
            this.GetHtml();
            return;
        }

        View.ViewData viewData = this.GetAndProcessViewData();

        // A missing object, for example one that was deleted, sends the user back to the handler
        // named in the referrer. If there is none, the user goes to the business start page. No
        // part of the page is written.
        if (viewData == null)
        {
            HttpHandler httpHandler = this.GetHttpHandlerFromReferrer();
            if (httpHandler == null)
            {
                this.Response.Redirect(new TwoAccountsInit
                {
                    FileID = this.FileID
                }.ToUrl());
            }
            else
            {
                this.Response.Redirect(httpHandler.ToUrl());
            }
            return;
        }

        // The heading is the document title followed by its reference, trimmed. The email subject
        // also appends the recipient name. For example, the title "Invoice", reference "42" and
        // recipient "Acme" give "Invoice 42" and "Invoice 42 - Acme".
        string title = viewData.title ?? string.Empty;

        if (!string.IsNullOrWhiteSpace(viewData.reference))
        {
            title += " " + viewData.reference;
        }
        title = title.Trim();

        string subject = title;

        if (viewData.recipient != null && !string.IsNullOrWhiteSpace(viewData.recipient.name))
        {
            subject += " - " + viewData.recipient.name;
        }

        // One Hash is built and shared by the email subject and body renders and the theme body
        // render, so all three see the same variables.
        DotLiquid.Hash m = DotLiquid.Hash.FromAnonymousObject(viewData);

        // This view's own URL is passed as Referrer to every form and list it links to, so those
        // pages can return here.
        string referrerButBase64 = this.ToUrl();

        // Base styles for the printable area, plus print-only rules. The print rules hide panel
        // headings and buttons, remove panel chrome, force black text and links, and give report
        // tables full width with borders drawn through the overline and underline classes.
        using (Style())
        {
            Write("#printable-content table { width: 100%; border-collapse: separate }");
            Write("#printable-content td, #printable-content th { padding: 0px; vertical-align: top; font-weight: normal }");
            Write("#printable-content * { border-width: 0px; border-color: #000; border-style: solid }");
            Write(@"@media print {

.panel-default > .panel-heading { display: none; }
.print-display-none { display: none  !important }
.print-reset, .well, .panel { padding: 0 !important; margin: 0 !important; border: none !important; background: none !important; box-shadow: none !important; float: none !important }

div.content { float: none !important }
div.blank { color: #ccc }

body { padding: 0; margin: 0; font-size: 10pt; font-family: sans-serif; line-height: 125%; background: none !important; }
table { font-size: 10pt; font-family: sans-serif; line-height: 125% }

/*span { color: #000 }*/
a { color: #000; text-decoration: none }
.btn { display: none; }

h1 { color: #000 }
h2 { color: #000 }
h3 { color: #000 }

h1, h2, h3 { font-weight: bold; }

hr { border-color: #000 }

.float-left { float: none !important }
.float-right { float: none !important }

table.report { width: 100% !important; border-collapse: collapse !important }
table.report th { background-color: #fff; color: #000; padding: 5px }
table.report td { background-color: #fff; color: #000; padding: 5px }

table.report tr.overline td, table.report td.overline, table.report tr.overline th { border-top: 1px solid #000; }
table.report tr.underline td, table.report tr.underline th, table.report td.underline { border-bottom: 1px solid #000 }
}");
        }

        // Print-only logical alignment and border classes. text-start, text-end, border-start and
        // border-end are mapped to physical left and right according to the current language's
        // direction, so the same class names work for right-to-left languages.
        using (Style())
        {
            Write("@media print {");
            Write("table { border-collapse: separate; border-spacing: 0; font-family: 'Helvetica Neue', Helvetica, Arial, sans-serif; }");
            Write(".text-left { text-align: left }");
            Write(".text-right { text-align: right }");
            Write(".text-center { text-align: center }");
            if (TwoAccountsWebdotNet.Globalization.Languages.IsRightToLeft())
            {
                Write(".text-start { text-align: right }");
                Write(".text-end { text-align: left }");
                Write(".border-start { border-right: 1px solid #000 }");
                Write(".border-end { border-left: 1px solid #000 }");
            }
            else
            {
                Write(".text-start { text-align: left }");
                Write(".text-end { text-align: right }");
                Write(".border-start { border-left: 1px solid #000 }");
                Write(".border-end { border-right: 1px solid #000 }");
            }
            Write("}");
        }

        using (Div(@class: "panel panel-default"))
        {
            using (Div(@class: "box-shadow-inset panel-heading"))
            {
                using (Div(@class: "flex items-center flex-wrap space-x-4 rtl:space-x-reverse print:hidden"))
                {
                    using (Header())
                    {
                        Write(System.Net.WebUtility.HtmlEncode(title));
                    }
                }

                // The print:hidden class keeps this separator, and the heading above it, out of
                // printed output.
                Hr(style: "margin-bottom: 15px;", @class: "print:hidden");

                using (Table(style: "border-collapse: separate; width: 100%"))
                {
                    using (Tr())
                    {
                        using (Td(style: "border-right: 0px solid #ddd; padding-right: 0px; width: 1px; white-space: nowrap"))
                        {
                            // The edit form also drives the Inline edit, History and Clone
                            // buttons. Subclasses that return null from GetEditHandler show none
                            // of them.
                            Form httpHandler = this.GetEditHandler();
                            if (httpHandler != null)
                            {
                                {
                                    // Referrer is set before the first ToUrl call, so the Edit
                                    // link and the inline edit link both return to this view after
                                    // saving.
                                    httpHandler.Referrer = referrerButBase64;
                                    using (A(httpHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Edit); }
                                    // JavaScript run inside the edit iframe after it loads. It
                                    // appends a dash and the localized inline-edit label to the
                                    // text of the first child of the first element with the
                                    // classes flex and justify-between, and it makes the second
                                    // child's text transparent.
                                    string inLine = $"iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText = iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[0].innerText + \" \u2060— {TwoAccountsWebdotNet.Globalization.Strings.InLineEdit}\"; iframeEditHtml.getElementsByClassName('flex justify-between')[0].childNodes[1].style.color = 'transparent' ;";


                                    // Writes the inline edit modal's styles and script. showModal
                                    // and hideModal toggle the modal with a fade. On load,
                                    // onMyFrameLoad removes print:hidden elements and delete links
                                    // matched by their localized text inside the iframe, and
                                    // disables the iframe's context menu. It also hides this
                                    // page's copy-to buttons, the navigation controls marked
                                    // border-start-none, and the attachment bar. hideModal shows
                                    // them again.
                                    Write($"<style> #modalEdit {{ position: fixed; left: 10%; top: 10%; height: 530px; width: 80%; background-color: white; display: none; border: solid; border-width: 10px; border-radius: 12px; border-color: #484578a3; }} .close {{ position: absolute; right: 15px; top: 0px; background-color: white; border-radius: 50%; border: 1px solid black; text-align: center; }} iframe {{ width: 100%; height: 100%; }} </style> <script> function showModal() {{ /* $('#modalEdit').show(700); */ $('#modalEdit').fadeToggle('slow'); }} function hideModal() {{ /* $('#modalEdit').hide(700); */ $('#modalEdit').fadeToggle('slow'); Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) {{ if (element.innerText== 'Copy to' || element.innerText == 'অনুলিপি' || element.innerText == 'Mushak') {{ element.style.display = 'block' }} }}); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) {{ element.parentNode.style.display = 'block' }}); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {{element.parentElement.parentElement.style.display = 'block' }}); }} function onMyFrameLoad() {{ var iframeEdit = document.getElementById('myIFrame'); var iframeEditHtml = iframeEdit.contentDocument || iframeEdit.contentWindow.document; /* inLine html */ Array.from(iframeEditHtml.getElementsByClassName('print:hidden')).forEach( function(element, index, array) {{ element.remove() }} );{inLine}; /* dlt btn */ Array.from(iframeEditHtml.getElementsByTagName('a')).forEach(function (element, index, array) {{ if (element.innerText== 'Delete' || element.innerText== 'মুছুন') {{ element.remove()}} }}); window.frames['myIFrame'].contentDocument.oncontextmenu = function(){{ return false; }}; Array.from(document.getElementsByTagName('button')).forEach(function (element, index, array) {{ if (element.innerText== 'Copy to' || element.innerText== 'অনুলিপি') {{ element.style.display = 'none' }} }}); Array.from(document.getElementsByClassName('border-start-none')).forEach(function (element, index, array) {{ element.parentNode.style.display = 'none' }}); Array.from(document.getElementsByClassName('fa-paperclip')).forEach(function (element, index, array) {{element.parentElement.parentElement.style.display = 'none' }}); }} </script>");
                                    Script("resources/jquery/jquery-1-8-2-min.js");
                                    // The iframe's name matches the target attribute of the inline
                                    // edit link below, so clicking that link loads the edit form
                                    // into the modal instead of navigating the page.
                                    Write("<div id=\"modalEdit\"> <div class=\"close\" onClick=\"hideModal()\">&times;</div> <iframe name=\"modal_Edit\" src=\"\" onload=\"onMyFrameLoad(this)\" id=\"myIFrame\"></iframe> </div>");
                                    string onclick = $"<a href=\"{httpHandler.ToUrl()}\" class=\"btn btn-sm btn-default\" style=\"font-weight: bold;margin-right: 5px;\" target=\"modal_Edit\" onclick=\"showModal()\">{TwoAccountsWebdotNet.Globalization.Strings.InLineEdit}</a>";
                                    Write(onclick);
                                    // History is linked for the current Key. It uses the same
                                    // referrer as the other toolbar links.
                                    using (A(new History { FileID = this.FileID, Object = this.Key, Referrer = referrerButBase64 }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
                                    {
                                        Write(TwoAccountsWebdotNet.Globalization.Strings.History);
                                    }

                                    if (httpHandler != null)
                                    {
                                        // The same form instance is reused for cloning. Its former
                                        // Key moves to Clone, Key is cleared, and Referrer becomes
                                        // this view's own referrer. This must come after the Edit
                                        // and inline edit URLs are built, because those URLs need
                                        // the original Key.
                                        httpHandler.Clone = httpHandler.Key; httpHandler.Key = null; httpHandler.Referrer = this.Referrer;
                                        {
                                            using (A(httpHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Clone); }
                                        }
                                    }
                                }
                            }

                            // The copy-to options are trimmed to the tabs the business has
                            // switched on. Hidden receipts or payments tabs remove those entries,
                            // and hidden sales or purchase invoice tabs remove the matching
                            // recurring invoice entries.
                            CopyToOptions copyToOptions = this.GetCopyToOptions();

                            if (copyToOptions.Any)
                            {
                                // GetTabs(true) supplies the tab visibility used both for this
                                // trimming and for each sales and purchase entry inside the
                                // dropdown.
                                TabsExtensions.Collection tabs = this.GetTabs(true);

                                if (!tabs.Receipts.Visible)
                                {
                                    copyToOptions.Receipts = false;
                                }

                                if (!tabs.Payments.Visible)
                                {
                                    copyToOptions.Payments = false;
                                }

                                if (!tabs.SalesInvoices.Visible)
                                {
                                    copyToOptions.RecurringSalesInvoices = false;
                                }

                                if (!tabs.PurchaseInvoices.Visible)
                                {
                                    copyToOptions.RecurringPurchaseInvoices = false;
                                }

                                // Checked again after trimming. If every enabled flag was cleared
                                // by a hidden tab, no dropdown button is drawn.
                                if (copyToOptions.Any)
                                {
                                    using (Div(@class: "btn-group"))
                                    {
                                        // The argument "toggle=dropdown" makes this button open
                                        // the dropdown list that follows.
                                        using (Button(null, null, "btn btn-default dropdown-toggle btn-sm", null, "font-weight: bold; margin-right: 5px", null, null, null, null, null, "toggle=dropdown"))
                                        {
                                            Write(TwoAccountsWebdotNet.Globalization.Strings.CopyTo);

                                            using (Span(@class: "caret", style: "margin-left: 5px")) { }
                                        }

                                        using (Ul(@class: "dropdown-menu"))
                                        {
                                            if (copyToOptions.JournalEntries)
                                            {
                                                using (Li())
                                                {
                                                    // Each entry opens a new form with Source set to
                                                    // this object's Key, so the new record starts from
                                                    // this one. The shared referrer brings the user back
                                                    // here.
                                                    using (A(new JournalEntryForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewJournalEntry);
                                                    }
                                                }
                                            }

                                            if (copyToOptions.Receipts)
                                            {
                                                using (Li())
                                                {
                                                    using (A(new ReceiptForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewReceipt);
                                                    }
                                                }
                                            }

                                            if (copyToOptions.Payments)
                                            {
                                                using (Li())
                                                {
                                                    using (A(new PaymentForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewPayment);
                                                    }
                                                }
                                            }

                                            // The sales and purchase group is filtered per tab. A
                                            // divider between sales and purchase entries is added
                                            // only if at least one sales entry was shown.
                                            if (copyToOptions.SalesAndPurchases)
                                            {
                                                if (tabs.SalesQuotes.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new SalesQuoteForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewSalesQuote);
                                                        }
                                                    }
                                                }

                                                if (tabs.SalesOrders.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new SalesOrderForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewSalesOrder);
                                                        }
                                                    }
                                                }

                                                if (tabs.SalesInvoices.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new SalesInvoiceForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewSalesInvoice);
                                                        }
                                                    }
                                                }

                                                if (tabs.DeliveryNotes.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new DeliveryNoteForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewDeliveryNote);
                                                        }
                                                    }
                                                }

                                                if (tabs.CreditNotes.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new CreditNoteForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewCreditNote);
                                                        }
                                                    }
                                                }

                                                if (tabs.SalesQuotes.Visible || tabs.SalesOrders.Visible || tabs.SalesInvoices.Visible || tabs.DeliveryNotes.Visible || tabs.CreditNotes.Visible)
                                                {
                                                    using (Li(@class: "divider")) { }
                                                }

                                                if (tabs.PurchaseQuotes.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new PurchaseQuoteForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewPurchaseQuote);
                                                        }
                                                    }
                                                }

                                                if (tabs.PurchaseOrders.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new PurchaseOrderForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewPurchaseOrder);
                                                        }
                                                    }
                                                }

                                                if (tabs.PurchaseInvoices.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new PurchaseInvoiceForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewPurchaseInvoice);
                                                        }
                                                    }
                                                }

                                                if (tabs.GoodsReceipts.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new GoodsReceiptForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewGoodsReceipt);
                                                        }
                                                    }
                                                }

                                                if (tabs.DebitNotes.Visible)
                                                {
                                                    using (Li())
                                                    {
                                                        using (A(new DebitNoteForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                        {
                                                            Write(TwoAccountsWebdotNet.Globalization.Strings.NewDebitNote);
                                                        }
                                                    }
                                                }
                                            }

                                            // Recurring entries each get their own leading
                                            // divider. With several enabled, they appear as
                                            // separate blocks in the fixed order written below.
                                            if (copyToOptions.RecurringPayments)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringPaymentForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringPayment);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringReceipts)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringReceiptForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringReceipt);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.InterAccountTransfers)
                                            {
                                                using (Li())
                                                {
                                                    using (A(new InterAccountTransferForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewInterAccountTransfer);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringInterAccountTransfers)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringInterAccountTransferForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringInterAccountTransfer);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringSalesQuotes)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringSalesQuoteForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringSalesQuote);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringSalesOrders)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringSalesOrderForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringSalesOrder);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringSalesInvoices)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringSalesInvoiceForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringSalesInvoice);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringPurchaseOrders)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringPurchaseOrderForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringPurchaseOrder);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringPurchaseInvoices)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringPurchaseInvoiceForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringPurchaseInvoice);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.Payslips)
                                            {
                                                using (Li())
                                                {
                                                    using (A(new PayslipForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewPayslip);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringPayslips)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringPayslipForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringPayslip);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.RecurringJournalEntries)
                                            {
                                                using (Li(@class: "divider")) { }

                                                using (Li())
                                                {
                                                    using (A(new RecurringJournalEntryForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewRecurringJournalEntry);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.Themes)
                                            {
                                                using (Li())
                                                {
                                                    using (A(new ThemeForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewTheme);
                                                    }
                                                }
                                            }
                                            if (copyToOptions.BillableTime)
                                            {
                                                using (Li())
                                                {
                                                    using (A(new BillableTimeEntryForm { FileID = this.FileID, Source = Key, Referrer = referrerButBase64 }.ToUrl()))
                                                    {
                                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewBillableTime);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The custom button is requested once. Its presence changes the style of
                        // the email cell as well as adding a cell of its own.
                        CustomButton customButton = this.GetCustomButton();
                        using (Td(style: "border-left: 0px solid #fff; padding-left: 0px; width: 1px; white-space: nowrap" + (customButton != null ? "; border-right: 0px solid #ddd" : string.Empty)))
                        {
                            IEmailTemplate emailTemplate = this.GetEmailTemplate();
                            // The email subject defaults to the title and reference. If an email
                            // template exists, its subject replaces this default, even when the
                            // template subject is null and so becomes an empty string.
                            string emailTemplateSubject = (viewData.title + " " + viewData.reference).Trim();
                            string emailTemplateBody = string.Empty;
                            if (emailTemplate != null)
                            {
                                // GetMergeFields is called before the subject and body are read.
                                emailTemplate.GetMergeFields();
                                try
                                {
                                    // The subject and body are parsed and rendered separately,
                                    // each with its own catch. A syntax error in one shows the
                                    // parser message as the text of that part and leaves the other
                                    // part unaffected. No custom filters are registered for these
                                    // renders.
                                    emailTemplateSubject = emailTemplate.GetSubject() ?? string.Empty;
                                    DotLiquid.Template liquidTemplate = DotLiquid.Template.Parse(emailTemplateSubject);
                                    DotLiquid.RenderParameters rp2 = new(System.Threading.Thread.CurrentThread.CurrentCulture);
                                    rp2.LocalVariables = m;
                                    emailTemplateSubject = liquidTemplate.Render(rp2);
                                }
                                catch (DotLiquid.Exceptions.SyntaxException ex)
                                {
                                    emailTemplateSubject = ex.Message;
                                }
                                try
                                {
                                    emailTemplateBody = emailTemplate.GetBody() ?? string.Empty;
                                    DotLiquid.Template liquidTemplate = DotLiquid.Template.Parse(emailTemplateBody);
                                    DotLiquid.RenderParameters rp2 = new(System.Threading.Thread.CurrentThread.CurrentCulture);
                                    rp2.LocalVariables = m;
                                    emailTemplateBody = liquidTemplate.Render(rp2).Trim();
                                }
                                catch (DotLiquid.Exceptions.SyntaxException ex)
                                {
                                    emailTemplateBody = ex.Message;
                                }
                            }
                            // The rendered template subject, the plain heading-based subject, the
                            // recipient's email, the rendered body and this object's Key are
                            // passed on to produce the email buttons.
                            this.PrintEmailButtons(emailTemplateSubject, subject, viewData.recipient.email, emailTemplateBody, this.Key);
                        }
                        if (customButton != null)
                        {
                            using (Td(style: "border-left: 0px solid #fff; padding-left: 0px; width: 1px; white-space: nowrap"))
                            {
                                if (customButton.HttpHandler != null)
                                {
                                    // Referrer is assigned only when a handler is present. ToUrl
                                    // is then called on HttpHandler in either case.
                                    customButton.HttpHandler.Referrer = referrerButBase64;
                                }
                                {
                                    using (A(customButton.HttpHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) { Write(customButton.Name); }
                                }
                            }
                        }
                        // Record navigation appears only when the view was opened with Position,
                        // MaxPosition and a Referrer. These come from a list page that passes the
                        // current row number and the row count.
                        using (Td(style: "padding-left: 10px; text-align: right; white-space: nowrap"))
                        {
                            if (this.Position.HasValue)
                            {
                                if (this.MaxPosition.HasValue)
                                {
                                    if (this.Referrer != null)
                                    {
                                        // The border-start-none and border-end-none classes join
                                        // neighbouring buttons into pairs. The side whose corners
                                        // are squared flips for right-to-left languages. The
                                        // inline edit script also uses the border-start-none class
                                        // to hide and restore these controls.
                                        using (Style())
                                        {
                                            if (!TwoAccountsWebdotNet.Globalization.Languages.IsRightToLeft())
                                            {
                                                Write(".border-start-none { border-left: none; border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
                                                Write(".border-end-none { border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
                                            }
                                            else
                                            {
                                                Write(".border-start-none { border-right: none; border-bottom-right-radius: 0px; border-top-right-radius: 0px }");
                                                Write(".border-end-none { border-bottom-left-radius: 0px; border-top-left-radius: 0px }");
                                            }
                                        }

                                        string referrer = this.Referrer;

                                        if (!string.IsNullOrWhiteSpace(referrer))
                                        {
                                            // The referrer is read as a handler path plus a query
                                            // string. The text before '?', minus its first
                                            // character, is the handler name. The text after
                                            // "&Array=" up to the next '&' is the serialized
                                            // handler state. For example,
                                            // "/name?x=1&Array=DATA&y=2" gives the name "name" and
                                            // the data "DATA".
                                            string[] parts = referrer.Split('?');

                                            string name = parts[0].Substring(1);
                                            string data = referrer.Split("&Array=")[1].Split("&")[0];

                                            if (Assembly.ContainsHttpHandler(name))
                                            {
                                                Type t = Assembly.GetHttpHandlerType(name);

                                                if (t != null)
                                                {
                                                    // The referring handler is rebuilt from its
                                                    // serialized state, so that changing only its
                                                    // Redirect value yields links that open the
                                                    // neighbouring rows of the same list, with the same
                                                    // filters.
                                                    object x = Serialization.Deserialize2(t, data);

                                                    // Table referrers use 1-based positions. With
                                                    // Position 3 and MaxPosition 10, the four links go
                                                    // to rows 1, 2, 4 and 10, and the counter reads "3 /
                                                    // 10". First and previous are disabled at Position 1
                                                    // or below, and next and last at MaxPosition or
                                                    // above.
                                                    if (x is Table)
                                                    {
                                                        Table table = x as Table;

                                                        table.Redirect = 1;
                                                        using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position.Value <= 1 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-step-backward"); }

                                                        table.Redirect = this.Position.Value - 1;
                                                        using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position.Value <= 1 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-backward"); }

                                                        // The position and count are formatted with N0 in
                                                        // the current culture, so large counts get group
                                                        // separators, for example "1,204".
                                                        using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px")) { Write($"{this.Position.Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture)} / {this.MaxPosition.Value.ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture)}"); }

                                                        table.Redirect = this.Position.Value + 1;
                                                        using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position.GetValueOrDefault() >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-forward"); }

                                                        table.Redirect = this.MaxPosition.Value;
                                                        using (A(table.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position.Value >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-step-forward"); }
                                                    }
                                                    else if (t.GetField("Redirect") != null)
                                                    {
                                                        // Other handlers are accepted only if they declare a
                                                        // Redirect field. The state is deserialized again,
                                                        // and only BusinessTemplate results get navigation
                                                        // buttons.
                                                        x = Serialization.Deserialize2(t, data);

                                                        if (x is BusinessTemplate)
                                                        {
                                                            BusinessTemplate businessTemplate = x as BusinessTemplate;

                                                            // Redirect is set through FastMember by name,
                                                            // because BusinessTemplate does not expose it as a
                                                            // typed member. The field was only found by
                                                            // reflection.
                                                            FastMember.ObjectAccessor accessor = FastMember.ObjectAccessor.Create(businessTemplate);
                                                            accessor["Redirect"] = 0;
                                                            // This branch uses 0-based positions. First and
                                                            // previous are disabled at Position 0, and the
                                                            // counter adds one to both numbers. For example,
                                                            // Position 2 and MaxPosition 9 read "3 / 10".
                                                            using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position.Value <= 0 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-step-backward"); }

                                                            accessor["Redirect"] = this.Position.Value - 1;
                                                            using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position.Value <= 0 ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-backward"); }

                                                            using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px")) { Write($"{(this.Position.Value + 1).ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture)} / {(this.MaxPosition.Value + 1).ToString("N0", System.Threading.Thread.CurrentThread.CurrentCulture)}"); }

                                                            accessor["Redirect"] = this.Position.Value + 1;
                                                            using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-end-none" + (this.Position.GetValueOrDefault() >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-forward"); }

                                                            accessor["Redirect"] = this.MaxPosition;
                                                            using (A(businessTemplate.ToUrl(), @class: "btn btn-default btn-sm border-start-none" + (this.Position.Value >= this.MaxPosition ? " disabled" : ""), style: "font-weight: bold; min-width: 60px")) { I(@class: "fas fa-step-forward"); }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The theme is read again for the body. A missing theme, or blank template text, falls
            // back to GenericTemplate2 at the render step.
            Guid theme = this.GetTheme();

            string template = ApplicationData.Get(this.FileID).SingleOrDefault<Theme>(theme)?.Template;

            string containerClass = "p-0 bg-neutral-100 border border-neutral-200 border-b-0 print:bg-transparent";
            containerClass += " lg:p-8 lg:flex lg:shadow-inner print:lg:shadow-none";
            containerClass += " dark:shadow-none dark:border-slate-700 dark:bg-slate-800";
            containerClass += " print:shadow-none print:p-0 print:border-0 lg:print:p-0";

            using (Div(@class: containerClass))
            {
                // Collects attachments whose Object is the theme's key, not this document's. They
                // are listed as view links under the rendered document. Attachments without an
                // Object are excluded.
                Attachment[] attachments = ApplicationData.Get(this.FileID).OfType<Attachment>().Where(x =>
                {
                    Guid? x2 = x.Object;
                    if (!x2.HasValue)
                    {
                        return false;
                    }

                    return x2.GetValueOrDefault() == theme;
                }).ToArray();

                using (Div(style: "overflow: overlay; width: -webkit-fill-available; width: -moz-available; width: -ms-available; width: -o-available;"))
                {
                    // The object is fetched without a type argument, so the pattern test below
                    // works on its runtime type.
                    TwoAccountsWebdotNet.Model.Object o = ApplicationData.Get(this.FileID).SingleOrDefault(this.Key);

                    // The journal toggle is offered only for transactions that post to the general
                    // ledger, and never on the four customer and supplier statement views, even
                    // when they pass such an object.
                    if (o is Transaction transaction && transaction.IsGeneralLedgerTransaction() && !(this is CustomerStatementUnpaidInvoicesView) && !(this is CustomerStatementsTransactionsView) && !(this is SupplierStatementsUnpaidInvoicesView) && !(this is SupplierStatementsTransactionsView))
                    {

                        using (Div(@class: "print:hidden flex space-x-2 rtl:space-x-reverse mb-4"))
                        {
                            // A shallow copy of this view is used to build the toggle URL, so this
                            // view's own DebitCreditView value stays unchanged. The link always
                            // points to the copy with DebitCreditView set to true.
                            BaseView view1 = (BaseView)MemberwiseClone();

                            view1.DebitCreditView = false;

                            string commonClass = "btn btn-default btn-sm py-2 px-4 rounded-lg shadow border font-bold hover:no-underline hover:text-black text-black bg-white";
                            string base2 = "py-2 px-4 rounded-lg shadow border font-bold hover:no-underline hover:text-black text-neutral-400 text-shadow shadow-inner bg-neutral-50 hover:bg-white";

                            view1.DebitCreditView = true;

                            using (A(view1.ToUrl(), @class: commonClass, style: "text-shadow: none;font-weight: bolder;font-size: 13px")) { Write("Journal Entry"); }

                            if (this.DebitCreditView == true)
                            {
                                using (Span(style: "font-weight: bolder;font-size: 10px;text-shadow: none;font-weight: bolder;font-size: 10px;text-shadow: none;padding: 9px;background: white;border-radius: 10px")) { Write("Journal transactions are as follows."); }

                            }
                        }
                    }
                    using (Div(@class: "lg:border lg:shadow lg:rounded-lg bg-white lg:print:border-0 lg:print:shadow-none lg:min-w-[800px]", style: "font-size: 12px"))
                    {

                        // When DebitCreditView is on, a journal of the transaction's general
                        // ledger postings is drawn above the normal document body. It is grouped
                        // by date and shows debit and credit totals.
                        if (this.DebitCreditView == true)
                        {
                            using (Div(style: "padding: 30px"))
                            {
                                // The cast succeeds only for transactions. The journal branch
                                // depends on DebitCreditView having been set through the toggle
                                // above, which appears only for general ledger transactions.
                                Transaction t = ApplicationData.Get(this.FileID).SingleOrDefault<T>(this.Key) as Transaction;

                                using (Div(@class: "pb-8 text-center", style: "font-size: 16px; line-height: 16px; font-weight: bold"))
                                {
                                    Write(System.Net.WebUtility.HtmlEncode(viewData.business.name));
                                }
                                using (Div(@class: "pb-8 text-center", style: "font-size: 24px; line-height: 24px; font-weight: bold"))
                                {
                                    Write(TwoAccountsWebdotNet.Globalization.Strings.TransactionJournal);
                                }
                                using (Div(@class: "pb-8 text-center", style: "font-size: 16px; line-height: 16px; font-weight: bold"))
                                {
                                    Write(System.Net.WebUtility.HtmlEncode(t.GetTransactionName()));
                                }

                                BaseCurrency baseCurrency = ApplicationData.Get(this.FileID).Single<BaseCurrency>();

                                GeneralLedgerTransaction[] transactions = t.GetGeneralLedgerTransactions(ApplicationData.Get(this.FileID));
                                // The currency is taken from the first posting that is not cost of
                                // goods sold. When it is not the base currency, extra columns show
                                // foreign-currency debit and credit and the exchange rate, and a
                                // header row groups the columns under foreign and base currency
                                // captions.
                                Currency transactionCurrency = transactions.Where(x => !x.IsCostOfGoodsSold).FirstOrDefault()?.TransactionCurrency;

                                using (Table(@class: "w-full table-striped table-hover"))
                                {
                                
                                    if (!(transactionCurrency is BaseCurrency))
                                    {
                                        using (Tr())
                                        {
                                            using (Td(@class: null)) { }
                                            using (Td(@class: null)) { }

                                            if (!(transactionCurrency is BaseCurrency))
                                            {
                                                using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;", colspan: 2))
                                                {
                                                    Write(TwoAccountsWebdotNet.Globalization.Strings.ForeignCurrency);
                                                }
                                                using (Td(@class: null)) { }
                                            }

                                            using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;", colspan: 2))
                                            {
                                                Write(TwoAccountsWebdotNet.Globalization.Strings.BaseCurrency);
                                            }
                                        }
                                    }

                                    // The column header row. The unlabeled second column holds the
                                    // account-currency amount, which is filled only for accounts
                                    // that are not in the base currency.
                                    using (Tr())
                                    {
                                        using (Td(@class: "border-b border-black py-2 px-3 font-bold", style: "border-bottom-width: 1px;")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Account); }

                                        using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;")) { }

                                        if (!(transactionCurrency is BaseCurrency))
                                        {
                                            using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Debit); }
                                            using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Credit); }

                                            using (Td(@class: "border-b border-black py-2 px-3 text-center font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;")) { }
                                        }

                                        using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Debit); }
                                        using (Td(@class: "border-b border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap", style: "border-bottom-width: 1px;")) { Write(TwoAccountsWebdotNet.Globalization.Strings.Credit); }
                                    }

                                    // Postings are grouped by date in ascending order. Each group
                                    // starts with a spacer row and a date row, followed by one row
                                    // per posting with its account indented.
                                    foreach (IGrouping<DateTime, GeneralLedgerTransaction> dateGroup in transactions.GroupBy(x => x.Date).OrderBy(x => x.Key))
                                    {
                                        using (Tr()) { using (Td(colspan: 3)) { Write("&nbsp;"); } }
                                        using (Tr())
                                        {
                                            using (Td(@class: "py-2 px-3 font-bold"))
                                            {
                                                Write(dateGroup.Key.ToLocalShortDisplayString());
                                            }
                                        }

                                        foreach (GeneralLedgerTransaction dateRecord in dateGroup)
                                        {
                                            using (Tr())
                                            {
                                                using (Td(@class: "py-2 px-9"))
                                                {
                                                    Write(System.Net.WebUtility.HtmlEncode(Convert.ToString(dateRecord.Account)));
                                                }

                                                using (Td(@class: "py-2 px-3 text-right w-0 whitespace-nowrap"))
                                                {
                                                    if (!(dateRecord.AccountCurrency is BaseCurrency))
                                                    {
                                                        // The account-currency amount is always shown as a
                                                        // positive value with a short currency symbol. Its
                                                        // sign is not shown here, because the debit and
                                                        // credit columns already express it.
                                                        Write((dateRecord.AccountAmount < 0 ? decimal.Negate(dateRecord.AccountAmount) : dateRecord.AccountAmount).ToCurrencyString(dateRecord.AccountCurrency, CurrencySymbol.Short));
                                                    }
                                                }

                                                if (!(transactionCurrency is BaseCurrency))
                                                {
                                                    using (Td(@class: "py-2 px-3 text-right w-0 whitespace-nowrap"))
                                                    {
                                                        // A positive transaction amount goes in the foreign
                                                        // debit column and a negative one, negated, in the
                                                        // foreign credit column. For example, -250 shows as
                                                        // 250 under credit, and zero shows in neither
                                                        // column.
                                                        if (dateRecord.TransactionAmount > 0)
                                                        {
                                                            Write(dateRecord.TransactionAmount.ToNumberString());
                                                        }
                                                    }
                                                    using (Td(@class: "py-2 px-3 text-right w-0 whitespace-nowrap"))
                                                    {
                                                        if (dateRecord.TransactionAmount < 0)
                                                        {
                                                            Write(decimal.Negate(dateRecord.TransactionAmount).ToNumberString());
                                                        }
                                                    }

                                                    using (Td(@class: "py-2 px-6 text-center w-0 whitespace-nowrap"))
                                                    {
                                                        // The exchange rate is prefixed with ÷ when
                                                        // IsExchangeRateInverse is set, otherwise with ×.
                                                        if (dateRecord.ExchangeRate.HasValue)
                                                        {
                                                            Write(dateRecord.IsExchangeRateInverse ? "÷" : "×");
                                                            Write(" ");
                                                            Write(dateRecord.ExchangeRate.ToNumberString());
                                                        }
                                                    }
                                                }

                                                using (Td(@class: "py-2 px-3 text-right w-0 whitespace-nowrap"))
                                                {
                                                    Write(dateRecord.Debit.ToNumberString());
                                                }
                                                using (Td(@class: "py-2 px-3 text-right w-0 whitespace-nowrap"))
                                                {
                                                    Write(dateRecord.Credit.ToNumberString());
                                                }
                                            }
                                        }
                                    }

                                    using (Tr()) { using (Td(colspan: 3)) { Write("&nbsp;"); } }
                                    using (Tr())
                                    {
                                        if (transactionCurrency is BaseCurrency)
                                        {
                                            using (Td()) { }
                                        }
                                        else
                                        {
                                            using (Td()) { }
                                        }

                                        using (Td()) { }

                                        if (!(transactionCurrency is BaseCurrency))
                                        {
                                            using (Td(@class: "border-y border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap pl-12"))
                                            {
                                                // The foreign totals sum positive amounts for debit
                                                // and the negated negative amounts for credit. For
                                                // example, amounts of 100, 50 and -150 total 150 on
                                                // each side.
                                                Write(transactions.Where(x => x.TransactionAmount > 0).Select(x => x.TransactionAmount).Sum().ToNumberString());
                                            }

                                            using (Td(@class: "border-y border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap pl-12"))
                                            {
                                                Write(transactions.Where(x => x.TransactionAmount < 0).Select(x => decimal.Negate(x.TransactionAmount)).Sum().ToNumberString());
                                            }

                                            using (Td()) { }
                                        }

                                        // Base-currency totals sum only postings that have a
                                        // value. Null debits or credits are skipped rather than
                                        // counted as zero.
                                        using (Td(@class: "border-y border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap pl-12")) { Write(transactions.Where(x => x.Debit.HasValue).Select(x => x.Debit.Value).Sum().ToNumberString()); }
                                        using (Td(@class: "border-y border-black py-2 px-3 text-right font-bold w-0 whitespace-nowrap pl-12")) { Write(transactions.Where(x => x.Credit.HasValue).Select(x => x.Credit.Value).Sum().ToNumberString()); }
                                    }
                                }
                            }
                        }
                        // With no template text, the built-in layout is rendered inside
                        // #printable-content, the container the print CSS above targets.
                        if (String.IsNullOrWhiteSpace(template))
                        {
                            using (Div(style: "padding: 30px"))
                            {
                                using (Div(id: "printable-content"))
                                {
                                    this.GenericTemplate2(viewData);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                using (Div(id: "printable-content"))
                                {
                                    // The theme template is parsed and rendered on every request,
                                    // with the culture and custom filters set as in GetHtml. Any
                                    // exception is caught below and shown in place of the
                                    // document.
                                    DotLiquid.Template liquidTemplate = DotLiquid.Template.Parse(template);
                                    DotLiquid.RenderParameters rp2 = new(System.Threading.Thread.CurrentThread.CurrentCulture);
                                    rp2.LocalVariables = m;
                                    rp2.Filters = [typeof(CustomFilters)];
                                    Write(liquidTemplate.Render(rp2));
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions from rendering are written out as HTML-encoded text
                                // in a styled block, so a broken template produces a visible error
                                // instead of a failed page.
                                using (Table())
                                {
                                    using (Tr())
                                    {
                                        using (Td())
                                        {
                                            using (Pre(style: "margin: 0; padding: 15px; background-color: #fff8e8; border-left: 4px solid #ff6b6b; font-family: 'Consolas', 'Monaco', monospace; color: #333; box-shadow: 0 2px 8px rgba(0,0,0,0.1); border-radius: 0 4px 4px 0; line-height: 1.5;"))
                                            {
                                                Write(System.Net.WebUtility.HtmlEncode(e.ToString()));
                                            }
                                        }
                                    }
                                }

                                // The exception is re-thrown only when its inner exception is an
                                // OutOfMemoryException. Every other rendering exception is kept on
                                // the page.
                                if (e.InnerException is OutOfMemoryException)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }

                if (attachments != null && attachments.Length > 0)
                {
                    foreach (Attachment attachment in attachments)
                    {
                        using (A(new Attachments.ViewAttachment { FileID = this.FileID, Key = attachment.Key }.ToUrl(), @class: "btn btn-default btn-xs", style: "margin-right: 5px"))
                        {
                            Write(System.Net.WebUtility.HtmlEncode(attachment.Name));
                        }
                    }
                }
            }

            // jQuery is included here as well as in the inline edit block, for the attachment
            // handling and the embedded script at the end.
            Script("resources/jquery/jquery-1-8-2-min.js");

            // The attachment panel styles make the file input invisible and stretch it over the
            // New attachment button, so clicking the button opens the file picker.
            if (this.CanHaveAttachments())
            {
                using (Style())
                {
                    Write("#attachments div.btn-group { margin-left: 0px; margin-right: 10px; margin-top: 2px; margin-bottom: 2px }");
                    Write("#attachments img { margin-top: -1px; margin-left: 10px }");
                    Write(".btn-file { position: relative; overflow: hidden; }");
                    Write(".btn-file input[type=file] { position: absolute; top: 0; right: 0; min-width: 100%; min-height: 100%; font-size: 100px; text-align: right; filter: alpha(opacity=0); opacity: 0; outline: none; background: white; cursor: inherit; display: block; }");
                }

                using (Div(@class: "panel-footer print:hidden"))
                {
                    using (Table(style: "border-collapse: separate"))
                    {
                        using (Tr())
                        {
                            // Permissions are checked against the namespace of the concrete view
                            // type. Viewing attachments needs no check, while deleting and
                            // uploading are each gated.
                            UserPermissions userPermissions = this.GetCurrentUserPermissions(this.FileID);

                            using (Td(style: "padding-right: 10px")) { I(@class: "fas fa-paperclip", style: "font-size: 16px; color: #ccc"); }

                            using (Td(style: "border-right: 1px solid #ddd; padding-right: 5px"))
                            {
                                using (Div("attachments", @class: "btn-toolbar"))
                                {
                                    // This document's own attachments are listed by name in
                                    // alphabetical order. Each has a view button, which carries
                                    // the attachment key and its view URL, and a remove button.
                                    foreach (Attachment attachment in ApplicationData.Get(this.FileID).OfType<Attachment>().Where(x =>
                                    {
                                        Guid? x2 = x.Object;
                                        if (!x2.HasValue)
                                        {
                                            return false;
                                        }

                                        return x2.GetValueOrDefault() == this.Key;
                                    }).OrderBy(x => x.Name))
                                    {
                                        using (Div(@class: "btn-group btn-group-xs"))
                                        {
                                            using (Button(@class: "btn btn-default x-btn-view-attachment", value: attachment.Key.ToString(), url: new Attachments.ViewAttachment
                                            {
                                                FileID = this.FileID,
                                                Key = attachment.Key
                                            }.ToUrl()))
                                            {
                                                Write(System.Net.WebUtility.HtmlEncode(attachment.Name));
                                            }

                                            // Without delete permission, a disabled placeholder
                                            // replaces the remove button. continue then skips the
                                            // active remove button for this attachment.
                                            if (!userPermissions.CanDelete(GetType().Namespace))
                                            {
                                                using (Button(@class: "btn btn-default disabled")) { Write("&times;"); }
                                                continue;
                                            }


                                            using (Button(@class: "btn btn-default x-btn-remove-attachment", url: new Attachments.RemoveAttachment { FileID = this.FileID, Key = attachment.Key }.ToUrl()))
                                            {
                                                Write("&times;");
                                            }
                                        }
                                    }
                                }
                            }
                            using (Td(style: "border-left: 1px solid #fff; padding-left: 10px"))
                            {
                                // Without create permission, the New attachment control is shown
                                // as a disabled span with no file input, so no upload can be
                                // started from it.
                                if (!userPermissions.CanCreate(GetType().Namespace))
                                {
                                    using (Span(@class: "btn btn-default btn-sm disabled", style: "font-weight: bold")) { Write(TwoAccountsWebdotNet.Globalization.Strings.NewAttachment);  Write("&nbsp;…"); }
                                }
                                else
                                {
                                    using (Span(@class: "btn btn-default btn-sm btn-file", style: "font-weight: bold"))
                                    {
                                        Write(TwoAccountsWebdotNet.Globalization.Strings.NewAttachment);  Write("&nbsp;…");

                                        // The upload URL, which carries this object's Key as
                                        // Source, is attached to the file input as its url
                                        // attribute.
                                        InputFile("fileupload", null, null, null, null, null, null, null, new[] { new Tuple<string, string>("url", new Attachments.NewAttachment { FileID = this.FileID, Source = this.Key }.ToUrl()) });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            using (Script(false))
            {
                Type type = typeof(View);
                // The script is loaded from an embedded resource named after View's full type name
                // plus ".js". It is inlined only when that resource exists, otherwise nothing is
                // written.
                Stream stream = type.Assembly.GetManifestResourceStream(type.FullName + ".js");
                if (stream != null)
                {
                    using (StreamReader sr = new(stream))
                    {
                        Write(sr.ReadToEnd());
                    }
                }
            }
        }
    }

    /// <summary>
    /// The built-in document layout. It writes one table whose head holds the title, logo,
    /// recipient, fields, business block and the column headers. The body holds the item rows, an
    /// optional column totals row, the totals lines, the lower custom fields, Markdown footers, an
    /// optional status stamp and a hidden timestamp.
    /// </summary>
    private void GenericTemplate2(View.ViewData viewData)
    {
        using (Table(@class: "w-full", style: "border-collapse: collapse"))
        {
            using (THead())
            {
                using (Tr())
                {
                    using (Td(colspan: 99))
                    {
                        // The title and logo share a row. The logo cell is emitted only when a
                        // logo URL exists and is aligned to the end side.
                        using (Table(style: "margin-bottom: 20px; width: 100%"))
                        {
                            using (Td("Title", style: "vertical-align: top"))
                            {
                                using (Div(style: "font-size: 32px; line-height: 32px; font-weight: bold")) { Write(System.Net.WebUtility.HtmlEncode(viewData.title)); }
                            }

                            if (viewData.business.logo != null)
                            {
                                using (Td(style: "text-align: end"))
                                {
                                    Img(viewData.business.logo, style: "max-height: 150px; max-width: 300px; display: inline");
                                }
                            }
                        }

                        // The recipient sits on the start side, the document fields and top custom
                        // fields in the middle, and the business name, address and custom fields
                        // on the end side. Empty spacer cells separate the blocks.
                        using (Table(style: "margin-bottom: 20px; width: 100%"))
                        {
                            using (Td(style: "verical-align: top"))
                            {
                                using (Div(id: "RecipientName", style: "font-weight: bold")) { Write(System.Net.WebUtility.HtmlEncode(viewData.recipient.name)); }
                                // Multi-line addresses are encoded first, and their newlines are
                                // then replaced with <br /> tags. The replacement comes after
                                // encoding so the tags are not escaped.
                                using (Div(id: "recipient-address")) { Write(System.Net.WebUtility.HtmlEncode(viewData.recipient.address ?? string.Empty).Replace("\n", "<br />")); }
                            }

                            using (Td(style: "text-align: end;" + "vertical-align: top;border-bottom-color: black;border-bottom-width: 2px;"))
                            {
                                // Each field's key becomes the id of its value div, so scripts and
                                // styles can address individual values.
                                foreach (View.ViewData.Field field in viewData.fields)
                                {
                                    using (Div(style: "font-weight: bold")) { Write(System.Net.WebUtility.HtmlEncode(field.label)); }
                                    using (Div(field.key, style: "margin-bottom: 10px")) { Write(System.Net.WebUtility.HtmlEncode(field.text)); }
                                }

                                // Only custom fields flagged to display at the top appear here,
                                // and blank ones are skipped. The rest appear below the totals.
                                foreach (View.ViewData.CustomField customField in viewData.custom_fields.Where(x => x.displayAtTheTop))
                                {
                                    if (!string.IsNullOrWhiteSpace(customField.text))
                                    {
                                        using (Div(style: "font-weight: bold")) { Write(System.Net.WebUtility.HtmlEncode(customField.label)); }
                                        using (Div(customField.key, style: "margin-bottom: 10px")) { Write(System.Net.WebUtility.HtmlEncode(customField.text).Replace("\n", "<br />")); }
                                    }
                                }
                            }

                            using (Td(style: "width: 0px")) { }
                            using (Td(style: "width: 0px;" + "border-left-width: 0px;border-left-color: #000;border-left-style: solid")) { }
                            using (Td(style: "width: 20px")) { }

                            using (Td(style: "width: 1px;" + "white-space: nowrap;" + "vertical-align: top;border-bottom-color: black;border-bottom-width: 2px;"))
                            {
                                using (Div(id: "BusinessName", style: "font-weight: bold")) { Write(System.Net.WebUtility.HtmlEncode(viewData.business.name)); }
                                using (Div()) { Write(System.Net.WebUtility.HtmlEncode(viewData.business.address ?? string.Empty).Replace("\n", "<br />")); }

                                // Business custom fields are written as a label followed by the
                                // value in a span, with no blank check.
                                foreach (View.ViewData.CustomField customField in viewData.business.custom_fields)
                                {
                                    using (Div()) { Write(System.Net.WebUtility.HtmlEncode(customField.label)); Write(" "); using (Span(customField.key)) { Write(System.Net.WebUtility.HtmlEncode(customField.text)); } }
                                }
                            }
                        }

                        // The description line is written only when it is not blank.
                        if (!String.IsNullOrWhiteSpace(viewData.description))
                        {
                            using (Div(style: "font-size: 14px; font-weight: bold; margin-bottom: 20px"))
                            {
                                Write(System.Net.WebUtility.HtmlEncode(viewData.description));
                            }
                        }
                    }
                }

                using (Tr())
                {
                    foreach (View.ViewData.Column column in viewData.table.columns)
                    {
                        string columnCss = "font-weight: bold; padding: 5px 10px; border: 1px solid #000";

                        // Header cells take alignment from their column. minWidth shrinks the
                        // column to its content, while nowrap alone fixes it at 80px. When both
                        // are set, minWidth wins.
                        columnCss += "; text-align: " + column.align;

                        if (column.minWidth)
                        {
                            columnCss += "; width: 1px";
                        }
                        else
                        {
                            if (column.nowrap)
                            {
                                columnCss += "; width: 80px";
                            }
                        }

                        using (Td(style: columnCss)) { Write(System.Net.WebUtility.HtmlEncode(column.label)); }
                    }
                }
            }

            using (TBody())
            {
                // Cells are matched to columns by index. Each row's cell count must not exceed the
                // column count, because columns[i] is read for every cell.
                foreach (View.ViewData.Row row in viewData.table.rows)
                {
                    using (Tr())
                    {
                        for (int i = 0; i < row.cells.Count; i++)
                        {
                            View.ViewData.Cell cell = row.cells[i];
                            string rowCss = "padding: 5px 10px; border-left: 1px solid #000; border-right: 1px solid #000";
                            // Body cells repeat the column's alignment and width rules, and also
                            // prevent wrapping. The column label is used as the cell's class.
                            rowCss += "; text-align: " + viewData.table.columns[i].align;
                            if (viewData.table.columns[i].minWidth)
                            {
                                rowCss += "; width: 1px; white-space: nowrap";
                            }
                            else
                            {
                                if (viewData.table.columns[i].nowrap)
                                {
                                    rowCss += "; width: 80px; white-space: nowrap";
                                }
                            }
                            // Null cell text is written as empty. Newlines in the text become <br
                            // /> tags after HTML encoding.
                            using (Td(@class: viewData.table.columns[i].label, style: rowCss)) { Write(System.Net.WebUtility.HtmlEncode(cell.text ?? string.Empty).Replace("\n", "<br />")); }
                        }
                    }
                }

                // A row of blank cells, one per column, with side and bottom borders closes the
                // item area.
                foreach (View.ViewData.Column column in viewData.table.columns)
                {
                    string rowCss = "border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000";
                    using (Td(style: rowCss)) { Write("&nbsp;"); }
                }

                // The column totals row appears only when there is more than one item row and at
                // least one column is flagged total. A single-row table shows no column totals.
                if (viewData.table.rows.Count > 1)
                {
                    if (viewData.table.columns.Any(x => x.total))
                    {
                        using (Tr())
                        {
                            // Columns before the first total column get unbordered blank cells,
                            // and later non-total columns get bordered ones. For example, with the
                            // columns Description, Qty, Amount (total) and Tax, Description and
                            // Qty are plain blanks, Amount shows its sum and Tax is a bordered
                            // blank.
                            bool hideForRestOfTheColumns = true;
                            for (int i = 0; i < viewData.table.columns.Count; i++)
                            {

                                View.ViewData.Column column = viewData.table.columns[i];

                                if (column.total)
                                {
                                    // Cells whose value is not a decimal count as zero, so text
                                    // cells in a total column do not break the sum. For example,
                                    // row values 10, "n/a" and 5.5 total 15.5.
                                    decimal total = viewData.table.rows.Select(x => x.cells[i].value as decimal?).Sum(x => x.GetValueOrDefault());
                                    string rowCss = "padding: 5px 10px; border: 1px solid #000; white-space: nowrap";
                                    rowCss += "; text-align: " + column.align;
                                    // This flag only makes the total bold.
                                    if (column.inherit_string)
                                    {
                                        rowCss += "; font-weight: bold";
                                    }
                                    using (Td(style: rowCss))
                                    {
                                        // Columns with a currency show the total with a short
                                        // currency symbol. Other columns use plain number
                                        // formatting.
                                        if (column.currency != null)
                                        {
                                            Write(total.ToCurrencyString(column.currency, CurrencySymbol.Short));
                                        }
                                        else
                                        {
                                            Write(total.ToNumberString());
                                        }
                                    }

                                    hideForRestOfTheColumns = false;
                                }
                                else
                                {
                                    if (!hideForRestOfTheColumns)
                                    {
                                        string rowCss = "text-align: end; padding: 5px 10px; border: 1px solid #000";
                                        using (Td(style: rowCss))
                                        {
                                            Write("&nbsp;");
                                        }
                                    }
                                    else
                                    {
                                        using (Td())
                                        {
                                            Write("&nbsp;");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (viewData.table.totals.Any())
                {
                    foreach (View.ViewData.Total total in viewData.table.totals)
                    {
                        using (Tr())
                        {
                            string rowCss = "text-align: end; padding: 5px 10px";
                            if (total.inherit_string)
                            {
                                rowCss += "; font-weight: bold";
                            }
                            // Each totals line puts its label in a cell spanning every column but
                            // the last, and its amount in the last column. The amount cell carries
                            // the total's key as id, its class, and its number as custom_order.
                            using (Td(style: rowCss, colspan: viewData.table.columns.Count - 1)) { Write(System.Net.WebUtility.HtmlEncode(total.label)); }

                            rowCss = "text-align: right; white-space: nowrap; border: 1px solid #000; padding: 5px 10px";
                            if (total.inherit_string)
                            {
                                rowCss += "; font-weight: bold";
                            }
                            using (Td(id: total.key, @class: total.@class, style: rowCss, custom_order: total.number.ToString())) { Write(System.Net.WebUtility.HtmlEncode(total.text)); }
                        }
                    }
                }
                else
                {
                    // Without totals lines, a single empty full-width row is written in their
                    // place.
                    using (Tr())
                    {
                        using (Td(colspan: 99)) { Write("&nbsp;"); }
                    }
                }

                // Custom fields not shown at the top are listed here, each as a bold label over
                // its value, with newlines turned into breaks.
                foreach (View.ViewData.CustomField customField in viewData.custom_fields.Where(x => !x.displayAtTheTop))
                {
                    if (!string.IsNullOrWhiteSpace(customField.text))
                    {
                        using (Tr())
                        {
                            using (Td(colspan: 99))
                            {
                                using (Div(style: "font-weight: bold; padding-top: 20px")) { Write(System.Net.WebUtility.HtmlEncode(customField.label)); }
                                using (Div(customField.key)) { Write(System.Net.WebUtility.HtmlEncode(customField.text).Replace("\n", "<br />")); }
                            }
                        }
                    }
                }

                // The footer Markdown pipeline turns single line breaks into hard breaks and
                // disables raw HTML. Footer text, merge values included, is then rendered as
                // Markdown with any HTML in the source not passed through.
                Markdig.MarkdownPipeline pipeline = new MarkdownPipelineBuilder().UseSoftlineBreakAsHardlineBreak().DisableHtml().Build();
                if (viewData.footers != null)
                {
                    foreach (string footer in viewData.footers)
                    {
                        if (!string.IsNullOrWhiteSpace(footer))
                        {
                            // Footers that are blank, either before or after conversion, are
                            // skipped, so a footer that renders to nothing adds no row.
                            string footerHtml = Markdig.Markdown.ToHtml(footer ?? string.Empty, pipeline);
                            if (!string.IsNullOrWhiteSpace(footerHtml))
                            {
                                using (Tr())
                                {
                                    using (Td(colspan: 99))
                                    {
                                        using (Div(@class: "prose max-w-max text-black prose-hr:hidden", style: "font-size: 12px; margin-top: 20px")) { Write(footerHtml); }
                                    }
                                }
                            }
                        }
                    }
                }

                // The status stamp is written only when there is status text. It is shown in upper
                // case, with a green border and text when positive and red otherwise.
                if (viewData.inherit_string != null && !string.IsNullOrWhiteSpace(viewData.inherit_string.text))
                {
                    using (Tr(id: "status"))
                    {
                        using (Td(colspan: 99))
                        {
                            using (Div(style: "text-align: center; margin-top: 40px"))
                            {
                                if (viewData.inherit_string.positive)
                                {
                                    using (Span(style: "color: #006400; border-width: 5px; border-color: #006400; border-style: solid; padding: 10px; font-size: 20px")) { Write(System.Net.WebUtility.HtmlEncode(viewData.inherit_string.text.ToUpper())); }
                                }
                                else
                                {
                                    using (Span(style: "color: #FF0000; border-width: 5px; border-color: #FF0000; border-style: solid; padding: 10px; font-size: 20px")) { Write(System.Net.WebUtility.HtmlEncode(viewData.inherit_string.text.ToUpper())); }
                                }
                            }
                        }
                    }
                }

                // The timestamp is stored in 100-nanosecond ticks. Subtracting the fixed tick
                // offset and dividing by 10000 gives whole milliseconds counted from that offset,
                // and this number is written to a hidden input named Timestamp.
                InputHidden(name: "Timestamp", value: (((viewData.timestamp - 621355968000000000L) / 10000L)).ToString());
            }
        }
    }
}
