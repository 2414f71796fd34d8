using System;
using System.Linq;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;

namespace ZaldaFen.Attributes
{
    /// <summary>A field of a handler base class that every derived handler carries in its URL, under this number.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InheritedProtoMemberAttribute(int tag) : Attribute
    {
        public int Tag { get; } = tag;

        /// <summary>Adds the marked base-class fields to each handler contract of this program.</summary>
        public static void AddInheritedMembersIn(RuntimeTypeModel model)
        {
            var types = typeof(InheritedProtoMemberAttribute).Assembly.GetTypes().Where(x => !x.IsAbstract && !x.ContainsGenericParameters && x.IsDefined(typeof(ProtoContractAttribute), false));
            foreach (var type in types)
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                    foreach (var field in baseType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        if (field.GetCustomAttribute<InheritedProtoMemberAttribute>() is { } attribute)
                            model[type].Add(attribute.Tag, field.Name);
        }
    }
}
