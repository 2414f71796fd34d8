/*
 * Checks ApplicationData's SQLite storage: upgrade steps counted in the file's user_version,
 * upgrades that run when an older file is opened, undo of commits, the list of businesses and
 * protobuf copies. Each test starts on a new temporary BaseDirectory. Version and SetVersion read
 * and rewind the step number, so the next Refresh and Get reopen a file as if it were older.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete42;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete66;

namespace TwoAccountsWebdotNet.Tests;

// One class, so the tests that share ApplicationData's static state run one after another.
public class StorageTests
{
    const string Business = "test";

    public StorageTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
    }

    /// <summary>
    /// The file's last applied upgrade step, kept in SQLite's user_version.
    /// </summary>
    static int Version(string fileId)
    {
        using var connection = ApplicationData.SQLiteConnection(fileId);
        return connection.ExecuteScalar<int>("PRAGMA user_version");
    }

    /// <summary>
    /// Sets user_version to step, so the steps above it count as not yet run.
    /// </summary>
    static void SetVersion(string fileId, int step)
    {
        using var connection = ApplicationData.SQLiteConnection(fileId);
        connection.Execute($"PRAGMA user_version = {step}");
    }

    // Declared out of order; by name Upgrade10 < Upgrade100 < Upgrade3 < Upgrade9.
    static class Steps
    {
        /// <summary>
        /// The order in which the runner called the steps; static, so it is shared by any test that
        /// runs them.
        /// </summary>
        public static readonly List<int> Ran = [];
        /// <summary>
        /// Both users that Upgrade9 returns carry this key, and Upgrade100 looks it up.
        /// </summary>
        public static readonly Guid Key = Guid.NewGuid();
        public static string SeenBy100;

        static IEnumerable<Model.Object> Upgrade100(ReadOnlyDatabase objects, string fileId)
        {
            Ran.Add(100);
            // Reads the user stored under Key by the earlier Upgrade9, to show what a later step
            // sees.
            SeenBy100 = objects.SingleOrDefault<User>(Key)?.Obsolete_Session;
            // Null means the step has nothing to write, and the runner moves on.
            return null;
        }

        static IEnumerable<Model.Object> Upgrade3(ReadOnlyDatabase objects, string fileId)
        {
            // At or below the file's step 5, so the test expects it not to run.
            Ran.Add(3);
            return null;
        }

        static IEnumerable<Model.Object> Upgrade10(ReadOnlyDatabase objects, string fileId)
        {
            Ran.Add(10);
            return null;
        }

        static IEnumerable<Model.Object> Upgrade9(ReadOnlyDatabase objects, string fileId)
        {
            Ran.Add(9);
            // Two records under one key; the test expects the later one, "second", to be what is
            // stored.
            return [new User { Key = Key, Obsolete_Session = "first" }, new User { Key = Key, Obsolete_Session = "second" }];
        }
    }

    [Fact]
    public void RunnerRunsTheStepsAboveTheFileInAscendingOrderAndSkipsNullResults()
    {
        // Processing creates the business file, which is then rewound to step 5.
        ApplicationData.Process(Business, new Customer { Key = Guid.NewGuid() });
        SetVersion(Business, 5);

        using (var connection = ApplicationData.SQLiteConnection(Business))
            Upgrade.Run(connection, Business, Upgrade.GetSteps(typeof(Steps)));

        // Steps run by number, not by name: 3 is skipped as at or below 5, and 10 comes before
        // 100.
        Assert.Equal([9, 10, 100], Steps.Ran);
        Assert.Equal("second", Steps.SeenBy100);
        // The file ends at the highest step run.
        Assert.Equal(100, Version(Business));
    }

    [Fact]
    public void AnOlderFileIsUpgradedWhenOpenedAndARecordTakesItsNewTypeUnderItsOldKey()
    {
        var key = Guid.NewGuid();
        ApplicationData.Process(Business, new BankReceipt42 { Key = key, Payer = "Payer", Reference = "R-1", Date = new DateTime(2020, 1, 2) });
        // A newly written file already stands at the last step.
        Assert.Equal(Upgrade.Last, Version(Business));
        // Rewinding to 195 makes the next Get run step 196 and the steps after it.
        SetVersion(Business, 195);
        ApplicationData.Refresh();

        var database = ApplicationData.Get(Business);

        // Upgrade196 rebuilds the receipt as a ReceiptOrPayment with the reference in
        // Obsolete_Reference, which Upgrade199 then copies to Reference.
        var receipt = database.SingleOrDefault<ReceiptOrPayment>(key);
        Assert.Equal(("Payer", "R-1", ReceiptOrPaymentType.Receipt), (receipt.Contact, receipt.Reference, receipt.Type));
        Assert.Empty(database.OfType<BankReceipt42>());
        Assert.Equal(Upgrade.Last, Version(Business));
    }

    [Fact]
    public void AJournalEntryFromBeforeStep144KeepsTheInventoryItemOfItsOldLines()
    {
        var key = Guid.NewGuid();
        var item = Guid.NewGuid();
        ApplicationData.Process(Business, new JournalEntry { Key = key, Obsolete_Lines = [new() { Obsolete_InventoryItem = item }] });
        // Rewinds to 143 so steps 144 and 148 run when the file is read again.
        SetVersion(Business, 143);
        ApplicationData.Refresh();

        // Upgrade144 copies the item to Item, which Upgrade148 moves on to Obsolete_Item.
        Assert.Equal(item, ApplicationData.Get(Business).Single<JournalEntry>(key).Obsolete_Lines.Single().Obsolete_Item);
    }

    [Fact]
    public void UndoRestoresWhatACommitChanged()
    {
        var key = Guid.NewGuid();
        ApplicationData.Process(Business, new Customer { Key = key, Name = "Before" }, "user");
        ApplicationData.Process(Business, new Customer { Key = key, Name = "After" }, "user");
        ApplicationData.Change[] changes;
        using (var connection = ApplicationData.SQLiteConnection(Business))
            changes = connection.Table<ApplicationData.Change>().ToArray();

        // The second commit found a customer already there; undoing it brings back "Before".
        Assert.True(ApplicationData.Undo(Business, changes.Single(x => x.ContentTypeBefore != Guid.Empty).Commit));
        Assert.Equal("Before", ApplicationData.Get(Business).Single<Customer>(key).Name);

        // The first commit created the customer from nothing, so undoing it removes the record.
        Assert.True(ApplicationData.Undo(Business, changes.Single(x => x.ContentTypeBefore == Guid.Empty).Commit));
        Assert.Null(ApplicationData.Get(Business).SingleOrDefault<Customer>(key));
        // An unknown commit undoes nothing and returns false.
        Assert.False(ApplicationData.Undo(Business, Guid.NewGuid()));
    }

    [Fact]
    public void ANewBusinessIsListedAndItsRecordsSurviveARefresh()
    {
        var key = Guid.NewGuid();
        Assert.DoesNotContain(Business, ApplicationData.GetAll());

        ApplicationData.Process(Business, new Customer { Key = key, Name = "Customer", Obsolete_StartingBalance = 12.5m });
        // A record in the Users file, which GetAll leaves out of the list of businesses.
        ApplicationData.Process(ApplicationData.Users, new User { Key = Guid.NewGuid() });
        ApplicationData.Refresh();

        Assert.Equal([Business], ApplicationData.GetAll());
        var customer = ApplicationData.Get(Business).Single<Customer>(key);
        Assert.Equal(("Customer", 12.5m), (customer.Name, customer.Obsolete_StartingBalance));
        // Process gave the stored record a non-zero timestamp.
        Assert.NotEqual(0, customer.Timestamp);
    }

    [Fact]
    public void ProtobufCarriesTheFieldsOfBaseClasses()
    {
        var customer = new Customer { Key = Guid.NewGuid(), Timestamp = 42, Name = "Name", Currency = Guid.NewGuid() };

        // A protobuf round trip keeps Key and Timestamp as well as Customer's own fields.
        var copy = ProtoBuf.Serializer.DeepClone(customer);

        Assert.Equal((customer.Key, customer.Timestamp, customer.Name, customer.Currency), (copy.Key, copy.Timestamp, copy.Name, copy.Currency));
    }
}
