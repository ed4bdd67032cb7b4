/*
 * Tests of the message bus over HTTP against the running test server. The first test writes a
 * message as XAML, posts the bytes, and loads the response back into a Message. The second routes
 * a Switch through an HttpEndPoint, including an alias that neither side knows. The third shows
 * that bytes the server cannot parse come back as an HTTP 500 error.
 */
using System;
using System.IO;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DFXaml2;
using Rallevex.EnterpriseServices.Messaging;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Messaging
{
    // The message bus against the running server's endpoint, TestServer.Url + "Messaging.aspx".
    public class HttpTests
    {
        private static string EndPointUrl
        {
            get { return TestServer.Url + "Messaging.aspx"; }
        }

        /// <summary>
        /// Each call gets a fresh Guid as its ID, so a test can match a reply to its own request by
        /// ID.
        /// </summary>
        private static Message NewMessage()
        {
            return new Message(Guid.NewGuid().ToString(), new DomainSpace(), "u1") { Sender = "test" };
        }

        [Fact]
        public void TheServerAnswersAPostedXamlMessageWithTheHandlersReply()
        {
            Message msg = NewMessage();
            msg.CommandPath = "/System/Now";
            MemoryStream request = new MemoryStream();
            // The writer is disposed before request.ToArray() so that its buffered text reaches
            // the stream; MemoryStream.ToArray still works after the stream is closed.
            using (StreamWriter w = new StreamWriter(request))
            {
                DFXamlUtil.WriteXaml(w, msg);
            }

            byte[] response = new HttpClient().Post(EndPointUrl + "?uid=1", request.ToArray());

            Message reply = (Message)DFXamlUtil.Load(new MemoryStream(response));
            // The reply keeps the request's ID, and a null Error together with a DateTime under
            // "Now" shows that the /System/Now handler ran on the server.
            Assert.Equal(msg.ID, reply.ID);
            Assert.Null(reply.Error);
            Assert.IsType<DateTime>(reply.Space["Now"]);
        }

        [Fact]
        public void SwitchSendsOverHttpEndPointToTheServer()
        {
            Switch sw = new Switch(new MemoryServices());
            // The default alias "srv" is where a path with an unknown alias is sent, as the "/far"
            // case below shows.
            sw.UpdateEndPoint("srv", new HttpEndPoint(EndPointUrl, new HttpClient()));
            sw.SetDefaultAlias("srv");

            Message reply = sw.Send("/srv/System/Now", NewMessage());
            Assert.IsType<DateTime>(reply.Space["Now"]);

            // "far" is unknown here and at the server: the server's /System/Proxy answers with the error.
            reply = sw.Send("/far/System/Now", NewMessage());
            Assert.Contains("'far'", reply.Error.Message);
            // The reply's CommandPath is the proxy's path, not /System/Now, so the message was
            // handed to the server's proxy handler rather than run locally.
            Assert.Equal("/System/Proxy", reply.CommandPath);
        }

        [Fact]
        public void WhatTheServerCannotReadIsAnHttpError()
        {
            // Three arbitrary bytes are not a message the server can load; HttpClient.Post turns
            // the resulting 500 status into a RallevexLibException.
            RallevexLibException e = Assert.Throws<RallevexLibException>(() => new HttpClient().Post(EndPointUrl, new byte[] { 1, 2, 3 }));
            Assert.Contains("HttpError: 500", e.Message);
        }
    }
}
