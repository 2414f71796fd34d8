/*
 * CashOnHand is 0, so an unset type reads as cash on hand.
 */
namespace TwoAccountsWebdotNet.Model.Enums;

public enum CashAccountType { CashOnHand, CashAtBank }
