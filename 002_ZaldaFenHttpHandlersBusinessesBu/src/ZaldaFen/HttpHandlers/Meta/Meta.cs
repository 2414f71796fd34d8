/*
 * Renders an HTML page that describes the program's own types through reflection. Get writes a
 * head with stylesheets and scripts, then three jstree lists: HttpHandler subclasses grouped by
 * namespace, the HttpHandler hierarchy and the TwoAccountsWebdotNet.Model.Object hierarchy. After
 * them comes a table that pairs each model type with the form and view classes built on it. The
 * hierarchies come from GetSubTypes, which finds direct subclasses of one type, and PrintSubTypes,
 * which recurses through it to write nested lists. The jstree setup script is written last in the
 * body, after the three div ids it targets, and Flush sends the page.
 */
using HttpFramework;
using HttpFramework.Html;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Meta
{
    [ProtoBuf.ProtoContract]
    sealed class Meta : HttpHandler
    {
        public override Task Get()
        {

            using (Html())
            {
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
                    // Every resource URL carries the assembly version of Template as its query
                    // string, so the URL changes whenever that version changes.
                    Link("stylesheet", "text/css",
                        $"/resources/fontawesome6/fontawesome.css?{typeof(Template).Assembly.GetName().Version.ToString()}"
                        );
                    Link("stylesheet", "text/css",
               $"/resources/bootstrap5/css/bootstrap.css?{typeof(Template).Assembly.GetName().Version.ToString()}"
               );
                    Link("stylesheet", "text/css",
                        $"/resources/jstree/jstree.css?{typeof(Template).Assembly.GetName().Version.ToString()}"
                        );
                    Script(
                               $"/resources/jquery/jquery-1-8-2-min.js?{typeof(Template).Assembly.GetName().Version.ToString()}");
                    Script($"/resources/jstree/js/jstree-min.js?{typeof(Template).Assembly.GetName().Version.ToString()}");

                    // Repeats the rule from the first style block, but after the Bootstrap
                    // stylesheet is linked; with equal selectors the later rule wins in the
                    // cascade, so this copy is the one that can override that stylesheet.
                    using (Style())
                    {
                        Write(".blockquote-footer::before { content: ''; }");
                    }
                }

                using (Body("font-size: 14px; line-height: 1.428571429; font-family: 'Helvetica Neue', Helvetica, Arial, sans-serif; padding: 30px;"))
                {
                    // The same banner markup is written four times, differing only in the heading
                    // text; the year comes from DateTime.Now at request time and the version from
                    // Template's assembly.
                    Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web SiteMap Explorer — Namespaces" +
                        $"</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://lanlatoweb.com/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; " + DateTime.Now.Year.ToString() + " LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>" + typeof(Template).Assembly.GetName().Version.ToString() + "</div></figcaption> </figure>");
                    using (var outMenu = Div($"jsTreeElementNamespaces"))
                    {
                        using (Ul())
                        {
                            // Lists HttpHandler subclasses from this class's own assembly,
                            // abstract ones included, grouped by exact namespace and sorted by
                            // namespace name; each group becomes one top-level node.
                            foreach (var handler in typeof(Meta).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(HttpHandler))).GroupBy(x => x.Namespace).OrderBy(x => x.Key))
                            {
                                // Takes the last namespace segment as a property name on Strings.
                                // For example, "ZaldaFen.HttpHandlers.Meta" looks up a property
                                // named "Meta". When one exists, the namespace text is written
                                // without the inner span.
                                bool parentExists = typeof(TwoAccountsWebdotNet.Globalization.Strings).GetProperty(handler.Key.Split('.').Last()) != null;
                                Write("<li data-jstree='{ \"opened\" : true, \"type\" : \"file\" }'>");
                                // The span's argument is the comma-separated names of the group's
                                // non-abstract types, so a group holding only abstract handlers
                                // still gets a node, with an empty string here.
                                using (Span(string.Join(", ", handler.Where(x=>!x.IsAbstract).Select(x => x.Name))))
                                {
                                    if (parentExists)
                                    {
                                        Write(handler.Key);
                                        continue;
                                    }
                                    using (Span())
                                    {
                                        Write(handler.Key);
                                    }
                                }
                                Write("</li>");
                            }
                        }
                    }

                    Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web SiteMap Explorer — {typeof(HttpHandler).FullName}" +
                       $"</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://lanlatoweb.com/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; " + DateTime.Now.Year.ToString() + " LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>" + typeof(Template).Assembly.GetName().Version.ToString() + "</div></figcaption> </figure>");
                    using (Div($"jsTreeElementHttpHandler"))
                    {
                        // Starts from the direct subclasses of HttpHandler; PrintSubTypes recurses
                        // from there, so deeper classes appear nested under their base.
                        PrintSubTypes(GetSubTypes(typeof(HttpHandler)));
                    }
                    Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web SiteMap Explorer — {typeof(TwoAccountsWebdotNet.Model.Object).FullName}" +
                       $"</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://lanlatoweb.com/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; " + DateTime.Now.Year.ToString() + " LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>" + typeof(Template).Assembly.GetName().Version.ToString() + "</div></figcaption> </figure>");
                    using (Div($"jsTreeElementObject"))
                    {
                        PrintSubTypes(GetSubTypes(typeof(TwoAccountsWebdotNet.Model.Object)));
                    }
                    Write($"<figure class='text-center' style='background: #bfe1ff; padding: 10px; border-radius: 10px; overflow: overlay;'> <blockquote class='blockquote' style='font-weight: bold;'> <p>LanlaTo Web Meta Explorer — {typeof(TwoAccountsWebdotNet.Model.Object).FullName}" +
                      $"</p> </blockquote> <figcaption class='blockquote-footer' style='margin-bottom: 0px;'> <div style='font-size: 14px;padding: 10px;text-align: center;font-weight: bolder;'><a href='https://lanlatoweb.com/' style=' color: #0284c7; text-decoration: none; ' target='_blank'> &#169; " + DateTime.Now.Year.ToString() + " LanlaTo <sup style='font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;'>web</sup> | Cloud Accounting Software </a>" + typeof(Template).Assembly.GetName().Version.ToString() + "</div></figcaption> </figure>");
                    // One row per concrete model type; the edit and view cells list classes whose
                    // inheritance chain contains the generic form or view type closed over that
                    // model.
                    using (var outMenu = Table(@class: "table table-bordered table-hover", style: "font-size: 12px"))
                    {
                        using (Tr())
                        {
                            using (var th = Th())
                            {
                                Write("Object Method");
                            }
                            using (Th())
                            {
                                Write("Edit Method");
                            }
                            using (Th())
                            {
                                Write("View Method");
                            }
                        }
                        // Both candidate sets are computed once before the row loop, limited to
                        // concrete types in the assemblies that define Form and BaseView, then
                        // filtered per model.
                        var controllerTypes = typeof(Form).Assembly.GetTypes().Where(x => !x.IsAbstract && x.IsSubclassOf(typeof(Form))).ToArray();
                        var reportTypes = typeof(BaseView).Assembly.GetTypes().Where(x => !x.IsAbstract && x.IsSubclassOf(typeof(BaseView))).ToArray();
                        foreach (var model in typeof(TwoAccountsWebdotNet.Model.Object).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(TwoAccountsWebdotNet.Model.Object))).Where(x => !x.IsAbstract).OrderBy(x => x.Name))
                        {
                            // Only types declared directly in Object's own namespace get a row;
                            // model types in sub-namespaces or other namespaces are skipped.
                            if (model.Namespace != typeof(TwoAccountsWebdotNet.Model.Object).Namespace) continue;
                            using (Tr())
                            {
                                using (Td())
                                {
                                    Write(model.FullName);
                                }
                                using (Td())
                                {
                                    // IsSubclassOf with a closed generic type matches any class
                                    // deriving, directly or further down, from VueForm over this
                                    // exact model: a form based on VueForm<M> appears only in M's
                                    // row.
                                    Type genericType = typeof(VueForm<>).MakeGenericType(model);
                                    int entry = 0;
                                    foreach (Type type in controllerTypes.Where(x => x.IsSubclassOf(genericType)))
                                    {
                                        entry++;
                                        // entry counts matches within this cell only, so entries
                                        // 1, 2 and 3 get the classes null, mt-1 and mt-1: only the
                                        // first has no top margin.
                                        using (Div(@class: entry > 1 ? "mt-1" : null))
                                        {
                                            Write(type.Name);
                                        }
                                    }
                                }
                                using (Td())
                                {
                                    Type viewGenericType1 = typeof(View<>).MakeGenericType(model);
                                    Type viewGenericType2 = typeof(NakedView<>).MakeGenericType(model);
                                    Type viewGenericType3 = typeof(Report2<>).MakeGenericType(model);
                                    int entry = 0;
                                    // A type that matches more than one of the three generic bases
                                    // is still listed once, since a single Where condition tests
                                    // all three.
                                    foreach (Type type in reportTypes.Where(x => x.IsSubclassOf(viewGenericType1) || x.IsSubclassOf(viewGenericType2) || x.IsSubclassOf(viewGenericType3)))
                                    {
                                        entry++;
                                        using (Div(@class: entry > 1 ? "mt-1" : null))
                                        {
                                            Write(type.Name);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Placed at the end of the body so the three div ids already exist when this
                    // script runs; each call turns one div's nested ul into a tree using the types
                    // plugin, whose file type matches the data-jstree attribute on each li.
                    using (Script(false))
                    {
                        Write("/* jsTreeElementNamespaces */\n");
                        Write(" $('#jsTreeElementNamespaces').jstree({ 'types': { \"folder\": { \"icon\": \"jstree-icon jstree-folder\"}, \"file\": { \"icon\": \"jstree-icon jstree-file\"} }, \"plugins\": [\"types\"] }); \n");
                        Write("/* jsTreeElementHttpHandler */\n");
                        Write(" $('#jsTreeElementHttpHandler').jstree({ 'types': { \"folder\": { \"icon\": \"jstree-icon jstree-folder\"}, \"file\": { \"icon\": \"jstree-icon jstree-file\"} }, \"plugins\": [\"types\"] }); \n");
                        Write("/* jsTreeElementObject */\n");
                        Write(" $('#jsTreeElementObject').jstree({ 'types': { \"folder\": { \"icon\": \"jstree-icon jstree-folder\"}, \"file\": { \"icon\": \"jstree-icon jstree-file\"} }, \"plugins\": [\"types\"] }); \n");
                    }
                }
            }
            return Flush();
        }

        /// <summary>
        /// Finds types in baseType's own assembly whose immediate base is baseType, so subclasses
        /// declared in other assemblies never appear. The first query matches a non-generic base
        /// exactly and drops names starting with LanlaToWebdotNet.Model.Obsolete.; that filter
        /// applies to it alone. The second catches classes built on a constructed form of a generic
        /// definition: for baseType G&lt;&gt;, a class whose base is G&lt;M&gt; is found here,
        /// since G&lt;M&gt; is not equal to G&lt;&gt; itself. Each call scans every type in the
        /// assembly.
        /// </summary>
        Type[] GetSubTypes(Type baseType)
        {
            List<Type> retList = new List<Type>();
            retList.AddRange(baseType.Assembly.GetTypes().Where(x => x.BaseType == baseType && !x.FullName.StartsWith("LanlaToWebdotNet.Model.Obsolete.")));
            retList.AddRange(baseType.Assembly.GetTypes().Where(x => x.BaseType != null && x.BaseType.IsGenericType && x.BaseType.GetGenericTypeDefinition() == baseType));
            return retList.ToArray();
        }
        /// <summary>
        /// Writes one nested ul level per call and recurses into each type's own subclasses, so the
        /// HTML nesting mirrors the inheritance tree; an empty array writes nothing, which ends the
        /// recursion at leaf types.
        /// </summary>
        void PrintSubTypes(Type[] subTypes)
        {
            if (!subTypes.Any()) return;
            using (Ul())
            {
                foreach (var handler in subTypes.OrderBy(x => x.FullName))
                {
                    Write("<li data-jstree='{ \"opened\" : true, \"type\" : \"file\" }'>");
                    // These four flags and IsNested decide whether the name is wrapped in a span;
                    // read the tests, not the names, since sealedClass is true for a leaf that is
                    // not sealed. Checked case by case, plain text is written only for a
                    // non-nested abstract type with subtypes and no ProtoContract, or a non-nested
                    // sealed, non-abstract leaf with ProtoContract. Every other type is wrapped,
                    // where subtypes and leaf mean what GetSubTypes finds.
                    bool unsealedIsNotAbstractClass = GetSubTypes(handler).Length > 0 && !handler.IsAbstract;
                    bool sealedClass = GetSubTypes(handler).Length == 0 && !handler.IsSealed;
                    bool sealedIsNotDisplayAsDTO = handler.IsSealed && handler.GetCustomAttribute<ProtoBuf.ProtoContractAttribute>() == null;
                    bool unsealedIsDisplayAsDTOAbstract = handler.IsAbstract && handler.GetCustomAttribute<ProtoBuf.ProtoContractAttribute>() != null;
                    if (unsealedIsNotAbstractClass || sealedClass || handler.IsNested || sealedIsNotDisplayAsDTO || unsealedIsDisplayAsDTOAbstract)
                    {
                        using (Span())
                        {
                            Write(handler.FullName);
                        }
                    }
                    else
                    {
                        Write(handler.FullName);
                    }
                    // The subtree's ul is written before the closing li, nesting it inside this
                    // item; inheritance has no cycles, so the recursion always ends.
                    PrintSubTypes(GetSubTypes(handler));
                    Write("</li>");
                }
            }
        }
    }
}
