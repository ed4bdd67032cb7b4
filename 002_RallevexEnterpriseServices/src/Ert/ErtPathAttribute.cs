using System;

namespace Rallevex.EnterpriseServices.Ert
{
    /// <summary>
    /// Gives a type its ERT path instead of the one made from its namespace.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class ErtPathAttribute : Attribute
    {
        private readonly string mPath;

        public ErtPathAttribute(string path)
        {
            mPath = path;
        }

        public string Path
        {
            get {
                return mPath;
            }
        }
    }
}
