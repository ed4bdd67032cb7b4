/*
 * Acts as the root folder of the ERT tree. It answers path lookups from a 128-entry LRU cache
 * keyed by the path string.
 */
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.Ert {
    internal sealed class Root : Folder {
        private readonly LruCache<string, Entry> mCache = new LruCache<string, Entry>(capacity: 128);

        public Root(string name, Entry parent, object data, string type)
            : base(name, parent, data, type) { }

        public override Entry GetPath(string path) {
            // Looks the path up in the cache, passing the inherited folder lookup as the way to
            // resolve a path the cache does not hold.
            return this.mCache.Get(path, base.GetPath);
        }
    }
}
