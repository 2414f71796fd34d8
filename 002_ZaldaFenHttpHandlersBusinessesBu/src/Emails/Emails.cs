/*
 * Lists stored emails for FileID as a paged table, newest first, optionally narrowed to one User
 * and one Object. A dropdown in the header switches the user filter. InnerGet3 checks permissions,
 * queries the Email table, hands Columns, Rows, Total and the header callback to the base table,
 * and then lets the base render. Each column is bound by method name to one of the public Get
 * methods at the end, which turn the page's row array into one value per row.
 */
using System;
using System.Linq;
using SQLite;
using TwoAccountsWebdotNet;
using static TwoAccountsWebdotNet.ApplicationData;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Emails
{
    [ProtoBuf.ProtoContract]
    [Attributes.SettingsItemScreenshot("fa-paper-plane", nameof(Emails))]
    internal sealed class Emails : NakedTable27<Email>
    {
        /// <summary>
        /// A blank User and a null Object each mean no filtering on that field.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public string User;

        [ProtoBuf.ProtoMember(2)]
        public Guid? Object;

        protected override void InnerGet3()
        {
            // Columns find their value methods by reflection on the name string. Renaming GetView,
            // GetTimestamp, GetRecipient, GetSubject or GetStatus makes GetMethod return null.
            var excludeColumns = new Column[] {
                new ViewColumn { MethodInfo = GetType().GetMethod("GetView") },
                new DateTimeColumn { Attributes = new[] { new NameAttribute("Timestamp") }, MethodInfo = GetType().GetMethod("GetTimestamp") },
                new StringColumn { Attributes = new[] { new NameAttribute("Recipient") }, MethodInfo = GetType().GetMethod("GetRecipient") },
                new StringColumn { Attributes = new[] { new NameAttribute("Subject") }, MethodInfo = GetType().GetMethod("GetSubject") },
                new EnumColumn { Attributes = new[] { new NameAttribute("Status") }, MethodInfo = GetType().GetMethod("GetStatus") },
            };

            // Without FullAccess the method returns before setting rows or calling the base, so no
            // table is produced.
            if (!GetCurrentUserPermissions(FileID).FullAccess) return;

            using (var connection = ApplicationData.SQLiteConnection(FileID))
            {
                var query = connection.Table<Email>();
                if (!string.IsNullOrWhiteSpace(User)) query = query.Where(x => x.User == User);
                if (Object.HasValue) query = query.Where(x => x.Object == Object.Value);
                // Total counts every filtered row before paging, while Rows holds one page. For
                // example, with 45 matches, Skip 20 and a take of 20, Rows holds matches 21–40 and
                // Total is 45.
                var total = query.Count();
                var rows = query.OrderByDescending(x => x.Timestamp).Skip(Skip).Take(GetTakeOrDefault()).ToArray();
                Columns = excludeColumns;
                Rows = rows;
                Total = total;
                OnHeaderEndSection = WriteHeaderEndSection;
            }

            base.InnerGet3();
        }

        private void WriteHeaderEndSection()
        {
            using (var connection = ApplicationData.SQLiteConnection(FileID))
            {
                var users = new System.Collections.Generic.List<DistinctUser>();
                // The raw query passes Object as a string. It narrows users to this object's
                // emails but ignores the current User filter, so the dropdown still lists every
                // user.
                if (Object.HasValue) users = connection.Query<DistinctUser>("SELECT DISTINCT User FROM Emails WHERE Object = ?", Object.Value.ToString())
                    ; else users = connection.Query<DistinctUser>("SELECT DISTINCT User FROM Emails");
                using (Div())
                {
                    using (Label(style: "font-size: 10px; color: #c8c9c8;")) Write(TwoAccountsWebdotNet.Globalization.Strings.FilterByUserOption);
                    using (Select(@class: "tw", style: "font-size: 12px", onchange: "window.location = this.value"))
                    {
                        // The first option is a shallow copy of this view with User cleared,
                        // giving the unfiltered list. Skip is reset to 0 so that a new filter
                        // starts on the first page.
                        var o = (Emails)MemberwiseClone(); o.User = null; o.Skip = 0; Option(value: o.ToUrl());
                        foreach (var x in users.Where(x => !string.IsNullOrWhiteSpace(x.User)).OrderBy(x => x.User))
                        {
                            // Blank users are dropped and the rest are sorted. The option matching
                            // the current User is marked selected.
                            var option = (Emails)MemberwiseClone(); option.User = x.User; option.Skip = 0; Option(value: option.ToUrl(), selected: x.User == User, content: x.User);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives the single User column of the raw DISTINCT query by property name.
        /// </summary>
        public sealed class DistinctUser
        {
            public string User { get; set; }
        }

        public BusinessTemplate[] GetView(Email[] rows)
        {
            var referrer = ToUrl();
            // Each row becomes an EmailView carrying its Key and this list's URL as Referrer.
            return (from x in rows select new EmailView { FileID = FileID, Referrer = referrer, Key = x.Key }).ToArray();
        }

        /// <summary>
        /// Ticks are shifted by subtracting TimezoneOffset minutes, for example 60 gives one hour
        /// earlier. Unlike EmailView, this ignores the host's time zone.
        /// </summary>
        public System.DateTime[] GetTimestamp(Email[] rows) => rows.Select(x => new System.DateTime(x.Timestamp).AddMinutes(TimezoneOffset * -1)).ToArray();
        public string[] GetRecipient(Email[] rows) => rows.Select(x => x.Recipient).ToArray();
        public string[] GetSubject(Email[] rows) => rows.Select(x => x.Subject).ToArray();
        public System.Enum[] GetStatus(Email[] rows) => rows.Select(x => (System.Enum)x.GetStatus()).ToArray();
    }
}
