/*
 * Declares attributes nested in the base template class so that subclasses can tag classes,
 * methods and fields. Guid, Name and Icon each hold one value, may appear once per target, and are
 * limited to classes, methods and fields. The other attributes carry no data.
 */
using System;

#nullable enable
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedTable18: BusinessTemplate
{
  public sealed class BatchViewAttribute: Attribute {}
  public sealed class DefaultAttribute: Attribute {}
  public sealed class BoldAttribute: Attribute {}
  public sealed class NoSumAttribute: Attribute {}
  public sealed class FutureDateAttribute: Attribute {}
  public sealed class ReferenceAttribute: Attribute {}
  public sealed class DetectDuplicatesAttribute: Attribute {}
  public sealed class PercentageAttribute: Attribute {}
  public sealed class ObsoleteAttribute: Attribute {}
  public sealed class CenterAttribute: Attribute {}
  
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field,AllowMultiple = false)]
  public sealed class GuidAttribute: Attribute
  {
    public GuidAttribute(string guid)
    {
      // The string is parsed by Guid's constructor, so a malformed value throws when the attribute
      // is instantiated through reflection.
      Value=new(guid);
    }
  
    public Guid Value { get; init; }
  }
  
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field,AllowMultiple = false)]
  public sealed class NameAttribute: Attribute
  {
    public NameAttribute(string value)
    {
      Value=value;
    }
  
    public string Value { get; init; }
  }
  
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field,AllowMultiple = false)]
  public sealed class IconAttribute: Attribute
  {
    public IconAttribute(string value)
    {
      Value=value;
    }
  
    public string Value { get; init; }
  }
}
