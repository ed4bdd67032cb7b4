/*
 * A non-generic stack for the Dql parser with a typed Pop that reports a wrong item type as a Dql
 * syntax error naming the expected type. Popping an empty stack still throws the Stack's
 * InvalidOperationException.
 */
using System;
using System.Collections;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    sealed class DqlAnalyzeStack : Stack
    {
        public T  Pop<T>()
        {
            try
            {
                return (T)Pop();
            }
            catch (InvalidCastException)
            {
                throw new RallevexLibException("Dql语法错误，期望：" + typeof(T).Name);
            }
        }
    }
}
