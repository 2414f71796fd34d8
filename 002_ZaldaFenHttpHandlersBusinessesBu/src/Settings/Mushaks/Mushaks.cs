/*
 * Settings namespace entry that groups the Mushak screens, taking all its behavior from
 * NakedNamespaces and its attributes.
 */
using ProtoBuf;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks
{
    [ProtoContract]
    [NamespaceEntry]
    [TwoAccountsWebdotNet.Attributes.Title(nameof(Mushaks))]
    [SettingsItemScreenshot("fa-scroll-old", nameof(Mushaks))]
    sealed class Mushaks : NakedNamespaces { }
}
