/*
 * Builds an in-memory tree of named entries addressed by slash-separated paths. Each entry keeps
 * its parent and a singly linked child list (first child plus next sibling), and constructing an
 * entry appends it to its parent's list, rejecting a name that matches a sibling when case is
 * ignored. GetPath resolves a path one segment at a time. The Create factories first resolve or
 * create every intermediate segment, then construct the final entry under it. A shared root is
 * created lazily on first access to CurrentRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Ert
{
    public abstract class Entry : IEnumerable<Entry>
    {
        public abstract object Data { get; }
        public abstract void SetData(object newData);

        /// <summary>
        /// Linking happens here in the base constructor, so a duplicate name throws before the new
        /// entry is reachable from its parent.
        /// </summary>
        protected Entry(string name, Entry parent, string type)
        {
            mName = name;
            mParent = parent;
            mType = type;
            if (parent != null) {
                parent.AddChild(this);
            }
        }

        public string Name => mName;
        public string Fullname {
            get
            {
                // Walking up and reversing puts the root first, and the root's empty name yields a
                // leading slash: root > "a" > "b" gives "/a/b".
                var full = Enumerable.Select(Enumerable.Reverse(EnumerateToRoot()), entry => entry.Name);
                string result = string.Join("/", full);
                if (IsFolder) {
                    result += '/';
                }
                return result;
            }
        }

        public Entry Parent => mParent;
        /// <summary>
        /// This is the last entry reached by following parents, which is the one with no parent.
        /// </summary>
        public Entry Root => EnumerateToRoot().Last();
        public string Type => mType;

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public virtual IEnumerator<Entry> GetEnumerator()
        {
            for (var entry = mChild; entry != null; entry = entry.mNextSibling) {
                yield return entry;
            }
        }
        public IEnumerable<Entry> EnumerateToRoot()
        {
            for (var entry = this; entry != null; entry = entry.mParent) {
                yield return entry;
            }
        }
        /// <summary>
        /// The walk is pre-order: this entry first, then each child's subtree in sibling order. The
        /// base class only passes followLink down, so overrides can use it.
        /// </summary>
        public virtual IEnumerable<Entry> EnumerateDeepFirst(bool followLink = false)
        {
            yield return this;
            foreach (var child in this.SelectMany(entry => entry.EnumerateDeepFirst(followLink))) {
                yield return child;
            }
        }

        public override string ToString() => Fullname;

        /// <summary>
        /// Resolves one segment and then recurses on the rest. An empty first segment (a leading
        /// "/") restarts at Root, "." stays put, ".." goes up but stops at the root, and any other
        /// segment must match a child name ignoring case. For "/a/b" the first segment is empty, so
        /// Root then resolves "a/b".
        /// </summary>
        public virtual Entry GetPath(string path)
        {
            path.Partition("/", out var first, out var rest);

            Entry entry;
            if (first.Length == 0) {
                entry = Root;
            } else if (first == ".") {
                entry = this;
            } else if (first == "..") {
                entry = Parent ?? this;
            } else {
                entry = this.FirstOrDefault(e => CompareName(e.Name, first));
                if (entry == null) {
                    throw new ErtPathNotFoundException(PPrint.Format("path {0} not found on {1}", path, Fullname));
                }
            }

            if (rest.Length != 0) {
                entry = entry.GetPath(rest);
            }
            return entry;
        }
        public bool PathExist(string path) => SafeGetPath(path) != null;

        /// <summary>
        /// Only the not-found exception becomes a false result; any other exception from GetPath
        /// still propagates.
        /// </summary>
        public bool TryGetPath(string path, out Entry entry)
        {
            try {
                entry = GetPath(path);
                return true;
            } catch(ErtPathNotFoundException) {
                entry = null;
                return false;
            }
        }

        private static bool CompareName(string x, string y) => x.Equals(y, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// An entry counts as a folder only while it has at least one child; subclasses may
        /// override this.
        /// </summary>
        public virtual bool IsFolder => mChild != null;

        /// <summary>
        /// Unlinks this entry from its parent's child list. The entry's own children and its parent
        /// reference are left as they are.
        /// </summary>
        public void Delete()
        {
            if (IsRoot())
            {
                throw new InvalidOperationException("root can not delete");
            }
            var parent = mParent.mChild;
            Entry prev = null;
            for (; parent != null; parent = parent.mNextSibling)
            {
                if(ReferenceEquals(parent, this))
                {
                    // Removing the first child moves the parent's head pointer; otherwise the
                    // previous sibling skips over this one.
                    if(prev == null)
                        mParent.mChild = mNextSibling;
                    else
                        prev.mNextSibling = parent.mNextSibling;
                }
                prev = parent;
            }
        }

        private bool IsRoot()
        {
            return Parent == null;
        }

        private Entry mChild;
        private Entry mNextSibling;
        private readonly Entry mParent;
        private readonly string mType;
        private readonly string mName;

        private static Entry mCurrentRoot = null;
        /// <summary>
        /// The root is created on first access. The callback registered with ResetUtil clears the
        /// field, so the next access builds a fresh root.
        /// </summary>
        public static Entry CurrentRoot => LazyInitializer.EnsureInitialized(ref mCurrentRoot, () => {
            ResetUtil.Add(() => mCurrentRoot = null);
            return CreateRoot();
        });

        internal static Entry CreateRoot(object data = null) => new Root("", null, data, "untyped");
        public static Entry CreateFolder(string name, Entry parent = null, object data = null, string type = "untyped")
        {
            NormlizeParentName(ref parent, ref name);
            return new Folder(name, parent, data, type);
        }

        public static Entry CreateEntry(string name, Entry parent = null, object data = null, string type = "untyped")
        {
            NormlizeParentName(ref parent, ref name);
            return new SolidEntry(name, parent, data, type);
        }

        public static Entry CreateLink(string name, Entry parent, Entry target)
        {
            NormlizeParentName(ref parent, ref name);
            return new Link(name, parent, target);
        }

        private static void InvalidName(bool invalid, string name)
        {
            if (invalid) {
                throw new FormatException("bad ert name: " + PPrint.ToString(name, 80));
            }
        }

        /// <summary>
        /// Rewrites (parent, name) so that name becomes a single segment directly under parent. A
        /// Link parent is replaced by its target, and a leading "/" moves to the parent's root.
        /// Every segment but the last is looked up or created as an untyped solid entry. For
        /// example, "x/y/z" under P, where P has "x" but not "y", finds x, creates y, and leaves
        /// name as "z".
        /// </summary>
        private static void NormlizeParentName(ref Entry parent, ref string name)
        {
            if (parent is Link)
            {
                parent = (parent as Link).Target;
            }

            if (name.StartsWith("/", StringComparison.Ordinal))
            {
                parent = parent.Root;
                name = name.Substring(1);
            }

            string[] segments = name.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            bool create = false;
            for (int i = 0; i < segments.Length - 1; i++)
            {
                string sub = segments[i];
                // Once one segment has had to be created, the later ones cannot exist yet, so the
                // lookup is skipped.
                if (create)
                {
                    parent = CreateEntry(sub, parent, null, "untyped");
                    continue;
                }
                Entry entry = parent.SafeGetPath(sub);
                if (entry != null)
                {
                    parent = entry;
                    continue;
                }
                parent = CreateEntry(sub, parent, null, "untyped");
                create = true;
            }

            if (segments.Length > 0)
                name = segments[segments.Length - 1];

            // The final name may not be "." or "..". An empty name is accepted only when there is
            // no parent, as for a root.
            if (name.Length != 0)
            {
                InvalidName(name == "." || name == "..", name);
            }
            else
            {
                InvalidName(parent != null, name);
            }
        }

        private Entry SafeGetPath(string path)
        {
            try
            {
                return GetPath(path);
            }
            catch (ErtPathNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends at the tail so children enumerate in creation order, comparing the new name
        /// against every existing sibling on the way.
        /// </summary>
        private void AddChild(Entry child)
        {
            if (mChild == null) {
                mChild = child;
            } else {
                var p = mChild;
                for (; p.mNextSibling != null; p = p.mNextSibling) {
                    CheckDuplicateName(child, p);
                }
                // The loop stops on the last sibling without checking it, so that sibling is
                // checked here.
                CheckDuplicateName(child, p);
                p.mNextSibling = child;
            }
        }

        private void CheckDuplicateName(Entry child, Entry p)
        {
            if (CompareName(p.Name, child.Name)) {
                throw new InvalidOperationException(PPrint.Format("duplicate name {0} in crt folder {1}", child.Name, Fullname));
            }
        }
    }
}
