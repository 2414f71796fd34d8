/*
 * CustomRate is 0, TotalRate 1, ZeroRate 2; unset fields read as CustomRate.
 */
namespace TwoAccountsWebdotNet.Model.Enums;

public enum TaxRate { CustomRate, TotalRate, ZeroRate }
