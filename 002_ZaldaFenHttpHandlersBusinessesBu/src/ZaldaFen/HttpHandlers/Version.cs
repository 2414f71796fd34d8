/*
 * Returns a small HTML fragment showing the version number of the assembly that contains this
 * handler, inside a styled pre block.
 */
using HttpFramework;
using Microsoft.AspNetCore.Http;
using ProtoBuf;
using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers;

[ProtoContract]
sealed class Version : HttpHandler
{
	public override Task Get()
	{
		Response.ContentType = "text/html";

		// The version comes from this handler's own assembly.
		var output = @"<pre style="" padding: 18px; overflow: auto; font-size: 85 %; line-height: 1.45; color: black; background-color: #dddddd; border-radius: 10px; ""><span style=""font-weight: bold;"">Version : </span>" + typeof(Version).Assembly.GetName().Version.ToString() + "</pre>";
		return Response.WriteAsync(output);
	}
}
