/*
 * Hooks into the form's request handling for new Mushak63 submissions. It reads the posted Json
 * field and, if it contains a SalesInvoice, compares its Key with the SalesInvoice of every stored
 * Mushak63.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Exceptions;
using HttpFramework;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak63s
{
	[ProtoContract]
	sealed class Mushak63Form : NakedVueForm<Mushak63>
	{
		public override Task ProcessRequest()
		{
			// Only new records posted without a Key are inspected; edits and GETs go straight to
			// the base handler.
			if (Key == null && Request.Method == "POST")
			{
				var route = Request.Form;
				dynamic stuff = JsonConvert.DeserializeObject((string)route["Json"]);

				if (stuff.SalesInvoice != null)
				{
					stuff.SalesInvoice.ContainsKey("Key");

					var mushak63s = ApplicationData.Get(FileID).OfType<Mushak63>().ToArray();
					foreach (var item in mushak63s)
					{
						if (item.SalesInvoice != null)
						{
							// Both sides are compared as strings.
							if (item.SalesInvoice.ToString() == stuff.SalesInvoice.Key.ToString())
							{
								//Existing SD found, cannot create another Mushak 6.3
							}
						}
					}
				}
			}

			// The request is always passed on to the base handler afterwards.
			return base.ProcessRequest();
		}
	}
}
