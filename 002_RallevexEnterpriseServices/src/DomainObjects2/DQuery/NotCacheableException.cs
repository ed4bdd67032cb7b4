/*
 * An empty RallevexLibException subclass whose type alone identifies the failure.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal sealed class NotCacheableException : RallevexLibException
    {
        public NotCacheableException()
        { }
    }
}
