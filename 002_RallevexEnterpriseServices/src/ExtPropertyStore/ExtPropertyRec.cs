using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.ExtPropertyStore
{
    /// <summary>
    /// One extension property of a type, as the IExtPropertyService stores it.
    /// </summary>
    [Serializable]
    public sealed class ExtPropertyRec
    {
        private readonly Dictionary<string, object> mExts = new Dictionary<string, object>();

        public ExtPropertyRec()
        {
            Prompt = string.Empty;
            AllowNull = true;
        }

        public string Name { get; set; }

        /// <summary>
        /// The name shown to the user (LogicName); empty for none.
        /// </summary>
        public string Prompt { get; set; }

        public ExtPropertyType Type { get; set; }

        public bool AllowNull { get; set; }

        /// <summary>
        /// Text length, or the precision of a decimal.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Scale of a decimal.
        /// </summary>
        public int Decimals { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// Further settings, e.g. "DropListType" (the drop list's name) for a DropList property.
        /// </summary>
        public IDictionary<string, object> Exts
        {
            get { return mExts; }
        }
    }
}
