using System.Reflection;

namespace TwoAccountsWebdotNet;

public static partial class Upgrade
{
    internal static readonly SortedList<int, MethodInfo> Steps = GetSteps(typeof(Upgrade));

    /// <summary>The number of the last step, which every file of this program is at.</summary>
    public static int Last => Steps.Keys[^1];

    /// <summary>The static methods of a type named Upgrade and a number, by number.</summary>
    internal static SortedList<int, MethodInfo> GetSteps(Type type) => new(type
        .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(x => x.Name.Length > 7 && x.Name.StartsWith("Upgrade") && x.Name[7..].All(char.IsAsciiDigit))
        .ToDictionary(x => int.Parse(x.Name[7..])));

    /// <summary>
    /// Runs on a business file, in ascending order, each step above the one the file stores (its
    /// user_version). A step reads the file as it then stands; what it returns is saved by key (null
    /// is no change, and a later object of a key wins), together with the step's number.
    /// </summary>
    internal static void Run(SQLite.SQLiteConnection connection, string fileId, SortedList<int, MethodInfo> steps)
    {
        var applied = connection.ExecuteScalar<int>("PRAGMA user_version");
        foreach (var (number, step) in steps.Where(x => x.Key > applied))
        {
            var changes = (IEnumerable<Model.Object>)step.Invoke(null, [new ReadOnlyDatabase(ApplicationData.Read(connection)), fileId]);
            connection.RunInTransaction(() =>
            {
                foreach (var obj in changes ?? [])
                    connection.InsertOrReplace(ApplicationData.Object.From(obj));
                connection.Execute($"PRAGMA user_version = {number}");
            });
        }
    }
}
