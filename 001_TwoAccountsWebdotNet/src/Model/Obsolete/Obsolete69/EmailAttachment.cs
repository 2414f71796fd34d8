using SQLite;

namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete69;

/// <summary>A row of the EmailAttachment table: an attachment (Blob, the key of its blob) sent with an e-mail (Email).</summary>
public class EmailAttachment
{
    [PrimaryKey] public Guid Key { get; set; }
    public Guid Email { get; set; }
    public Guid Blob { get; set; }
    public string Filename { get; set; }
    public string ContentType { get; set; }
}
