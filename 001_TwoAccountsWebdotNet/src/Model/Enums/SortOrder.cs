namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>The order a custom report sorts a field in.</summary>
public enum SortOrder { Ascending, Descending }
