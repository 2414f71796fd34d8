/*
 * Maps model object types to the view classes that show them, and builds such a view for a given
 * object. The static constructor scans the assembly holding Form once. GetView then looks up the
 * object's exact runtime type, creates the view with its parameterless constructor and fills in
 * Key, FileID and Referrer.
 */
using System;
using System.Collections.Generic;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsTransactions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsTransactions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsUnpaidInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsUnpaidInvoices;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    abstract class BaseView : BusinessTemplate
    {
        [InheritedProtoMember(200)]
        public Guid Key;

        [InheritedProtoMember(201)]
        public int? Position;

        [InheritedProtoMember(202)]
        public int? MaxPosition;

        [InheritedProtoMember(203)]
        public bool DebitCreditView = false;

        internal abstract void GetHtml();

        static Dictionary<Type, Type> ViewsByType;

        static BaseView()
        {
            ViewsByType = new Dictionary<Type, Type>();
            var types = typeof(Form).Assembly.GetTypes();
            foreach (var type in types)
            {
                // Only the direct base counts here: a class deriving from View<X> or Report2<X>
                // maps X to that class, except the four statement views named.
                if (type.BaseType != null && type.BaseType.IsGenericType && (type.BaseType.GetGenericTypeDefinition() == typeof(View<>) || type.BaseType.GetGenericTypeDefinition() == typeof(Reports.Report2<>)) && type != typeof(CustomerStatementsTransactionsView) && type != typeof(CustomerStatementUnpaidInvoicesView) && type != typeof(SupplierStatementsTransactionsView) && type != typeof(SupplierStatementsUnpaidInvoicesView))
                {
                    // TryAdd keeps the first class found for a model type, so later matches,
                    // including NakedView ones, are ignored.
                    ViewsByType.TryAdd(type.BaseType.GenericTypeArguments[0], type);
                }
                // The record pages: each class that derives, directly or through another base, from NakedView<T>.
                for (var b = type.BaseType; !type.IsAbstract && b != null; b = b.BaseType)
                    if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(NakedView<>))
                        ViewsByType.TryAdd(b.GenericTypeArguments[0], type);
            }
        }      

        /// <summary>
        /// Returns null for a null object or a type with no mapped view, and a subclass of a mapped
        /// model type finds no match.
        /// </summary>
        public static BaseView GetView(TwoAccountsWebdotNet.Model.Object o, string fileId, string referrer)
        {
            if (o == null)
                return null;
            Type type;
            if(ViewsByType.TryGetValue(o.GetType(), out type))
            {
                var view = (BaseView)Activator.CreateInstance(type);
                view.Key = o.Key;
                view.FileID = fileId;
                view.Referrer = referrer;
                return view;
            }
            return null;
        }
    }  
}
