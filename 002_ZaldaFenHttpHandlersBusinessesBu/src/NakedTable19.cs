using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.Attributes;

#nullable enable
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedTable19: NakedTable18
{
  [InheritedProtoMember(190)] public int TimezoneOffset;
  
  protected sealed override void InnerGet2()
  {
    // A non-numeric offset is ignored, and so is the one the page already holds: ToUrl() writes it into
    // the query too, so redirecting for it reloaded the page for ever (mended).
    if (Request.Query.ContainsKey("TimezoneOffset") && int.TryParse((string?)Request.Query["TimezoneOffset"], out var offset) && offset != TimezoneOffset)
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
