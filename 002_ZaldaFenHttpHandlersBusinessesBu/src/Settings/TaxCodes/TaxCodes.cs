using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.TaxCodes;

using ProtoBuf;

/// <summary>The settings page of the tax codes: each with its rate and the account its tax goes to.</summary>
[ProtoContract]
[Guid("5d1c2f0e-3b8a-4f57-9c61-2a7e0b4d9f13")]
[Title("TaxCodes")]
[Attributes.SettingsItemScreenshot("fa-percent", "TaxCodes")]
sealed class TaxCodes : NakedObjectsWithAutomaticRows<Model.TaxCode>
{
    [Default, Guid("0f6a9d52-7c1e-4b38-a2d4-8e5b3c6f1a97")]
    public string[] GetName(Model.TaxCode[] rows) => rows.Select(x => x.GetName()).ToArray();

    /// <summary>The rate in percent; that of a tax of several rates is their sum.</summary>
    [Default, Right, Guid("c3b8e1f4-2d6a-4e95-b07c-91a4f5d2e638")]
    public decimal[] GetRate(Model.TaxCode[] rows) => rows.Select(x => x.Type == TaxRateType.MultipleRates ? (x.Components ?? []).Sum(c => c.ComponentRate) : x.TaxRate == TaxRate.ZeroRate ? 0m : x.Rate).ToArray();

    [Default, Guid("7e2d4a91-6f3b-4c08-8d5e-b1a9c7f20e54")]
    public string[] GetAccount(Model.TaxCode[] rows)
    {
        var accounts = GeneralLedgerAccounts.GetAccounts(FileID);
        return rows.Select(x => accounts.FirstOrDefault(a => a.Key == (x.Account ?? Model.Master.AccountKeys.TaxPayable))?.GetName()).ToArray();
    }
}
