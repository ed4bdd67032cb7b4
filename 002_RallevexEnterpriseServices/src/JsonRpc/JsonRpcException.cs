/*
 * Declares a JSON-RPC exception type that adds no state or behaviour of its own. Callers can catch
 * it apart from other RallevexLibException failures while still using the base class's message and
 * inner-exception constructors.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    /// <summary>
    /// Sealed. Every constructor forwards unchanged to RallevexLibException, including the
    /// format-plus-arguments overloads.
    /// </summary>
    public sealed class JsonRpcException : Rallevex.Utils.RallevexLibException
    {
        public JsonRpcException()
        {
        }

        public JsonRpcException(string msg) : base(msg)
        {
        }

        public JsonRpcException(string format, params object[] args) : base(format, args)
        {
        }

        public JsonRpcException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        /// <summary>
        /// Because the inner exception comes first, this overload cannot be confused with the
        /// string-plus-params one.
        /// </summary>
        public JsonRpcException(Exception inner, string format, params object[] args) : base(inner, format, args)
        {
        }
    }
}
