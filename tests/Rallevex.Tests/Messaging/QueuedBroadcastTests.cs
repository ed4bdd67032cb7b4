/*
 * Tests of queued sends to aliases that a switch cannot reach directly. RecordingEndPoint loads
 * each message it is sent, logs its command path and returns the same bytes as the reply. A "/_bc"
 * broadcast reaches each known endpoint; the default alias gets it only once, as /System/Proxy. A
 * send to an unknown alias goes to the default alias as the proxy, and there a second switch that
 * knows the alias delivers it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.Messaging;
using Xunit;

namespace Rallevex.Tests.Messaging
{
    public class QueuedBroadcastTests
    {
        // Records the command path of each message it is sent and answers with the message itself.
        private sealed class RecordingEndPoint : IEndPoint
        {
            public readonly ConcurrentQueue<string> Paths = new ConcurrentQueue<string>();

            public byte[] Send(byte[] msg)
            {
                // ToMessage loads the bytes back into a Message; returning the request bytes
                // unchanged makes the reply a copy of the request, with no error.
                Paths.Enqueue(msg.ToMessage().CommandPath);
                return msg;
            }
        }

        [Fact]
        public void AQueuedBroadcastReachesTheDefaultAliasOnceAsTheProxy()
        {
            Switch sw = new Switch(new MemoryServices());
            RecordingEndPoint hub = new RecordingEndPoint();
            RecordingEndPoint a = new RecordingEndPoint();
            sw.UpdateEndPoint("hub", hub);
            sw.UpdateEndPoint("a", a);
            sw.SetDefaultAlias("hub");

            sw.QueueSend("/_bc/App/Hello", new Message(Guid.NewGuid().ToString(), new DomainSpace(), "u1") { Sender = "z" });

            // Waits up to 20 seconds for both deliveries, then checks exact contents, so a second
            // send to the hub would show up as an extra entry.
            Assert.True(SpinWait.SpinUntil(() => hub.Paths.Contains("/System/Proxy") && a.Paths.Count == 1, 20000));
            // The hub is reached once, as the proxy, and not also as a plain broadcast target.
            Assert.Equal(new[] { "/System/Proxy" }, hub.Paths);
            Assert.Equal(new[] { "/App/Hello" }, a.Paths);
        }

        [Fact]
        public void AQueuedSendToAnUnknownAliasGoesThroughTheDefaultAliasAsTheProxy()
        {
            // hub's side knows far; this side knows only hub.
            Switch hubSide = new Switch(new MemoryServices());
            RecordingEndPoint far = new RecordingEndPoint();
            hubSide.UpdateEndPoint("far", far);
            MemoryServices store = new MemoryServices();
            Switch sw = new Switch(store);
            // The hub's LocalEndPoint dispatches into hubSide but reports to this side's store,
            // which is where the "Sent" event is awaited.
            sw.UpdateEndPoint("hub", new LocalEndPoint(new Dispatch(hubSide, store)));
            sw.SetDefaultAlias("hub");
            Message msg = new Message(Guid.NewGuid().ToString(), new DomainSpace(), "u1") { Sender = "z" };

            sw.QueueSend("/far/App/Hello", msg);

            Assert.True(SpinWait.SpinUntil(() => store.GetEvents().Contains("Sent " + msg.ID), 20000));
            // far sees the path with the alias stripped, once.
            Assert.Equal(new[] { "/App/Hello" }, far.Paths);
        }
    }
}
