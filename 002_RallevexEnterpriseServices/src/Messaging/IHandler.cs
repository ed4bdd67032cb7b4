/*
 * Handles one Message and returns a Message in reply.
 */
namespace Rallevex.EnterpriseServices.Messaging {
    public interface IHandler {
        Message Handle(Message msg);
    }
}
