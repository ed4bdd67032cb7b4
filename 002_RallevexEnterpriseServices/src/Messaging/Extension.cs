/*
 * Converts a Message to and from its serialized byte form through DFXamlUtil. The Send extension
 * lets any IEndPoint exchange Message objects by encoding the request, sending the bytes and
 * decoding the reply.
 */
using System.IO;
using System.Text;
using Rallevex.EnterpriseServices.DFXaml2;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Messaging
{
    static class Extension
    {
        public static byte[] ToBytes(this Message msg)
        {
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms))
                {
                    DFXamlUtil.WriteXaml(sw, msg);
                }
                // ToArray is called only after the writer is disposed, so its buffered text has
                // been flushed; MemoryStream.ToArray still works on a closed stream.
                return ms.ToArray();
            }
        }

        public static Message ToMessage(this byte[] buf)
        {
            try
            {
                using (var ms = new MemoryStream(buf))
                {
                    return (Message)DFXamlUtil.Load(ms);
                }
            }
            catch (System.Exception e)
            {
                // The whole buffer is decoded as UTF-8 into the exception text, so the undecodable
                // input appears next to the inner error.
                throw new RallevexLibException("[Messaging] error in decode: " + Encoding.UTF8.GetString(buf) + "\n" + e);
            }
        }

        public static Message Send(this IEndPoint self, Message msg)
        {
            return self.Send(msg.ToBytes()).ToMessage();
        }
    }
}
