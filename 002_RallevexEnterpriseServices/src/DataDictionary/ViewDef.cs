/*
 * Holds a view's physical name, passed to the NamePair base with null as the second argument, and
 * its definition text, which stays writable after construction.
 */
namespace Rallevex.EnterpriseServices.DataDictionary
{
    public sealed class ViewDef : NamePair
    {
        public ViewDef(string phyName, string definition)
            : base(phyName, null)
        {
            Definition = definition;
        }

        private string mDefinition;

        public string Definition
        {
            get
            {
                return mDefinition;
            }
            set
            {
                mDefinition = value;
            }
        }
    }
}
