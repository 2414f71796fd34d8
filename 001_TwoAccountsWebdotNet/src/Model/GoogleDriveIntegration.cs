namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// The Google Drive folder the business's backups are uploaded to with a service account, one record
/// a business (keyed by its type). The account's P12 key file is .credentials/credentials.p12 beside
/// the program. TokenServerUrl and DriveBaseUri, when set, name other servers than Google's.
/// </summary>
[ProtoContract, Guid("43d4ac09-d8b9-4b0e-a34c-87be3045bf89")]
public class GoogleDriveIntegration : Object
{
    [ProtoMember(1)] public string ServiceAccountEmail;
    [ProtoMember(2)] public string P12Password;
    [ProtoMember(3)] public string FolderId;
    [ProtoMember(4)] public string TokenServerUrl;
    [ProtoMember(5)] public string DriveBaseUri;
}
