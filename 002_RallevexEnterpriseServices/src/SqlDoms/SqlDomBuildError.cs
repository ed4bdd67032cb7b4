using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Thrown by BuildContext.Build when a dom reported errors while it was built.
    /// </summary>
    [Serializable]
    public class SqlDomBuildError : RallevexLibException
    {
        public SqlDomBuildError(string message) : base(message)
        {
        }
    }
}
