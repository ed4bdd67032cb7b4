/*
 * Sets the space entry "Now" to the time from DateTimeService and returns the same message.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Messaging
{
    sealed class NowHandler : IHandler
    {
        public Message Handle(Message msg)
        {
            msg.Space["Now"] = DateTimeService.Now;
            return msg;
        }
    }
}
