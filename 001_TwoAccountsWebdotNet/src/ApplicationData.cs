using System;
using System.IO;
using System.Linq;
using SQLite;

namespace TwoAccountsWebdotNet
{
    /// <summary>The business files: one SQLite file per business under <see cref="BaseDirectory"/>.</summary>
    public static partial class ApplicationData
    {
        /// <summary>The file extension of a business file.</summary>
        public const string Extension = ".LanlaToWebdotNet";

        /// <summary>The pseudo business that holds the users; it is not a business.</summary>
        public static readonly string Users = Guid.Empty.ToString("N");

        static string baseDirectory;

        /// <summary>The data folder: RentaVexdotNet on the desktop, created when first asked for.</summary>
        public static string BaseDirectory
        {
            get
            {
                if (baseDirectory == null)
                {
                    var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.Create);
                    BaseDirectory = Path.Combine(desktop, "RentaVexdotNet");
                }
                return baseDirectory;
            }
            set
            {
                Directory.CreateDirectory(value);
                baseDirectory = value;
            }
        }

        static readonly object sync = new();
        static readonly Dictionary<string, Database> cache = new();

        /// <summary>Drops what is cached of the business files, so that they are read again.</summary>
        public static void Refresh()
        {
            lock (sync) cache.Clear();
        }

        /// <summary>The ids of the businesses, the file names without extension.</summary>
        public static string[] GetAll()
        {
            return Directory.GetFiles(BaseDirectory, "*" + Extension)
                .Select(Path.GetFileNameWithoutExtension)
                .Where(x => x != Users)
                .OrderBy(x => x)
                .ToArray();
        }

        public static bool Exists(string business) => File.Exists(GetPath(business));

        static string GetPath(string business) => Path.Combine(BaseDirectory, business + Extension);

        /// <summary>Opens the file of a business, creating it at the last upgrade step when there is none; the caller disposes it.</summary>
        public static SQLite.SQLiteConnection SQLiteConnection(string business)
        {
            var created = !Exists(business);
            var connection = new SQLite.SQLiteConnection(GetPath(business));
            connection.CreateTables(CreateFlags.None, typeof(Object), typeof(Change), typeof(Blob), typeof(Image), typeof(Email), typeof(Model.Obsolete.Obsolete69.EmailAttachment));
            if (created)
                connection.Execute($"PRAGMA user_version = {Upgrade.Last}");
            return connection;
        }

        /// <summary>Whether a business file was written at a later upgrade step than this program's last, so that only a newer program opens it.</summary>
        public static bool NewVersionRequired(string business)
        {
            using var connection = new SQLite.SQLiteConnection(GetPath(business));
            return connection.ExecuteScalar<int>("PRAGMA user_version") > Upgrade.Last;
        }

        /// <summary>The records of a business, upgraded when its file is older than the program; empty when there is no file.</summary>
        public static Database Get(string fileId)
        {
            lock (sync)
            {
                if (cache.TryGetValue(fileId, out var database))
                    return database;
                if (!Exists(fileId))
                    return new Database(fileId, []);
                using var connection = SQLiteConnection(fileId);
                Upgrade.Run(connection, fileId, Upgrade.Steps);
                return cache[fileId] = new Database(fileId, Read(connection));
            }
        }

        internal static Model.Object[] Read(SQLite.SQLiteConnection connection) =>
            connection.Table<Object>().ToArray().Select(x => Deserialize(x.ContentType, x.Content)).ToArray();

        static readonly Dictionary<Guid, Type> types = typeof(Model.Object).Assembly.GetTypes()
            .Where(x => x.IsSubclassOf(typeof(Model.Object)) && !x.IsAbstract)
            .ToDictionary(Model.Object.GetGuidByType);

        public static Model.Object Deserialize(Guid contentType, byte[] content) =>
            (Model.Object)Serializer.NonGeneric.Deserialize(types[contentType], new MemoryStream(content));

        public static void Process(string fileId, Model.Object obj, string userName = null) => Process(fileId, [obj], userName);

        public static void Process(string fileId, Model.Object[] objs, string userName = null) =>
            Process(fileId, objs.Select(x => new CreateOrUpdateAction(x)).ToArray<Action>(), userName);

        public static void Process(string fileId, Guid key, string userName = null) => Process(fileId, [key], userName);

        public static void Process(string fileId, Guid[] keys, string userName = null) =>
            Process(fileId, keys.Select(x => new DeleteAction(x)).ToArray<Action>(), userName);

