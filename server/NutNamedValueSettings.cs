/*
 * Reads the named-value NUT file once in the constructor and maps each id-type line to the Type
 * its key names. Mask lines are found by that type's key plus "/" plus the mask name. Every lookup
 * reads the parsed copy, so later edits to the file are not seen, and an id type that was not in
 * the file fails in the dictionary lookup.
 */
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
    /// <c>&lt;type name, assembly&gt;=Name1=1:Name2=2</c>, and one line per mask: <c>&lt;type name, assembly&gt;/mask=1:2</c>.
    /// </summary>
    internal sealed class NutNamedValueSettings : INamedValueSettings
    {
        private readonly NutFile mFile;
        private readonly Dictionary<Type, string> mKeys;

        public NutNamedValueSettings(string path)
        {
            mFile = NutFile.Parse(File.OpenText(path), path);
            // Type.GetType with true throws when a key names no loadable type, so one bad line
            // stops construction.
            mKeys = mFile.Where(x => !x.Key.Contains("/")).ToDictionary(x => Type.GetType(x.Key, true), x => x.Key);
        }

        public IEnumerable<NameValuePair> GetPairs(Type idType)
        {
            return mFile.AsDictionary(mKeys[idType], short.Parse).Select(x => new NameValuePair(x.Key, x.Value));
        }

        public short[] GetMask(Type idType, string mask)
        {
            string key = mKeys[idType] + "/" + mask;
            // An unknown mask gives null, not an empty array.
            return mFile.Any(x => x.Key == key) ? mFile.AsList(key, short.Parse).ToArray() : null;
        }

        public string[] GetMasks(Type idType)
        {
            string prefix = mKeys[idType] + "/";
            return mFile.Where(x => x.Key.StartsWith(prefix)).Select(x => x.Key.Substring(prefix.Length)).ToArray();
        }

        public IEnumerable<Type> GetIdTypes()
        {
            return mKeys.Keys;
        }
    }
}
