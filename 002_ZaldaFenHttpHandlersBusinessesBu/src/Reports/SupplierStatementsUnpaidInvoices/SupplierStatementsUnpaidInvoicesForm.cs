using LanlaToWebdotNet;
using ZaldaFen.HttpHandlers.Shared.Businesses.Business.Services.Reports;
using ZaldaFen.HttpHandlers.Shared.Sales.Assignment;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet.Model.SalesSettings;
using LanlaToWebdotNet.HttpFramework;
using ZaldaFen.HttpHandlers.Shared.Purchases.Assignment;
using LanlaToWebdotNet.Registering;
using ZaldaFen.HttpHandlers.Uploads;
using Strings = LanlaToWebdotNet.Globalization.Strings;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.AddBusinesses.AddShortcut;
using LanlaToWebdotNet.Model.Validation;
using ZaldaFen.HttpHandlers.Shared.Services.Reports.Analysis;
using LanlaToWebdotNet.Query.Division;

#pragma warning disable CS8618

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsUnpaidInvoices
{
    /// <summary>
    /// Adds no members; the form it shows and saves comes entirely from NakedVueForm with the
    /// SupplierStatementsUnpaidInvoices model.
    /// </summary>
    [ProtoBuf.ProtoContract]
    internal sealed class SupplierStatementsUnpaidInvoicesForm : NakedVueForm<LanlaToWebdotNet.Model.SupplierStatementsUnpaidInvoices>
    {
    }
}
