namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>Who a Mushak 6.4 (contract production) is made with.</summary>
public enum Contractor { Customer, Supplier, Other }
