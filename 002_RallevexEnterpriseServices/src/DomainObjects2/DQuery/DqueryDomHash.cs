/*
 * Builds a cache key as text, appending each part followed by a space, and collects the entity
 * types the key was built from as its dependencies. For example, appending "q1" and then a type
 * named A.B gives "q1 A.B ".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal sealed class DQueryDomHash
    {
        private readonly StringBuilder sb = new StringBuilder();
        private readonly HashSet<ITypeDesc> mDepends = new HashSet<ITypeDesc>();

        public void Append(string hash)
        {
            sb.Append(hash);
            sb.Append(' ');
        }

        public void Append(ITypeDesc dmo)
        {
            // A type mapped to a view throws NotCacheableException instead of being added.
            if (dmo.IsDefined<MapToViewAttribute>())
                throw new NotCacheableException();

            Append(dmo.FullName);
            mDepends.Add(dmo);
        }

        public override string ToString()
        {
            return sb.ToString();
        }

        public IEnumerable<ITypeDesc> GetDepends()
        {
            return mDepends;
        }
    }
}
