/*
 * Gathers each line of the template's script section. When the section ends, it parses the joined
 * text into Sheet.StartupScript, which Sheet.Refresh executes after all cells have been updated.
 */
using System.Text;
using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    internal sealed class ScriptParser : SectionParser
    {
        private readonly StringBuilder mScript = new StringBuilder();

        public ScriptParser(SheetParser parser)
            : base(parser)
        {
        }

        protected override void doParse(string line)
        {
            // AppendLine keeps the line breaks, which the tokenizer uses to split the text into
            // lines.
            mScript.AppendLine(line);
        }

        public override void OnEndSection()
        {
            Sheet.StartupScript = StatParser.Parse(mScript.ToString());
        }
    }
}
