/*
 * Wraps a FormatterFunc delegate as a display formatter; ToDisplay passes the value to it
 * unchanged and returns its result.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
    public sealed class FormatterFuncDisplayFormatter: IDFDisplayFormater
    {
        private readonly FormatterFunc mFunc;

        public FormatterFuncDisplayFormatter(FormatterFunc func)
        {
            PCheck.IsNotNullA(func, "func");
            mFunc = func;
        }

        public string ToDisplay(object val)
        {
            return mFunc(val);
        }
    }
}
