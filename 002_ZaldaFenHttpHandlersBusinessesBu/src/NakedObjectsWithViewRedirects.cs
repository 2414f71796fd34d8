/*
 * Before the rows are drawn, finds the first column tagged ViewRedirectAttribute and gives each
 * row's view handler its absolute position and the last position. When Redirect holds an index
 * inside the current rows, a script sends the browser to that row's view and rendering stops
 * there. Otherwise the base class renders the page as usual.
 */
using System;
using System.Collections;
using System.Linq;
using ZaldaFen.Attributes;
using static ZaldaFen.HttpHandlers.Businesses.Business.NakedObjectsWithPagination;
using TwoAccountsWebdotNet;
#nullable enable
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedObjectsWithViewRedirects: NakedObjectsWithRunningTotals
{
  protected class ViewRedirectAttribute: Attribute
  {
  }
  [InheritedProtoMember(222)] public int? Redirect;
  protected override void InnerGet4(Context context)
  {
    var view=context.Get<Column[]>().FirstOrDefault(x=>x.Attributes.OfType<ViewRedirectAttribute>().Any());
    if (view!=null)
    {
      var objects=context.Get<Array>();
      view.EnsureCells(objects);
      var total=context.Get<Total>();
      // Without a Total the row count stands in, so positions then assume all rows sit on this
      // page.
      if (total==null)
      {
        total=new Total{Value=objects.Length};
        context.Set(total);
      }
      for (var i=0;i<objects.Length;i++)
      {
        if (view.GetValue(objects.GetValue(i)) is BaseView handler)
        {
          handler.MaxPosition=total.Value-1;
          // Skip plus the loop index gives the position across pages; e.g. Skip 20 and i 3 give
          // 23.
          handler.Position=Skip+i;
        }
      }
      if (Redirect!=null)
      {
        // Redirect is a zero-based index into the current rows; an index at or past the end skips
        // the redirect.
        if (objects.Length>Redirect)
        {
          var obj=objects.GetValue(Redirect.Value);
          if (obj!=null)
          {
            // EnsureCells gets a one-element array of the rows' own element type, so the cell for
            // just this object is built.
            view.EnsureCells(new ArrayList(new object[]{obj}).ToArray(objects.GetType().GetElementType()!));
            if (view.GetValue(obj) is BaseView handler)
            {
              // Here positions count only this page's rows, unlike the loop above, which used the
              // total.
              handler.MaxPosition=objects.Length-1;
              handler.Position=Redirect.Value;
              Redirect=null;
              handler.Referrer=ToUrl();
              using (Script()) Write($"window.location.href = '{handler.ToUrl()}';");
              return;
            }
          }
        }
      }
    }
    base.InnerGet4(context);
  }
}
