using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.BusinessDetails;

/// <summary>The business's logo, the image of its BusinessDetails; Timestamp, when it was stored, makes a new logo a new URL.</summary>
[ProtoContract]
internal sealed class BusinessLogoView : BusinessHandler
{
    [ProtoMember(1)] public long Timestamp;

    public override Task Get()
    {
        using var db = ApplicationData.SQLiteConnection(FileID);
        var image = db.Find<ApplicationData.Image>(TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(TwoAccountsWebdotNet.Model.BusinessDetails)));
        if (image == null)
        {
            Response.StatusCode = 404;
            return Task.CompletedTask;
        }
        Response.ContentType = image.ContentType;
        return Response.Body.WriteAsync(image.Data, 0, image.Data.Length);
    }
}
