/*
 * Finds the form class that edits a given model type. The static constructor scans this assembly
 * once and records each class whose ancestors include NakedVueForm<T>, keyed by T. GetEdit creates
 * that form for an object and fills in its key, file and referrer.
 */
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    internal abstract class Form : BusinessTemplate
    {
        private static Dictionary<Type, Type> FormsByType = new Dictionary<Type, Type> ();

        /// <summary>
        /// Dictionary.Add throws on a repeated T, so two forms built over one model type make the
        /// type initializer fail.
        /// </summary>
        static Form ()
        {
            var types = typeof(Form).Assembly.GetTypes ();

            foreach (var t in types) {
                // A form may derive from NakedVueForm<> through another class, as the footer forms do.
                for (var b = t.BaseType; b != null; b = b.BaseType) {
                    if (b.IsGenericType && b.GetGenericTypeDefinition () == typeof(NakedVueForm<>)) {
                        FormsByType.Add (b.GenericTypeArguments [0], t);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null object or an unmapped type. The lookup uses GetType(), so a
        /// subclass of a mapped model type does not match.
        /// </summary>
        public static Form GetEdit (TwoAccountsWebdotNet.Model.Object o, string fileId, string referrer)
        {
            if (o == null) return null;

            Type formType;
            if (FormsByType.TryGetValue (o.GetType (), out formType)) {
                var form = (Form)Activator.CreateInstance (formType);
                form.Key = o.Key;
                form.FileID = fileId;
                form.Referrer = referrer;
                return form;
            }

            return null;
        }

        [InheritedProtoMember (200)]
        public Guid? Key;

        [InheritedProtoMember (201)]
        public Guid? Clone;

        [InheritedProtoMember (202)]
        public Guid? Source;

#pragma warning disable 169
        [InheritedProtoMember (203)]
        public byte[] Data;
#pragma warning restore 169
    }
}
