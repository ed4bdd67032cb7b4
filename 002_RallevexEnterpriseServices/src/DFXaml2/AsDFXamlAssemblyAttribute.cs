/*
 * Declares an assembly-level attribute holding one string, given to its constructor and kept in a
 * settable property.
 */
using System;

namespace Rallevex.EnterpriseServices.DFXaml2
{
    ////
    //// Assembly-level attribute that provides an assembly name.
    ////
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AsDFXamlAssemblyAttribute : Attribute
    {
        /// <summary>
        /// The argument is stored through the setter without checks, so null or empty values are
        /// kept as given.
        /// </summary>
        public AsDFXamlAssemblyAttribute(string asAsm)
        {
            this.Assembly = asAsm;
        }

        private string assembly;
        public string Assembly
        {
            get
            {
                return assembly;
            }
            set
            {
                assembly = value;
            }
        }
    }
}
