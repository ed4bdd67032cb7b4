/*
 * Password-form configuration property that stores its value as Base64 text of Rijndael ciphertext
 * made with the static key and IV, and that names a password editor. ValueTo encrypts after the
 * base default check, and ValueFrom decrypts whatever string the item holds.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Rallevex.Utils.Configuration
{
    /// <summary>
    ///
    /// 以加密形式保存密码的配置Property。
    /// 
    /// 为什么RijnKey存储在代码中而不在配置文件中：
    /// 这个库主要适用于客户端软件，如果加密的Key存储在文件中并不安全，
    /// 那么将运行时重建每个用户都唯一的加密Key也不是可行的方案，目前的加密只是为了混淆，没有安全性可言。
    /// 
    /// </summary>
    internal sealed class ConfigurationPasswordProperty : ConfigurationProperty
    {
        // 密钥占位，需替换为实际值
        private static readonly byte[] rijnKey = new byte[32];
        /// <summary>
        /// Key and IV are the same for every property and value, so equal passwords give equal
        /// stored text.
        /// </summary>
        private static readonly byte[] rijnIV = new byte[16];

        internal ConfigurationPasswordProperty(object defaultValue, string prompt, ConfigurationItem configurationItem, Action<ConfigurationObject, object> validator, Func<object> defaultValueFunc, Tuple<string, object>[] attrs)
            : base(defaultValue, prompt, configurationItem, validator, defaultValueFunc, attrs)
        {
        }

        public override string Editor
        {
            get { return "password";}
        }
        
        protected override object ValueTo(object val)
        {
            val = base.ValueTo(val);
            // The base returns null when the value equals the default, and that null is stored
            // without encrypting.
            if (val == null) return null;
            return Encrypt(val);
        }

        protected override object ValueFrom()
        {
            var val = base.ValueFrom();
            var strVal = val as string;
            // A missing or non-string item value yields null, which makes Load fall back to the
            // default.
            if (strVal == null) return null;
            return Decrypt(strVal);
        }

        private static object Encrypt(object val)
        {
            var outs = new MemoryStream();

            using (var ImanagedRijndael = Rijndael.Create())
            {
                var cs = new CryptoStream(outs, ImanagedRijndael.CreateEncryptor(rijnKey, rijnIV), CryptoStreamMode.Write);
                // Disposing the writer closes the CryptoStream, which writes the final padded
                // block and closes outs. MemoryStream.ToArray still works after close. The text is
                // written as UTF-16.
                using (var sw = new StreamWriter(cs, Encoding.Unicode))
                {
                    sw.Write((string)val);
                }
            }
            return Convert.ToBase64String(outs.ToArray());
        }

        private static string Decrypt(string s)
        {
            // Text that is not valid Base64 throws FormatException here.
            var bytes = Convert.FromBase64String(s);
            var mem = new MemoryStream(bytes);
            using (var ImanagedRijndael = Rijndael.Create())
            {
                var cs = new CryptoStream(mem, ImanagedRijndael.CreateDecryptor(rijnKey, rijnIV), CryptoStreamMode.Read);
                using (var sr = new StreamReader(cs, Encoding.Unicode))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
