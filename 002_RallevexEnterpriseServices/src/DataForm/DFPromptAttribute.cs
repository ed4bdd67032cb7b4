namespace Rallevex.EnterpriseServices.DataForm
{
    using System;
    using Rallevex.Utils.TypeDescs;

    /// <summary>
    /// The label text of a field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DFPromptAttribute : Attribute
    {
        private readonly string mPrompt;

        public DFPromptAttribute(string prompt)
        {
            mPrompt = prompt;
        }

        public string Prompt
        {
            get { return mPrompt; }
        }

        /// <summary>
        /// Without a prompt the property's logic name is used (extension properties give their
        /// prompt that way), and without either an empty string.
        /// </summary>
        internal static string Get(IPropertyDesc prop)
        {
            DFPromptAttribute attr = prop.GetAttribute<DFPromptAttribute>();
            if (attr != null)
            {
                return attr.Prompt ?? string.Empty;
            }
            LogicNameAttribute logicName = prop.GetAttribute<LogicNameAttribute>();
            return logicName == null || logicName.LogicName == null ? string.Empty : logicName.LogicName;
        }
    }
}
