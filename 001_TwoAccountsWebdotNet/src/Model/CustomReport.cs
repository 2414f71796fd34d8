using TwoAccountsWebdotNet.Model.Enums;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A report the user makes of the ledger lines of a period: the fields it shows (Select), the lines
/// it keeps (Where), how it groups and sorts them. A field is a member of the ledger line (Primary)
/// or a member of the record it names (Secondary), or one of that record's custom fields.
/// </summary>
[ProtoContract, Guid("57fde144-a9c4-43b8-ba12-9c24734c9f4b")]
public class CustomReport : Object
{
    [ProtoMember(1)] public string Name;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public DateTime FromDate;
    [ProtoMember(4)] public DateTime ToDate;
    [ProtoMember(5)] public AccountingBasis AccountingMethod;
    [ProtoMember(6)] public SelectElement[] Select;
    [ProtoMember(7)] public bool HasWhere;
    [ProtoMember(8)] public WhereElement[] Where;
    [ProtoMember(9)] public bool HasGroupBy;
    /// <summary>Never null: the report's view reads it whether or not it groups.</summary>
    [ProtoMember(10)] public GroupByElement[] GroupBy = [];
    /// <summary>The last level of grouping shows one summed line per group instead of the lines.</summary>
    [ProtoMember(11)] public bool GroupsToCollapse;
    [ProtoMember(12)] public bool HasOrderBy;
    [ProtoMember(13)] public OrderByElement[] OrderBy;

    /// <summary>"Primary.Secondary", or the primary name alone.</summary>
    static string Fullname(MemberInfo primary, MemberInfo secondary) =>
        string.IsNullOrWhiteSpace(secondary?.Name) ? primary?.Name ?? "" : primary?.Name + "." + secondary.Name;

    [ProtoContract]
    public class SelectElement
    {
        [ProtoMember(1)] public MemberInfo SelectPrimaryField;
        [ProtoMember(2)] public MemberInfo SelectSecondaryField;
        [ProtoMember(3)] public Guid? SelectCustomField;
        /// <summary>The column's heading; none is the field's name.</summary>
        [ProtoMember(4)] public string DisplayName;

        public string GetFullname() => Fullname(SelectPrimaryField, SelectSecondaryField);
    }

    [ProtoContract]
    public class WhereElement
    {
        [ProtoMember(1)] public MemberInfo WherePrimaryField;
        [ProtoMember(2)] public MemberInfo WhereSecondaryField;
        [ProtoMember(3)] public Guid? WhereCustomField;
        [ProtoMember(4)] public StringOperator StringOperator;
        [ProtoMember(5)] public string String;
        [ProtoMember(6)] public DecimalOperator DecimalOperator;
        [ProtoMember(7)] public decimal? Decimal;
        [ProtoMember(8)] public DateOperator DateOperator;
        [ProtoMember(9)] public DateTime? StartDate;
        [ProtoMember(10)] public DateTime? EndDate;
        [ProtoMember(11)] public ObjectOperator ObjectOperator;
        /// <summary>The key of the record the field is compared with.</summary>
        [ProtoMember(12)] public Guid? Object;
        [ProtoMember(13)] public BooleanOperator BooleanOperator;

        public string GetFullname() => Fullname(WherePrimaryField, WhereSecondaryField);
    }

    [ProtoContract]
    public class GroupByElement
    {
        [ProtoMember(1)] public MemberInfo GroupByPrimaryField;
        [ProtoMember(2)] public MemberInfo GroupBySecondaryField;
        [ProtoMember(3)] public Guid? GroupByCustomField;

        public string GetFullname() => Fullname(GroupByPrimaryField, GroupBySecondaryField);
    }

    [ProtoContract]
    public class OrderByElement
    {
        [ProtoMember(1)] public MemberInfo OrderByPrimaryField;
        [ProtoMember(2)] public MemberInfo OrderBySecondaryField;
        [ProtoMember(3)] public Guid? OrderByCustomField;
        [ProtoMember(4)] public SortOrder SortOrder;

        public string GetFullname() => Fullname(OrderByPrimaryField, OrderBySecondaryField);
    }
}
