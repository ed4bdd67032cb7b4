/*
 * Extension helpers for domain object metadata and queries.
 */
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public static class Extension
    {
        public static IEnumerable<IDmoFieldInfo> GetExtFields(this DmoInfo dmoInfo)
        {
            return dmoInfo.Fields.Where(x => x.Kind==DmoFieldKind.extension);
        }

        internal static bool IsReadonly(this IDmoFieldInfo field)
        {
            // True when the Readonly bit is set, whatever other flags are also set.
            return (field.ActionFlags & DmoFieldActionFlags.Readonly) != 0;
        }

        internal static IDFFieldCore GetDFField(this IDQExpression expression)
        {
            var fieldExpression = expression as IWithDFField;
            // Returns null when the expression does not carry a DataForm field.
            return fieldExpression == null
                                ? null
                                : fieldExpression.DFField;
        }

        /// <summary>
        /// An iterator, so the query runs only when enumeration starts. The reader is disposed when
        /// enumeration completes or the enumerator is disposed. func is called once per row while
        /// the reader is on that row, so it should copy out values rather than keep the reader.
        /// </summary>
        public static IEnumerable<T> ExecuteAsEnumerable<T>(this IDmoSessionWithTransaction session, DQueryDom dquery, System.Func<IDQDataReader, T> func) {
            using (var reader = session.ExecuteReader(dquery)) {
                while (reader.Read())
                    yield return func(reader);
            }
        }
    }
}
