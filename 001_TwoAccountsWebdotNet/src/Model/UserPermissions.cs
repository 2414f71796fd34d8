namespace TwoAccountsWebdotNet.Model;

/// <summary>What a user may do in one business.</summary>
public sealed class UserPermissions(User user, string fileId)
{
    readonly UserBusiness business = user.Businesses?.FirstOrDefault(x => x.FileID == fileId);

    public bool FullAccess => user.Type == UserType.Admin || business?.FullAccess == true;

    /// <summary>The bank and cash accounts a user without full access works with; none listed means no limit by account.</summary>
    public Guid[] GetBankCashAccounts() => business?.BankCashAccounts?.ToArray() ?? [];

    /// <summary>Whether the user may create records of the screens of a namespace: readers may not.</summary>
    public bool CanCreate(string @namespace) => FullAccess || user.Type != UserType.Reader;

    public bool CanDelete(string @namespace) => FullAccess || user.Type != UserType.Reader;
}
