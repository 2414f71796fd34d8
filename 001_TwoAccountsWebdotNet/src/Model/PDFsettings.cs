namespace TwoAccountsWebdotNet.Model;

/// <summary>Whether documents are sent as PDF files made on the server, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("87c7a656-7b91-47b0-8654-c7edd7fe319d")]
public class PDFsettings : Object
{
    [ProtoMember(1)] public bool Enabled;
}
