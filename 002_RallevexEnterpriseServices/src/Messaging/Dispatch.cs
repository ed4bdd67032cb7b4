using System;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Messaging
{
    /// <summary>
    /// Routes a received message by its CommandPath to the registered handler. "/System/Now" and
    /// "/System/Proxy" are built in. A handler's exception comes back as the reply's Error.
    /// </summary>
    public class Dispatch
    {
        private readonly IDictionary<string, IHandler> mHandlers = new Dictionary<string, IHandler>();
        private readonly IDispatchService mService;

        public Dispatch(Switch msgSwitch, IDispatchService service)
        {
            mService = service;
            Register("/System/Now", new NowHandler());
            Register("/System/Proxy", new ProxyHandler(msgSwitch));
        }

        public void Register(string cmdPath, IHandler handler)
        {
            mHandlers[cmdPath] = handler;
        }

        public Message Process(Message msg)
        {
            // A queued message is sent again when its reply was lost; the one received last from
            // the same sender is not handled twice.
            if (msg.IsQueue && mService.GetLastReceivedQueueMessageID(msg.Sender) == msg.ID)
            {
                return msg;
            }

            Message result;
            try
            {
                IHandler handler;
                if (!mHandlers.TryGetValue(msg.CommandPath, out handler))
                {
                    throw new RallevexLibException("[Messaging] no handler for '{0}'", msg.CommandPath);
                }
                result = handler.Handle(msg);
            }
            catch (Exception e)
            {
                msg.Space.Clear();
                msg.Error = new Error(e.Message, ReflectionUtil.GetVersionSafeAssemblyQualifiedTypeName(e.GetType()), e.StackTrace);
                result = msg;
            }

            if (msg.IsQueue)
            {
                mService.UpdateLastReceivedQueueMessageID(msg.Sender, msg.ID);
            }
            return result;
        }
    }
}
