/*
 * Checks two date edge cases of Sheet. A date in b7 must keep its DateTime value after SaveValues
 * writes it and RestoreValues reads it into a fresh sheet built from the same template. An
 * impossible date must make FromTemplate throw an exception whose message quotes the bad text and
 * 行号：1, although that date sits on the second template line.
 */
using System;
using System.IO;
using Rallevex.EnterpriseServices.Calc;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Calc
{
    public class SheetFaultTests
    {
        [Fact]
        public void ADateSurvivesSaveAndRestoreValues()
        {
            Sheet s = Sheet.FromTemplate("b7|2024-03-31");
            StringWriter saved = new StringWriter();
            s.SaveValues(saved);

            Sheet restored = Sheet.FromTemplate("b7|2024-03-31");
            restored.RestoreValues(new StringReader(saved.ToString()));
            // [1, 6] is b7: column b is index 1, and row 7 is index 6.
            Assert.Equal(new DateTime(2024, 3, 31), restored[1, 6].Value);
        }

        [Fact]
        public void AnImpossibleDateIsATemplateErrorWithItsLine()
        {
            var ex = Assert.Throws<RallevexLibException>(() => Sheet.FromTemplate("a1|1\na2|2024-02-30"));
            Assert.Contains("2024-02-30", ex.Message);
            Assert.Contains("行号：1", ex.Message);
        }
    }
}
