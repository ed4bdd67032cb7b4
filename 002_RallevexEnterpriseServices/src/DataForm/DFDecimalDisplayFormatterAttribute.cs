/*
 * Property attribute that makes DataForm show a decimal with the money setting registered for the
 * given type; each Create call builds a new DecimalDisplayFormater from that type.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using System;

    public sealed class DFDecimalDisplayFormatterAttribute : DFFormatterFactoryAttribute
    {
        private readonly Type _moneyType;

        public DFDecimalDisplayFormatterAttribute(Type moneyType)
        {
            _moneyType = moneyType;
        }

        protected internal override IDFDisplayFormater Create()
        {
            return new DecimalDisplayFormater(_moneyType);
        }
    }
}
