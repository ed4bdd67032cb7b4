/*
 * Holds the state shared by one write pass: the namespace prefixes handed out so far and the
 * objects already written with their elements. Define returns an existing prefix or assigns a new
 * one, and SetNamespace later emits xmlns declarations for every non-empty prefix. When an object
 * is met again, InObjectMap asks its WriterObjectMap for an ID, which is created and stamped on
 * the object's first element as an x:ID attribute only at that point.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2
{
    internal sealed class WriterContext
    {
        readonly IDictionary<XNamespace, String> mNamespaces = new Dictionary<XNamespace, String>();
		
        public String Define(XNamespace ns)
        {
            String prefix;
			if (mNamespaces.TryGetValue(ns, out prefix)) {
				return prefix;
			}
            prefix = ResolvePrefix(ns);
            Define(ns, prefix);
            return prefix;
        }
        
        void Define(XNamespace ns, String prefix)
        {
            PCheck.IsFalse(mNamespaces.ContainsKey(ns), "default xaml namespace alread defined");
            mNamespaces.Add(ns, prefix);
        }

        public String Define(Type t)
        {
            return Define(DFXamlUtil.CreateXamlNamespace(t));
        }

		int mPrefixId;

        String ResolvePrefix(XNamespace ns)
        {
            if (ns == DFXamlUtil.BuiltIn)
                return "x";
			
			// The first namespace defined, unless it is the built-in one, gets the empty prefix;
			// e.g. defining Foo's namespace, then the built-in one, then another gives "", "x" and
			// "ns1".
			if(mNamespaces.Count == 0)
				return String.Empty;

			var sysRef = DFXamlUtil.CreateXamlNamespace(typeof(int));
			if (ns == sysRef)
				return "sys";

			// The counter lives on the context, so prefixes run ns1, ns2, ... and never repeat
			// within one pass.
			return "ns" + (++mPrefixId);
        }
		
		public void SetNamespace(XElement node)
		{
			foreach (var pair in mNamespaces) {
				// The empty prefix gets no xmlns declaration here.
				if (pair.Value.Length != 0) {
					node.SetAttributeValue(XNamespace.Xmlns + pair.Value, pair.Key);
				}
			}
		}

        readonly IDictionary<Object, WriterObjectMap> ObjectMaps = new Dictionary<object, WriterObjectMap>(new ObjectMapEqualityComparer());

        int mIDIdx;

        public String NewID()
        {
            return "x_" + (++mIDIdx);
        }

        public void AddObject(object obj, XElement node)
        {
            // Add throws if the object is already registered.
            ObjectMaps.Add(obj, new WriterObjectMap(obj, node));
        }

        public bool InObjectMap(object obj, out String id)
        {
            WriterObjectMap existedMap;
            if (ObjectMaps.TryGetValue(obj, out existedMap)) {
                id = existedMap.GetID(this);
                return true;
            }
            id = null;
            return false;
        }
    }

    internal sealed class WriterObjectMap
    {
        public readonly Object Object;
        public readonly XElement XNode;
        string mID;

        public WriterObjectMap(Object obj, XElement xNode)
        {
            this.Object = obj;
            this.XNode = xNode;
        }

        public string GetID(WriterContext context)
        {
            if (this.mID == null) {
                this.mID = context.NewID();
                context.Define(DFXamlUtil.BuiltIn);
                XNode.SetAttributeValue(DFXamlUtil.BuiltIn + "ID", this.mID);
            }
            return this.mID;
        }
    }
}
