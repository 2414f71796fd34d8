/*
 * Renders an HTML page that uses reflection over the loaded assemblies to list the application's
 * HTTP handler types and model types. Get writes a head with stylesheets and scripts, then a body
 * with four captioned sections. The first lists handler namespaces. The next two show the
 * HttpHandler and Model.Object inheritance trees, built by the recursive pair GetSubTypes and
 * PrintSubTypes. The last is a table pairing each model type with the form and view classes whose
 * generic bases are closed over it. A closing inline script turns the three list containers into
 * jsTree widgets, so their ids must match the ids passed to Div.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.SiteMap
{
    [ProtoContract]
    [System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    internal sealed class SiteMap : HttpHandler
    {
        public override Task Get()
        {
            // The tag helpers are used as using blocks, and each element's content is written
            // inside its block, so the order of the nested usings sets the nesting of the markup.
            using (Html())
            using (Head())
            {

                Write("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge,chrome=1\" >");
                Write("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");
                Title("LanlaTo Web SiteMap Explorer");
                using (Style())
                {
                    Write("table { border-collapse: collapse; }");
                    Write("th, td { text-align: left; border: 1px solid #000; padding: 5px } .blockquote-footer::before { content: ''; }");
                }
                // The assembly version is appended as a query string, so each resource URL changes
                // whenever the assembly version changes.
                Link("stylesheet", "text/css", $"/resources/fontawesome6/fontawesome.css?{typeof(Template).Assembly.GetName().Version}");
                Link("stylesheet", "text/css", $"/resources/bootstrap5/css/bootstrap.css?{typeof(Template).Assembly.GetName().Version}");
                Link("stylesheet", "text/css", $"/resources/jstree/jstree.css?{typeof(Template).Assembly.GetName().Version}");
                // jQuery is loaded before jsTree, and both load in the head, so the inline script
                // at the end of the body can call jstree.
                Script($"/resources/jquery/jquery-1-8-2-min.js?{typeof(Template).Assembly.GetName().Version}");
                Script($"/resources/jstree/js/jstree-min.js?{typeof(Template).Assembly.GetName().Version}");
                using (Style())
                {
                    Write($".blockquote-footer::before {{ content: ''; }}");

                }
            }

            using(Body("font-size: 14px; line-height: 1.428571429; font-family: 'Helvetica Neue', Helvetica, Arial, sans-serif; padding: 30px;"))
            {
                // This caption block repeats three more times below with only the heading text
                // changed. The year comes from the server's local clock at request time.
                Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web SiteMap Explorer — Namespaces</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://cloudledger.example/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; {DateTime.Now.Year} LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>{typeof(Template).Assembly.GetName().Version}</div></figcaption> </figure>");

                using (Div(id: "jsTreeElementNamespaces"))
                using (Ul())
                {
                    // Every HttpHandler subclass in this assembly, abstract ones included, is
                    // grouped by namespace, and the groups are ordered by namespace name. Each
                    // group yields one list item.
                    foreach (var item in typeof(SiteMap).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(HttpHandler))).GroupBy(x=>x.Namespace).OrderBy(x => x.Key))
                    {
                        // The key is true when the Strings type has a property named after the
                        // last namespace segment. For example, for ZaldaFen.HttpHandlers.SiteMap
                        // it looks up a property named SiteMap.
                        bool key = typeof(TwoAccountsWebdotNet.Globalization.Strings).GetProperty(item.Key.Split('.').Last()) is not null;

                        Write("<li data-jstree='{ \"opened\" : true, \"type\" : \"file\" }'>");


                        // The tooltip joins the names of the non-abstract types in the namespace
                        // with commas. Abstract types still count toward the group but are left
                        // out of this text.
                        using (Span(title: string.Join(", ", item.Where(x => !x.IsAbstract).Select(x => x.Name))))
                        {
                            // On the keyed branch, continue leaves the loop straight away, so the
                            // closing li write below is skipped for that item. The other branch
                            // wraps the name in an extra inner span.
                            if (key)
                            {
                                Write(item.Key);
                                continue;
                            }
                            else
                                using (Span())
                                    Write(item.Key);
                        }
                        Write("</li>");
                    }


                }

                Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web SiteMap Explorer — {typeof(HttpHandler).FullName}</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://cloudledger.example/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; {DateTime.Now.Year} LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>{typeof(Template).Assembly.GetName().Version}</div></figcaption> </figure>");


                // Each tree container gets its list from PrintSubTypes, which recurses from the
                // given root type. The id here must match the selector in the closing script.
                using (Div(id: "jsTreeElementHttpHandler"))
                    PrintSubTypes(GetSubTypes(typeof(HttpHandler)));

                Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web SiteMap Explorer — {typeof(TwoAccountsWebdotNet.Model.Object).FullName}</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://cloudledger.example/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; {DateTime.Now.Year} LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>{typeof(Template).Assembly.GetName().Version}</div></figcaption> </figure>");

                using (Div(id: "jsTreeElementObject"))
                    PrintSubTypes(GetSubTypes(typeof(TwoAccountsWebdotNet.Model.Object)));

                Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web Meta Explorer — {typeof(TwoAccountsWebdotNet.Model.Object).FullName}</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://cloudledger.example/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; {DateTime.Now.Year} LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>{typeof(Template).Assembly.GetName().Version}</div></figcaption> </figure>");

                using (Table(@class: "table table-bordered table-hover", style: "font-size: 12px"))
                {
                    using (Tr ())
                    {
                        using (Th ()) Write("Object Method");
                        using (Th ()) Write("Edit Method");
                        using (Th ()) Write("View Method");
                    }
                 
                    // Forms and views are collected once, before the row loop. Only concrete types
                    // are kept, and each array is scanned again for every model row.
                    var forms = typeof(ZaldaFen.HttpHandlers.Businesses.Business.Form).Assembly.GetTypes().Where(x => !x.IsAbstract && x.IsSubclassOf(typeof(ZaldaFen.HttpHandlers.Businesses.Business.Form))).ToArray()!;
                    var views = typeof(ZaldaFen.HttpHandlers.Businesses.Business.BaseView).Assembly.GetTypes().Where(x => !x.IsAbstract && x.IsSubclassOf(typeof(ZaldaFen.HttpHandlers.Businesses.Business.BaseView))).ToArray()!;
                    // Rows cover concrete subclasses of Model.Object ordered by simple name. The
                    // check below also drops any whose namespace differs from that of Object
                    // itself.
                    foreach (var item in typeof(TwoAccountsWebdotNet.Model.Object).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(TwoAccountsWebdotNet.Model.Object))).Where(x => !x.IsAbstract).OrderBy(x => x.Name))
                    {

                        if (item.Namespace != typeof(TwoAccountsWebdotNet.Model.Object).Namespace) continue;
                        using (Tr ())
                        {
                            using (Td ()) Write(item.FullName);
                            using (Td ())
                            {
                                // VueForm<> is closed over the row's model type. IsSubclassOf then
                                // matches forms that derive from it directly or through
                                // intermediate classes, and each match is written as its own div.
                                Type genericType = typeof(ZaldaFen.HttpHandlers.Businesses.Business.VueForm<>).MakeGenericType(item)!;
                                int add = 0;
                                foreach (var form in forms.Where(x => x.IsSubclassOf(genericType)))
                                {
                                    add++;
                                    string? plus = add <= 1 ? null : null;
                                    using (Div(style: plus))
                                        Write(form.Name);

                                }
                            }
                            using (Td ())
                            {
                                // A view is listed when it derives, at any depth, from View,
                                // NakedView or Report2 closed over the row's type. A view matching
                                // more than one of these still appears once, because Where tests
                                // each view a single time.
                                Type viewGenericType1 = typeof(ZaldaFen.HttpHandlers.Businesses.Business.View<>).MakeGenericType(item)!;
                                Type viewGenericType2 = typeof(ZaldaFen.HttpHandlers.Businesses.Business.NakedView<>).MakeGenericType(item)!;
                                Type viewGenericType3 = typeof(ZaldaFen.HttpHandlers.Businesses.Business.Reports.Report2<>).MakeGenericType(item)!;

                                int sub = 0;
                                foreach (var view in views.Where(x => x.IsSubclassOf(viewGenericType1) || x.IsSubclassOf(viewGenericType2) || x.IsSubclassOf(viewGenericType3)))
                                {
                                    sub++;
                                    string? plus = sub <= 1 ? null : null;
                                    using (Div(style: plus))
                                        Write(view.Name);

                                }
                            }

                        }
                    }
                }


                // The script is written after all three containers, so when the browser runs it
                // the selectors find elements that already exist.
                using (Script(false))
                {
                    Write("/* jsTreeElementNamespaces */\n" +
