using System;

namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    /// <summary>
    /// Signals a script return with its value; the called function catches it, and Runner.Execute
    /// catches one from the top level.
    /// </summary>
    internal sealed class ReturnException : Exception
    {
        private readonly object mValue;

        public ReturnException(object value)
        {
            mValue = value;
        }

        public object Value
        {
            get { return mValue; }
        }
    }
}
