/*
 * A static class that declares no members.
 */
namespace TwoAccountsWebdotNet.Model.Master;

public static class FinancialStatement
{
}
