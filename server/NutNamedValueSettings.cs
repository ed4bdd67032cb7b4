using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.IO;

namespace Rallevex.Server
{
    /// <summary>
    /// The server's named values, from a NUT file with one line per id type:
    /// <c>&lt;type name, assembly&gt;=Name1=1:Name2=2</c>. No masks.
    /// </summary>
    internal sealed class NutNamedValueSettings : INamedValueSettings
    {
        private readonly NutFile mFile;
        private readonly Dictionary<Type, string> mKeys;

        public NutNamedValueSettings(string path)
        {
            mFile = NutFile.Parse(File.OpenText(path), path);
            mKeys = mFile.ToDictionary(x => Type.GetType(x.Key, true), x => x.Key);
        }

        public IEnumerable<NameValuePair> GetPairs(Type idType)
        {
            return mFile.AsDictionary(mKeys[idType], short.Parse).Select(x => new NameValuePair(x.Key, x.Value));
        }

        public short[] GetMask(Type idType, string mask)
        {
            return null;
        }

        public string[] GetMasks(Type idType)
        {
            return new string[0];
        }

        public IEnumerable<Type> GetIdTypes()
        {
            return mKeys.Keys;
        }
    }
}
