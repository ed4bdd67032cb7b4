using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    /// <summary>
    /// An expression that is tied to a field.
    /// </summary>
    interface IWithDFField {
        /// <summary>
        /// The field this expression is tied to.
        /// </summary>
        IDFFieldCore DFField { get; }

        /// <summary>
        /// below 2 member for IDQBinaryOperationExpression
        /// </summary>
        object NullValue { get; }
    }
}
