using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.Attributes;

#nullable enable
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedTable19: NakedTable18
{
  [InheritedProtoMember(190)] public int TimezoneOffset;
  
  protected sealed override void InnerGet2()
  {
    // A non-numeric offset is ignored.
    if (Request.Query.ContainsKey("TimezoneOffset") && int.TryParse((string?)Request.Query["TimezoneOffset"], out var offset))
    {
      TimezoneOffset=offset;
      // The page reloads at ToUrl(), with the stored offset kept in state.
      using (Script())
        Write($"window.location.href = '{ToUrl()}';");
      return;
    }
    InnerGet3();
  }

  public virtual int GetContextCount()
  {
    return 0;
  }

  /// <summary>
  /// Subclasses extend request handling here, because InnerGet2 is sealed.
  /// </summary>
  protected virtual void InnerGet3()
  {
    return;
  }
}
