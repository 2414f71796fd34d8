/*
 * Builds the merge-tag reference table that appears under a footer edit form. It finds every class
 * in the assembly whose direct base is the automatic-row list for document type T2. It creates
 * each one and gathers its ordinary and custom-field columns. It then writes one table row for
 * each column that has a merge tag and can be shown as plain text. T1 is the footer record being
 * edited; T2 only decides which document's columns are offered.
 */
using HttpFramework;
using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers;

abstract class FooterForm<T1, T2> : NakedVueForm<T1> where T1 : TwoAccountsWebdotNet.Model.Object, new() where T2 : TwoAccountsWebdotNet.Model.Object, new()
{
    protected override void InnerGet4()
    {
        using (Fieldset(style:"border: 1px solid #ddd; padding: 20px;margin-top: 30px;box-shadow: inset 0px 0px 8px 6px #aeb5cb54;border-radius: 5px"))
        {
            using (Legend("margin: 0px; border: none; width: auto; font-size: 12px; padding: 0px 5px; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; color: #000"))
                Write(TwoAccountsWebdotNet.Globalization.Strings.MergeTags);

            using var table = Table(style:"font-size: 12px");

            // Only an exact BaseType match counts, so a list that derives through another class is
            // skipped. Each match needs a public parameterless constructor, or CreateInstance
            // throws.
            var lists = GetType().Assembly.GetTypes().Where(x => x.BaseType == typeof(NakedObjectsWithAutomaticRows<T2>)).Select(x => Activator.CreateInstance(x)).OfType<NakedObjectsWithAutomaticRows<T2>>().ToArray();

            foreach (var list in lists)
            {
                // The new list gets this form's FileID before any columns are read, so both column
                // calls below run against the same file as the form.
                list.FileID = FileID;

                List<NakedObjects.Column> cl = new List<NakedObjects.Column>();

                cl.AddRange(list.GetColumns());

                cl.AddRange(list.GetCustomFieldColumns()); ;

                // Ordinary and custom-field columns are merged into one Priority order. OrderBy is
                // stable, so columns with equal priority keep the order they were added in.
                foreach (var item in cl.OrderBy(x => x.Priority))
                {
                    // A column whose merge tag is null, empty or whitespace, or that cannot
                    // convert to plain text, gets no row.
                    if (!string.IsNullOrWhiteSpace(item.MergeTag) && item.CanConvertToPlainText)
                    {
                        using (Tr())
                        {
                            using (Td())
                            {
                                Write(item.Label);
                            }
                            using (Td())
                            {
                                using (Code()) Write(item.MergeTag);
                            }
                            using (Td())
                            {
                            }
                        }
                    }
                }
            }
        }
    }
}
