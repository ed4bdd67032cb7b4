/*
 * Does nothing on a sent message or a transport error, leaving the ignore flag as the caller set
 * it.
 */
using System;

namespace Rallevex.EnterpriseServices.Messaging
{
    sealed class NullQueueMessageCallback : IQueueMessageCallback
    {
        public void OnSent(Message msg)
        {
        }

        public void OnTransportError(Message msg, Exception e, ref bool ignore)
        {
        }
    }
}
