using ProtoBuf;
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxAudit
{
    /// <summary>
    /// Edits a stored TaxAudit; the class body adds nothing to the base form.
    /// </summary>
    [ProtoContract]
    sealed class TaxAuditForm : NakedVueForm<LanlaToWebdotNet.Model.TaxAudit>
	{
    }
}
