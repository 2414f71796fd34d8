/*
 * Typed report base that loads one T record and passes it to a subclass to build the view model.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports;

using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

#pragma warning disable CS8618 // Non-nullable field is uninitialized.

internal abstract class Report2<T> : Report2 where T : TwoAccountsWebdotNet.Model.Object
{
  public abstract ViewModel GetViewModel(T report);

  /// <summary>
  /// The title is T's localized name, then a word joiner and an em dash, then the localized View
  /// label.
  /// </summary>
  internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(typeof(T).Name) + " \u2060— " + TwoAccountsWebdotNet.Globalization.Strings.View;

  /// <summary>
  /// Returns null when the data for FileID holds no T under Key, so subclasses only receive a
  /// record that exists.
  /// </summary>
  public override ViewModel? GetViewModel() => ApplicationData.Get(this.FileID).SingleOrDefault<T>(this.Key) is T report ? this.GetViewModel(report) : null;

  internal override void GetHtml() => this.Write("Not yet implemented");
}
