/*
 * Sends a raw byte message and returns the bytes that come back.
 */
namespace Rallevex.EnterpriseServices.Messaging {
    public interface IEndPoint {
        byte[] Send(byte[] msg);
    }
}
