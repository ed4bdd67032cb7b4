/*
 * Posts bytes to a URL and returns the response bytes.
 */
using System;

namespace Rallevex.EnterpriseServices.Messaging {
    public interface IHttpClient {
        byte[] Post(String url, byte[] data);
    }
}
