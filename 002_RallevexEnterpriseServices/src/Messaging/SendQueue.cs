/*
 * Keeps the messages bound for one endpoint in an in-memory list that a queue service also stores,
 * and sends them in order on thread-pool callbacks. The constructor reloads the messages the
 * service still holds and registers a one-shot wait on a manual-reset event. Add saves a message,
 * appends it and sets the event. The callback drains the list from the head, marking each message
 * sent before removing it, and registers again when done. On an unhandled transport error it
 * stops, resets the event and doubles a retry delay, so the next wait ends on that timeout instead
 * of waiting for the event.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Rallevex.Utils;


namespace Rallevex.EnterpriseServices.Messaging
{
    internal sealed class SendQueue
    {
        private static Logger mLog = new Logger("QueueMessageSender");

        /// <summary>
        /// Pending messages with their callback types in send order; the head stays until it is
        /// marked sent, so a failed head is retried before anything behind it.
        /// </summary>
        private readonly LinkedList<Tuple<Message, Type>> mQueue = new LinkedList<Tuple<Message, Type>>();
        private readonly IQueueSendService mService;
        /// <summary>
        /// Set while the list has items; reset when it empties or after a failed send, so the next
        /// wait either blocks or ends on the retry timeout.
        /// </summary>
        private readonly ManualResetEvent mEvent;
        private IEndPoint mEndPoint;
        /// <summary>
        /// Retry delay in seconds; 0 means the wait has no timeout and only Add wakes the queue.
        /// </summary>
        private int mResentDelay;
        private bool mShutdown;

        public SendQueue(IEndPoint endPoint, IQueueSendService service)
        {
            mService = service;
            mEndPoint = endPoint;
            mEvent = new ManualResetEvent(false);
            // Setting the event for reloaded messages lets the first callback run at once.
            foreach (var item in mService.GetLastRemainMessages())
            {
                mQueue.AddLast(item);
                mEvent.Set();
            }
            ReRegister();
        }

        public IEndPoint EndPoint
        {
            get { return mEndPoint; }
            set { mEndPoint = value; }
        }

        private void ReRegister()
        {
            if (!mShutdown)
            {
                // The wait fires only once per registration, so every callback must register
                // again; the timeout is the retry delay converted to milliseconds.
                ThreadPool.RegisterWaitForSingleObject(mEvent, new WaitOrTimerCallback(DoSend), null,
                    mResentDelay == 0 ? -1 : mResentDelay * 1000, true);
            }
        }

        public void Add(Message msg, Type callbackType)
        {
            // Creating an instance up front makes a type without a default constructor, or without
            // IQueueMessageCallback, fail here rather than during sending.
            if (callbackType != null)
            {
                try
                {
                    var callback = Activator.CreateInstance(callbackType);
                    PCheck.Assert(callback is IQueueMessageCallback, "类型'{0}'没有实现{1}接口",
                        callbackType.FullName, typeof(IQueueMessageCallback).Name);
                }
                catch (MissingMethodException)
                {
                    PCheck.Fail("类型'{0}'没有默认构造函数", callbackType.FullName);
                }
            }

            lock (mQueue)
            {
                // The service stores the message before it joins the list.
                mService.SaveQueueMessage(msg, callbackType);
                mQueue.AddLast(new Tuple<Message, Type>(msg, callbackType));
                mEvent.Set();
            }
        }

        /// <summary>
        /// A null type gets a callback that does nothing; otherwise a new instance is created for
        /// every notification.
        /// </summary>
        private static IQueueMessageCallback GetCallback(Type callbackType)
        {
            if (callbackType == null)
            {
                return new NullQueueMessageCallback();
            }
            return (IQueueMessageCallback)Activator.CreateInstance(callbackType);
        }

        private Message DoSend(Message msg, Type callbackType)
        {
            try
            {
                var result = Extension.Send(mEndPoint, msg);
                GetCallback(callbackType).OnSent(result);
                return result;
            }
            catch (Exception e)
            {
                mLog.Error("传输错误: " + e);
                // The error is reported to the service, then rethrown so the loop can ask the
                // callback whether to retry.
                mService.TransportError(msg.ID, e);
                throw;
            }
        }

        /// <summary>
        /// Doubles the delay up to a cap: 0, 1, 2, 4 … 512, 1024 seconds; once it is 600 or more it
        /// no longer grows.
        /// </summary>
        private void IncreaseDelay()
        {
            if (mResentDelay < 600)
            {
                if (mResentDelay == 0)
                {
                    mResentDelay = 1;
                }
                else
                {
                    mResentDelay += mResentDelay;
                }
            }
        }

        private void ResetDelay()
        {
            mResentDelay = 0;
        }

        /// <summary>
        /// The timeout flag is ignored: a signal and an elapsed retry delay both restart from the
        /// head.
        /// </summary>
        private void DoSend(object state, bool timeout)
        {
            if (mShutdown)
            {
                return;
            }

            try
            {
                while (mQueue.First != null)
                {
                    var item = mQueue.First.Value;
                    try
                    {
                        var result = DoSend(item.Item1, item.Item2);
                        ResetDelay();
                        if (result.Error != null)
                        {
                            mLog.Warning(result.Error.ToString());
                            mService.AppFail(item.Item1.ID, result.Error);
                        }
                    }
                    catch (Exception e)
                    {
                        bool handled = false;
                        // The callback may set handled to true; the message is then treated as
                        // sent and removed instead of retried.
                        GetCallback(item.Item2).OnTransportError(item.Item1, e, ref handled);
                        if (!handled)
                        {
                            IncreaseDelay();
                            mEvent.Reset();
                            break;
                        }
                    }

                    // Reached after a success, after an application error carried in the reply, or
                    // after a handled transport error.
                    mService.MarkMessageSent(item.Item1);
                    lock (mQueue)
                    {
                        mQueue.RemoveFirst();
                        if (mQueue.First == null)
                        {
                            // Resetting on empty makes the next wait block until Add sets the
                            // event.
                            mEvent.Reset();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors outside the per-message handler, such as from the service, are only
                // logged, so the registration below still runs.
                mLog.Error("发送时遇到以下错误:" + e);
            }

            ReRegister();
        }

        /// <summary>
        /// The next callback returns without registering again, so sending stops.
        /// </summary>
        public void Reset()
        {
            mShutdown = true;
        }
    }
}
