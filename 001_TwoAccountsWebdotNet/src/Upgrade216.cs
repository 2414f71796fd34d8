/*
 * Rebuilds tax code records during a data file upgrade by checking a fixed table of known keys
 * against the keys the file actually holds. Upgrade216 first gathers the key of every TaxCode and
 * every InBuiltTaxCode47 object in the read-only database into one set. It then runs one
 * independent check per known key. Each key that is present yields a fresh TaxCode with that same
 * key and a name, rate type, rate kind and, where given, a numeric rate, two split components or
 * custom sales invoice and credit note titles. Keys that match no check produce nothing, and the
 * new records come back as a list in the order the checks are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete47;

namespace TwoAccountsWebdotNet
{
    #region Generated Code TwoAccountsWebdotNet.Upgrade

    public static partial class Upgrade
    {
        /// <summary>
        /// Reads objects twice through OfType and never writes to it; all output is new TaxCode
        /// instances collected in a list. With an empty database, or one holding no tax code
        /// objects of either kind, the key set stays empty, every check fails and an empty list is
        /// returned. Because the result is a List rather than a lazy iterator, all checks run once
        /// before the caller sees anything, and enumerating the result again gives back the same
        /// instances.
        /// </summary>
        private static IEnumerable<Model.Object> Upgrade216(ReadOnlyDatabase objects, string fileId)
        {
            // Holds the rebuilt records. Each known key found adds exactly one entry, so the final
            // count is the number of known keys present in the file, from zero up to the number of
            // checks below.
            var list = new List<Model.Object>();
            // A HashSet, so a key carried by both object kinds, or by several objects, is held
            // only once. Contains on it answers in constant time, which keeps the long run of
            // lookups below cheap regardless of how many tax codes the file holds.
            var tax_code_keys = new HashSet<Guid>();
            // OfType filters by runtime type, so only TaxCode objects are visited and every other
            // record kind in the database is skipped without error.
            foreach (var o in objects.OfType<TaxCode>())
            {
                // HashSet.Add returns false on a repeat key and leaves the set as it was; the
                // result is ignored because a repeat needs no separate handling.
                tax_code_keys.Add(o.Key);
            }
            // The second pass collects keys from the older built-in kind so that files still
            // holding those records also get them rebuilt. Both passes must finish before the
            // first check runs, otherwise a key seen only here would be missed.
            foreach (var o in objects.OfType<InBuiltTaxCode47>())
            {
                // Keys from both passes land in the same set, so a key found as a TaxCode and
                // again as an InBuiltTaxCode47 still leads to one rebuilt record, not two.
                tax_code_keys.Add(o.Key);
            }
            // Every check below has the same shape: the key literal in the condition is repeated
            // in the Key property, and the two must stay identical or the rebuilt record would
            // carry a key that was never found. The checks are separate if statements rather than
            // else-if, so all of them run on every call and any mix of matches is produced. Each
            // Guid is parsed from its string on every call.
            if (tax_code_keys.Contains(new Guid("ba324a2e-581f-41c3-8fd9-6866870429b7")))
            {
                // CustomRate together with Rate 6m. The m suffix makes this a decimal literal,
                // stored exactly as 6 with no binary rounding. Type is SingleRate, so no
                // Components are set.
                list.Add(new TaxCode {
                    Key = new Guid("ba324a2e-581f-41c3-8fd9-6866870429b7"), 
                    Name = "BTW 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, });
            }
            // A ZeroRate entry with no Rate assigned. The object initializer leaves Rate at
            // whatever a new TaxCode starts with, so the rate kind alone marks this code; every
            // later ZeroRate block works the same way.
            if (tax_code_keys.Contains(new Guid("cee4b299-5bcd-4d1a-876b-ac1f72be96e8")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("cee4b299-5bcd-4d1a-876b-ac1f72be96e8"), 
                    Name = "BTW 6% EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // Independent of the block before it even though the two names differ only in their
            // suffix; a file may yield either record, both or neither, depending on which keys it
            // holds.
            if (tax_code_keys.Contains(new Guid("4e06b3f5-e80e-418f-881c-35a7f61cfe30")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4e06b3f5-e80e-418f-881c-35a7f61cfe30"), 
                    Name = "BTW 6% non-EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate again, with no Rate, Components or titles, so only Key, Name, Type and
            // TaxRate are given values.
            if (tax_code_keys.Contains(new Guid("06068190-00d8-4502-810d-6c86aea3518f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("06068190-00d8-4502-810d-6c86aea3518f"), 
                    Name = "BTW 0% EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // Same field set as the previous block; only the key and name change, so editing one
            // of these entries never affects its neighbours.
            if (tax_code_keys.Contains(new Guid("a0a683ab-4425-4a7d-929c-e5fa4dc0a621")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a0a683ab-4425-4a7d-929c-e5fa4dc0a621"), 
                    Name = "BTW 0% non-EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate with no numeric value; the percentage inside the name is text only and is
            // never parsed into Rate anywhere in this method.
            if (tax_code_keys.Contains(new Guid("410b73d3-40ed-4c37-81ab-d61f3e052ffd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("410b73d3-40ed-4c37-81ab-d61f3e052ffd"), 
                    Name = "BTW 0% verlegd", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // The name contains 6%, yet the record is built as ZeroRate without a Rate. The
            // record's behaviour follows the fields set here, not the text of the name.
            if (tax_code_keys.Contains(new Guid("3a63135f-da5b-40f3-9e2f-670b947dba23")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("3a63135f-da5b-40f3-9e2f-670b947dba23"), 
                    Name = "BTW 6% verlegd", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // Likewise the name contains 21% while TaxRate is ZeroRate and Rate is left
            // unassigned.
            if (tax_code_keys.Contains(new Guid("698b71d4-1fee-4615-9fe9-f25cdfd88cb6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("698b71d4-1fee-4615-9fe9-f25cdfd88cb6"), 
                    Name = "BTW 21% verlegd", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate entry whose name also states 0%, so name and rate kind agree here.
            if (tax_code_keys.Contains(new Guid("143a71a5-b368-46a8-9a2f-60912d409fb5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("143a71a5-b368-46a8-9a2f-60912d409fb5"), 
                    Name = "BTW 0% vrijgesteld", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate with Rate 21m, stored as the exact decimal 21.
            if (tax_code_keys.Contains(new Guid("d0d6ace9-d3f4-42e8-a6b9-d55a0532aa72")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d0d6ace9-d3f4-42e8-a6b9-d55a0532aa72"), 
                    Name = "BTW 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, });
            }
            // ZeroRate despite 21% in the name; only Key, Name, Type and TaxRate are given values.
            if (tax_code_keys.Contains(new Guid("0b7b8727-aa2e-460f-b678-fcf6b0f3caf6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0b7b8727-aa2e-460f-b678-fcf6b0f3caf6"), 
                    Name = "BTW 21% EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // Another ZeroRate variant of the 21% family, held under its own key and rebuilt only
            // if that key is present.
            if (tax_code_keys.Contains(new Guid("9ce69506-2d72-4544-ae0d-c69bc48aa71a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9ce69506-2d72-4544-ae0d-c69bc48aa71a"), 
                    Name = "BTW 21% non-EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate with Rate 9m, an exact decimal 9.
            if (tax_code_keys.Contains(new Guid("1f5d21b2-3912-4e2d-be3a-26175b4bfedf")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1f5d21b2-3912-4e2d-be3a-26175b4bfedf"), 
                    Name = "BTW 9%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 9m, });
            }
            // ZeroRate with no Rate; the block is otherwise identical in shape to the 6% and 21%
            // EU entries above.
            if (tax_code_keys.Contains(new Guid("8da5733c-c861-4c9c-81d0-13fb60b98b82")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8da5733c-c861-4c9c-81d0-13fb60b98b82"), 
                    Name = "BTW 9% EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate variant under its own key; the name suffix is plain text, the rate kind is
            // the only tax setting.
            if (tax_code_keys.Contains(new Guid("50904ce4-a96e-4375-8216-9481a9e088fd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("50904ce4-a96e-4375-8216-9481a9e088fd"), 
                    Name = "BTW 9% non-EU", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate, no Rate; one of the keys whose name suggests a rate that the record itself
            // does not carry.
            if (tax_code_keys.Contains(new Guid("e9231117-a5ae-4519-b23c-0c497dceff99")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("e9231117-a5ae-4519-b23c-0c497dceff99"), 
                    Name = "BTW 9% verlegd", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // TotalRate is the third rate kind used in this method. Like ZeroRate it comes without
            // a Rate value here, so the numeric field is left at its initial value.
            if (tax_code_keys.Contains(new Guid("6e9d9930-f815-4954-8a16-56cb9d5ff0b5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6e9d9930-f815-4954-8a16-56cb9d5ff0b5"), 
                    Name = "BTW privégebruik", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.TotalRate, });
            }
            // ZeroRate entry even though the name contains 10%; the bracketed text in the name has
            // no effect on any field.
            if (tax_code_keys.Contains(new Guid("3c831419-aac6-482e-9992-5095576d4c45")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("3c831419-aac6-482e-9992-5095576d4c45"), 
                    Name = "GST 10% (Deferred)", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // First entry to set a sales invoice title. CustomSalesInvoiceTitle is set to true and
            // SalesInvoiceTitle to "Tax Invoice" in the same initializer; in this method the title
            // text is only ever assigned together with the flag set to true.
            if (tax_code_keys.Contains(new Guid("6d46ea27-ffc8-45c8-97d1-f0900da463b7")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6d46ea27-ffc8-45c8-97d1-f0900da463b7"), 
                    Name = "GST 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // Same rate and title as the previous block, but a separate key and name, so a file
            // holding both keys gets two records with Rate 10.
            if (tax_code_keys.Contains(new Guid("2318d560-3c9f-44d3-b6a3-339cc3c01045")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2318d560-3c9f-44d3-b6a3-339cc3c01045"), 
                    Name = "GST 10% (CAPEX)", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // TotalRate with no Rate assigned, the same pattern as the earlier TotalRate entry.
            if (tax_code_keys.Contains(new Guid("51d3a78b-a66d-4e3e-bd32-445c626a16ed")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("51d3a78b-a66d-4e3e-bd32-445c626a16ed"), 
                    Name = "GST on Imports", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.TotalRate, });
            }
            // ZeroRate entry; no title flags, so CustomSalesInvoiceTitle stays at its initial
            // value for this record.
            if (tax_code_keys.Contains(new Guid("891d0b90-3691-4cc6-aad5-49c173604a21")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("891d0b90-3691-4cc6-aad5-49c173604a21"), 
                    Name = "GST Free", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate, like the block above, under a separate key.
            if (tax_code_keys.Contains(new Guid("71f1308b-5947-4f1b-b794-65ca2c6e361a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("71f1308b-5947-4f1b-b794-65ca2c6e361a"), 
                    Name = "GST Free Exports", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate, with a name that holds no percentage at all; the rate kind is the only tax
            // setting.
            if (tax_code_keys.Contains(new Guid("9c88f8e7-59b1-4892-8bb4-7df72ec7d90c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9c88f8e7-59b1-4892-8bb4-7df72ec7d90c"), 
                    Name = "Input Taxed", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // First of several checks named "VAT 0%". Each uses a different key, so a file can
            // yield more than one record with this name; matching goes by key alone.
            if (tax_code_keys.Contains(new Guid("5952a51f-75e6-461f-8b16-4cb9bbe77afc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5952a51f-75e6-461f-8b16-4cb9bbe77afc"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate with Rate 5m, stored as the exact decimal 5.
            if (tax_code_keys.Contains(new Guid("3b455b48-4d85-498c-95d5-1540672ee9df")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("3b455b48-4d85-498c-95d5-1540672ee9df"), 
                    Name = "VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // TotalRate entry with no Rate; the 5% in the name is text only.
            if (tax_code_keys.Contains(new Guid("d4081169-de78-4ab3-8e24-09a304f5461c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d4081169-de78-4ab3-8e24-09a304f5461c"), 
                    Name = "VAT 5% on Imports", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.TotalRate, });
            }
            // CustomRate with Rate 20m.
            if (tax_code_keys.Contains(new Guid("995073c2-41f1-4e7e-9bf3-9c56601471a3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("995073c2-41f1-4e7e-9bf3-9c56601471a3"), 
                    Name = "VAT 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // TotalRate without a numeric Rate, mirroring the "VAT 5% on Imports" block.
            if (tax_code_keys.Contains(new Guid("bc649830-8e37-466a-81cb-b8c6f8b94a0f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("bc649830-8e37-466a-81cb-b8c6f8b94a0f"), 
                    Name = "VAT 20% on Imports", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.TotalRate, });
            }
            // ZeroRate; the first of several "VAT Exempt" names, each under a separate key.
            if (tax_code_keys.Contains(new Guid("69702852-13ae-4534-933e-43ce54212f26")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("69702852-13ae-4534-933e-43ce54212f26"), 
                    Name = "VAT Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate; the bracketed suffix keeps the name apart from the plain "VAT 0%" entries,
            // but records are told apart by key.
            if (tax_code_keys.Contains(new Guid("215e383b-b2fb-4ed4-868c-ece8515a477a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("215e383b-b2fb-4ed4-868c-ece8515a477a"), 
                    Name = "VAT 0% (EU)", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate combined with a custom sales invoice title, showing that the title pair is
            // independent of the rate kind.
            if (tax_code_keys.Contains(new Guid("7f3a5008-164b-427b-91d0-7e5ef5ead41c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7f3a5008-164b-427b-91d0-7e5ef5ead41c"), 
                    Name = "GST 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // First split code. Type is MultipleRates and no top-level Rate is assigned; the rate
            // lives in Components instead. The bracketed collection expression builds exactly two
            // Component entries, in the order written.
            if (tax_code_keys.Contains(new Guid("97f334e8-fbfe-4030-8ab7-29ff0c204201")))
            {
                // Besides the components, this record also carries the "Tax Invoice" title pair,
                // set after the Components list in the same initializer.
                list.Add(new TaxCode {
                    Key = new Guid("97f334e8-fbfe-4030-8ab7-29ff0c204201"), 
                    Name = "CGST + SGST 0.25%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // Each component gets 0.125m; the two add up to 0.125 + 0.125 = 0.25,
                        // matching the percentage in the record's name.
                        Name = "CGST", 
                        ComponentRate = 0.125m,
                    }, new TaxCode.Component
                    {
                        Name = "SGST", 
                        ComponentRate = 0.125m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code with two components of equal rate and no top-level Rate.
            if (tax_code_keys.Contains(new Guid("31514e92-4635-45a5-a7a2-ab3563b985cc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("31514e92-4635-45a5-a7a2-ab3563b985cc"), 
                    Name = "CGST + SGST 3%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // new decimal(15, 0, 0, false, 1) uses the lo, mid, hi, isNegative, scale
                        // constructor: the 96-bit integer 15 divided by 10 to the power 1 gives
                        // 1.5. Two components of 1.5 add up to 3, matching the name.
                        Name = "CGST", 
                        ComponentRate = new decimal(15, 0, 0, false, 1),
                    }, new TaxCode.Component
                    {
                        Name = "SGST", 
                        ComponentRate = new decimal(15, 0, 0, false, 1),
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code built the same way, two components of equal value.
            if (tax_code_keys.Contains(new Guid("c7d763ce-6594-4454-a116-e5a2bf6a24ff")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c7d763ce-6594-4454-a116-e5a2bf6a24ff"), 
                    Name = "CGST + SGST 5%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 25 with scale 1 gives 25 / 10 = 2.5 per component; 2.5 + 2.5 = 5.
                        Name = "CGST", 
                        ComponentRate = new decimal(25, 0, 0, false, 1),
                    }, new TaxCode.Component
                    {
                        Name = "SGST", 
                        ComponentRate = new decimal(25, 0, 0, false, 1),
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code; both components use whole-number literals here, so the decimal
            // constructor is not needed.
            if (tax_code_keys.Contains(new Guid("1fd5191a-ef53-45a6-9f9d-1438a00a4e9f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1fd5191a-ef53-45a6-9f9d-1438a00a4e9f"), 
                    Name = "CGST + SGST 12%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 6m per component; 6 + 6 = 12.
                        Name = "CGST", 
                        ComponentRate = 6m,
                    }, new TaxCode.Component
                    {
                        Name = "SGST", 
                        ComponentRate = 6m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code with two equal components.
            if (tax_code_keys.Contains(new Guid("2b815e09-769c-4039-8b65-8ee4c6f6c26e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2b815e09-769c-4039-8b65-8ee4c6f6c26e"), 
                    Name = "CGST + SGST 18%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 9m per component; 9 + 9 = 18.
                        Name = "CGST", 
                        ComponentRate = 9m,
                    }, new TaxCode.Component
                    {
                        Name = "SGST", 
                        ComponentRate = 9m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code with two equal components.
            if (tax_code_keys.Contains(new Guid("35291c9a-6d9c-47f1-8d44-dc55c08be32f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("35291c9a-6d9c-47f1-8d44-dc55c08be32f"), 
                    Name = "CGST + SGST 28%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 14m per component; 14 + 14 = 28.
                        Name = "CGST", 
                        ComponentRate = 14m,
                    }, new TaxCode.Component
                    {
                        Name = "SGST", 
                        ComponentRate = 14m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Single-rate counterpart of the split 0.25% code: one Rate of 0.25m instead of two
            // components of 0.125, plus the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("258ac969-c4fb-416d-834f-2a9fa517ddac")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("258ac969-c4fb-416d-834f-2a9fa517ddac"), 
                    Name = "IGST 0.25%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 0.25m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate with Rate 3m; where the split 3% code uses two components of 1.5, this
            // one holds the whole rate in Rate.
            if (tax_code_keys.Contains(new Guid("9da2a9e4-8297-4eef-9acb-158502b2402f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9da2a9e4-8297-4eef-9acb-158502b2402f"), 
                    Name = "IGST 3%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 3m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 5m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("05b24d84-48ca-4a8f-82c2-cfd2742d93b1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("05b24d84-48ca-4a8f-82c2-cfd2742d93b1"), 
                    Name = "IGST 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 12m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("cc322252-6a38-472a-9558-5b28038838c0")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("cc322252-6a38-472a-9558-5b28038838c0"), 
                    Name = "IGST 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 18m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("1d3c0b1c-3557-4e2e-b361-6e415823035a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1d3c0b1c-3557-4e2e-b361-6e415823035a"), 
                    Name = "IGST 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 28m, the last of the single-rate entries that mirror the split
            // family above.
            if (tax_code_keys.Contains(new Guid("36e23a86-b7f4-49b5-b679-fee155690ad4")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("36e23a86-b7f4-49b5-b679-fee155690ad4"), 
                    Name = "IGST 28%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 28m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // Second split family. Same shape as the CGST + SGST entries, but the second component
            // is named "UTGST".
            if (tax_code_keys.Contains(new Guid("2538eb4b-642a-445e-8b72-95b2f9b67702")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2538eb4b-642a-445e-8b72-95b2f9b67702"), 
                    Name = "CGST + UTGST 0.25%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 0.125m each, so 0.125 + 0.125 = 0.25.
                        Name = "CGST", 
                        ComponentRate = 0.125m,
                    }, new TaxCode.Component
                    {
                        Name = "UTGST", 
                        ComponentRate = 0.125m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code, two equal components.
            if (tax_code_keys.Contains(new Guid("a10e55a5-221c-412f-b54d-7683a65136dd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a10e55a5-221c-412f-b54d-7683a65136dd"), 
                    Name = "CGST + UTGST 3%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 15 with scale 1 gives 1.5 each; 1.5 + 1.5 = 3.
                        Name = "CGST", 
                        ComponentRate = new decimal(15, 0, 0, false, 1),
                    }, new TaxCode.Component
                    {
                        Name = "UTGST", 
                        ComponentRate = new decimal(15, 0, 0, false, 1),
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code, two equal components.
            if (tax_code_keys.Contains(new Guid("b602c45a-3f6d-4720-bd6a-779280addaa7")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("b602c45a-3f6d-4720-bd6a-779280addaa7"), 
                    Name = "CGST + UTGST 5%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 25 with scale 1 gives 2.5 each; 2.5 + 2.5 = 5.
                        Name = "CGST", 
                        ComponentRate = new decimal(25, 0, 0, false, 1),
                    }, new TaxCode.Component
                    {
                        Name = "UTGST", 
                        ComponentRate = new decimal(25, 0, 0, false, 1),
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code, two equal components.
            if (tax_code_keys.Contains(new Guid("8ee6a706-ffd4-4756-aeb5-d537f4553bb6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8ee6a706-ffd4-4756-aeb5-d537f4553bb6"), 
                    Name = "CGST + UTGST 12%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 6m each; 6 + 6 = 12.
                        Name = "CGST", 
                        ComponentRate = 6m,
                    }, new TaxCode.Component
                    {
                        Name = "UTGST", 
                        ComponentRate = 6m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code, two equal components.
            if (tax_code_keys.Contains(new Guid("f9ea0cde-c7ba-4ead-8137-c3c245749a5e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f9ea0cde-c7ba-4ead-8137-c3c245749a5e"), 
                    Name = "CGST + UTGST 18%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 9m each; 9 + 9 = 18.
                        Name = "CGST", 
                        ComponentRate = 9m,
                    }, new TaxCode.Component
                    {
                        Name = "UTGST", 
                        ComponentRate = 9m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // Split code, two equal components; last of the MultipleRates entries in this method.
            if (tax_code_keys.Contains(new Guid("bf960346-8fea-4ed1-8dd8-83ff262a84cc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("bf960346-8fea-4ed1-8dd8-83ff262a84cc"), 
                    Name = "CGST + UTGST 28%", 
                    Type = Model.Enums.TaxRateType.MultipleRates, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Components = [new TaxCode.Component
                    {
                        // 14m each; 14 + 14 = 28.
                        Name = "CGST", 
                        ComponentRate = 14m,
                    }, new TaxCode.Component
                    {
                        Name = "UTGST", 
                        ComponentRate = 14m,
                    }, ], 
                    CustomSalesInvoiceTitle = true, SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 12m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("1717809a-cce7-4d58-92b5-210b0485f47f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1717809a-cce7-4d58-92b5-210b0485f47f"), 
                    Name = "VAT 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 15m, with the "Tax Invoice" title pair; several later checks share
            // this name under other keys.
            if (tax_code_keys.Contains(new Guid("02dc4724-0f41-439c-a47b-529549e82bb8")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("02dc4724-0f41-439c-a47b-529549e82bb8"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 2m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("1276a743-2545-4bef-90bf-fd4bde6d773b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1276a743-2545-4bef-90bf-fd4bde6d773b"), 
                    Name = "NBT 2%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 2m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // SingleRate, Rate 10m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("42556d91-6b43-4c25-90d2-1d336b0cee72")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("42556d91-6b43-4c25-90d2-1d336b0cee72"), 
                    Name = "SER 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // The rate comes from new decimal(173, 0, 0, false, 1): 173 / 10 = 17.3. Because the
            // scale is kept, the value holds one decimal place, just like the literal 17.3m.
            if (tax_code_keys.Contains(new Guid("90b5551e-1494-4807-ba35-67a35809dee1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("90b5551e-1494-4807-ba35-67a35809dee1"), 
                    Name = "VNT 17.3%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(173, 0, 0, false, 1), 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 13m, and no title fields.
            if (tax_code_keys.Contains(new Guid("dd643de3-9b55-4ab2-92e1-e88ff98e41cb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("dd643de3-9b55-4ab2-92e1-e88ff98e41cb"), 
                    Name = "ΦΠΑ 13%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 13m, });
            }
            // CustomRate, Rate 23m.
            if (tax_code_keys.Contains(new Guid("a04cc4d3-c90e-47d1-9232-20d0f94fd7ab")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a04cc4d3-c90e-47d1-9232-20d0f94fd7ab"), 
                    Name = "ΦΠΑ 23%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 23m, });
            }
            // CustomRate, Rate 24m.
            if (tax_code_keys.Contains(new Guid("423aa748-169f-4fd4-b28f-1288a4b2a702")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("423aa748-169f-4fd4-b28f-1288a4b2a702"), 
                    Name = "ΦΠΑ 24%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 24m, });
            }
            // 65 with scale 1 gives 6.5. The name writes a comma as the decimal mark, but the
            // stored Rate is the number 6.5 regardless of how the name is written.
            if (tax_code_keys.Contains(new Guid("b5c94c4b-3b1a-4d8f-89b2-6352bbe1435f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("b5c94c4b-3b1a-4d8f-89b2-6352bbe1435f"), 
                    Name = "ΦΠΑ 6,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(65, 0, 0, false, 1), });
            }
            // CustomRate, Rate 25m.
            if (tax_code_keys.Contains(new Guid("8f9c22bb-b07c-4e09-a617-738683d7c02a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8f9c22bb-b07c-4e09-a617-738683d7c02a"), 
                    Name = "VAT 25%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 25m, });
            }
            // CustomRate, Rate 15m, with no title pair, unlike the "VAT 15%" entry earlier that
            // has one.
            if (tax_code_keys.Contains(new Guid("1ae3314c-be7d-4c62-af8a-4e6033dc259f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1ae3314c-be7d-4c62-af8a-4e6033dc259f"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, });
            }
            // CustomRate, Rate 14m.
            if (tax_code_keys.Contains(new Guid("fa4f2b22-5392-4405-ac38-d3a21773ebe3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("fa4f2b22-5392-4405-ac38-d3a21773ebe3"), 
                    Name = "VAT 14%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 14m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("242cd7b1-4b65-4d40-8f96-c4d636223756")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("242cd7b1-4b65-4d40-8f96-c4d636223756"), 
                    Name = "VAT 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // ZeroRate, a second "VAT 0%" under a different key from the first.
            if (tax_code_keys.Contains(new Guid("a9c61361-658d-43e7-b603-549a0f6cd905")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a9c61361-658d-43e7-b603-549a0f6cd905"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate, Rate 21m.
            if (tax_code_keys.Contains(new Guid("275b1dbd-27b3-47fb-ad40-6b6008fcef8a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("275b1dbd-27b3-47fb-ad40-6b6008fcef8a"), 
                    Name = "VAT 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, });
            }
            // CustomRate, Rate 6m.
            if (tax_code_keys.Contains(new Guid("1cb65b93-5758-4c45-bb02-88e73e023e49")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1cb65b93-5758-4c45-bb02-88e73e023e49"), 
                    Name = "VAT 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, });
            }
            // ZeroRate, yet another "VAT 0%" key; all such records keep separate keys in the
            // result.
            if (tax_code_keys.Contains(new Guid("0eeee583-4eb8-4bd0-8661-d2d4ab327d22")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0eeee583-4eb8-4bd0-8661-d2d4ab327d22"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate with no titles; a later check uses the same name under another key.
            if (tax_code_keys.Contains(new Guid("b0540cfe-647f-473e-9e05-03dac17a66a1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("b0540cfe-647f-473e-9e05-03dac17a66a1"), 
                    Name = "GST Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate plus the "Tax Invoice" title pair; a second "GST 0%" with the same fields
            // as the earlier one but its own key.
            if (tax_code_keys.Contains(new Guid("f28ceb2f-dcc9-4ecf-a4a8-6c75f0c356ce")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f28ceb2f-dcc9-4ecf-a4a8-6c75f0c356ce"), 
                    Name = "GST 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 15m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("8c23ece4-de11-474b-a5e4-4c66492979d5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8c23ece4-de11-474b-a5e4-4c66492979d5"), 
                    Name = "GST 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // TotalRate, no Rate; the same shape as the other "on Imports" entries.
            if (tax_code_keys.Contains(new Guid("687f60c4-1e72-468c-aad0-14d8e0cf2ab3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("687f60c4-1e72-468c-aad0-14d8e0cf2ab3"), 
                    Name = "GST 15% on Imports", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.TotalRate, });
            }
            // new decimal(1236, 0, 0, false, 2): 1236 / 10^2 = 12.36, with two decimal places
            // kept; the only entry here with scale 2.
            if (tax_code_keys.Contains(new Guid("ee9a1915-24e5-4793-a2be-6cf9150d86e1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ee9a1915-24e5-4793-a2be-6cf9150d86e1"), 
                    Name = "Service Tax 12.36%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(1236, 0, 0, false, 2), });
            }
            // CustomRate, Rate 14m.
            if (tax_code_keys.Contains(new Guid("9a696f3c-6f0c-4874-b642-a9ab929905e1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9a696f3c-6f0c-4874-b642-a9ab929905e1"), 
                    Name = "Service Tax 14%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 14m, });
            }
            // 145 with scale 1 gives 14.5.
            if (tax_code_keys.Contains(new Guid("c25a9b95-836a-4f9a-a75b-848675a669c1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c25a9b95-836a-4f9a-a75b-848675a669c1"), 
                    Name = "Service Tax 14.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(145, 0, 0, false, 1), });
            }
            // CustomRate, Rate 4m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("610cc51d-c0dc-44dd-8710-b771e2e08c01")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("610cc51d-c0dc-44dd-8710-b771e2e08c01"), 
                    Name = "CST 4%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 4m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // ZeroRate plus the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("073c7aad-6f5e-420e-8427-69a19e32e7c7")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("073c7aad-6f5e-420e-8427-69a19e32e7c7"), 
                    Name = "CST Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // 145 / 10 = 14.5, with the "Tax Invoice" title pair; the same value as the block two
            // checks back, under a different key and name.
            if (tax_code_keys.Contains(new Guid("f9ad8a31-b794-4180-8865-b1b122bab227")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f9ad8a31-b794-4180-8865-b1b122bab227"), 
                    Name = "VAT 14.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(145, 0, 0, false, 1), 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // 55 / 10 = 5.5, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("c60a3532-6e40-490c-935d-295de7a6ceeb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c60a3532-6e40-490c-935d-295de7a6ceeb"), 
                    Name = "VAT 5.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(55, 0, 0, false, 1), 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 12m; the bracketed suffix is the only thing that sets it apart from
            // the next block, apart from the key.
            if (tax_code_keys.Contains(new Guid("5724cfa4-9b36-47d6-b481-3e03be039722")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5724cfa4-9b36-47d6-b481-3e03be039722"), 
                    Name = "VAT 12% (Goods)", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // Same Rate 12m as the block above; the two differ only in key and name.
            if (tax_code_keys.Contains(new Guid("52fd7934-70ac-4528-b273-690780a5c805")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("52fd7934-70ac-4528-b273-690780a5c805"), 
                    Name = "VAT 12% (Services)", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // ZeroRate; another "VAT 0%" key.
            if (tax_code_keys.Contains(new Guid("ea20c98b-b0ee-4d7b-8f14-d61c0bc603e7")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ea20c98b-b0ee-4d7b-8f14-d61c0bc603e7"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate; a second "VAT Exempt" under its own key.
            if (tax_code_keys.Contains(new Guid("50f11e72-98fd-46b3-b4ef-755239767cf5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("50f11e72-98fd-46b3-b4ef-755239767cf5"), 
                    Name = "VAT Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate, Rate 14m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("72bb041c-a4cb-44df-a018-6eeff39acb96")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("72bb041c-a4cb-44df-a018-6eeff39acb96"), 
                    Name = "VAT 14%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 14m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 15m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("eeddee68-fa5f-4e2a-a91e-0a43a33c43c2")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("eeddee68-fa5f-4e2a-a91e-0a43a33c43c2"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 6m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("60e2a2a1-e0b8-4051-84f4-4298c8d5b9f2")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("60e2a2a1-e0b8-4051-84f4-4298c8d5b9f2"), 
                    Name = "GST 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // Same fields as the earlier "GST 10%" block, under a different key, so both may
            // appear in one result.
            if (tax_code_keys.Contains(new Guid("a94b8595-8213-401d-b09a-6165af86ea51")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a94b8595-8213-401d-b09a-6165af86ea51"), 
                    Name = "GST 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 20m; the slash in the name is plain text.
            if (tax_code_keys.Contains(new Guid("56d103fc-b460-4818-9876-6738d0b6aea2")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("56d103fc-b460-4818-9876-6738d0b6aea2"), 
                    Name = "UST / MWST 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("fcd06871-92dd-478e-a792-b3753423eccf")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("fcd06871-92dd-478e-a792-b3753423eccf"), 
                    Name = "UST / MWST 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // Cyrillic name; C# string literals are UTF-16, so the text is kept as written.
            if (tax_code_keys.Contains(new Guid("f8263a10-a00e-4ce2-9281-9277279cf577")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f8263a10-a00e-4ce2-9281-9277279cf577"), 
                    Name = "ДДС 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 9m.
            if (tax_code_keys.Contains(new Guid("69dcae04-6d3d-464e-8550-969dc703fc79")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("69dcae04-6d3d-464e-8550-969dc703fc79"), 
                    Name = "ДДС 9%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 9m, });
            }
            // CustomRate, Rate 19m.
            if (tax_code_keys.Contains(new Guid("e48b8301-5953-404b-882f-cae909f157bb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("e48b8301-5953-404b-882f-cae909f157bb"), 
                    Name = "ΦΠΑ 19%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 19m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("74a30ad8-d709-4d8c-9329-956522b06ac1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("74a30ad8-d709-4d8c-9329-956522b06ac1"), 
                    Name = "ΦΠΑ 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("11048356-6718-4a44-9ea7-1196ba734575")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("11048356-6718-4a44-9ea7-1196ba734575"), 
                    Name = "ΦΠΑ 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("aaeac6ca-6b61-4c68-8e98-39e3cc597f84")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("aaeac6ca-6b61-4c68-8e98-39e3cc597f84"), 
                    Name = "ΦΠΑ 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 21m.
            if (tax_code_keys.Contains(new Guid("fa196526-a1ad-4c69-a41f-9dcdb1b709e6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("fa196526-a1ad-4c69-a41f-9dcdb1b709e6"), 
                    Name = "DPH 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, });
            }
            // CustomRate, Rate 15m.
            if (tax_code_keys.Contains(new Guid("6bb47e3b-fe63-47aa-8f20-38511eb0d05c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6bb47e3b-fe63-47aa-8f20-38511eb0d05c"), 
                    Name = "DPH 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, });
            }
            // CustomRate, Rate 25m; the lower-case name is kept as written.
            if (tax_code_keys.Contains(new Guid("d68887a3-5313-4502-a662-1a5a42837cbc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d68887a3-5313-4502-a662-1a5a42837cbc"), 
                    Name = "moms 25%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 25m, });
            }
            // ZeroRate with no Rate.
            if (tax_code_keys.Contains(new Guid("4a72a983-b461-4a73-b150-dea414b0cfc3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4a72a983-b461-4a73-b150-dea414b0cfc3"), 
                    Name = "moms 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("0d409829-6cab-4bae-b453-357961f1bc2b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0d409829-6cab-4bae-b453-357961f1bc2b"), 
                    Name = "KM 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 9m.
            if (tax_code_keys.Contains(new Guid("4d2492f4-b790-4d5f-bc7f-1322f25be954")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4d2492f4-b790-4d5f-bc7f-1322f25be954"), 
                    Name = "KM 9%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 9m, });
            }
            // CustomRate, Rate 24m.
            if (tax_code_keys.Contains(new Guid("600b521d-cb25-4898-ba56-b2c443919e74")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("600b521d-cb25-4898-ba56-b2c443919e74"), 
                    Name = "ALV 24%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 24m, });
            }
            // CustomRate, Rate 14m.
            if (tax_code_keys.Contains(new Guid("53762f1f-6062-4f9c-a71c-8aeea0eb0c57")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("53762f1f-6062-4f9c-a71c-8aeea0eb0c57"), 
                    Name = "ALV 14%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 14m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("3e617ecb-8692-4ceb-900e-f126bc951b5f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("3e617ecb-8692-4ceb-900e-f126bc951b5f"), 
                    Name = "ALV 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // 196 / 10 = 19.6; the name writes it with a comma.
            if (tax_code_keys.Contains(new Guid("442b6c85-7f41-4938-8875-039e18d86b94")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("442b6c85-7f41-4938-8875-039e18d86b94"), 
                    Name = "TVA 19,6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(196, 0, 0, false, 1), });
            }
            // Rate 7m is stored as the integer 7 with scale 0, even though the name shows two
            // decimal places; the trailing zeros exist only in the name.
            if (tax_code_keys.Contains(new Guid("7c7b40d5-c776-4cde-bce2-c0e98fd613c7")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7c7b40d5-c776-4cde-bce2-c0e98fd613c7"), 
                    Name = "TVA 7,00%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, });
            }
            // 55 / 10 = 5.5.
            if (tax_code_keys.Contains(new Guid("00249aca-f595-4088-b4c9-a99053d75846")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("00249aca-f595-4088-b4c9-a99053d75846"), 
                    Name = "TVA 5,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(55, 0, 0, false, 1), });
            }
            // 21 with scale 1 gives 2.1, not 21; the scale argument is what separates this from
            // the 21m literals elsewhere.
            if (tax_code_keys.Contains(new Guid("24b13576-94fa-4e4c-8a30-6571de09407c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("24b13576-94fa-4e4c-8a30-6571de09407c"), 
                    Name = "TVA 2,1%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(21, 0, 0, false, 1), });
            }
            // CustomRate, Rate 19m.
            if (tax_code_keys.Contains(new Guid("c6320340-b52c-406d-af39-5615cd6bc6cc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c6320340-b52c-406d-af39-5615cd6bc6cc"), 
                    Name = "MwSt. 19%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 19m, });
            }
            // CustomRate, Rate 7m.
            if (tax_code_keys.Contains(new Guid("3b43b5b3-2360-449d-a8ca-ab743a2124ed")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("3b43b5b3-2360-449d-a8ca-ab743a2124ed"), 
                    Name = "MwSt. 7%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, });
            }
            // CustomRate, Rate 27m.
            if (tax_code_keys.Contains(new Guid("83b89f5f-172b-4fc4-aa95-f6c2ca374537")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("83b89f5f-172b-4fc4-aa95-f6c2ca374537"), 
                    Name = "ÁFA 27%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 27m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("f61be8b8-e440-4ba3-a558-aafbd09576de")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f61be8b8-e440-4ba3-a558-aafbd09576de"), 
                    Name = "ÁFA 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("4224e0aa-35c3-4a4a-9da1-f5febeed0d72")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4224e0aa-35c3-4a4a-9da1-f5febeed0d72"), 
                    Name = "ÁFA 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 23m.
            if (tax_code_keys.Contains(new Guid("ea8ad899-6999-4d81-a074-b889f0d87185")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ea8ad899-6999-4d81-a074-b889f0d87185"), 
                    Name = "VAT 23%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 23m, });
            }
            // 135 / 10 = 13.5.
            if (tax_code_keys.Contains(new Guid("35bb9f24-d3ff-4eaa-b3b4-bc90ce90285e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("35bb9f24-d3ff-4eaa-b3b4-bc90ce90285e"), 
                    Name = "VAT 13,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(135, 0, 0, false, 1), });
            }
            // CustomRate, Rate 9m.
            if (tax_code_keys.Contains(new Guid("57dd7c18-00d5-4832-98b0-e78c686984c5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("57dd7c18-00d5-4832-98b0-e78c686984c5"), 
                    Name = "VAT 9%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 9m, });
            }
            // 48 / 10 = 4.8.
            if (tax_code_keys.Contains(new Guid("e5aba3c9-0d0d-4e36-a1d3-b55e9e6e98fd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("e5aba3c9-0d0d-4e36-a1d3-b55e9e6e98fd"), 
                    Name = "VAT 4,8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(48, 0, 0, false, 1), });
            }
            // CustomRate, Rate 22m.
            if (tax_code_keys.Contains(new Guid("1cfd0edd-5657-459a-9f79-31799dd104c6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1cfd0edd-5657-459a-9f79-31799dd104c6"), 
                    Name = "IVA 22%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 22m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("5db21aab-e281-4a93-a5fa-138c3189822b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5db21aab-e281-4a93-a5fa-138c3189822b"), 
                    Name = "IVA 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 4m.
            if (tax_code_keys.Contains(new Guid("3c40b335-f1a5-4aa2-a8de-ec927edffc1c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("3c40b335-f1a5-4aa2-a8de-ec927edffc1c"), 
                    Name = "IVA 4%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 4m, });
            }
            // CustomRate, Rate 21m.
            if (tax_code_keys.Contains(new Guid("7e9e57ea-2ba0-4ee8-b6eb-147a34f7cfc1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7e9e57ea-2ba0-4ee8-b6eb-147a34f7cfc1"), 
                    Name = "PVN 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("4201a286-ef22-4b60-909c-f5557d4a5527")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4201a286-ef22-4b60-909c-f5557d4a5527"), 
                    Name = "PVN 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // Rate 21m with a sales invoice title that is not "Tax Invoice"; the title string
            // holds non-ASCII letters and is kept as written.
            if (tax_code_keys.Contains(new Guid("71749543-100d-44bc-a9d8-806d44510636")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("71749543-100d-44bc-a9d8-806d44510636"), 
                    Name = "PVM 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "PVM sąskaita faktūra", });
            }
            // Rate 9m with the same non-English title as the block above.
            if (tax_code_keys.Contains(new Guid("baa4a098-1d3e-4064-b92b-5fd2ce1b3c76")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("baa4a098-1d3e-4064-b92b-5fd2ce1b3c76"), 
                    Name = "PVM 9%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 9m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "PVM sąskaita faktūra", });
            }
            // Rate 5m, third entry sharing that title text.
            if (tax_code_keys.Contains(new Guid("0f917259-323d-43f7-b7ac-0bf647c2ab45")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0f917259-323d-43f7-b7ac-0bf647c2ab45"), 
                    Name = "PVM 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "PVM sąskaita faktūra", });
            }
            // CustomRate, Rate 17m.
            if (tax_code_keys.Contains(new Guid("a6bdaf06-cdd1-427e-8936-5c795f37e285")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a6bdaf06-cdd1-427e-8936-5c795f37e285"), 
                    Name = "TVA 17%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 17m, });
            }
            // CustomRate, Rate 15m.
            if (tax_code_keys.Contains(new Guid("2fa7f6d8-ff3e-4bfd-a93a-0814a9ba509c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2fa7f6d8-ff3e-4bfd-a93a-0814a9ba509c"), 
                    Name = "TVA 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("d9c9d214-439b-489b-8da7-16a303bac8a6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d9c9d214-439b-489b-8da7-16a303bac8a6"), 
                    Name = "TVA 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // CustomRate, Rate 6m.
            if (tax_code_keys.Contains(new Guid("c5990cc7-b2a7-4b6a-9498-4eee45a8c73d")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c5990cc7-b2a7-4b6a-9498-4eee45a8c73d"), 
                    Name = "TVA 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, });
            }
            // CustomRate, Rate 3m.
            if (tax_code_keys.Contains(new Guid("4a861d02-9ba4-40f1-9e38-420b59578d38")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4a861d02-9ba4-40f1-9e38-420b59578d38"), 
                    Name = "TVA 3%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 3m, });
            }
            // CustomRate, Rate 18m, without titles; later "VAT 18%" keys add the "Tax Invoice"
            // pair.
            if (tax_code_keys.Contains(new Guid("b05816a7-3f7d-42b7-8f66-8facb8a40181")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("b05816a7-3f7d-42b7-8f66-8facb8a40181"), 
                    Name = "VAT 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 7m.
            if (tax_code_keys.Contains(new Guid("46d754ca-19cf-4f96-9332-ec008e93ac7e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("46d754ca-19cf-4f96-9332-ec008e93ac7e"), 
                    Name = "VAT 7%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("d9e63b58-ddf6-4d88-befb-e4ae1099d8dd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d9e63b58-ddf6-4d88-befb-e4ae1099d8dd"), 
                    Name = "VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 23m.
            if (tax_code_keys.Contains(new Guid("26f5c7d1-35db-42c7-9c8c-5568e3117ce5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("26f5c7d1-35db-42c7-9c8c-5568e3117ce5"), 
                    Name = "PTU 23%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 23m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("59077a84-c4f1-4c3a-bc13-974e50d16625")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("59077a84-c4f1-4c3a-bc13-974e50d16625"), 
                    Name = "PTU 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("4c7d0311-b248-4a1f-8f36-966bb38503ec")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4c7d0311-b248-4a1f-8f36-966bb38503ec"), 
                    Name = "PTU 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 23m.
            if (tax_code_keys.Contains(new Guid("11dbcde7-c908-4b81-929d-aa0dbc0201ec")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("11dbcde7-c908-4b81-929d-aa0dbc0201ec"), 
                    Name = "IVA 23%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 23m, });
            }
            // CustomRate, Rate 13m.
            if (tax_code_keys.Contains(new Guid("4724c051-0a53-46f7-8b2e-64d549f82d4d")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4724c051-0a53-46f7-8b2e-64d549f82d4d"), 
                    Name = "IVA 13%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 13m, });
            }
            // CustomRate, Rate 10m; one of several "IVA 10%" keys, each rebuilt on its own.
            if (tax_code_keys.Contains(new Guid("37e97028-80f2-4316-8b07-db55512636f3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("37e97028-80f2-4316-8b07-db55512636f3"), 
                    Name = "IVA 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 6m.
            if (tax_code_keys.Contains(new Guid("39295650-060c-4351-80bc-3f285000ff5b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("39295650-060c-4351-80bc-3f285000ff5b"), 
                    Name = "IVA 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, });
            }
            // CustomRate, Rate 24m.
            if (tax_code_keys.Contains(new Guid("f9a47d79-afa3-42fc-930a-ea7474663712")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f9a47d79-afa3-42fc-930a-ea7474663712"), 
                    Name = "TVA 24%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 24m, });
            }
            // CustomRate, Rate 9m.
            if (tax_code_keys.Contains(new Guid("c22e96a4-0cd8-407e-be25-2ed6b6e812b1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c22e96a4-0cd8-407e-be25-2ed6b6e812b1"), 
                    Name = "TVA 9%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 9m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("d7cd26e0-408f-44ff-9c3b-660e020842c0")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d7cd26e0-408f-44ff-9c3b-660e020842c0"), 
                    Name = "TVA 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("721712cb-73a7-4abb-baec-c79e7f309062")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("721712cb-73a7-4abb-baec-c79e7f309062"), 
                    Name = "DPH 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("8c5e3cfd-bc53-4fd3-a01f-39b5f6113ac4")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8c5e3cfd-bc53-4fd3-a01f-39b5f6113ac4"), 
                    Name = "DPH 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 22m.
            if (tax_code_keys.Contains(new Guid("ba36b277-e6e8-4b68-87d5-7d38fe6e9710")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ba36b277-e6e8-4b68-87d5-7d38fe6e9710"), 
                    Name = "DDV 22%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 22m, });
            }
            // 95 / 10 = 9.5.
            if (tax_code_keys.Contains(new Guid("edda7905-acd1-4a78-bab1-4fcc341179e3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("edda7905-acd1-4a78-bab1-4fcc341179e3"), 
                    Name = "DDV 9,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(95, 0, 0, false, 1), });
            }
            // CustomRate, Rate 21m.
            if (tax_code_keys.Contains(new Guid("6451884a-cd8e-4c8c-8992-0fc96da04269")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6451884a-cd8e-4c8c-8992-0fc96da04269"), 
                    Name = "IVA 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("bb60ab72-3a5f-46cc-ad95-d5fd8d0dbcdf")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("bb60ab72-3a5f-46cc-ad95-d5fd8d0dbcdf"), 
                    Name = "IVA 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 4m.
            if (tax_code_keys.Contains(new Guid("69460e52-09af-45b3-8666-0ba6c6f1357c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("69460e52-09af-45b3-8666-0ba6c6f1357c"), 
                    Name = "IVA 4%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 4m, });
            }
            // CustomRate, Rate 25m; the capital M sets this name apart from the lower-case "moms"
            // entries, but matching never looks at names.
            if (tax_code_keys.Contains(new Guid("e6e423ef-da6f-4323-872e-289584ae6cdd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("e6e423ef-da6f-4323-872e-289584ae6cdd"), 
                    Name = "Moms 25%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 25m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("eb25192a-fe71-403f-9522-e1614314e697")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("eb25192a-fe71-403f-9522-e1614314e697"), 
                    Name = "Moms 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // CustomRate, Rate 6m.
            if (tax_code_keys.Contains(new Guid("c9e529f6-72c6-41b6-9322-8939811a3577")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c9e529f6-72c6-41b6-9322-8939811a3577"), 
                    Name = "Moms 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("21011e64-3919-435a-8cb8-05f46e935d74")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("21011e64-3919-435a-8cb8-05f46e935d74"), 
                    Name = "TVSH 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("821452fc-9343-45f4-9007-8731641903cf")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("821452fc-9343-45f4-9007-8731641903cf"), 
                    Name = "TVSH 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // 45 / 10 = 4.5.
            if (tax_code_keys.Contains(new Guid("29347152-91c4-46ee-a263-22cdbcb5e652")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("29347152-91c4-46ee-a263-22cdbcb5e652"), 
                    Name = "IVA 4,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(45, 0, 0, false, 1), });
            }
            // CustomRate, Rate 1m.
            if (tax_code_keys.Contains(new Guid("f1d3c840-d7c9-4a22-bd94-b2ee7b4dcd88")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f1d3c840-d7c9-4a22-bd94-b2ee7b4dcd88"), 
                    Name = "IVA 1%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 1m, });
            }
            // CustomRate, Rate 18m; the name starts with a non-ASCII letter, kept as written.
            if (tax_code_keys.Contains(new Guid("f97884b7-649d-407b-8a22-41563134b2b5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f97884b7-649d-407b-8a22-41563134b2b5"), 
                    Name = "ƏDV 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // 105 / 10 = 10.5.
            if (tax_code_keys.Contains(new Guid("aee78f1d-1ada-44e7-b571-f58b02d819e0")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("aee78f1d-1ada-44e7-b571-f58b02d819e0"), 
                    Name = "ƏDV 10,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(105, 0, 0, false, 1), });
            }
            // CustomRate, Rate 21m.
            if (tax_code_keys.Contains(new Guid("9686fadb-434d-4fc9-a133-639a3da5ed5b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9686fadb-434d-4fc9-a133-639a3da5ed5b"), 
                    Name = "IVA 21%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 21m, });
            }
            // 105 / 10 = 10.5, the same value as the block two checks back, under its own key.
            if (tax_code_keys.Contains(new Guid("a26c9e5e-bd70-404c-987b-518986a8c303")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a26c9e5e-bd70-404c-987b-518986a8c303"), 
                    Name = "IVA 10,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(105, 0, 0, false, 1), });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("5e7655c7-a87a-4bb8-a251-dd1105b867eb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5e7655c7-a87a-4bb8-a251-dd1105b867eb"), 
                    Name = "AAH 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // 75 / 10 = 7.5.
            if (tax_code_keys.Contains(new Guid("9c06bc99-5f93-4770-87d1-319d64222c4c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9c06bc99-5f93-4770-87d1-319d64222c4c"), 
                    Name = "VAT 7.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(75, 0, 0, false, 1), });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("714030d5-4716-40ae-b5b4-9634ce12356a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("714030d5-4716-40ae-b5b4-9634ce12356a"), 
                    Name = "VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // ZeroRate; another "VAT 0%" key.
            if (tax_code_keys.Contains(new Guid("141f508a-8031-4342-9a8c-432287dbccbb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("141f508a-8031-4342-9a8c-432287dbccbb"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("f5e5d0d1-4d51-4a63-8798-6c9c735b4f35")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f5e5d0d1-4d51-4a63-8798-6c9c735b4f35"), 
                    Name = "ПДВ 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("f2ec2fc8-e36d-4ca3-869d-dd5eb4e2f8d3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f2ec2fc8-e36d-4ca3-869d-dd5eb4e2f8d3"), 
                    Name = "ПДВ 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // new decimal(5, 0, 0, false, 1) gives 5 / 10 = 0.5, the smallest single Rate in this
            // method.
            if (tax_code_keys.Contains(new Guid("1a197eef-93e0-42f5-9f28-741ac5e6ee93")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1a197eef-93e0-42f5-9f28-741ac5e6ee93"), 
                    Name = "ПДВ 0,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(5, 0, 0, false, 1), });
            }
            // 175 / 10 = 17.5.
            if (tax_code_keys.Contains(new Guid("2fc0039e-1641-4dc7-af11-162458c4578a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2fc0039e-1641-4dc7-af11-162458c4578a"), 
                    Name = "VAT 17.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(175, 0, 0, false, 1), });
            }
            // CustomRate, Rate 17m.
            if (tax_code_keys.Contains(new Guid("58cd7b33-78ec-4347-ab1f-dfc43bdd9d83")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("58cd7b33-78ec-4347-ab1f-dfc43bdd9d83"), 
                    Name = "PDV 17%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 17m, });
            }
            // CustomRate, Rate 13m.
            if (tax_code_keys.Contains(new Guid("36c62633-04bd-473d-a6eb-373dcee24a5f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("36c62633-04bd-473d-a6eb-373dcee24a5f"), 
                    Name = "IVA 13%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 13m, });
            }
            // CustomRate, Rate 19m.
            if (tax_code_keys.Contains(new Guid("e95872cd-7560-48ea-b81c-911f0cb747b0")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("e95872cd-7560-48ea-b81c-911f0cb747b0"), 
                    Name = "IVA 19%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 19m, });
            }
            // CustomRate, Rate 16m.
            if (tax_code_keys.Contains(new Guid("40220b4f-c026-4992-84a0-d349a3d44b86")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("40220b4f-c026-4992-84a0-d349a3d44b86"), 
                    Name = "IVA 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, });
            }
            // CJK name stored as written; Rate 17m.
            if (tax_code_keys.Contains(new Guid("86be8957-c1a1-409a-bb68-fa705d69817e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("86be8957-c1a1-409a-bb68-fa705d69817e"), 
                    Name = "增值税 17%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 17m, });
            }
            // CustomRate, Rate 13m.
            if (tax_code_keys.Contains(new Guid("2cbf404f-de9f-4f2e-9148-961e38bf280e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2cbf404f-de9f-4f2e-9148-961e38bf280e"), 
                    Name = "增值税 13%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 13m, });
            }
            // CustomRate, Rate 6m.
            if (tax_code_keys.Contains(new Guid("d7a4a758-f2b3-478c-a20e-97fc3d2716fb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d7a4a758-f2b3-478c-a20e-97fc3d2716fb"), 
                    Name = "增值税 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, });
            }
            // CustomRate, Rate 3m.
            if (tax_code_keys.Contains(new Guid("ad4ede83-d806-4303-9f14-0dc5e380cef3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ad4ede83-d806-4303-9f14-0dc5e380cef3"), 
                    Name = "增值税 3%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 3m, });
            }
            // CustomRate, Rate 25m.
            if (tax_code_keys.Contains(new Guid("14384238-d8ea-429f-91eb-c053265c9403")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("14384238-d8ea-429f-91eb-c053265c9403"), 
                    Name = "PDV 25%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 25m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("91df9e6d-010f-409f-9482-05c50f7f0032")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("91df9e6d-010f-409f-9482-05c50f7f0032"), 
                    Name = "PDV 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("24196047-31b2-46f9-b8bc-e68dd7cd8fed")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("24196047-31b2-46f9-b8bc-e68dd7cd8fed"), 
                    Name = "PDV 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 16m.
            if (tax_code_keys.Contains(new Guid("7c55ab08-9507-4d2a-817d-a6137cc8a0b1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7c55ab08-9507-4d2a-817d-a6137cc8a0b1"), 
                    Name = "ITBIS 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("06c46f77-a1a7-4457-9121-5b68aad269da")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("06c46f77-a1a7-4457-9121-5b68aad269da"), 
                    Name = "ITBIS 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("d79df673-1766-4d0b-83af-526da2226284")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d79df673-1766-4d0b-83af-526da2226284"), 
                    Name = "IVA 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // CustomRate, Rate 15m, without titles.
            if (tax_code_keys.Contains(new Guid("256209a1-751e-4dba-9003-43e9d5b1fa47")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("256209a1-751e-4dba-9003-43e9d5b1fa47"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("06165baf-8cf7-45e7-ad73-9f60682cb48e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("06165baf-8cf7-45e7-ad73-9f60682cb48e"), 
                    Name = "VAT 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 13m.
            if (tax_code_keys.Contains(new Guid("eef3c6cc-6839-4717-bd6d-c6f1a00628ae")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("eef3c6cc-6839-4717-bd6d-c6f1a00628ae"), 
                    Name = "IVA 13%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 13m, });
            }
            // Same fields as the "VAT 15%" block two checks back; only the key differs.
            if (tax_code_keys.Contains(new Guid("6b7d6dc2-56a2-432f-8d13-38671038aec3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6b7d6dc2-56a2-432f-8d13-38671038aec3"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, });
            }
            // A third identical "VAT 15%" record shape under yet another key; all three can appear
            // in one result.
            if (tax_code_keys.Contains(new Guid("c7dc667c-2a53-4cea-918f-95a849b2618a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c7dc667c-2a53-4cea-918f-95a849b2618a"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, });
            }
            // CustomRate, Rate 25m.
            if (tax_code_keys.Contains(new Guid("1d3ac5f9-7eb0-4cfb-ba08-ee54f7c0e50d")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1d3ac5f9-7eb0-4cfb-ba08-ee54f7c0e50d"), 
                    Name = "MVG 25%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 25m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("d08579db-f3e2-4eb6-84e3-8c4f5f07ba8c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d08579db-f3e2-4eb6-84e3-8c4f5f07ba8c"), 
                    Name = "DGhG 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("929d8b12-142c-47ba-8fb1-1de3c93d9b9c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("929d8b12-142c-47ba-8fb1-1de3c93d9b9c"), 
                    Name = "IVA 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // 175 / 10 = 17.5, the same as the earlier "VAT 17.5%" entry under a different key.
            if (tax_code_keys.Contains(new Guid("efe32681-317e-426f-ad9a-0289c8b77c94")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("efe32681-317e-426f-ad9a-0289c8b77c94"), 
                    Name = "VAT 17.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(175, 0, 0, false, 1), });
            }
            // CustomRate, Rate 16m.
            if (tax_code_keys.Contains(new Guid("4690367c-c6ea-48b0-90fd-feb76377392b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4690367c-c6ea-48b0-90fd-feb76377392b"), 
                    Name = "VAT 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, });
            }
            // CustomRate, Rate 4m.
            if (tax_code_keys.Contains(new Guid("4f1818da-d271-4f28-b889-2b8096d4dad2")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4f1818da-d271-4f28-b889-2b8096d4dad2"), 
                    Name = "VAT 4%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 4m, });
            }
            // CustomRate, Rate 24m.
            if (tax_code_keys.Contains(new Guid("60a53cb4-2e95-452b-ac84-1b7466d58f5b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("60a53cb4-2e95-452b-ac84-1b7466d58f5b"), 
                    Name = "VSK 24%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 24m, });
            }
            // CustomRate, Rate 11m.
            if (tax_code_keys.Contains(new Guid("c60c672a-6690-4779-92f4-e5a257c2d4d0")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("c60c672a-6690-4779-92f4-e5a257c2d4d0"), 
                    Name = "VSK 11%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 11m, });
            }
            // 255 / 10 = 25.5.
            if (tax_code_keys.Contains(new Guid("d494fc13-0dee-4541-8394-110889fdf14f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d494fc13-0dee-4541-8394-110889fdf14f"), 
                    Name = "VSK 25,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(255, 0, 0, false, 1), });
            }
            // CustomRate, Rate 7m.
            if (tax_code_keys.Contains(new Guid("20f63eb3-6021-4534-9b20-ee999c41bfb3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("20f63eb3-6021-4534-9b20-ee999c41bfb3"), 
                    Name = "VSK 7%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("540442a4-2cac-4aff-b2e3-264143ae3211")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("540442a4-2cac-4aff-b2e3-264143ae3211"), 
                    Name = "PPN 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("d42a42e1-5361-4dd2-add6-88a042448edd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d42a42e1-5361-4dd2-add6-88a042448edd"), 
                    Name = "PPN 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // The apostrophe inside the name needs no escaping in a double-quoted C# string; Rate
            // 16m.
            if (tax_code_keys.Contains(new Guid("44022c80-9ec8-4655-9a2e-630828608893")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("44022c80-9ec8-4655-9a2e-630828608893"), 
                    Name = "Ma'am 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, });
            }
            // CJK name; Rate 5m.
            if (tax_code_keys.Contains(new Guid("9d25b64d-8fec-4436-8cfb-97b9f1fea89c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9d25b64d-8fec-4436-8cfb-97b9f1fea89c"), 
                    Name = "消費税 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("31f0fedc-98f5-4e81-8fc0-dbb0bfd60171")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("31f0fedc-98f5-4e81-8fc0-dbb0bfd60171"), 
                    Name = "消費税 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("6061dc7c-29f8-4c8c-9edc-8cdb73e6870c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6061dc7c-29f8-4c8c-9edc-8cdb73e6870c"), 
                    Name = "消費税 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("9b9b14dc-2cff-4646-8ba3-30388792c1b4")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("9b9b14dc-2cff-4646-8ba3-30388792c1b4"), 
                    Name = "VAT 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 5m, without titles.
            if (tax_code_keys.Contains(new Guid("dd3d6378-8926-43f2-85a5-e840308fe103")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("dd3d6378-8926-43f2-85a5-e840308fe103"), 
                    Name = "GST 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 16m, without titles; a later "GST 16%" key carries a different
            // invoice title.
            if (tax_code_keys.Contains(new Guid("ab3bbc1a-47bb-4fce-87a9-42fb5ff9a661")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ab3bbc1a-47bb-4fce-87a9-42fb5ff9a661"), 
                    Name = "GST 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("a7fecf77-1333-4ce4-8708-19a696933d70")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a7fecf77-1333-4ce4-8708-19a696933d70"), 
                    Name = "VAT 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("4faecfbf-83d5-4190-aaa1-830e91e0c630")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4faecfbf-83d5-4190-aaa1-830e91e0c630"), 
                    Name = "TVA 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 11m.
            if (tax_code_keys.Contains(new Guid("dcf06ad3-89b2-4124-9050-b5e9dde89bf0")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("dcf06ad3-89b2-4124-9050-b5e9dde89bf0"), 
                    Name = "TVA 11%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 11m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("7f0805c4-c4ef-430a-b425-1f050f4210a2")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7f0805c4-c4ef-430a-b425-1f050f4210a2"), 
                    Name = "MWST 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // 38 / 10 = 3.8.
            if (tax_code_keys.Contains(new Guid("111d5559-f119-4420-8d70-67e748433139")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("111d5559-f119-4420-8d70-67e748433139"), 
                    Name = "MWST 3,8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(38, 0, 0, false, 1), });
            }
            // 25 with scale 1 gives 2.5 here, the same constructor call the split codes use for
            // their 2.5 components.
            if (tax_code_keys.Contains(new Guid("70cc2859-bbaa-4523-afb8-fc843af3bed9")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("70cc2859-bbaa-4523-afb8-fc843af3bed9"), 
                    Name = "MWST 2,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(25, 0, 0, false, 1), });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("e8cd5161-cdaa-43d1-813c-35946b4898fe")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("e8cd5161-cdaa-43d1-813c-35946b4898fe"), 
                    Name = "GST 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("75ccba88-8769-4079-aa78-15c126e5e1c4")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("75ccba88-8769-4079-aa78-15c126e5e1c4"), 
                    Name = "TVA 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("1b040e48-cd73-4299-86d6-e701103de1b9")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("1b040e48-cd73-4299-86d6-e701103de1b9"), 
                    Name = "TVA 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("34fe79b2-b207-4f9c-a0f0-14fbfbe4a9ef")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("34fe79b2-b207-4f9c-a0f0-14fbfbe4a9ef"), 
                    Name = "TVA 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("4cf49a15-a19d-4eb0-a1ca-784b2c62d751")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4cf49a15-a19d-4eb0-a1ca-784b2c62d751"), 
                    Name = "VAT 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("77f15a62-9540-4854-b658-0fdf90149b79")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("77f15a62-9540-4854-b658-0fdf90149b79"), 
                    Name = "ДДВ 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("8c25ee1e-f39a-4594-a835-5e9eaf66cfd7")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8c25ee1e-f39a-4594-a835-5e9eaf66cfd7"), 
                    Name = "ДДВ 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // Same fields as the earlier "GST 6%" with the "Tax Invoice" pair, under a separate
            // key.
            if (tax_code_keys.Contains(new Guid("04e27777-30e0-4a09-a719-202dcbcb517b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("04e27777-30e0-4a09-a719-202dcbcb517b"), 
                    Name = "GST 6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 6m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // ZeroRate plus the "Tax Invoice" title pair; a third "GST 0%" key.
            if (tax_code_keys.Contains(new Guid("009b4986-f23a-4b0c-bf6e-46b2369cc9dc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("009b4986-f23a-4b0c-bf6e-46b2369cc9dc"), 
                    Name = "GST 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // ZeroRate without titles.
            if (tax_code_keys.Contains(new Guid("11b95910-f259-4574-a373-35414670437b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("11b95910-f259-4574-a373-35414670437b"), 
                    Name = "GST Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate, Rate 16m.
            if (tax_code_keys.Contains(new Guid("2c265916-51d6-407f-80a8-ecb1a9844fac")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2c265916-51d6-407f-80a8-ecb1a9844fac"), 
                    Name = "IVA 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, });
            }
            // CustomRate, Rate 11m.
            if (tax_code_keys.Contains(new Guid("ff91de73-81e4-4f3d-8279-e4345c88c9f1")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ff91de73-81e4-4f3d-8279-e4345c88c9f1"), 
                    Name = "IVA 11%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 11m, });
            }
            // 196 / 10 = 19.6, the same as the earlier "TVA 19,6%" under a different key.
            if (tax_code_keys.Contains(new Guid("8ebad890-acfd-4952-99de-0b43c6f9f0d3")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8ebad890-acfd-4952-99de-0b43c6f9f0d3"), 
                    Name = "TVA 19,6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(196, 0, 0, false, 1), });
            }
            // 56 / 10 = 5.6.
            if (tax_code_keys.Contains(new Guid("cc8d038d-4781-4d34-8618-318f22598a14")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("cc8d038d-4781-4d34-8618-318f22598a14"), 
                    Name = "TVA 5,6%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(56, 0, 0, false, 1), });
            }
            // CustomRate, Rate 17m.
            if (tax_code_keys.Contains(new Guid("d6bdc9eb-c3c2-41d6-938f-6ebe4deffdd9")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d6bdc9eb-c3c2-41d6-938f-6ebe4deffdd9"), 
                    Name = "PDV 17%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 17m, });
            }
            // CustomRate, Rate 19m.
            if (tax_code_keys.Contains(new Guid("80bfb592-628c-4db9-a90c-5a0120e46084")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("80bfb592-628c-4db9-a90c-5a0120e46084"), 
                    Name = "PDV 19%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 19m, });
            }
            // CustomRate, Rate 15m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("4b36d4ff-cb52-4d03-aed5-0e6f6007b78f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4b36d4ff-cb52-4d03-aed5-0e6f6007b78f"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("5c526261-7e05-4331-abe5-314f4abeb72c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5c526261-7e05-4331-abe5-314f4abeb72c"), 
                    Name = "CT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // Same fields as the block two checks back, under a separate key.
            if (tax_code_keys.Contains(new Guid("479d9d7c-af07-4216-9c25-8a1e3c59604a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("479d9d7c-af07-4216-9c25-8a1e3c59604a"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // ZeroRate with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("d26f2808-8e58-46a2-9159-736a2c8273e6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d26f2808-8e58-46a2-9159-736a2c8273e6"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // ZeroRate with the "Tax Invoice" title pair; the only "VAT Exempt" entry that sets a
            // title.
            if (tax_code_keys.Contains(new Guid("14cbcfe9-3dfa-4786-af71-4ffec310e49d")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("14cbcfe9-3dfa-4786-af71-4ffec310e49d"), 
                    Name = "VAT Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CustomRate, Rate 13m.
            if (tax_code_keys.Contains(new Guid("5fdb2f72-1b8e-4467-8570-a3d238008928")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5fdb2f72-1b8e-4467-8570-a3d238008928"), 
                    Name = "VAT 13%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 13m, });
            }
            // 145 / 10 = 14.5.
            if (tax_code_keys.Contains(new Guid("854d96be-4523-4ae9-8fc3-41f96847ab5c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("854d96be-4523-4ae9-8fc3-41f96847ab5c"), 
                    Name = "VAT 14.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(145, 0, 0, false, 1), });
            }
            // Rate 16m with a different title string, "Sales Tax Invoice"; the flag is still set
            // to true alongside it.
            if (tax_code_keys.Contains(new Guid("43b169df-b10e-44f2-b2c9-97908d1d3bfd")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("43b169df-b10e-44f2-b2c9-97908d1d3bfd"), 
                    Name = "GST 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Sales Tax Invoice", });
            }
            // Rate 1m with the "Sales Tax Invoice" title.
            if (tax_code_keys.Contains(new Guid("34a6b713-3bcc-4551-9286-2378279badf5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("34a6b713-3bcc-4551-9286-2378279badf5"), 
                    Name = "GST 1%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 1m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Sales Tax Invoice", });
            }
            // Rate 17m with the "Sales Tax Invoice" title.
            if (tax_code_keys.Contains(new Guid("2c6d7167-73cc-4fb3-a3fe-ec174113a733")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2c6d7167-73cc-4fb3-a3fe-ec174113a733"), 
                    Name = "GST 17%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 17m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Sales Tax Invoice", });
            }
            // Rate 16m with the "Sales Tax Invoice" title; the same rate as the "GST 16%" block
            // above, under another key and name.
            if (tax_code_keys.Contains(new Guid("5257e554-8ceb-4700-95f3-5cd9f02e5b86")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5257e554-8ceb-4700-95f3-5cd9f02e5b86"), 
                    Name = "PST 16%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 16m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Sales Tax Invoice", });
            }
            // CustomRate, Rate 7m.
            if (tax_code_keys.Contains(new Guid("fd6fdce9-60bd-47ad-b000-48ad4bce5bde")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("fd6fdce9-60bd-47ad-b000-48ad4bce5bde"), 
                    Name = "ITBMS 7%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("7c1b6218-df27-4e1a-a3c8-723d04664c9c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7c1b6218-df27-4e1a-a3c8-723d04664c9c"), 
                    Name = "IVA 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("7e6ef496-eae5-4ceb-afb6-6d411bf184cb")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7e6ef496-eae5-4ceb-afb6-6d411bf184cb"), 
                    Name = "IVA 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("d3987e89-4135-4880-aa16-071696cf3e92")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("d3987e89-4135-4880-aa16-071696cf3e92"), 
                    Name = "IGV 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("6c5f2207-db73-4aea-8787-0252518e0b27")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6c5f2207-db73-4aea-8787-0252518e0b27"), 
                    Name = "НДС 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("ab4e9240-8773-41ed-877b-5764a969de57")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ab4e9240-8773-41ed-877b-5764a969de57"), 
                    Name = "НДС 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // The name holds no percentage; the rate exists only as Rate 17m, so this is the one
            // entry where the number cannot be read from the name.
            if (tax_code_keys.Contains(new Guid("8b141844-af4b-448f-88df-a2ef44dc3995")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8b141844-af4b-448f-88df-a2ef44dc3995"), 
                    Name = "VAT", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 17m, });
            }
            // CustomRate, Rate 5m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("4248e243-5479-45ab-9d5c-2cc299e89905")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4248e243-5479-45ab-9d5c-2cc299e89905"), 
                    Name = "VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // ZeroRate without titles.
            if (tax_code_keys.Contains(new Guid("b6309f7a-4b9e-4648-8147-18136962ebef")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("b6309f7a-4b9e-4648-8147-18136962ebef"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // ZeroRate without titles.
            if (tax_code_keys.Contains(new Guid("bd0bdf63-04bb-43f2-bcd3-e33b7c2fd8d4")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("bd0bdf63-04bb-43f2-bcd3-e33b7c2fd8d4"), 
                    Name = "VAT Exempt", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("6c99d509-2ce8-40b3-a557-a207c67301ff")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("6c99d509-2ce8-40b3-a557-a207c67301ff"), 
                    Name = "ПДВ 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("8d1fa60e-4227-494e-88c8-1b576f855951")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8d1fa60e-4227-494e-88c8-1b576f855951"), 
                    Name = "ПДВ 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // CustomRate, Rate 7m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("877bd30e-deb2-4166-b61c-a4e377bed205")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("877bd30e-deb2-4166-b61c-a4e377bed205"), 
                    Name = "GST 7%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // Same fields as the earlier "MWST 8%" under a different key.
            if (tax_code_keys.Contains(new Guid("a9a13151-af50-4266-a269-654ae9512ff5")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("a9a13151-af50-4266-a269-654ae9512ff5"), 
                    Name = "MWST 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // 38 / 10 = 3.8, matching the earlier "MWST 3,8%".
            if (tax_code_keys.Contains(new Guid("2e27ad85-d8a0-493c-9aaf-ea5f733e2120")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2e27ad85-d8a0-493c-9aaf-ea5f733e2120"), 
                    Name = "MWST 3,8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(38, 0, 0, false, 1), });
            }
            // 25 / 10 = 2.5, matching the earlier "MWST 2,5%".
            if (tax_code_keys.Contains(new Guid("8c8d8bde-24ec-4fdd-9ab0-4d152f748d8e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8c8d8bde-24ec-4fdd-9ab0-4d152f748d8e"), 
                    Name = "MWST 2,5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(25, 0, 0, false, 1), });
            }
            // CustomRate, Rate 18m, with the "Tax Invoice" title pair.
            if (tax_code_keys.Contains(new Guid("880964d3-a235-4ebd-aaff-b4aa079ae0ea")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("880964d3-a235-4ebd-aaff-b4aa079ae0ea"), 
                    Name = "VAT 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // CJK name; Rate 5m.
            if (tax_code_keys.Contains(new Guid("fc569272-bef9-41b0-bcf6-7100ad43d93a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("fc569272-bef9-41b0-bcf6-7100ad43d93a"), 
                    Name = "增值稅 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 7m.
            if (tax_code_keys.Contains(new Guid("2ce4c258-1582-4a9b-89c1-db27222d4243")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2ce4c258-1582-4a9b-89c1-db27222d4243"), 
                    Name = "VAT 7%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 7m, });
            }
            // 125 / 10 = 12.5.
            if (tax_code_keys.Contains(new Guid("67faca40-3449-4a85-b77c-39d6312d9a3d")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("67faca40-3449-4a85-b77c-39d6312d9a3d"), 
                    Name = "VAT 12.5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = new decimal(125, 0, 0, false, 1), });
            }
            // CustomRate, Rate 18m.
            if (tax_code_keys.Contains(new Guid("47f08693-361e-432f-b5c0-eae6b1d44bca")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("47f08693-361e-432f-b5c0-eae6b1d44bca"), 
                    Name = "KDV 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, });
            }
            // CustomRate, Rate 8m.
            if (tax_code_keys.Contains(new Guid("ecd515f3-eeed-4126-9946-e5e7e2ea4f69")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ecd515f3-eeed-4126-9946-e5e7e2ea4f69"), 
                    Name = "KDV 8%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 8m, });
            }
            // Same fields as the block at the top of this group of "VAT 18%" entries with the "Tax
            // Invoice" pair, under its own key.
            if (tax_code_keys.Contains(new Guid("8efb2fcb-c700-4dba-97d4-bb4e4ad7d2b2")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8efb2fcb-c700-4dba-97d4-bb4e4ad7d2b2"), 
                    Name = "VAT 18%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 18m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // First entry to set both title pairs: the sales invoice pair plus
            // CustomCreditNoteTitle true with CreditNoteTitle "Tax Credit Note", all in one
            // initializer.
            if (tax_code_keys.Contains(new Guid("16b27e20-8984-4c4a-96bf-a9a701fbd5dc")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("16b27e20-8984-4c4a-96bf-a9a701fbd5dc"), 
                    Name = "VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Rate 5m with both title pairs; the name prefix is text only.
            if (tax_code_keys.Contains(new Guid("2e8cd3ca-673c-440a-9435-a1f40dee05ba")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("2e8cd3ca-673c-440a-9435-a1f40dee05ba"), 
                    Name = "ADH VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields as the block above, under another key and name.
            if (tax_code_keys.Contains(new Guid("76278e54-839b-4f36-ad53-471ec8352b9a")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("76278e54-839b-4f36-ad53-471ec8352b9a"), 
                    Name = "AJM VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields again, only key and name differ.
            if (tax_code_keys.Contains(new Guid("7d668de4-e993-4c16-a269-9a945ef29b1e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("7d668de4-e993-4c16-a269-9a945ef29b1e"), 
                    Name = "DXB VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields again, only key and name differ.
            if (tax_code_keys.Contains(new Guid("0662e194-c79f-4e08-9c46-cb3cd7ab30d6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0662e194-c79f-4e08-9c46-cb3cd7ab30d6"), 
                    Name = "FUJ VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields again, only key and name differ.
            if (tax_code_keys.Contains(new Guid("4f9a39e7-2862-4358-9844-ad0fbe46923b")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("4f9a39e7-2862-4358-9844-ad0fbe46923b"), 
                    Name = "RAK VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields again, only key and name differ.
            if (tax_code_keys.Contains(new Guid("0e756fdd-6f0f-4ee4-a518-c0ece2fcf97e")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0e756fdd-6f0f-4ee4-a518-c0ece2fcf97e"), 
                    Name = "SHJ VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields again, only key and name differ; last of this run of 5% entries with
            // both titles.
            if (tax_code_keys.Contains(new Guid("90c45784-86e1-44c2-9ee6-0da1e160c770")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("90c45784-86e1-44c2-9ee6-0da1e160c770"), 
                    Name = "UAQ VAT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // ZeroRate carrying both title pairs, the only zero-rate entry that sets a credit note
            // title.
            if (tax_code_keys.Contains(new Guid("ba996588-8fef-47de-979e-59fadc7bd1ce")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("ba996588-8fef-47de-979e-59fadc7bd1ce"), 
                    Name = "VAT 0%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.ZeroRate, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", 
                    CustomCreditNoteTitle = true, 
                    CreditNoteTitle = "Tax Credit Note", });
            }
            // Same fields as the earlier "ПДВ 20%" under a different key.
            if (tax_code_keys.Contains(new Guid("08cec195-9062-479a-84d7-7c34d606e4e6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("08cec195-9062-479a-84d7-7c34d606e4e6"), 
                    Name = "ПДВ 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 22m.
            if (tax_code_keys.Contains(new Guid("74fc548f-bd74-4b75-b9dd-3b7cfbb519e6")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("74fc548f-bd74-4b75-b9dd-3b7cfbb519e6"), 
                    Name = "IVA 22%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 22m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("8e53d5a1-9d7b-4a3c-a8af-47ed0979bfcf")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("8e53d5a1-9d7b-4a3c-a8af-47ed0979bfcf"), 
                    Name = "IVA 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 20m.
            if (tax_code_keys.Contains(new Guid("5997a368-3d28-4b0d-918f-d5372f4baf5f")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("5997a368-3d28-4b0d-918f-d5372f4baf5f"), 
                    Name = "НДС 20%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 20m, });
            }
            // CustomRate, Rate 10m.
            if (tax_code_keys.Contains(new Guid("f24a5c2f-7d58-4041-9281-89370018832c")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f24a5c2f-7d58-4041-9281-89370018832c"), 
                    Name = "GTGT 10%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 10m, });
            }
            // CustomRate, Rate 5m.
            if (tax_code_keys.Contains(new Guid("54b27a4a-3722-45d7-87a5-0400d28e9982")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("54b27a4a-3722-45d7-87a5-0400d28e9982"), 
                    Name = "GTGT 5%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 5m, });
            }
            // CustomRate, Rate 12m.
            if (tax_code_keys.Contains(new Guid("28a83f32-cfbf-45cf-8a21-a7176be3c024")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("28a83f32-cfbf-45cf-8a21-a7176be3c024"), 
                    Name = "IVA 12%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 12m, });
            }
            // CustomRate, Rate 11m.
            if (tax_code_keys.Contains(new Guid("0fdd6941-cb6b-4927-b4cb-4e68b1be8392")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("0fdd6941-cb6b-4927-b4cb-4e68b1be8392"), 
                    Name = "IVA 11%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 11m, });
            }
            // CustomRate, Rate 15m, with the "Tax Invoice" title pair; the last check, so when its
            // key is found this record is the final entry in the list.
            if (tax_code_keys.Contains(new Guid("f2d070f8-e7bd-4bc8-9738-6e24682c4b82")))
            {
                list.Add(new TaxCode {
                    Key = new Guid("f2d070f8-e7bd-4bc8-9738-6e24682c4b82"), 
                    Name = "VAT 15%", 
                    Type = Model.Enums.TaxRateType.SingleRate, 
                    TaxRate = Model.Enums.TaxRate.CustomRate, 
                    Rate = 15m, 
                    CustomSalesInvoiceTitle = true, 
                    SalesInvoiceTitle = "Tax Invoice", });
            }
            // Returns the list as built: ordered by the position of each check, not by the order
            // of objects in the file, and holding only keys from the fixed table; file keys
            // outside the table appear nowhere in the result.
            return list;
        }
    }

    #endregion
}
