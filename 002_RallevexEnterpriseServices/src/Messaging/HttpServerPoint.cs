/*
 * Serves one incoming HTTP request by decoding the request stream into a Message with DFXamlUtil.
 * It passes that Message to a Dispatch and writes the returned Message to the response stream.
 */
using System.IO;
using Rallevex.EnterpriseServices.DFXaml2;

namespace Rallevex.EnterpriseServices.Messaging
{
    public class HttpServerPoint
    {
        readonly IHttpRequest mRequest;
        readonly Dispatch mDispatch;
        public HttpServerPoint(IHttpRequest request, Dispatch dispatch)
        {
            this.mRequest = request;
            this.mDispatch = dispatch;
        }


        public void Process()
        {
            var msg = ParseMessage(mRequest.GetRequestStream());
            // Dispatch errors propagate before anything is written to the response.
            SendMessage(mRequest.GetResponseStream(), mDispatch.Process(msg));
        }

        static Message ParseMessage(Stream stream)
        {
            return (Message)DFXamlUtil.Load(stream);
        }

        static void SendMessage(Stream stream, Message msg)
        {
            // Disposing the writer flushes the serialized reply and closes the response stream as
            // well.
            using (var sw = new StreamWriter(stream))
            {
                DFXamlUtil.WriteXaml(sw, msg);
            }
        }
    }
}
