/*
 * A WPF flow-document Block that only stores one column's settings (field name, width, header
 * text, format and a sum flag) with no logic of its own.
 */
using System.Windows;
using System.Windows.Documents;

namespace GarlaLin.Blocks
{
    /// <summary>
    /// Represents a column for printed rows
    /// </summary>
    public class QuasaliaColumn : Block
    {
        public string QuasaliaFieldName { get; set; }
        public GridLength QuasaliaWidth { get; set; }
        public string QuasaliaHeaderText { get; set; }
        public string Format { get; set; }
        public bool QuasaliaIsSum { get; set; }

    }
}
