/*
 * Lists the file's Mushak63 records as a table sorted by reference, with a button to create a new
 * record. Each row gets edit and view handlers keyed to its record and a cell with the customer's
 * name.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak63s;

[ProtoBuf.ProtoContract]
[NamespaceEntry]
internal sealed class Mushak63s : Table
{
    #region Overridden methods
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.Mushak63s;

    /// <summary>
    /// Counts as empty only when the file holds no Mushak63 records, and the tabs argument is not
    /// consulted.
    /// </summary>
    internal override bool IsEmpty(Extensions.TabsExtensions.Item[] tabs) => !ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Mushak63>().Any();

    protected override TitleButton[] GetPrimaryButtons() => [
        new()
        {
            Name = TwoAccountsWebdotNet.Globalization.Strings.NewMushak63,
            HttpHandler = new Mushak63Form
            {
                FileID = FileID
            }
        }
    ];

    protected override Column[] GetColumns() => [
        new("reference"){Name=TwoAccountsWebdotNet.Globalization.Strings.Reference},
        new("customer"){Name=TwoAccountsWebdotNet.Globalization.Strings.Customer}
    ];

    protected override IEnumerable<Row> GetRows()
    {
        // Ordering by Reference sets the row order, and the array's length sizes the row array
        // exactly.
        var myMushak63s = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Mushak63>().OrderBy(x => x.Reference).ToArray();
        var myRows = new Row[myMushak63s.Length];
        for (var myI = 0; myI < myRows.Length; myI++)
        {
            myRows[myI] = new Row();
            // Edit and view both carry this file's FileID and the record's Key, so both act on
            // this same record.
            myRows[myI].Edit = new Mushak63Form
            {
                FileID = FileID,
                Key = myMushak63s[myI].Key
            };
            myRows[myI].View = new Mushak63View
            {
                FileID = FileID,
                Key = myMushak63s[myI].Key
            };
            // The customer cell holds null when the lookup by the record's Customer key returns no
            // customer, because of the null-conditional access to Name.
            myRows[myI].Cells = [
                new Cell{Value = myMushak63s[myI].Reference},
                new Cell{Value = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Customer>(myMushak63s[myI].Customer!)?.Name}
            ];
        }
        return myRows;
    }
    #endregion
}
