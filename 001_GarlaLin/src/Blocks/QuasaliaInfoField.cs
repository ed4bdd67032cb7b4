/*
 * A WPF flow-document Block that only stores settings for one printed field (field name, width,
 * print name and format) with no logic of its own.
 */
using System.Windows;
using System.Windows.Documents;

namespace GarlaLin.Blocks
{
    /// <summary>
    /// Represents an object for printing
    /// </summary>
    public class QuasaliaInfoField : Block
    {
        public string QuasaliaFieldName { get; set; }
        public GridLength QuasaliaWidth { get; set; }
        public string QuasaliaPrintName { get; set; }
        public string Format { get; set; }

    }
}
