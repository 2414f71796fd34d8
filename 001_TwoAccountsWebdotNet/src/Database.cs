namespace TwoAccountsWebdotNet;

/// <summary>The records of a business file as they were read.</summary>
public class ReadOnlyDatabase(IEnumerable<Model.Object> objects)
{
    readonly Dictionary<Guid, Model.Object> objects = objects.ToDictionary(x => x.Key);

    /// <summary>The records of a type, its subclasses or an interface, in file order.</summary>
    public T[] OfType<T>() => objects.Values.OfType<T>().ToArray();

    public T SingleOrDefault<T>(Guid key) where T : class => objects.GetValueOrDefault(key) as T;

    public T SingleOrDefault<T>(Guid? key) where T : class => key.HasValue ? SingleOrDefault<T>(key.Value) : null;

    public Model.Object SingleOrDefault(Guid? key) => SingleOrDefault<Model.Object>(key);

    /// <summary>The single record of a type, whose key is the Guid of the type.</summary>
    public T Single<T>() where T : class => Single<T>(Model.Object.GetGuidByType(typeof(T)));

    /// <summary>The record of that key; for a built-in account the business has not stored, the account as built in.</summary>
    public T Single<T>(Guid key) where T : class =>
        SingleOrDefault<T>(key) ?? Query.GeneralLedgerAccounts.GetAccounts(this).FirstOrDefault(x => x.Key == key) as T ?? throw new InvalidOperationException($"There is no {typeof(T).Name} {key}.");

    public Model.Object Single(Guid key) => Single<Model.Object>(key);

    /// <summary>The report optimization of that key, or null.</summary>
    public Model.ReportOptimization2 GetReportOptimization2(Guid? key) => SingleOrDefault<Model.ReportOptimization2>(key);

    /// <summary>The custom fields defined for a record type, in their order.</summary>
    public Model.ICustomField[] GetCustomFields(Type type) => OfType<Model.ICustomField>().Where(x => x.Contains(type)).OrderBy(x => x.Position).ToArray();
}

/// <summary>The cached records of a business file (ApplicationData.Get).</summary>
public class Database(string fileId, IEnumerable<Model.Object> objects) : ReadOnlyDatabase(objects)
{
    /// <summary>When the image of a record was stored, or null when it has none.</summary>
    public long? GetImage(Guid key)
    {
        using var connection = ApplicationData.SQLiteConnection(fileId);
        return connection.ExecuteScalar<long?>("SELECT Timestamp FROM Image WHERE Key = ?", key);
    }
}
