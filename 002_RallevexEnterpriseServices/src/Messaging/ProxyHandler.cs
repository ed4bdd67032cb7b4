/*
 * Forwards a raw message carried inside another message. The space supplies url, msg bytes and
 * sender, which go to the Switch's SendRaw, and the reply bytes are stored back under result.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Messaging
{
    sealed class ProxyHandler : IHandler
    {
        readonly Switch mMsgSwitch;
        public ProxyHandler(Switch msgSwitch)
        {
            this.mMsgSwitch = msgSwitch;
        }

        public Message Handle(Message msg)
        {
            var url = msg.Space.As<string>("url");
            var data = msg.Space.As<byte[]>("msg");
            var sender = msg.Space.As<string>("sender");
            try
            {
                var result = mMsgSwitch.SendRaw(sender, url, data);
                msg.Space["result"] = result;
            }
            catch (Exception e)
            {
                // On failure the request data is cleared, so only the Error, built from the
                // exception's message, type name and stack trace, returns to the caller.
                msg.Space.Clear();
                msg.Error = new Error(e.Message, ReflectionUtil.GetVersionSafeAssemblyQualifiedTypeName(e.GetType()), e.StackTrace);
            }

            return msg;
        }
    }
}
