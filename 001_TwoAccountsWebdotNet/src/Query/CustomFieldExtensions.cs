using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet.Query;

public static class CustomFieldExtensions
{
    /// <summary>
    /// The custom field values of another record remapped onto the definitions of T: each value
    /// of a definition that also applies to T is kept under that key, and a value of a definition
    /// that does not goes to the definition of T of the same name, if there is one.
    /// </summary>
    public static CustomFields CopyCustomFields<T>(this string fileId, CustomFields source)
    {
        var definitions = ApplicationData.Get(fileId).OfType<ICustomField>();
        var target = definitions.Where(x => x.Contains(typeof(T))).ToArray();
        Guid? Remap(Guid key) => target.Any(x => x.Key == key) ? key
            : definitions.FirstOrDefault(x => x.Key == key) is { } from ? target.FirstOrDefault(x => x.Name == from.Name)?.Key : null;
        Dictionary<Guid, TValue> Copy<TValue>(Dictionary<Guid, TValue> values) => values?
            .Select(x => (Key: Remap(x.Key), x.Value)).Where(x => x.Key.HasValue).DistinctBy(x => x.Key).ToDictionary(x => x.Key.Value, x => x.Value);
        return source == null ? null : new CustomFields
        {
            Strings = Copy(source.Strings),
            Decimals = Copy(source.Decimals),
            Dates = Copy(source.Dates),
            StringArrays = Copy(source.StringArrays),
        };
    }
}
