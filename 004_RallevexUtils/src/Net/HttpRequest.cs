/*
 * Holds the parts of an HTTP request as settable properties, with headers gathered through
 * AddHeader.
 */
namespace Rallevex.Utils.Net
{
    using System.Collections.Generic;
    using System.IO;

    public class HttpRequest
    {
        /// <summary>
        /// A list rather than a dictionary, so repeated header names are kept in the order
        /// AddHeader was called.
        /// </summary>
        private readonly IList<KeyValuePair<string, string>> mHeaders = new List<KeyValuePair<string, string>>();

        public string Url { get; set; }

        public string Method { get; set; }

        public Stream RequestStream { get; set; }

        public string ClientAddress { get; set; }

        public void AddHeader(string name, string value)
        {
            this.mHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public IEnumerable<KeyValuePair<string, string>> Headers
        {
            get
            {
                return this.mHeaders;
            }
        }
    }
}
