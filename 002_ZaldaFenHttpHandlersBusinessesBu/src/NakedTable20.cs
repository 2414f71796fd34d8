/*
 * Renders an HTML table page over an array of rows of type T, with the columns and rows set by a
 * subclass. When the concrete class carries NamespaceEntryAttribute, the page first shows link
 * badges to related pages in the same namespace. Rendering then runs in order: a title panel, the
 * table and a footer panel with buttons and a copy-to-clipboard export. Before any header cell is
 * written, EnsureCells fills every Column by calling its value method once per method and
 * parameter pair through reflection. Subclasses steer the output through the Action hooks and the
 * hook lists, which run at fixed points of the page.
 */
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using TwoAccountsWebdotNet.Model;
using System.Text.Encodings.Web;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    /// <summary>
    /// Columns and Rows must be assigned before InnerGet3 runs, since it reads Rows.Length and
    /// loops over Columns without a null check.
    /// </summary>
    abstract class NakedTable20<T> : NakedTable19
    {
        /// <summary>
        /// A Column is first given its values through AddValues and then asked for cell text.
        /// GetMethod, GetMethodParameter and GetField tell EnsureCells which method of the page to
        /// call and which field of each result element to keep.
        /// </summary>
        public abstract class Column
        {
            /// <summary>
            /// values holds one entry per element returned by the column's method, in that method's
            /// order, and is passed along with the same rows array.
            /// </summary>
            public abstract void AddValues(T[] rows, Array values);
            public abstract bool GetIsObsolete();
            public abstract bool GetIsDefault();
            public abstract Guid? GetKey();
            public abstract string GetLabel();
            public abstract string GetClass();
            public abstract bool CanCopyToClipboard();
            public abstract string GetRowValueAsHtml(T row);
            public abstract string GetRowValueAsPlainText(T row);
            public abstract object GetUnwrappedRowValue(T row);
            public abstract MethodInfo GetMethod();
            public abstract Guid? GetMethodParameter();
            public abstract FieldInfo GetField();
            public abstract Type GetAdvancedSearchRowValueType();
            public abstract object GetAdvancedSearchRowValue(T row);
        }

        /// <summary>
        /// A null hook is skipped, so the header sections stay empty unless a subclass assigns
        /// them.
        /// </summary>
        protected Action? OnHeaderStartSection;
        protected Action? OnHeaderEndSection;
        /// <summary>
        /// When set, this replaces the plain label text in every header cell. The label still goes
        /// into the clipboard text.
        /// </summary>
        protected Action<Column>? OnColumnHeaderCell;
        /// <summary>
        /// Setting this is what makes a tfoot with one th per column appear at all.
        /// </summary>
        protected Action<Column>? OnColumnFooterCell;

        /// <summary>
        /// The lookup key is the runtime type's name, so each concrete subclass gets its own title
        /// string.
        /// </summary>
        internal override string GetTitle()
        {
            return Strings.GetPropertyValue(GetType().Name);
        }

        /// <summary>
        /// Item1 is the link text and Item2 supplies the target URL; returning null leaves the
        /// button out.
        /// </summary>
        protected virtual Tuple<string, HttpHandler>? GetFooterButton()
        {
            return null;
        }

        protected virtual Tuple<string, HttpHandler>? GetFooterButton2()
        {
            return null;
        }

        protected virtual void OnFooterStartSection()
        {
        }

        /// <summary>
        /// The badge links come first, then the title panel, the OnAfterHeader actions, the table
        /// or the empty-state box, OnBeforeFooter, the footer panel, and finally OnAfterFooter.
        /// </summary>
        protected override void InnerGet3()
        {
            // Types are matched against this page's own namespace across its whole assembly.
            if (GetType().GetCustomAttribute<NamespaceEntryAttribute>() != null)
            {
                var html = "<style> .notification { background-color: #555; color: white; text-decoration: none; padding: 10px; position: relative; display: inline-block; border-radius: 5px; margin-bottom: 10px; } .notification:hover { background: aliceblue; } .notification .badge { position: absolute; top: -10px; right: -10px; padding: 5px 10px; border-radius: 50%; background-color: #826cff; color: white; } </style>";
                // Each match is created through its parameterless constructor and given this
                // page's FileID. A badge is drawn only when its context count is above zero, and
                // the count is requested twice.
                foreach (var useCase in GetType().Assembly.GetTypes().Where(x => GetType().Namespace == x.Namespace && x.IsSubclassOf(typeof(ContextTable))))
                {
                    var instance = (ContextTable)Activator.CreateInstance(useCase);
                    instance.FileID = FileID;
                    if (instance.GetContextCount() > 0)
                    {
                        // Referrer is assigned before instance.ToUrl() is called for the link
                        // below.
                        instance.Referrer = ToUrl();
                        // The style block is written once for every badge shown, so three badges
                        // write it three times.
                        Write(html);
                        Div(css: "print:hidden", style: "text-align: end;background: #c9d3ed;margin-bottom: 10px;padding: 10px;border-radius: 5px;").Use(() =>
                        {
                            A(@class: "font-bold notification", url: instance.ToUrl(), style: "font-size: 12px").Use(() =>
                            {
                                // Only the part of the title before the first "&mdash;" is shown.
                                // A title without one is shown whole.
                                Span().Use(() => Write(instance.GetTitle().ToString().Split("&mdash;")[0]));
                                Span(css: "badge").Use(() => Write(instance.GetContextCount().ToString()));
                            });
                        });
                    }
                }
                // The current page's own type also passes this filter if it is concrete,
                // non-generic and in the namespace, so it can link to itself when its count is
                // above zero.
                foreach (var useCase in GetType().Assembly.GetTypes().Where(x => GetType().Namespace == x.Namespace && x.IsSubclassOf(typeof(NakedTable19)) && !x.IsAbstract && !x.ContainsGenericParameters))
                {
                    var instance = (NakedTable19)Activator.CreateInstance(useCase);
                    instance.FileID = FileID;
                    if (instance.GetContextCount() > 0)
                    {
                        instance.Referrer = ToUrl();
                        Write(html);
                        Div(css: "print:hidden", style: "text-align: end;background: #c9d3ed;margin-bottom: 10px;padding: 10px;border-radius: 5px;").Use(() =>
                        {
                            A(@class: "font-bold notification", url: instance.ToUrl(), style: "font-size: 12px").Use(() =>
                            {
                                Span().Use(() => Write(instance.GetTitle().ToString().Split("&mdash;")[0]));
                                Span(css: "badge").Use(() => Write(instance.GetContextCount().ToString()));
                            });
                        });
                    }
                }
                // The third scan repeats the same badge markup for concrete, non-generic
                // NakedObjectsWithBanners subclasses.
                foreach (var useCase in GetType().Assembly.GetTypes().Where(x => GetType().Namespace == x.Namespace && x.IsSubclassOf(typeof(NakedObjectsWithBanners)) && !x.IsAbstract && !x.ContainsGenericParameters))
                {
                    var instance = (NakedObjectsWithBanners)Activator.CreateInstance(useCase);
                    instance.FileID = FileID;
                    if (instance.GetContextCount() > 0)
                    {
                        instance.Referrer = ToUrl();
                        Write(html);
                        Div(css: "print:hidden", style: "text-align: end;background: #c9d3ed;margin-bottom: 10px;padding: 10px;border-radius: 5px;").Use(() =>
                        {
                            A(@class: "font-bold notification", url: instance.ToUrl(), style: "font-size: 12px").Use(() =>
                            {
                                Span().Use(() => Write(instance.GetTitle().ToString().Split("&mdash;")[0]));
                                Span(css: "badge").Use(() => Write(instance.GetContextCount().ToString()));
                            });
                        });
                    }
                }
            }

            Div().Use(() =>
            {
                Panel("p-6").Use(() =>
                {
                    Div(css: "flex justify-between space-x-8 rtl:space-x-reverse").Use(() =>
                    {
                        Div(css: "flex items-center space-x-6 rtl:space-x-reverse").Use(() =>
                        {
                            Header().Use(() => Write(GetTitle()));
                            OnHeaderStartSection?.Invoke();
                        });
                        Div(css: "flex items-center space-x-4 rtl:space-x-reverse").Use(() =>
                        {
                            OnHeaderEndSection?.Invoke();
                        });
                    });
                });

                // The actions run in the order they were added, directly below the title panel.
                foreach (var onAfterHeader in OnAfterHeader)
                {
                    onAfterHeader();
                }

                // This builds tab-separated text: the labels of the copyable columns, then one
                // line per row. For columns "Name" and "Qty" and a row ("A", 3), it holds
                // "Name\tQty\t", a newline, then "A\t3\t". Every line ends with a tab.
                var clipboardData = new StringBuilder();

                // With no rows, EnsureCells is never called and clipboardData stays empty, so no
                // copy button is rendered.
                if (Rows.Length == 0)
                {
                    var css = "text-center p-32 shadow-inner bg-neutral-100 border border-neutral-200 border-t-0 ";
                    css += "dark:shadow-none dark:border-slate-700 dark:bg-slate-800";
                    Div(css: css).Use(() =>
                    {
                        Span(style: "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff").Use(() =>
                        {
                            Write(Strings.Empty);
                        });
                    });
                }
                else
                {
                     Div(css: "overflow-x-auto lg:overflow-visible no-scrollbar").Use(() =>
                    {
                        Table(@class: "table3 border-l border-neutral-200 border-separate w-full", style: "font-size: 12px").Use(() =>
                        {
                            // The sticky header's top offset depends on the edition; the desktop
                            // edition uses 5.75rem.
                            var theadCss = "lg:sticky lg:top-[-1px]";
                            if (Edition.IsDesktop)
                            {
                                theadCss = "lg:sticky lg:top-[5.75rem]";
                            }
                            THead(theadCss).Use(() =>
                            {
                                Tr().Use(() =>
                                {
                                    // This runs inside the header row, before any label or cell
                                    // value is read. Body cells return what AddValues stored, so
                                    // it must come before TBody.
                                    EnsureCells(Columns, Rows);

                                    foreach (var column in Columns)
                                    {
                                        var css = "text-neutral-500 hover:text-neutral-500 text-shadow dark:text-slate-400 dark:hover:text-slate-400 dark:text-shadow-none";
                                        // The column class is added to the header cell here and is
                                        // also used as the class of every body cell in that
                                        // column.
                                        if (!string.IsNullOrWhiteSpace(column.GetClass()))
                                        {
                                            css += $" {column.GetClass()}";
                                        }
                                        Th(css: css).Use(() =>
                                        {
                                            var label = column.GetLabel();
                                            Span(css: "text-neutral-500 text-shadow dark:text-slate-400 dark:text-shadow-none").Use(() =>
                                            { 
                                                if (OnColumnHeaderCell != null)
                                                {
                                                    OnColumnHeaderCell(column);
                                                }
                                                else
                                                {
                                                    Write(label);
                                                }
                                            });

                                            if (column.CanCopyToClipboard())
                                            {
                                                clipboardData.Append($"{label}\t");
                                            }
                                        });
                                    }
                                });
                            });

                            TBody().Use(() =>
                            {
                                foreach (var row in Rows)
                                {
                                    // The line break is added before each row, so the header
                                    // labels sit on the first line and no newline follows the last
                                    // row.
                                    clipboardData.AppendLine();

                                    var rowCss = string.Empty;
                                    // Inactive Model.Object rows get grey text. The leading space
                                    // separates it from the column class; with an empty class, the
                                    // cell class is just this suffix.
                                    if (row is Model.Object theModel)
                                    {
                                        if (theModel.IsInactive())
                                        {
                                            rowCss = " text-neutral-300 dark:text-slate-600";
                                        }
                                    }

                                    Tr().Use(() =>
                                    {
                                        foreach (var column in Columns)
                                        {
                                            // Each cell writes the column's HTML for the row and,
                                            // for copyable columns, adds the plain-text value plus
                                            // a tab to the export.
                                            Td(css: $"{column.GetClass()}{rowCss}").Use(() =>
                                            {
                                                Write(column.GetRowValueAsHtml(row));
                                                if (column.CanCopyToClipboard())
                                                {
                                                    clipboardData.Append($"{column.GetRowValueAsPlainText(row)}\t");
                                                }
                                            });
                                        }
                                    });
                                }
                            });

                            // Without a footer hook, the table has no tfoot.
                            if (OnColumnFooterCell != null)
                            {
                                TFoot().Use(() =>
                                {
                                    foreach (var column in Columns)
                                    {
                                        Th().Use(() =>
                                        {
                                            OnColumnFooterCell(column);
                                        });
                                    }
                                });
                            }
                        });
                    });
                }

                // These actions run after the table or the empty-state box, before the footer
                // panel.
                foreach (var onBeforeFooter in OnBeforeFooter)
                {
                    onBeforeFooter();
                }

                // The footer is hidden when the page is printed.
                Panel("p-3 print:hidden").Use(() =>
                {
                    Div(css: "flex justify-between").Use(() =>
                    {
                        Div().Use(() =>
                        {
                            OnFooterStartSection();
                        });

                        Div(css: "flex items-center space-x-2 rtl:space-x-reverse").Use(() =>
                        {
                            // Items from OnFooterEndSection are placed before the two optional
                            // footer buttons, in the same right-hand group.
                            foreach (var onFooterEndSectionItem in OnFooterEndSection)
                            {
                                onFooterEndSectionItem();
                            }

                            var footerItem1 = GetFooterButton();
                            if (footerItem1 != null)
                            {
                                A(@class: "btn btn-default btn-xs", url: footerItem1.Item2.ToUrl(), style: "font-weight: bolder").Use(() =>
                                {
                                    Write(footerItem1.Item1);
                                });
                            }
                            var footerItem2 = GetFooterButton2();
                            if (footerItem2 != null)
                            {
                                A(@class: "btn btn-default btn-xs", url: footerItem2.Item2.ToUrl(), style: "font-weight: bolder").Use(() =>
                                {
                                    Write(footerItem2.Item1);
                                });
                            }

                            // Length also counts the newline added for each row. With rows present
                            // but no copyable column, the button still appears and copies only
                            // line breaks.
                            if (clipboardData.Length > 0)
                            {
                                // The script below finds the hidden textarea and the button by
                                // these fixed ids.
                                Textarea(id: "export-textarea", style: "display: none", value: clipboardData.ToString());
                                Button(id: "export-button", @class: "btn btn-default btn-xs", style: "font-weight: bolder", onclick: "javascript:copyToClipboard()").Use(() =>
                                {
                                    Write(Strings.Copy_to_clipboard);
                                });
                                Script(false).Use(() =>
                                {
                                    // The script copies the textarea value and disables the button
                                    // while showing the "Copied" text. After 3000 ms it restores
                                    // the label and enables the button again. Both strings go
                                    // through EncodeJsString to become JavaScript string literals.
                                    this.Write($@"
function copyToClipboard() {{
    writeToClipboard(document.getElementById('export-textarea').value);
    document.getElementById('export-button').disabled = true;
    document.getElementById('export-button').textContent = {Strings.Copied.EncodeJsString()};
    setTimeout(function() {{
        document.getElementById('export-button').textContent = {Strings.Copy_to_clipboard.EncodeJsString()};
        document.getElementById('export-button').disabled = false;
    }}, 3000);
}}");
                                });
                            }
                        });
                    });
                });
            });

            // These actions run after the whole outer div has been closed.
            foreach (var onAfterFooter in OnAfterFooter)
            {
                onAfterFooter();
            }
        }

        /// <summary>
        /// Grouping by method and parameter means each distinct pair is invoked once for all the
        /// columns that share it. Three columns on method M with parameters null, null and g give
        /// two calls: M(rows) and M(rows, g). Columns whose method is null are skipped here.
        /// </summary>
        public void EnsureCells(Column[] columns, T[] rows)
        {
            foreach (var group in columns.GroupBy(x => new { Method = x.GetMethod(), Parameter = x.GetMethodParameter() }))
            {
                if (group.Key.Method != null)
                {
                    Invoke(group.Key.Method, group.Key.Parameter, rows, group.ToArray());
                }
            }
        }
        /// <summary>
        /// The method is called on this page through reflection, with rows and then the Guid if one
        /// is given. Its return value is cast to Array, so it must return an array.
        /// </summary>
        protected void Invoke(MethodInfo method, Guid? methodParameter, T[] rows, NakedTable20<T>.Column[] columns)
        {
            var methodParams = new List<object>();
            methodParams.Add(rows);
            // With a null parameter, the method is called with rows alone, so its parameter list
            // must match one argument or two.
            if (methodParameter != null)
            {
                methodParams.Add(methodParameter);
            }
            var rowValues = (Array)method.Invoke(this, methodParams.ToArray());

            foreach (var column in columns)
            {
                // Columns are filtered again so that only those matching this exact method and
                // parameter receive the result.
                if (column.GetMethod() == method && column.GetMethodParameter() == methodParameter)
                {
                    // With a field set, each result element is reduced to that field's value. A
                    // method returning records with Total and Count gives a Total column only the
                    // totals.
                    if (column.GetField() != null)
                    {
                        var values = new List<object>();
                        for (var i = 0; i < rowValues.Length; i++)
                        {
                            var element = rowValues.GetValue(i);
                            values.Add(column.GetField().GetValue(element));
                        }
                        column.AddValues(rows, values.ToArray());
                    }
                    else
                    {
                        // Without a field, the column receives the whole returned array unchanged.
                        column.AddValues(rows, rowValues);
                    }
                }
            }

        }

        /// <summary>
        /// Subclasses add actions to these lists; InnerGet3 runs each list in order at its fixed
        /// point on the page.
        /// </summary>
        protected List<Action> OnAfterHeader = new List<Action>();
        protected List<Action> OnBeforeFooter = new List<Action>();
        protected List<Action> OnAfterFooter = new List<Action>();
        protected List<Action> OnFooterEndSection = new List<Action>();

        /// <summary>
        /// Columns set the table's column order; Rows set the body row order and are the array
        /// passed to every value method.
        /// </summary>
        protected Column[] Columns;
        protected T[] Rows;
    }
}
