/*
 * Collects path parts in append order and joins them with "/" on ToString, prefixing "/" when
 * built with depTree; parts can be added one at a time or several at once.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.Ert
{
    /// <summary>
    /// Joins path parts with "/"; empty parts are skipped. With depTree the path is absolute
    /// (starts with "/").
    /// </summary>
    public sealed class ErtPathBuilder
    {
        private readonly bool mDepTree;
        private readonly List<string> mParts = new List<string>();

        public ErtPathBuilder(bool depTree)
        {
            mDepTree = depTree;
        }

        public void Append(string pathPart)
        {
            // Null and "" are dropped, so Appends("a", "", "b") gives "a/b" with no doubled slash.
            if (!string.IsNullOrEmpty(pathPart))
            {
                mParts.Add(pathPart);
            }
        }

        public void Appends(params string[] parts)
        {
            foreach (string part in parts)
            {
                Append(part);
            }
        }

        public override string ToString()
        {
            string path = string.Join("/", mParts);
            // With no parts, a depTree builder gives "/" and any other gives "".
            return mDepTree ? "/" + path : path;
        }
    }
}
