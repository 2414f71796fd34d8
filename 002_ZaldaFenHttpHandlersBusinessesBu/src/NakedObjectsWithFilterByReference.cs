using System;
using System.Linq;
using TwoAccountsWebdotNet.Globalization;
using Object = TwoAccountsWebdotNet.Model.Object;
// The builder Form() of HttpHandler hides the Form page class in expressions.
using FormPage = ZaldaFen.HttpHandlers.Businesses.Business.Form;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A list of the records of type T, each with its edit link, under a button that makes a new one.</summary>
internal abstract class NakedObjectsWithFilterByReference<T> : NakedObjectsWithTimestampColumn<T> where T : Object, new()
{
    /// <summary>Writes the text of the button that makes a new record.</summary>
    protected virtual void OnGetNewButton() => Write(Strings.GetPropertyValue("New" + typeof(T).Name));

    protected override void OnHeaderSection(Context context)
    {
        if (FormPage.GetEdit(new T(), FileID, ToUrl()) is { } form)
        {
            form.Key = null;
            using (Div(@class: "mb-4 print:hidden"))
            using (A(form.ToUrl(), @class: "btn btn-success"))
                OnGetNewButton();
        }
        base.OnHeaderSection(context);
    }
}
