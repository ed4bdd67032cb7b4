/*
 * Keeps, per sender, the ID of the last queue message received.
 */
namespace Rallevex.EnterpriseServices.Messaging {
    public interface IDispatchService {
        string GetLastReceivedQueueMessageID(string sender);
        void UpdateLastReceivedQueueMessageID(string sender, string msgID);
    }

}
