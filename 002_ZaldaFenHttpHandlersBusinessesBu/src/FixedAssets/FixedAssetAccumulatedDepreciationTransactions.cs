/*
 * Lists the general ledger transactions posted to the fixed-asset accumulated depreciation control
 * account for one fixed asset, titled with the asset's name and code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.FixedAssets;

using ProtoBuf;
using ProtoBuf.Meta;

[ProtoContract]
sealed class FixedAssetAccumulatedDepreciationTransactions : TransactionViewer
{
  [ProtoMember(1)]
  public Guid FixedAsset;
  internal override string GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<Model.FixedAsset>(FixedAsset)?.NameWithCode + " — " + Strings.Depreciation;
  protected override bool MultipleByOne() => true;
  /// <summary>
  /// A transaction counts only when its account is that control account and its fixed asset key
  /// equals the serialized FixedAsset field.
  /// </summary>
  protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() => new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsControlAccountForFixedAssetsAccumulatedDepreciation && x.FixedAsset.Key == FixedAsset);
}
