/*
 * Keeps the IEndPoint byte contract in-process by decoding the bytes and copying them into a fresh
 * Message. A Dispatch processes that Message, and the reply is encoded back to bytes, so callers
 * go through the same serialization as with a remote endpoint.
 */
using System;

namespace Rallevex.EnterpriseServices.Messaging
{
    sealed class LocalEndPoint : IEndPoint
    {
        readonly Dispatch mDispatcher;
        public LocalEndPoint(Dispatch dispatcher)
        {
            this.mDispatcher = dispatcher;
        }

        public byte[] Send(byte[] buf)
        {
            var msg = buf.ToMessage();

            Func<Message, Message> send = doSend;

            // The delegate runs on a thread-pool thread; EndInvoke blocks until it finishes and
            // rethrows any exception it raised.
            var result = send.BeginInvoke(msg, null, null);
            return send.EndInvoke(result).ToBytes();
        }

        private Message doSend(Message msg)
        {
            // The dispatcher receives a new Message holding the copied space contents and the
            // listed header fields.
            var newmsg = new Message();
            newmsg.Space.CopyFrom(msg.Space);
            newmsg.ID = msg.ID;
            newmsg.Error = msg.Error;
            newmsg.UserID = msg.UserID;
            newmsg.CommandPath = msg.CommandPath;
            newmsg.Sender = msg.Sender;
            newmsg.IsQueue = msg.IsQueue;
            return mDispatcher.Process(newmsg);
        }
    }
}
