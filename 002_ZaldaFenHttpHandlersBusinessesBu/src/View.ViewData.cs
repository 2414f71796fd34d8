using System;
using System.Collections.Generic;
using DotLiquid;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The printed document pages (View&lt;T&gt;) and the model they print: ViewData, which the built-in
/// layout writes and a theme, a DotLiquid template, renders. Its members are properties of Drops so
/// that a template reaches them: {{ title }}, {% for row in table.rows %}{{ row.cells[0].text }}.
/// </summary>
internal abstract partial class View : BaseView
{
    public sealed class ViewData : Drop
    {
        public string title { get; set; }
        public string description { get; set; }
        public string reference { get; set; }
        /// <summary>When the record was last saved, in UTC ticks.</summary>
        public long timestamp { get; set; }
        public Business business { get; set; } = new();
        public Recipient recipient { get; set; } = new();
        public List<Field> fields { get; set; } = [];
        public CustomFields custom_fields { get; set; } = [];
        public string[] footers { get; set; }
        /// <summary>A stamp across the document such as PAID or VOID; positive ones are green.</summary>
        public Stamp inherit_string { get; set; } = new();
        public Table table { get; set; } = new();

        public sealed class Business : Drop
        {
            public string name { get; set; }
            public string address { get; set; }
            public string logo { get; set; }
            public CustomFields custom_fields { get; set; } = [];
        }

        public sealed class Recipient : Drop
        {
            public string name { get; set; }
            public string address { get; set; }
            public string email { get; set; }
            public string code { get; set; }
        }

        public sealed class Field : Drop
        {
            public string key { get; set; }
            public string label { get; set; }
            public string text { get; set; }
        }

        public sealed class CustomField : Drop
        {
            public string key { get; set; }
            public string label { get; set; }
            public string text { get; set; }
            public object value { get; set; }
            public bool displayAtTheTop { get; set; }
        }

        public sealed class Stamp : Drop
        {
            public string text { get; set; }
            public bool positive { get; set; }
            public bool negative { get; set; }
        }

        public sealed class Table : Drop
        {
            public List<Column> columns { get; set; } = [];
            public List<Row> rows { get; set; } = [];
            public List<Total> totals { get; set; } = [];
        }

        public sealed class Column : Drop
        {
            public string label { get; set; }
            /// <summary>The CSS text-align of the column: left unless said otherwise.</summary>
            public string align { get; set; } = "left";
            public bool nowrap { get; set; }
            public bool minWidth { get; set; }
            /// <summary>The column's cells are summed below the rows.</summary>
            public bool total { get; set; }
            /// <summary>Bold.</summary>
            public bool inherit_string { get; set; }
            /// <summary>The currency of the column's sum.</summary>
            public Currency currency { get; set; }
        }

        public sealed class Row : Drop
        {
            public List<Cell> cells { get; set; } = [];
        }

        public sealed class Cell : Drop
        {
            public string text { get; set; }
            public object value { get; set; }
        }

        public sealed class Total : Drop
        {
            public string key { get; set; }
            public string @class { get; set; }
            public string label { get; set; }
            public decimal number { get; set; }
            public string text { get; set; }
            /// <summary>Bold.</summary>
            public bool inherit_string { get; set; }
        }
    }

    /// <summary>The custom fields printed on a document.</summary>
    public sealed class CustomFields : List<ViewData.CustomField>;
}
