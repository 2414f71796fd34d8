using System.ComponentModel;
using System.Globalization;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A field of a ledger line (or of the record it names) a custom report picks, kept by its name;
/// forms edit it as that name (its converter turns it to and from text).
/// </summary>
[ProtoContract, TypeConverter(typeof(Converter))]
public class MemberInfo
{
    [ProtoMember(1)] public string Name;

    public MemberInfo() { }

    /// <summary>None (a field that was not found) keeps no name.</summary>
    public MemberInfo(System.Reflection.MemberInfo member) => Name = member?.Name;

    public override string ToString() => Name;

    sealed class Converter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            string.IsNullOrWhiteSpace(value as string) ? null : new MemberInfo { Name = ((string)value).Trim() };

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) => (value as MemberInfo)?.Name;
    }
}
