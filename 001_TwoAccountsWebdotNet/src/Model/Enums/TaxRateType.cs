/*
 * SingleRate is 0, the default of an unset field; MultipleRates is 1.
 */
namespace TwoAccountsWebdotNet.Model.Enums;

public enum TaxRateType { SingleRate, MultipleRates }
