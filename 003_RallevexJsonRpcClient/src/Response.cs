/*
 * Immutable holder for one reply: the request ID it answers, the result object and an Error, all
 * fixed at construction.
 */
namespace Rallevex.JsonRpc.Client
{
    internal sealed class Response
	{
        private readonly int mID;
		private readonly object mResult;
		private readonly Error mError;

		public Response(int id, object result, Error error)
		{
			mID = id;
			mResult = result;
			mError = error;
		}

        public int ID { get { return mID; } }

        public object Result
		{
			get { return mResult; }
		}

		public Error Error
		{
			get { return mError; }
		}
	}
}
