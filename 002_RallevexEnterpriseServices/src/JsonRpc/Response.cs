/*
 * Carries the outcome of one call: the id copied from the request, or -1 when RpcRuntime could not
 * read it, plus a result or an Error.
 */
namespace Rallevex.EnterpriseServices.JsonRpc
{
    public sealed class Response
    {
        private readonly int mID;
        private readonly object mResult;
        private readonly Error mError;

        /// <summary>
        /// RpcRuntime passes a null result whenever it sets an error.
        /// </summary>
        public Response(int id, object result, Error error = null)
        {
            mID = id;
            mResult = result;
            mError = error;
        }

        public int ID
        {
            get {
                return mID;
            }
        }

        public object Result
        {
            get {
                return mResult;
            }
        }

        public Error Error
        {
            get {
                return mError;
            }
        }
    }
}
