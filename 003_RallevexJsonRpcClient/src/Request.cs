/*
 * A read-only holder whose three getters return exactly what the constructor received; nothing is
 * checked, so a null method or null args pass through unchanged.
 */
namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// One JSON-RPC call: id, method path and positional arguments, stored as given.
    /// </summary>
    internal sealed class Request
    {
        private readonly int mID;
        private readonly string mMethod;
        private readonly object[] mArgs;

        public Request(int id, string method, object[] args)
        {
            mID = id;
            mMethod = method;
            // The array itself is kept, not a copy, so later writes to its elements by the caller
            // show in Args.
            mArgs = args;
        }

        public int ID
        {
            get {
                return mID;
            }
        }

        public string Method
        {
            get {
                return mMethod;
            }
        }

        public object[] Args
        {
            get {
                return mArgs;
            }
        }
    }
}