        /// <summary>Writes the actions as one commit, stamping the records it saves and keeping a history row for each.</summary>
        public static void Process(string fileId, Action[] actions, string userName = null)
        {
            var commit = Guid.NewGuid();
            var now = DateTime.UtcNow.Ticks;
            lock (sync)
            {
                using var connection = SQLiteConnection(fileId);
                connection.RunInTransaction(() =>
                {
                    foreach (var action in actions)
                    {
                        var before = connection.Find<Object>(action.Key);
                        Object after = null;
                        if (action.Object == null)
                            connection.Delete<Object>(action.Key);
                        else
                        {
                            action.Object.Timestamp = now;
                            connection.InsertOrReplace(after = Object.From(action.Object));
                        }
                        connection.Insert(new Change
                        {
                            Key = Guid.NewGuid(),
                            Commit = commit,
                            Object = action.Key,
                            Timestamp = now,
                            User = userName,
                            ContentTypeBefore = before?.ContentType ?? Guid.Empty,
                            ContentBefore = before?.Content,
                            ContentTypeAfter = after?.ContentType ?? Guid.Empty,
                            ContentAfter = after?.Content,
                        });
                    }
                });
                cache.Remove(fileId);
            }
        }

        /// <summary>Reverts a commit by writing back what its records were before, as a new commit; false when there is no such commit.</summary>
        public static bool Undo(string fileId, Guid commit)
        {
            Change[] changes;
            using (var connection = SQLiteConnection(fileId))
                changes = connection.Table<Change>().Where(x => x.Commit == commit).ToArray();
            if (changes.Length == 0)
                return false;
            // Last change first, so a record the commit changed twice ends as it was before the first.
            Process(fileId, Enumerable.Reverse(changes).Select(x => x.ContentTypeBefore == Guid.Empty
                ? new DeleteAction(x.Object)
                : (Action)new CreateOrUpdateAction(Deserialize(x.ContentTypeBefore, x.ContentBefore))).ToArray());
            return true;
        }

        public static byte[] GetBlob(string fileId, Guid key)
        {
            using var connection = SQLiteConnection(fileId);
            return connection.Find<Blob>(key)?.Data;
        }

        public static void InsertOrReplaceBlob(string fileId, Guid key, byte[] data)
        {
            using var connection = SQLiteConnection(fileId);
            connection.InsertOrReplace(new Blob { Key = key, Data = data });
        }

        /// <summary>The image of a record as a data URL, or null when it has none.</summary>
        public static string GetImageDataUrl(string fileId, Guid key)
        {
            using var connection = SQLiteConnection(fileId);
            var image = connection.Find<Image>(key);
            return image == null ? null : $"data:{image.ContentType};base64,{Convert.ToBase64String(image.Data)}";
        }

        /// <summary>A change to a business: a record to create or update, or the key of one to delete.</summary>
        public abstract class Action(Guid key, Model.Object obj)
        {
            internal readonly Guid Key = key;
            internal readonly Model.Object Object = obj;
        }

        public class DeleteAction(Guid key) : Action(key, null);

        public class CreateOrUpdateAction(Model.Object obj) : Action(obj.Key, obj);

        /// <summary>A record, stored as protobuf under the Guid of its type.</summary>
        public class Object
        {
            [PrimaryKey] public Guid Key { get; set; }
            public Guid ContentType { get; set; }
            public byte[] Content { get; set; }
            public long Timestamp { get; set; }

            public static Object From(Model.Object obj)
            {
                using var stream = new MemoryStream();
                Serializer.NonGeneric.Serialize(stream, obj);
                return new Object { Key = obj.Key, ContentType = Model.Object.GetGuidByType(obj.GetType()), Content = stream.ToArray(), Timestamp = obj.Timestamp };
            }
        }

        /// <summary>The history: a record before and after one change of a commit (Guid.Empty types where there was none).</summary>
        public class Change
        {
            [PrimaryKey] public Guid Key { get; set; }
            public Guid Commit { get; set; }
            public Guid Object { get; set; }
            public long Timestamp { get; set; }
            public string User { get; set; }
            public Guid ContentTypeBefore { get; set; }
            public byte[] ContentBefore { get; set; }
            public Guid ContentTypeAfter { get; set; }
            public byte[] ContentAfter { get; set; }
        }

        /// <summary>The content of an attachment, under the attachment's key.</summary>
        [Table("Blobs")]
        public class Blob
        {
            [PrimaryKey] public Guid Key { get; set; }
            public byte[] Data { get; set; }
        }

        /// <summary>The image of a record (such as the business logo), under the record's key.</summary>
        public class Image
        {
            [PrimaryKey] public Guid Key { get; set; }
            public long Timestamp { get; set; }
            public string ContentType { get; set; }
            public byte[] Data { get; set; }
        }

        /// <summary>An e-mail sent from a business; Timestamp in UTC ticks, Attachment the PDF or Content the HTML.</summary>
        [Table("Emails")]
        public class Email
        {
            [PrimaryKey] public Guid Key { get; set; }
            public string User { get; set; }
            public string Sender { get; set; }
            public string Recipient { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            public long Timestamp { get; set; }
            public string Filename { get; set; }
            public byte[] Attachment { get; set; }
            public string Content { get; set; }
            public Guid? Object { get; set; }
        }
    }
}
