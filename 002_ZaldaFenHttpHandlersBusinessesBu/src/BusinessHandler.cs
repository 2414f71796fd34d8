/*
 * Base for business handlers, holding the FileID they act on as serialized member 100.
 */
using ZaldaFen.Attributes;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
	public abstract class BusinessHandler : HttpHandler
	{
        [InheritedProtoMember(100)]
        public string FileID;
    }
}
