using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A variable whose value is loaded on first read; stored in Runner.Global, it reads as its
    /// value.
    /// </summary>
    public sealed class OnLoadVar
    {
        private readonly Lazy<object> mValue;

        public OnLoadVar(Func<object> loader)
        {
            mValue = new Lazy<object>(loader);
        }

        public object Value
        {
            get { return mValue.Value; }
        }
    }
}
