/*
 * Declares the edit form for the Summary model. It is a sealed subclass of NakedVueForm with no
 * members of its own, so its behaviour comes from the base class and the attributes placed on it.
 */
using ProtoBuf;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Summary
{
    /// <summary>
    /// ProtoContract, the last attribute here, marks the class for protobuf-net serialization. The
    /// class itself declares no ProtoMember fields.
    /// </summary>
    [Title ( "Summary", "Edit" )]
    [HeroButtonScreenshot ( "Summary", "Edit" )]
    [CheckboxScreenshot ( nameof ( TwoAccountsWebdotNet.Model.Summary.ShowBalancesForSpecifiedPeriod ) )]
    [CheckboxScreenshot ( nameof ( TwoAccountsWebdotNet.Model.Summary.ShowBalancesOnCashBasis ) )]
    [CheckboxScreenshot ( nameof ( TwoAccountsWebdotNet.Model.Summary.AccountCodes ) )]
    [LinkGuide ( typeof ( ChartOfAccounts ) )]
    [CheckboxScreenshot ( nameof ( TwoAccountsWebdotNet.Model.Summary.ExcludeZeroBalances ) )]
    [CheckboxScreenshot ( nameof ( TwoAccountsWebdotNet.Model.Summary.GroupsToCollapse ) )]
    [LinkGuide ( typeof ( ChartOfAccounts ) )]
    [SuccessButtonScreenshot ( "Update" )]
    [LinkGuide ( typeof ( BusinessSummaryView ) )]
    [ProtoContract]
    sealed class BusinessSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.Summary>
    {
        /// <summary>
        /// This parameterless constructor only calls the base constructor. It gives protobuf-net a
        /// constructor to use when deserializing.
        /// </summary>
        public BusinessSummaryForm ( ) : base ( )
        {
        }
    }
}
