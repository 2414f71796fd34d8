using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.SubAccounts;

/// <summary>The subaccounts of the capital accounts, which receipt and payment lines name and the capital accounts summary shows as columns.</summary>
[ProtoContract]
[Guid("8006c26f-4406-4c24-a46a-7a772eb16c58")]
[SettingsItemScreenshot("fa-columns", nameof(SubAccounts))]
sealed class SubAccounts : NamedRecords<SubAccount>
{
}

/// <summary>The form of a capital subaccount: its name.</summary>
[ProtoContract]
sealed class SubAccountForm : NakedVueForm<SubAccount>
{
}
