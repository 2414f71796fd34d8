/*
 * Abstract BusinessTemplate subclass that declares no members, so all its behaviour is inherited.
 */
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class FindAndMerge : BusinessTemplate
{
}
