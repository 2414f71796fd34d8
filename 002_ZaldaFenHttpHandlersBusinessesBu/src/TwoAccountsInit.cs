using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    /// <summary>A business's start page: its name over its tabs.</summary>
    [ProtoContract]
    internal sealed class TwoAccountsInit : BusinessTemplate
    {
        internal override string GetTitle() => ApplicationData.Get(FileID).OfType<BusinessDetails>().FirstOrDefault()?.Name;

        /// <summary>
        /// The Customize button under the tabs: CustomizeMenu on the business's Tabs record, or,
        /// while it has none (every tab shows), on a new one with every tab ticked.
        /// </summary>
        protected override void InnerGet2()
        {
            var tabs = ApplicationData.Get(FileID).OfType<Tabs>().FirstOrDefault();
            var form = new CustomizeMenu { FileID = FileID, Referrer = ToUrl(), Key = tabs?.Key };
            if (tabs == null)
            {
                tabs = new Tabs();
                foreach (var field in typeof(Tabs).GetFields().Where(x => x.FieldType == typeof(bool)))
                    field.SetValue(tabs, true);
                using var stream = new System.IO.MemoryStream();
                ProtoBuf.Serializer.Serialize(stream, tabs);
                form.Data = stream.ToArray();
            }
            using (A(form.ToUrl()))
                Write(TwoAccountsWebdotNet.Globalization.Strings.Customize);
        }
    }
}
