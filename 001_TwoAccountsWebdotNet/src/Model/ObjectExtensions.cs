namespace TwoAccountsWebdotNet.Model;

public static class ObjectExtensions
{
    /// <summary>Whether the record is marked inactive: it has a bool field Inactive that is set.</summary>
    public static bool IsInactive(this Object record) => record.GetType().GetField("Inactive")?.GetValue(record) is true;
}
