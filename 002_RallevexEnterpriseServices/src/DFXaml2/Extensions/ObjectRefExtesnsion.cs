/*
 * Resolves a markup reference by looking up its ID among the objects already registered in the
 * parse context.
 */
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2.Extensions
{
    internal sealed class ObjectRefExtesnsion : ValueExtension
    {
        string id;
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public override object Parse(ParseContext context)
        {
            try
            {
                return context.IDs[this.ID];
            }
            catch (KeyNotFoundException)
            {
                // An unregistered ID becomes a library exception carrying the ID.
                throw new RallevexLibException("[DFXaml] ID'{0}'没有定义", this.ID);
            }
        }
    }
}
