namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A report made of rows of figures (custom fields, reporting categories, labels), in up to five
/// columns, over the business, and for each supplier or employee.
/// </summary>
[ProtoContract, Guid("60a604b7-b790-4397-b6eb-8de4ffe9ed55")]
public class ReportOptimization2 : NamedObject
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public bool HasAccountingMethod;
    [ProtoMember(4)] public bool AccountingMethod;
    [ProtoMember(5)] public Enums.AccountingBasis AccountingMethodOption;
    [ProtoMember(6)] public bool HasEmployee;
    [ProtoMember(7)] public Guid? Employee;
    [ProtoMember(8)] public ColumnCount Columns;
    [ProtoMember(9)] public Item[] Items2;
    [ProtoMember(10)] public bool Suppliers;
    [ProtoMember(11)] public Guid? SupplierCustomField;
    [ProtoMember(12)] public string SupplierCustomFieldValue;
    [ProtoMember(13)] public Item[] ForEachSupplier;
    [ProtoMember(14)] public bool Employees;
    [ProtoMember(15)] public Item[] ForEachEmployee;
    [ProtoMember(16)] public bool Instructions;
    [ProtoMember(17)] public InstructionLine[] InstructionLines;
    [ProtoMember(18)] public bool Script;
    [ProtoMember(19)] public string CustomScript;

    /// <summary>The number of columns after the first.</summary>
    public enum ColumnCount { Zero, One, Two, Three, Four }

    /// <summary>A row: its name and the figures of each column, added together.</summary>
    [ProtoContract]
    public class Item
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public Guid[] Column1;
        [ProtoMember(3)] public Guid[] Column2;
        [ProtoMember(4)] public Guid[] Column3;
        [ProtoMember(5)] public Guid[] Column4;
        [ProtoMember(6)] public Guid[] Column5;
    }

    [ProtoContract]
    public class InstructionLine
    {
        [ProtoMember(1)] public string Text;
    }
}
