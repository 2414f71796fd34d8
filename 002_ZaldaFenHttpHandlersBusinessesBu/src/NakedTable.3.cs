/*
 * Builds a table of every stored object of type T in the current file. The title and new-item
 * button text are localized strings. The columns are T's fields marked TableColumnAttribute, and
 * each row reads those same fields by reflection. The new-item button and every row's edit link
 * use the one NakedVueForm<T> subclass found in the assembly, and subclasses may add a per-row
 * view handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Attributes;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.Globalization.Strings;
using Object=TwoAccountsWebdotNet.Model.Object;
using static TwoAccountsWebdotNet.Model.Attributes.GuidAttribute;
using Timer=System.Threading.Timer;
// ReSharper disable PossibleMultipleEnumeration
#nullable enable
namespace ZaldaFen.HttpHandlers.Businesses.Business;

abstract class NakedTable<T> : Table
where T : Object, new()
{
  internal override string GetTitle()
  {
    return GetPropertyValue(GetType().Name);
  }
  
  internal virtual string GetButton()
  {
    return GetPropertyValue("New"+typeof(T).Name);  
  }
  
  internal override bool IsEmpty(TabsExtensions.Item[]tabs)
  {
    // The table counts as empty when no object of type T has a key other than T's type Guid.
    var comparable=GuidAttribute.GetGuidByType(typeof(T));
    return !ApplicationData.Get(FileID).OfType<T>().Any(x=>x.Key!=comparable);
  }
  
  protected override TitleButton[] GetPrimaryButtons()
  {
    // SingleOrDefault throws when the assembly holds more than one NakedVueForm<T> subclass. When
    // there is none, it yields null, which CreateInstance rejects.
    var form=(NakedVueForm<T>)Activator.CreateInstance(GetType().Assembly.GetTypes().SingleOrDefault(x=>x.IsSubclassOf(typeof(NakedVueForm<T>)))!)!;
    form.FileID=FileID;
    return [new() {HttpHandler=form,Name=GetButton()}];
  }

  protected override Column[] GetColumns()
  {
    var columns=new List<Column>();
    foreach(var property in typeof(T).GetFields().Where(x=>x.GetCustomAttribute<TableColumnAttribute>()!=null))
    {
      columns.Add(new(property.Name){Name=GetPropertyValue(property.Name),Type=property.FieldType});
    }
    return columns.ToArray();
  }

  protected virtual BaseView? GetViewHandler(Guid key)
  {
    return null;
  }

  protected override IEnumerable<Row> GetRows()
  {
    // The form type is found once, then a fresh instance is made for each row below.
    var formType=GetType().Assembly.GetTypes().SingleOrDefault(x => x.IsSubclassOf(typeof(NakedVueForm<T>)))!;
    var columns=typeof(T).GetFields().Where(x=>x.GetCustomAttribute<TableColumnAttribute>()!=null).ToArray();
    var rows=new List<Row>();
    // The country's localizations name keys missing from the file's data. Single requires exactly
    // one BusinessDetails object.
    var locals=Localizations.Localizations.Get(ApplicationData.Get(FileID).Single<BusinessDetails>().Country);
    var objects=ApplicationData.Get(FileID).OfType<T>();
    foreach(var db in objects)
    {
      var row=new Row();
      var form=(NakedVueForm<T>)Activator.CreateInstance(formType)!;
      form.Key=db.Key;
      form.FileID=FileID;
      row.Edit=form; 
      // An optional field named Inactive must be bool. Types without it leave the row's Inactive
      // unset.
      var inactive=typeof(T).GetField("Inactive");
      if (inactive!=null)
        row.Inactive=(bool)inactive.GetValue(db)!;
      var view=GetViewHandler(db.Key);
      if (view!=null)
      {
        view.FileID=FileID;
        row.View=view;
      }
      var cells=new List<Cell>();
      foreach(var prop in columns)
      {
        var value=prop.GetValue(db);
        // A null field gives an empty cell.
        if (value==null)
          cells.Add(new());
        else if (value is Guid key0)
        {
          // A Guid is looked up first in the file's data, then in the localizations. A hit shows
          // code and name, and a miss shows the raw Guid flagged.
          var db2=ApplicationData.Get(FileID).SingleOrDefault(key0) as NamedObject ??
            locals.SingleOrDefault(x=>x.Key==key0) as NamedObject ??
            ApplicationData.Get(FileID).SingleOrDefault(key0) as NamedObject;
          if (db2!=null)
            cells.Add(new() {Value=db2.GetCodeAndName()});
          else
            cells.Add(new() {Value=key0.ToString(), IsFlagged = true});
        }
        else if (value is Guid[] keys)
        {
          var names=new List<string>();
          foreach(var key in keys)
          {
            // Each key maps to a type shown by its localized name. Unknown keys show as text, and
            // the entries are joined one per line.
            var type=GetTypeByGuid(key);
            if (type!=null)
              names.Add(GetPropertyValue(type));
            else
              names.Add(key.ToString());
          }
          cells.Add(new() {Value=string.Join("<br />", names)});
        }
        else if (value is Array array)
        {
          var elements=new List<string>();
          for(var i=0;i<array.Length;i++)
          {
            // Null elements join as empty text; e.g. elements 1, null, 3 give "1  3".
            elements.Add(array.GetValue(i)?.ToString()!);
          }
          cells.Add(new() {Value=string.Join(" ", elements)});
        }
        else if (value is Enum)
        {
          // Enum values are localized by their member name.
          cells.Add(new() {Value=GetPropertyValue(value.ToString()!)});
        }
        else if (value is DateTime)
        {
          var date=(DateTime)value;
          // A date stays a DateTime rather than text, unlike the other cases.
          cells.Add(new() {Value=date});
        }
        else
          cells.Add(new() {Value=value.ToString()});
      }
      row.Cells=cells.ToArray();
      rows.Add(row);
    }
    return rows;
  }
}
