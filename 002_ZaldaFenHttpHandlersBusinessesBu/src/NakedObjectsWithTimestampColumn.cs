/*
 * Adds a timestamp column to naked-object tables, turning each row's Timestamp into a DateTime
 * shifted by TimezoneOffset.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using Object=TwoAccountsWebdotNet.Model.Object;
#nullable enable
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedObjectsWithTimestampColumn<T>: NakedObjectsWithAttachmentColumn<T>
  where T: Object, new()
{
  [NakedObjects.Center, NakedObjects.MinWidth, NakedObjects.WhitespaceNoWrap, NakedObjects.Priority(9999), NakedObjects.Guid("56265793-e55e-403f-af1f-cd2b96840057")]
  public DateTime[] GetTimestamp(T[] rows)
  {
    // Timestamp is read as ticks, and the offset is subtracted in minutes; e.g. an offset of -60
    // gives AddMinutes(60), one hour later.
    return rows.Select(x=>new DateTime(x.Timestamp).AddMinutes(TimezoneOffset*-1)).ToArray();
  }
}
