/*
 * Adds notification banners to the page of the class whose name equals the last segment of its
 * namespace. It creates an instance of each type in that namespace that derives from ContextTable,
 * NakedTable19 or NakedObjectsWithBanners, giving each the same FileID. Where an instance's
 * GetContextCount is positive, it writes a link to that instance's page showing the shortened
 * title and a count badge. Rendering then continues in the base class.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.ApplicationData;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class NakedObjectsWithBanners : NakedObjectsWithBatchOperations
{
    protected override void InnerGet4(Context context)
    {
        // For example, a type named Business in namespace
        // ZaldaFen.HttpHandlers.Businesses.Business draws banners. Any other class in that
        // namespace skips straight to the base call.
        if (GetType().Name == GetType().Namespace.Split('.').Last())
        {
            // The style block is written again before every banner shown, not once per page.
            string bannerStyle = "<style> .notification { background-color: #555; color: white; text-decoration: none; padding: 10px; position: relative; display: inline-block; border-radius: 5px; margin-bottom: 10px; } .notification:hover { background: aliceblue; } .notification .badge { position: absolute; top: -10px; right: -10px; padding: 5px 10px; border-radius: 50%; background-color: #826cff; color: white; } </style>";

            // Matching uses the exact namespace, so types in nested namespaces are not scanned.
            // Activator.CreateInstance needs each matched type to have a public parameterless
            // constructor.
            foreach (Type x in typeof(NakedObjectsWithBanners).Assembly.GetTypes().Where(x => GetType().Namespace == x.Namespace && x.IsSubclassOf(typeof(ContextTable))))
            {
                ContextTable instance = (ContextTable)Activator.CreateInstance(x);
                instance.FileID = FileID;

                if (instance.GetContextCount() > 0)
                {
                    instance.Referrer = ToUrl();

                    Write(bannerStyle);

                    // The using declarations keep the div and anchor open until the if block ends,
                    // so both spans land inside the link.
                    using var _ = Div(class_: "print:hidden", style: "text-align: end;background: #c9d3ed;margin-bottom: 10px;padding: 10px;border-radius: 5px;");
                    using var __ = A(instance.ToUrl(), class_: "font-bold notification", style: "font-size: 12px");

                    // Keeps only the title text before the first "&mdash;".
                    using (Span()) Write(instance.GetTitle().ToString().Split("&mdash;")[0]);
                    using (Span(class_: "badge")) Write(instance.GetContextCount().ToString());
                }
            }

            foreach (Type x in GetType().Assembly.GetTypes().Where(x => GetType().Namespace == x.Namespace && x.IsSubclassOf(typeof(NakedTable19))))
            {
                NakedTable19 instance = (NakedTable19)Activator.CreateInstance(x);
                instance.FileID = FileID;

                if (instance.GetContextCount() > 0)
                {
                    instance.Referrer = ToUrl();
                    
                    Write(bannerStyle);

                    using var _ = Div(class_: "print:hidden", style: "text-align: end;background: #c9d3ed;margin-bottom: 10px;padding: 10px;border-radius: 5px;");
                    using var __ = A(instance.ToUrl(), class_: "font-bold notification", style: "font-size: 12px");

                    using (Span()) Write(instance.GetTitle().ToString().Split("&mdash;")[0]);
                    using (Span(class_: "badge")) Write(instance.GetContextCount().ToString());
                }
            }

            // The current type also passes this filter, so it shows a banner for itself when its
            // own GetContextCount is positive.
            foreach (Type x in GetType().Assembly.GetTypes().Where(x => GetType().Namespace == x.Namespace && x.IsSubclassOf(typeof(NakedObjectsWithBanners))))
            {
                NakedObjectsWithBanners instance = (NakedObjectsWithBanners)Activator.CreateInstance(x);
                instance.FileID = FileID;

                if (instance.GetContextCount() > 0)
                {
                    instance.Referrer = ToUrl();

                    Write(bannerStyle);

                    using var _ = Div(class_: "print:hidden", style: "text-align: end;background: #c9d3ed;margin-bottom: 10px;padding: 10px;border-radius: 5px;");
                    using var __ = A(instance.ToUrl(), class_: "font-bold notification", style: "font-size: 12px");

                    using (Span()) Write(instance.GetTitle().ToString().Split("&mdash;")[0]);
                    using (Span(class_: "badge")) Write(instance.GetContextCount().ToString());
                }
            }
        }

        base.InnerGet4(context);
    }

    /// <summary>
    /// With this default of zero, a subclass gets no banner unless it overrides the count.
    /// </summary>
    public virtual int GetContextCount() => 0;
}
