/*
 * Pairs a physical name with a display name, using the physical name for display when none is
 * given; ToString joins them as "physical/display".
 */
using System;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    [Serializable]
    public class NamePair
    {
        private string m_phyName;
        private string m_displayName;

        /// <summary>
        /// Only null falls back: an explicit empty display name is kept, and with no arguments both
        /// names are empty.
        /// </summary>
        public NamePair(string phyName = "", string displayName = null)
        {
            PhyName = phyName;
            DisplayName = displayName ?? phyName;
        }

        public string PhyName
        {
            get { return m_phyName; }
            set { m_phyName = value; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        public override string ToString()
        {
            return PhyName + "/" + DisplayName;
        }
    }
}
