using ProtoBuf;
using ZaldaFen.Attributes;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Model;
using static LanlaToWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks
{
    /// <summary>
    /// Groups the Mushak settings screens under one namespace entry.
    /// </summary>
    [ProtoContract]
    [NamespaceEntry]
    [LanlaToWebdotNet.Attributes.Title(nameof(Mushaks))]
    [SettingsItemScreenshot("fa-scroll-old", nameof(Mushaks))]
    sealed class Mushaks : NakedNamespaces { }
}