" $('#jsTreeElementNamespaces').jstree({ 'types': { \"folder\": { \"icon\": \"jstree-icon jstree-folder\"}, \"file\": { \"icon\": \"jstree-icon jstree-file\"} }, \"plugins\": [\"types\"] }); \n" +
"/* jsTreeElementHttpHandler */\n" +
" $('#jsTreeElementHttpHandler').jstree({ 'types': { \"folder\": { \"icon\": \"jstree-icon jstree-folder\"}, \"file\": { \"icon\": \"jstree-icon jstree-file\"} }, \"plugins\": [\"types\"] }); \n" +
"/* jsTreeElementObject */\n" +
" $('#jsTreeElementObject').jstree({ 'types': { \"folder\": { \"icon\": \"jstree-icon jstree-folder\"}, \"file\": { \"icon\": \"jstree-icon jstree-file\"} }, \"plugins\": [\"types\"] }); \n");
                }
            }
            // The Task returned by Flush becomes the result of Get.
            return Flush();
        }

        /// <summary>
        /// Collects the immediate children of baseType from its own assembly only. The first pass
        /// takes types whose BaseType is exactly baseType, except those under the excluded
        /// namespace prefix. The second pass takes types whose base is a constructed generic whose
        /// definition equals baseType, so for VueForm&lt;&gt; it finds classes deriving from
        /// VueForm&lt;Something&gt;. A non-generic baseType adds nothing in the second pass, and an
        /// empty array results when nothing derives from it.
        /// </summary>
        Type[] GetSubTypes(Type baseType)
        {
            List<Type> l = new List<Type>();
            l.AddRange(baseType.Assembly.GetTypes().Where(x => x.BaseType == baseType && !x.FullName!.StartsWith("LanlaToWebdotNet.Model.Obsolete.")));
            l.AddRange(baseType.Assembly.GetTypes().Where(x => x.BaseType != null && x.BaseType.IsGenericType && x.BaseType.GetGenericTypeDefinition() == baseType!));

            return l.ToArray();
        }

        /// <summary>
        /// Writes one nested list level and recurses for each child, so the depth of the markup
        /// follows the depth of the inheritance chain.
        /// </summary>
        void PrintSubTypes(Type[] subTypes)
        {
            // This is the recursion's base case, and it also prevents an empty ul for leaf types.
            if (!subTypes.Any()) return;

            using (Ul())
            {
                // Children are ordered by full name, so sibling order does not depend on the order
                // of types in the assembly.
                foreach (var item in subTypes.OrderBy(x => x.FullName))
                {
                    Write("<li data-jstree='{ \"opened\" : true, \"type\" : \"file\" }'>");
                    // The subtypes are computed once and used both to decide the styling and as
                    // the input to the recursive call.
                    var st = GetSubTypes(item);
                    bool match = st.Any() && !item.IsAbstract;
                    bool match2 = !st.Any() && !item.IsSealed;
                    bool match3 =  item.IsSealed && item.GetCustomAttribute<ProtoContractAttribute>() == null;
                    bool match4 =  item.IsAbstract && item.GetCustomAttribute<ProtoContractAttribute>() != null ;

                    // A name is wrapped in a span when any flag holds. For example, a sealed,
                    // non-nested class with a ProtoContract attribute and no subclasses fails
                    // every test (match2 needs it unsealed, match3 needs the attribute absent) and
                    // is written bare. A sealed class without the attribute satisfies match3 and
                    // gets a span.
                    if (match || match2 ||item.IsNested || match3 || match4)
                    {
                        using (Span())
                        Write(item.FullName);
                    }
                    else
                        Write(item.FullName);


                    // The recursion goes into the child's own subtypes before the item's li is
                    // closed, so the child list sits inside the parent item.
                    PrintSubTypes(st);

                    Write("</li>");
                }

            }
            
        }
    }

}
