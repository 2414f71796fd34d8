/*
 * Edit form for a fixed asset record, with an image allowed.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.FixedAssets;

using ProtoBuf;

[ProtoContract]
sealed class FixedAssetForm : NakedVueForm<Model.FixedAsset>
{
  protected override bool CanHaveImage() => true;
}
