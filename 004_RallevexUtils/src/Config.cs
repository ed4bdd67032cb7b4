using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Rallevex.Utils
{
    /// <summary>
    /// The application's settings: the appSettings section of its .config file.
    /// </summary>
    public static class Config
    {
        public static NameValueCollection Current
        {
            get { return ConfigurationManager.AppSettings; }
        }

        /// <summary>
        /// Returns def when the key is not set; otherwise the text converted to T.
        /// </summary>
        public static T GetConfig<T>(string key, T def)
        {
            string value = Current[key];
            if (value == null)
            {
                return def;
            }
            return (T)System.Convert.ChangeType(value, typeof(T));
        }
    }
}
