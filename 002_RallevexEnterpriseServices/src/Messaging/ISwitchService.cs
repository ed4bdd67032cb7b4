/*
 * Returns the queue send service for an alias.
 */
namespace Rallevex.EnterpriseServices.Messaging {   
    public interface ISwitchService {
        IQueueSendService GetQueueSendService(string alias);
    }
}
