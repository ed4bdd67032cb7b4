using System;

namespace GarlaLin.Attributes
{
    /// <summary>
    /// Defines the name used when printing
    /// </summary>
    public class QuasaliaPrintNameAttribute : Attribute
    {
        /// <summary>
        /// Set only in the constructor, so fixed once the attribute is applied.
        /// </summary>
        public string Name { get; private set; }
        
        public QuasaliaPrintNameAttribute(string name)
        {
            Name = name;
            
        }
    }
}
