/*
 * Static entry point that owns one shared HttpJsonRpcClient plus the logged-in user's name and
 * password. Init or ReInit must run before any call, because Default rejects a null client. Calls
 * flow from Call<T> to Call, then DoCall, then Default.Call. A 401 error while logged in triggers
 * one silent re-login with the stored credentials and one retry. Outside test mode, a timer pings
 * the server every minute while a user is logged in.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Rallevex.JsonRpc.Client
{
    public static class RpcFacade
    {
        private static string mPassword;
	    private const string LOGOUT_METHOD = "/MainSystem/MainSystem/Auth/Logout";
        private const string LOGIN_METHOD = "/MainSystem/MainSystem/Auth/Login";

        /// <summary>
        /// ReInit comes first so the timer and later calls find a client; KeepSession.Start throws
        /// on a second start, so outside test mode Init can succeed only once.
        /// </summary>
        public static void Init(string serverUri, string appName)
        {
            ReInit(serverUri);
			
			if (!ResetHelper.TestMode)
			{
			    KeepSession.Start();
			}
            HttpJsonRpcClient.SetAppName(appName);
		}

        public static void ReInit(string serverUri)
        {
            mDefault = new HttpJsonRpcClient(serverUri, Protocol.Zero);
        }

        private static JsonRpcClient mDefault;
        public static JsonRpcClient Default
        {
            get
            {
                PCheck.IsNotNull(mDefault, "RpcFacade not inited");
                return mDefault;
            }
        }

        /// <summary>
        /// The retry happens only once: the second DoCall sits outside the try, so a repeated 401
        /// or any other error reaches the caller. Other codes, or a 401 while logged out, are
        /// rethrown unchanged.
        /// </summary>
        private static object Call(string method, object[] args)
        {
            try
            {
                return DoCall(method, args);
            }
            catch (JsonRpcException ex)
            {
                if (ex.Code == 401 && IsLogedIn)
                {
                    AutoLogin();
                    return DoCall(method, args);
                }
                throw;
            }
            
        }

        public static T Call<T>(string method, params object[] args)
        {
			return (T)Call(method, args);
        }

        /// <summary>
        /// Does nothing when the stored name is empty; otherwise logs in again with the saved name
        /// and password.
        /// </summary>
        private static void AutoLogin()
        {
            var user = mUsername;
            var passwd = mPassword;
            if (user.Length > 0)
            {
                CallLogin(user, passwd);
            }
        }

        private static void CallLogin(string user, string passwd)
        {
            DoCall(LOGIN_METHOD, new object[] { user, passwd });
        }

        private static object DoCall(string method, object[] args)
        {
			return Default.Call(method, args);
        }

        private static void CallProc(string method, params object[] args)
        {
            Call<object>(method, args);
        }

        public static string Username
        {
            get { return mUsername; }
        }

        public static bool IsLogedIn
        {
            get { return Username.Length > 0; }
        }

        /// <summary>
        /// Credentials are stored only after the login call returns, so a failing login leaves the
        /// earlier state and IsLogedIn unchanged.
        /// </summary>
        public static void Login(string user, string password)
        {
            CallLogin(user, password);
            mUsername = user;
            mPassword = password;
        }

        public static void Logout()
        {
            if (IsLogedIn)
            {
                try
                {
                    CallProc(LOGOUT_METHOD);
                }
                catch (JsonRpcException)
                {
                }
                // 即便出错也会登出
                mUsername = "";
            }
        }

        /// <summary>
        /// Starts empty; an empty name means logged out, since IsLogedIn tests its length.
        /// </summary>
        static string mUsername = string.Empty;

        private static class KeepSession
        {
            private static Timer mHandler;
            
            public static void Start()
            {
                if (mHandler != null)
                {
                    throw new Exception("Can only start once");
                }
                // The timer is created disabled, with a due time and period of -1, and StartAgain
                // arms it as a one-shot. Each tick therefore re-arms only after the previous one
                // finishes, so ticks never overlap.
                mHandler = new Timer(Run, null, -1, -1);
                StartAgain();
            }

            /// <summary>
            /// Pings through CallProc, so an expired session gets the same 401 re-login as ordinary
            /// calls. Failures are only traced, and the timer is re-armed either way.
            /// </summary>
            private static void Run(object state)
            {
                if (IsLogedIn)
                {
                    try
                    {
                        HeartBeat();
                    }
                    catch (Exception e)
					{
						Trace.WriteLine(e.ToString());
                    }
                }
                StartAgain();
            }

            private static void HeartBeat()
            {
                CallProc("/MainSystem/MainSystem/Auth/Ping");
            }

            private static void StartAgain()
            {
                mHandler.Change(60 * 1000, -1);
            }
        }
    }
}
