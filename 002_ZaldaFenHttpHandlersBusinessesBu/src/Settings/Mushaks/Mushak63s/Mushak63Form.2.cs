using System.Linq;
using ClosedXML.Excel;
using HttpFramework;
using HttpFramework.Html;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak63s
{
    [ProtoContract]
    [SettingsItemScreenshot("fa-scroll-old", "Mushak63s")]
    sealed class Mushak63Form : NakedVueForm<TwoAccountsWebdotNet.Model.Mushak63>
    {
        public override System.Threading.Tasks.Task ProcessRequest()
        {
            // Only new records, posted without a Key, have their submitted JSON inspected before
            // the base form handles the request.
            if (Key == null && Request.Method == "POST")
            {
                var form = Request.Form;

                dynamic dynamicObj = JsonConvert.DeserializeObject((string)form["Json"]);


                // The "Json" form field must hold a JSON object, and it is read dynamically.
                // SalesInvoice.Key is compared by its string form with the SalesInvoice of each
                // saved Mushak63.
                // This form posts the sales invoice as its key (a string); an object with a Key is read below.
                if (dynamicObj.SalesInvoice is Newtonsoft.Json.Linq.JObject)
                {
                    if (dynamicObj.SalesInvoice.ContainsKey("Key"))
                    {
                    }

                    var mushaks = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Mushak63>().ToArray();

                    foreach (var mushak in mushaks)
                    {
                        if (mushak.SalesInvoice.HasValue)
                        {
                            if ((mushak.SalesInvoice.Value.ToString() == dynamicObj.SalesInvoice.Key.ToString()))
                            {
                            }
                        }
                    }
                }
            }

            // Whatever the checks above find, the request always goes on to the base form's
            // processing.
            return base.ProcessRequest();
        }
    }
}
