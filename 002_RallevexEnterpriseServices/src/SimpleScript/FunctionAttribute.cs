using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Publishes a BuiltinFunction method to scripts under Name; Desc is its help text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class FunctionAttribute : Attribute
    {
        private readonly string mName;
        private readonly string mDesc;

        public FunctionAttribute(string name, string desc)
        {
            mName = name;
            mDesc = desc;
        }

        public string Name
        {
            get { return mName; }
        }

        public string Desc
        {
            get { return mDesc; }
        }
    }
}
