/*
 * One select column: a name, a prompt, an expression, join resolution, and a data-form field
 * description through GetDFField.
 */
using System;
using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public interface IDQSelectColumn : ICloneable, IDQueryDom {
        String Name { get; }
        String Prompt { get; }

        void ResolveJoin(JoinManager joinMan);

        IDQExpression Expression { get; }

        IDFFieldCore GetDFField();
    }
}
