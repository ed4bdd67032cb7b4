// Stand-in for the sign-in service /MainSystem/MainSystem/Auth/{Login,Logout,Ping} that the 003 client's RpcFacade
// calls and that the first commit does not hold. It accepts any login and checks nothing: it only keeps who signed in
// last and how many pings came. Static [Rpc] methods see no request headers, so it keeps no session per caller and
// sets no cookie.
using System.Threading;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.Utils;

namespace AuthStandIn
{
    [Rpc]
    [ErtPath("/MainSystem/MainSystem/Auth")]
    public static class Auth
    {
        private static readonly Logger mLogger = new Logger("Auth");
        private static string mUser;
        private static int mPings;

        /// <summary>The user of the last Login; null after Logout.</summary>
        public static string User
        {
            get { return mUser; }
        }

        public static int Pings
        {
            get { return mPings; }
        }

        [Rpc(RpcFlags.SkipAuth)]
        public static void Login(string user, string password)
        {
            mLogger.Info("Login " + user);
            mUser = user;
        }

        [Rpc]
        public static void Logout()
        {
            mLogger.Info("Logout " + mUser);
            mUser = null;
        }

        [Rpc]
        public static void Ping()
        {
            Interlocked.Increment(ref mPings);
        }
    }
}
