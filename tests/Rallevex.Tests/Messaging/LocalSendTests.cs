/*
 * Sends messages through a Switch whose aliases map to LocalEndPoints, each wrapping a Dispatch in
 * this process. A path has the form /alias/command: the Switch picks the endpoint by alias, and
 * the handler sees the command path without the alias. AddNode registers a NameHandler under
 * /Test/Name on a fresh Dispatch and binds it to an alias. Tests can then count which node handled
 * a message and read that node's name from the reply.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.Messaging;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Messaging
{
    public class LocalSendTests
    {
        // Counts the messages a node handles and answers with its own name.
        private sealed class NameHandler : IHandler
        {
            private readonly string mName;
            public int Count;

            public NameHandler(string name)
            {
                mName = name;
            }

            public Message Handle(Message msg)
            {
                // Interlocked keeps the count exact if the handler runs on several threads at
                // once.
                Interlocked.Increment(ref Count);
                msg.Space["by"] = mName;
                // The same message is the reply, so its ID and Space come back with "by" added.
                return msg;
            }
        }

        private static Message NewMessage(string sender)
        {
            return new Message(Guid.NewGuid().ToString(), new DomainSpace(), "u1") { Sender = sender };
        }

        private static NameHandler AddNode(Switch sw, string alias)
        {
            Dispatch dispatch = new Dispatch(sw, new MemoryServices());
            NameHandler handler = new NameHandler(alias);
            dispatch.Register("/Test/Name", handler);
            sw.UpdateEndPoint(alias, new LocalEndPoint(dispatch));
            return handler;
        }

        [Fact]
        public void SendOverLocalEndPointRunsTheHandlerAndReturnsItsReply()
        {
            Switch sw = new Switch(new MemoryServices());
            AddNode(sw, "a");
            // With the self alias set to "a", /_self/... routes to alias a.
            sw.SetSelfAlias("a");
            Message msg = NewMessage("a");
            msg.Space["x"] = 1;

            // AddNode registers no /System/Now, yet the reply carries a DateTime under "Now"; the
            // alias is stripped from the reply's CommandPath while its ID and Space are kept.
            Message reply = sw.Send("/_self/System/Now", msg);

            Assert.Equal("/System/Now", reply.CommandPath);
            Assert.Equal(msg.ID, reply.ID);
            Assert.Equal(1, reply.Space["x"]);
            Assert.IsType<DateTime>(reply.Space["Now"]);
            Assert.Equal("a", sw.Send("/a/Test/Name", NewMessage("a")).Space["by"]);
        }

        [Fact]
        public void BroadcastReachesEveryAliasButTheSender()
        {
            Switch sw = new Switch(new MemoryServices());
            NameHandler a = AddNode(sw, "a");
            NameHandler b = AddNode(sw, "b");
            NameHandler c = AddNode(sw, "c");

            // The sender is "a", so of a, b and c only b and c handle the broadcast, once each.
            sw.Send("/_bc/Test/Name", NewMessage("a"));

            Assert.Equal(new[] { 0, 1, 1 }, new[] { a.Count, b.Count, c.Count });

            // With only the sender registered and no default alias, a broadcast reaches no one.
            Switch alone = new Switch(new MemoryServices());
            NameHandler only = AddNode(alone, "a");
            alone.Send("/_bc/Test/Name", NewMessage("a"));
            Assert.Equal(0, only.Count);
        }

        [Fact]
        public void AnUnknownAliasIsProxiedThroughTheDefaultAlias()
        {
            Switch hub = new Switch(new MemoryServices());
            AddNode(hub, "far");
            Switch client = new Switch(new MemoryServices());
            client.UpdateEndPoint("hub", new LocalEndPoint(new Dispatch(hub, new MemoryServices())));
            client.SetDefaultAlias("hub");

            // The client knows only "hub". Since "far" is unknown to it, the message goes to hub
            // as the default alias, and hub's Switch delivers it to "far".
            Message reply = client.Send("/far/Test/Name", NewMessage("client"));
            Assert.Null(reply.Error);
            Assert.Equal("far", reply.Space["by"]);
            Assert.Equal("/Test/Name", reply.CommandPath);

            // The hub knows no "nowhere": its error comes back as the reply's Error.
            reply = client.Send("/nowhere/Test/Name", NewMessage("client"));
            Assert.Contains("nowhere", reply.Error.Message);
        }

        [Fact]
        public void ErrorsOfTheHandlerAndRepeatedQueuedMessages()
        {
            Switch sw = new Switch(new MemoryServices());
            NameHandler a = AddNode(sw, "a");

            // A known alias with an unregistered command replies with Error instead of throwing;
            // the type name is the full name plus the assembly name.
            Message reply = sw.Send("/a/No/Such", NewMessage("z"));
            Assert.Contains("/No/Such", reply.Error.Message);
            Assert.Equal(typeof(RallevexLibException).FullName + ", Rallevex.Utils", reply.Error.ExceptionTypeName);
            // An unknown alias with no default alias throws at the caller.
            Assert.Throws<RallevexLibException>(() => sw.Send("/b/Test/Name", NewMessage("z")));

            Message queued = NewMessage("z");
            queued.IsQueue = true;
            // Sent twice with the same ID and IsQueue set, the message is handled only once.
            sw.Send("/a/Test/Name", queued);
            sw.Send("/a/Test/Name", queued);
            Assert.Equal(1, a.Count);
        }
    }
}
