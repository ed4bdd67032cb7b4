extern alias client;

using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AuthStandIn;
using client::Rallevex.JsonRpc.Client;
using Xunit;

namespace Rallevex.Tests.Client
{
    /// <summary>RpcFacade's sign-in jobs against the running server and its sign-in stand-in (stubs/Auth).</summary>
    [Collection("RpcFacade")]
    public class RpcFacadeTests : IDisposable
    {
        private const string Whoami = RpcFacadeCollection.Rpcs + "Whoami";

        public void Dispose()
        {
            // This runs even when an assertion failed, so a later test never inherits a sign-in.
            RpcFacade.Logout();
        }

        [Fact]
        public void LoginAndLogoutSignInAndOutOnTheServer()
        {
            RpcFacade.Login("ann", "secret");
            Assert.Equal("ann", RpcFacade.Call<string>(Whoami));

            RpcFacade.Logout();

            Assert.False(RpcFacade.IsLogedIn);
            Assert.Null(Auth.User);
        }

        [Fact]
        public void A401LogsInAgainAndRetriesOnce()
        {
            RpcFacade.Login("bob", "secret");
            // The server forgets the sign-in, as when its session ends.
            Auth.Logout();

            Assert.Equal("bob", RpcFacade.Call<string>(Whoami));
        }

        [Fact]
        public void TheHeartbeatPingsWhileLoggedIn()
        {
            RpcFacade.Login("cy", "secret");
            // The count is taken first, so only pings after the timer is brought forward can raise
            // it.
            int pings = Auth.Pings;

            // The heartbeat timer fires 60 s after Init; it is brought forward to now.
            Type keepSession = typeof(RpcFacade).GetNestedType("KeepSession", BindingFlags.NonPublic);
            Timer timer = (Timer)keepSession.GetField("mHandler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Due time 0 fires the timer at once, and period -1 makes it fire only once.
            timer.Change(0, -1);

            Stopwatch watch = Stopwatch.StartNew();
            // The timer callback runs on another thread, so the count is polled every 20 ms for up
            // to 10 s.
            while (Auth.Pings == pings && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.True(Auth.Pings > pings);
        }
    }
}
