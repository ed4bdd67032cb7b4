using System;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.ExtPropertyStore
{
    /// <summary>
    /// The extension properties of one type.
    /// </summary>
    [Serializable]
    public sealed class ExtPropertyTypeStore
    {
        private readonly List<ExtPropertyRec> mProperties = new List<ExtPropertyRec>();

        public IList<ExtPropertyRec> Properties
        {
            get { return mProperties; }
        }

        /// <summary>
        /// Every property needs a name, and the names must differ: the values are kept in the
        /// owner's ExtPropertyCollection under that name.
        /// </summary>
        public void Valid()
        {
            HashSet<string> names = new HashSet<string>();
            foreach (ExtPropertyRec rec in mProperties)
            {
                if (string.IsNullOrEmpty(rec.Name))
                    throw new RallevexLibException("扩展属性没有名称");
                if (!names.Add(rec.Name))
                    throw new RallevexLibException("扩展属性'{0}'重复定义", rec.Name);
            }
        }
    }
}
