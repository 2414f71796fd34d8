using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>/mushak-logo: the logo of the Mushak (VAT) forms, which Pdf and SendEmail put into the documents they make.</summary>
[ProtoContract]
public sealed class MushakLogo : HttpHandler
{
    public override Task Get()
    {
        Response.ContentType = "image/jpeg";
        return Response.SendFileAsync(Path.Combine(AppContext.BaseDirectory, "resources", "mushak-logo.jpg"));
    }
}
