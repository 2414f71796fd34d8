namespace TwoAccountsWebdotNet;

public static partial class ApplicationData
{
    /// <summary>What became of an e-mail: an e-mail is kept once the server has accepted it, so it was sent.</summary>
    public static Model.Enums.EmailStatus GetStatus(this Email email) => Model.Enums.EmailStatus.Sent;
}
