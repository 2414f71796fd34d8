using System.Linq;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings;

/// <summary>A Settings list of named records of one type, by name, under the button that makes a new one.</summary>
abstract class NamedRecords<T> : NakedObjectsWithAutomaticRows<T> where T : NamedObject, new()
{
    [Default]
    [Guid("4b9837cf-2442-4d16-8d9a-d9c3877088c9")]
    public string[] GetName(T[] rows) => rows.Select(x => x.Name).ToArray();
}
