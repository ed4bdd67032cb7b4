/*
 * Routes messages by a command path whose first segment names an endpoint alias, each alias having
 * a SendQueue registered through UpdateEndPoint. Send delivers synchronously and QueueSend through
 * the alias's queue; "_bc" reaches every registered alias except the sender, and "_self" maps to
 * the alias given to SetSelfAlias. When a default alias is set, an alias not registered is reached
 * through the default alias's queue, with the message wrapped as a "/System/Proxy" message that
 * carries the original bytes and full url, and a synchronous reply is unwrapped from its "result"
 * field. The constructor hooks Reset into ResetUtil.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;

using Rallevex.Utils;
using Rallevex.Utils.Collections;


namespace Rallevex.EnterpriseServices.Messaging
{
    public class Switch
    {
        public const string BroadcastAlias = "_bc";
        public const string SelfAlias = "_self";

        /// <summary>
        /// One send queue per registered alias; reads and writes lock this dictionary.
        /// </summary>
        private readonly IDictionary<string, SendQueue> mEndPoints = new Dictionary<string, SendQueue>();
        private readonly ISwitchService mService;
        private string mDefaultAlias, mSelfAlias;

        public Switch(ISwitchService service)
        {
            mService = service;

            ResetUtil.Add(Reset);
        }

        /// <summary>
        /// Returns the endpoint's reply, except for a broadcast, which returns the prepared message
        /// itself once the parallel sends finish or 30 seconds pass.
        /// </summary>
        public Message Send(string cmdPath, Message msg)
        {
            string ep;
            string cmd;
            ParseCmdPath(cmdPath, out ep, out cmd);

            PrepareMessage(cmd, msg);
            if (ep == BroadcastAlias)
            {
                BroadcastSend(msg);
                return msg;
            }

            return doSend(ep, msg);
        }

        /// <summary>
        /// Forwards the bytes as they are, without PrepareMessage.
        /// </summary>
        internal byte[] SendRaw(string sender, string cmdPath, byte[] rawmsg)
        {
            string ep;
            string cmd;
            ParseCmdPath(cmdPath, out ep, out cmd);
            if (ep == BroadcastAlias)
            {
                BroadcastSend(sender, rawmsg);
                return rawmsg;
            }

            return doSend(ep, rawmsg);
        }

        private byte[] doSend(string alias, byte[] rawmsg)
        {
            bool isDefault;
            var endPoint = GetByAlias(alias, out isDefault);
            // Raw bytes cannot be wrapped for the proxy, so an alias that resolves to the default
            // queue throws.
            if (isDefault)
            {
                throw new RallevexLibException("Internal error: a3c69cc4-e834-43ce-ae93-50f35ba9cf0a");
            }

            return endPoint.EndPoint.Send(rawmsg);
        }

        /// <summary>
        /// For example, with "crm" unregistered and a default alias set, the message goes to the
        /// default endpoint with url "/crm/Order/Get" and the reply is rebuilt from its "result"
        /// bytes.
        /// </summary>
        private Message doSend(string alias, Message msg)
        {
            bool bDefault;
            var endPoint = GetByAlias(alias, out bDefault);
            if (bDefault)
            {
                msg = RepackProxyMessage(alias, msg);
            }
            var returnMsg = Extension.Send(endPoint.EndPoint, msg);
            if (bDefault)
            {
                returnMsg = UnpackProxyReturnMessage(returnMsg);
            }

            return returnMsg;
        }

        private void BroadcastSend(string sender, byte[] rawmsg)
        {
            // Each target is sent on its own delegate invocation; the wait below ends after at
            // most 30 seconds and the replies are not read.
            Action<string, byte[]> action = (alias, m) => doSend(alias, m);
            var list = new List<IAsyncResult>();
            foreach (var ep in Aliases)
            {
                if (ep != mDefaultAlias && ep != sender)
                {
                    list.Add(action.BeginInvoke(ep, rawmsg, null, null));
                }
            }
            if (mDefaultAlias != null)
            {
                // The default alias is added even when it is the sender, and receives the same
                // bytes.
                list.Add(action.BeginInvoke(mDefaultAlias, rawmsg, null, null));
            }

            // WaitAll refuses an empty array: with only the sender registered nothing was sent.
            if (list.Count > 0)
                WaitHandle.WaitAll(list.Select(x => x.AsyncWaitHandle).ToArray(), 30000);
        }

        private void BroadcastSend(Message msg)
        {
            Action<string, Message> action = (alias, m) => doSend(alias, m);
            var list = new List<IAsyncResult>();
            foreach (string ep in Aliases)
            {
                if (ep != msg.Sender && ep != mDefaultAlias)
                {
                    list.Add(action.BeginInvoke(ep, msg, null, null));
                }
            }
            if (mDefaultAlias != null)
            {
                // The url becomes "/_bc" plus the command path; when the default alias is
                // registered, GetByAlias finds it, so doSend does not wrap it again.
                list.Add(action.BeginInvoke(mDefaultAlias, RepackProxyMessage(BroadcastAlias, msg), null, null));
            }

            // WaitAll refuses an empty array: with only the sender registered nothing was sent.
            if (list.Count > 0)
                WaitHandle.WaitAll(list.Select(x => x.AsyncWaitHandle).ToArray(), 30000);
        }

        /// <summary>
        /// An error reply is returned as is.
        /// </summary>
        private static Message UnpackProxyReturnMessage(Message msg)
        {
            if (msg.Error != null)
            {
                return msg;
            }

            var retmsg = msg.Space.As<byte[]>("result");
            return Extension.ToMessage(retmsg);
        }

        /// <summary>
        /// The wrapper keeps the ID, user and sender; for alias "crm" and command path "/Order/Get"
        /// the url is "/crm/Order/Get".
        /// </summary>
        private static Message RepackProxyMessage(string alias, Message msg)
        {
            var ds = new DomainSpace();
            ds["msg"] = Extension.ToBytes(msg);
            ds["url"] = "/" + alias + msg.CommandPath;
            ds["sender"] = msg.Sender;
            var retMsg = new Message(msg.ID, ds, msg.UserID);
            retMsg.CommandPath = "/System/Proxy";
            retMsg.Sender = msg.Sender;
            return retMsg;
        }

        /// <summary>
        /// Clears any earlier error and replaces CommandPath with the part after the alias before
        /// validating.
        /// </summary>
        private static void PrepareMessage(string cmd, Message msg)
        {
            msg.Error = null;
            msg.CommandPath = cmd;
            msg.Valid();
        }

        /// <summary>
        /// 队列发送。
        /// </summary>
        /// <param name="msg"></param>
        public void QueueSend(string cmdPath, Message msg)
        {
            QueueSend(cmdPath, msg, null);
        }

        /// <summary>
        /// 队列发送。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="callbackType">类型，必需是接口IQueueMessageCallback的派生类</param>
        public void QueueSend(string cmdPath, Message msg, Type callbackType)
        {
            // Set first, so the message every per-alias call below queues carries the flag.
            msg.IsQueue = true;

            string ep;
            string cmd;
            ParseCmdPath(cmdPath, out ep, out cmd);

            PrepareMessage(cmd, msg);

            if (ep == BroadcastAlias)
            {
                // Each alias but the default is queued separately. The callback type is not passed
                // on to these sends.
                foreach (string e in Aliases)
                {
                    if (e != msg.Sender && e != mDefaultAlias)
                    {
                        QueueSend("/" + e + cmd, msg);
                    }
                }
                if (mDefaultAlias != null)
                {
                    // The default alias gets the broadcast once, wrapped as a broadcast proxy message.
                    DefaultSendQueue.Add(RepackProxyMessage(BroadcastAlias, msg), callbackType);
                }

                return;
            }

            // An unknown alias is queued on the default alias wrapped with its full url, as Send does.
            bool isDefault;
            var queue = GetByAlias(ep, out isDefault);
            queue.Add(isDefault ? RepackProxyMessage(ep, msg) : msg, callbackType);
        }

        /// <summary>
        /// A registered alias maps to its own queue; any other alias maps to the default queue with
        /// isDefault true, or throws when no default alias is set.
        /// </summary>
        private SendQueue GetByAlias(string alias, out bool isDefault)
        {
            SendQueue e;
            bool found;
            lock (mEndPoints) found = mEndPoints.TryGetValue(alias, out e);
            if (found)
            {
                isDefault = false;
            }
            else
            {
                if (mDefaultAlias == null)
                {
                    throw new RallevexLibException("[MessagingSwitch] EndPoint '{0}' 没有注册", alias);
                }
                e = DefaultSendQueue;
                isDefault = true;
            }
            return e;
        }

        /// <summary>
        /// Example: "/crm/Order/Get" gives alias "crm" and cmd "/Order/Get"; the first character is
        /// skipped, and a path without a second '/' makes Substring throw.
        /// </summary>
        private void ParseCmdPath(string cmdPath, out string alias, out string cmd)
        {
            int p = cmdPath.IndexOf('/', 1);
            alias = cmdPath.Substring(1, p - 1);
            cmd = cmdPath.Substring(p);
            if (alias == SelfAlias)
            {
                alias = SelfAliasName;
            }
        }

        /// <summary>
        /// An existing queue keeps its pending messages and only gets the new endpoint; a new alias
        /// gets a queue that reloads what its queue service still holds.
        /// </summary>
        public void UpdateEndPoint(string alias, IEndPoint ep)
        {
            SendQueue q;
            lock (mEndPoints)
            {
                if (mEndPoints.TryGetValue(alias, out q))
                {
                    q.EndPoint = ep;
                }
                else
                {
                    q = new SendQueue(ep, mService.GetQueueSendService(alias));
                }
                mEndPoints[alias] = q;
            }
        }

        private void Reset()
        {
            // Each registered queue stops sending.
            mEndPoints.Values.EForEach(x => x.Reset());

            if (mDefaultAlias != null)
            {
                mDefaultAlias = null;
                if (DefaultSendQueue != null)
                {
                    DefaultSendQueue.Reset();
                }
            }
        }

        private SendQueue DefaultSendQueue
        {
            // Null when no default alias is set.
            get { lock (mEndPoints) return mDefaultAlias == null ? null : mEndPoints.Get(mDefaultAlias); }
        }

        /// <summary>
        /// The registered aliases, copied under the lock that UpdateEndPoint writes under, so a
        /// send may run while an endpoint is updated.
        /// </summary>
        private string[] Aliases
        {
            get { lock (mEndPoints) return mEndPoints.Keys.ToArray(); }
        }

        /// <summary>
        /// 设置默认的接收端别名，未注册的别名通过它代理转发消息。
        /// </summary>
        public void SetDefaultAlias(string defaultAlias)
        {
            // The alias is not checked here; it is looked up when a send first needs it.
            mDefaultAlias = defaultAlias;
        }

        /// <summary>
        /// 当前服务器别名，用于服务器可能试图向自己发送消息。
        /// </summary>
        private string SelfAliasName
        {
            get {
                // Throws until SetSelfAlias is called, so any "_self" path fails before that.
                if (mSelfAlias == null)
                {
                    throw new RallevexLibException("[MessagingSwitch] SelfEndPoint没有设置，请调用SetSelfAlias()");
                }
                return mSelfAlias;
            }
        }

        public void SetSelfAlias(string alias)
        {
            // The alias must already be registered through UpdateEndPoint.
            if (!mEndPoints.ContainsKey(alias))
            {
                throw new RallevexLibException("[MessagingSwitch] 别名'{0}'没有定义，不能作为SelfAlias", alias);
            }
            mSelfAlias = alias;
        }
    }
}
