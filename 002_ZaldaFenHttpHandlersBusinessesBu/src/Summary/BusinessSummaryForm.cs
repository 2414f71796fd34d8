using ProtoBuf;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;
using ZaldaFen.Attributes;
using LanlaToWebdotNet.Attributes;
using LanlaToWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Summary
{
    /// <summary>
    /// The attribute order appears to mirror the form's sequence of guide and screenshot hints,
    /// with each chart-of-accounts guide link placed after the checkboxes it explains. Reordering
    /// may therefore change where those links appear.
    /// </summary>
    [Title ( "Summary", "Edit" )]
    [HeroButtonScreenshot ( "Summary", "Edit" )]
    [CheckboxScreenshot ( nameof ( LanlaToWebdotNet.Model.Summary.ShowBalancesForSpecifiedPeriod ) )]
    [CheckboxScreenshot ( nameof ( LanlaToWebdotNet.Model.Summary.ShowBalancesOnCashBasis ) )]
    [CheckboxScreenshot ( nameof ( LanlaToWebdotNet.Model.Summary.AccountCodes ) )]
    [LinkGuide ( typeof ( ChartOfAccounts ) )]
    [CheckboxScreenshot ( nameof ( LanlaToWebdotNet.Model.Summary.ExcludeZeroBalances ) )]
    [CheckboxScreenshot ( nameof ( LanlaToWebdotNet.Model.Summary.GroupsToCollapse ) )]
    [LinkGuide ( typeof ( ChartOfAccounts ) )]
    [SuccessButtonScreenshot ( "Update" )]
    [LinkGuide ( typeof ( BusinessSummaryView ) )]
    [ProtoContract]
    sealed class BusinessSummaryForm : NakedVueForm<LanlaToWebdotNet.Model.Summary>
    {
        /// <summary>
        /// The parameterless constructor is kept because protobuf-net needs one to rebuild this
        /// form.
        /// </summary>
        public BusinessSummaryForm ( ) : base ( )
        {
        }
    }
}
