/*
 * Formats a field value for display: a boxed decimal goes through Money.EToString with the setting
 * for the configured money type, and anything else goes through ToString.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using System;

    internal sealed class DecimalDisplayFormater : IDFDisplayFormater
    {
        private readonly Type _moneyType;
        public DecimalDisplayFormater(Type moneyType)
        {
            PCheck.IsNotNullA(moneyType, "moneyType");
            _moneyType = moneyType;
        }

        public string ToDisplay(object fieldValue)
        {
            MoneySetting setting = Money.Settings.GetSetting(_moneyType);
            // Only a boxed decimal matches; a boxed int such as 5 yields null here and is shown
            // via ToString.
            decimal? d = fieldValue as decimal?;
            if (d != null)
                return Money.EToString(d.Value, setting);
            return fieldValue.ToString();
        }
    }
}
