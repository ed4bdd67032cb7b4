namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils.TypeDescs;
    using System;

    /// <summary>
    /// Whether the UI lets the user enter an empty value for the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DFEnableNullInputUIAttribute : DFEnableNullInputUIAttributeBase
    {
        private readonly bool mEnableNullInputUI;

        public DFEnableNullInputUIAttribute(bool enableNullInputUI)
        {
            mEnableNullInputUI = enableNullInputUI;
        }

        public override bool EnableNullInputUI
        {
            get { return mEnableNullInputUI; }
        }

        /// <summary>
        /// Empty input is allowed when the property has no such attribute.
        /// </summary>
        internal static bool Get(IPropertyDesc prop)
        {
            DFEnableNullInputUIAttributeBase attr = prop.GetAttribute<DFEnableNullInputUIAttributeBase>();
            return attr == null || attr.EnableNullInputUI;
        }
    }
}
