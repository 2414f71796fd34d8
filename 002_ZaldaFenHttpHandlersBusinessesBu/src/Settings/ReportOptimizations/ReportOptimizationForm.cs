using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>The form of a report optimization: its period and options, its rows and their figures.</summary>
[ProtoContract]
sealed class ReportOptimizationForm : NakedVueForm<TwoAccountsWebdotNet.Model.ReportOptimization2>
{
    /// <summary>
    /// A row's figures are typed as keys separated by commas or spaces: before the form sends the
    /// record (the Update button's click), they are turned back into lists of keys.
    /// </summary>
    protected override void InnerGet4()
    {
        using (Script())
            Write("""
                document.addEventListener('click', function () {
                    ['Items2', 'ForEachSupplier', 'ForEachEmployee'].forEach(function (rows) {
                        (app.$data.model[rows] || []).forEach(function (row) {
                            ['Column1', 'Column2', 'Column3', 'Column4', 'Column5'].forEach(function (column) {
                                if (typeof row[column] === 'string') row[column] = row[column].split(/[\s,]+/).filter(function (x) { return x; });
                            });
                        });
                    });
                }, true);
                """);
    }
}
