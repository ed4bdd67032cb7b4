using System;

namespace Rallevex.EnterpriseServices.Ert
{
    /// <summary>
    /// Thrown when an ERT path names no entry.
    /// </summary>
    public sealed class ErtPathNotFoundException : Exception
    {
        public ErtPathNotFoundException(string msg)
            : base(msg)
        {
        }
    }
}
