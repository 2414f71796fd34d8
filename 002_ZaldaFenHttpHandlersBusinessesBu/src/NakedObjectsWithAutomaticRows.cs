/*
 * Lists the objects of type T stored under FileID. The rows pass through an overridable filter
 * hook, then go into the context with their count before the base class continues rendering.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.ApplicationData;
using static ZaldaFen.Extensions.TabsExtensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class NakedObjectsWithAutomaticRows<T> : NakedObjectsWithFilterByReference<T> where T : TwoAccountsWebdotNet.Model.Object, new()
{
    /// <summary>
    /// The tabs argument and OnGetRows are both ignored here, so this reports only whether the
    /// unfiltered data holds any T.
    /// </summary>
    internal override bool IsEmpty(Item[] tabs) => !ApplicationData.Get(FileID).OfType<T>().Any();

    protected virtual T[] OnGetRows(T[] rows) => rows;

    protected override void InnerGet4(Context context)
    {
        T[] rows = ApplicationData.Get(FileID).OfType<T>();

        rows = OnGetRows(rows);

        context.Set<Array>(rows);
        
        // Total counts the rows left after OnGetRows, not all stored objects.
        context.Set(new Total { Value = rows.Length });

        base.InnerGet4(context);
    }
}
