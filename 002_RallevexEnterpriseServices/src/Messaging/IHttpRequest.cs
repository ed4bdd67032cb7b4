/*
 * An HTTP request that gives both the request and the response body streams.
 */
using System.IO;

namespace Rallevex.EnterpriseServices.Messaging {
    public interface IHttpRequest {
        Stream GetResponseStream();
        Stream GetRequestStream();
    }
}
