/*
 * Tests of queued sending through Switch.QueueSend with a MemoryServices store. A queued message
 * is saved in the store and sent on another thread; the store's event log and its list of
 * remaining messages show the outcome. Tests wait by polling that log. Alias "a" is either a
 * LocalEndPoint that dispatches into the same switch and store, or an HTTP endpoint on a closed
 * port that forces transport errors. RecordingCallback is passed only as a type, and its calls go
 * into one static queue shared by all tests, so each assertion looks for its own message ID.
 */
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.Messaging;
using Xunit;

namespace Rallevex.Tests.Messaging
{
    public class QueueTests
    {
        public sealed class RecordingCallback : IQueueMessageCallback
        {
            /// <summary>
            /// Static because tests pass typeof(RecordingCallback), not an instance; message IDs
            /// keep entries from different tests apart.
            /// </summary>
            public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

            public void OnSent(Message msg)
            {
                // Records the runtime type name of the "Now" value in the message it is given; the
                // first test expects "DateTime", so the message passed to OnSent carries the
                // handler's result.
                Calls.Enqueue("OnSent " + msg.ID + " " + msg.Space["Now"].GetType().Name);
            }

            public void OnTransportError(Message msg, Exception e, ref bool ignore)
            {
                Calls.Enqueue("OnTransportError " + msg.ID);
                // A message whose space has an "ignore" key asks for the error to be ignored; the
                // last test shows that such a message is then marked sent and is not retried.
                ignore = msg.Space.ContainsKey("ignore");
            }
        }

        private static Message NewMessage()
        {
            return new Message(Guid.NewGuid().ToString(), new DomainSpace(), "u1") { Sender = "z" };
        }

        private static Switch NewSwitch(MemoryServices store, IEndPoint endPoint)
        {
            Switch sw = new Switch(store);
            // With a null endpoint, "a" dispatches in process through a Dispatch built on this
            // same switch and store.
            sw.UpdateEndPoint("a", endPoint ?? new LocalEndPoint(new Dispatch(sw, store)));
            return sw;
        }

        // An endpoint on a port nobody listens on.
        private static IEndPoint DownEndPoint()
        {
            // Port 0 makes the OS pick a free port; once the listener is stopped nothing listens
            // there, so requests to this endpoint fail at the transport level.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return new HttpEndPoint("http://127.0.0.1:" + port + "/Messaging.aspx", new HttpClient());
        }

        private static void WaitFor(MemoryServices store, string e)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Polls every 20 ms for up to 20 seconds; the Assert.Contains afterwards reports the
            // failure if the event never appeared.
            while (!store.GetEvents().Contains(e) && sw.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(20);
            }
            Assert.Contains(e, store.GetEvents());
        }

        [Fact]
        public void AQueuedMessageIsSentInTheBackgroundAndMarkedSent()
        {
            MemoryServices store = new MemoryServices();
            Switch sw = NewSwitch(store, null);
            Message msg = NewMessage();

            sw.QueueSend("/a/System/Now", msg, typeof(RecordingCallback));

            WaitFor(store, "Sent " + msg.ID);
            // QueueSend marks the message itself as a queue message.
            Assert.True(msg.IsQueue);
            Assert.Contains("OnSent " + msg.ID + " DateTime", RecordingCallback.Calls);
            // Once the message is marked sent, nothing is left for the store to resend.
            Assert.Empty(store.GetLastRemainMessages());
        }

        [Fact]
        public void AnErrorReplyIsAnAppFailAndTheMessageCountsAsSent()
        {
            MemoryServices store = new MemoryServices();
            Switch sw = NewSwitch(store, null);
            Message msg = NewMessage();

            sw.QueueSend("/a/No/Such", msg);

            WaitFor(store, "Sent " + msg.ID);
            string[] events = store.GetEvents();
            // An error reply from the handler is a failure of the application, not of the
            // transport: it is logged as AppFail with the message ID and error text, and the
            // message is then marked Sent, with exactly these two events in this order.
            Assert.Equal(new[] { "AppFail " + msg.ID + " [Messaging] no handler for '/No/Such'", "Sent " + msg.ID }, events);
        }

        [Fact]
        public void ATransportErrorKeepsTheMessageAndItIsSentAgainAfterTheDelay()
        {
            MemoryServices store = new MemoryServices();
            Switch sw = NewSwitch(store, DownEndPoint());
            Message msg = NewMessage();

            sw.QueueSend("/a/System/Now", msg, typeof(RecordingCallback));

            WaitFor(store, "TransportError " + msg.ID);
            // The store hears of the error before the callback does.
            Assert.True(SpinWait.SpinUntil(() => RecordingCallback.Calls.Contains("OnTransportError " + msg.ID), 20000));
            // After a transport error the message is still in the store, and it is the only one
            // there.
            Assert.Equal(msg.ID, store.GetLastRemainMessages().Single().Item1.ID);

            // The endpoint comes back: the next retry (1 s after the first failure, then 2 s, 4 s...) gets through.
            sw.UpdateEndPoint("a", new LocalEndPoint(new Dispatch(sw, store)));
            // The retry picks up the replaced endpoint under the same alias and dispatches in
            // process this time.
            WaitFor(store, "Sent " + msg.ID);
            Assert.Empty(store.GetLastRemainMessages());
        }

        [Fact]
        public void ACallbackThatIgnoresTheTransportErrorDropsTheMessage()
        {
            MemoryServices store = new MemoryServices();
            Switch sw = NewSwitch(store, DownEndPoint());
            Message msg = NewMessage();
            // Makes RecordingCallback set ignore on the transport error.
            msg.Space["ignore"] = true;

            sw.QueueSend("/a/System/Now", msg, typeof(RecordingCallback));

            WaitFor(store, "Sent " + msg.ID);
            // With ignore set, the transport error is logged and the message is marked sent right
            // after it, with no retry in between.
            Assert.Equal(new[] { "TransportError " + msg.ID, "Sent " + msg.ID }, store.GetEvents());
        }

        [Fact]
        public void MessagesLeftFromAnEarlierRunAreSentAtStart()
        {
            MemoryServices store = new MemoryServices();
            Message msg = NewMessage();
            // Mimics a message left in the store by an earlier run: IsQueue and CommandPath are
            // set by hand, and the callback type is null.
            msg.IsQueue = true;
            msg.CommandPath = "/System/Now";
            store.SaveQueueMessage(msg, null);

            // Only constructing the switch, with no QueueSend, is enough for the saved message to
            // be sent; the switch itself is not kept.
            NewSwitch(store, null);

            WaitFor(store, "Sent " + msg.ID);
            Assert.Empty(store.GetLastRemainMessages());
        }
    }
}
