using LanlaToWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class FindAndMerge : BusinessTemplate
{
}
