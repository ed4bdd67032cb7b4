/*
 * Spot-checks StringUtil's truncating, counting, substring and quoting, and Converter's Chinese
 * amounts, hex and pinyin conversions.
 */
using System;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class StringConverterTests
    {
        [Fact]
        public void StringUtilTruncatesCountsAndQuotes()
        {
            // The limit of 10 includes the three dots, which leaves 7 characters of the text.
            Assert.Equal("abcdefg...", StringUtil.TruncStr("abcdefghijklmnopqrst", 10));
            Assert.Equal("中文...", StringUtil.TruncStr("中文中文中文", 2, TruncStrOptions.FullChinese));
            Assert.Equal(2, "a:b:c".CountChar(':'));
            // RightSubstring counts from the end: it skips 1 character ("f") and takes the 2
            // before it.
            Assert.Equal("de", StringUtil.RightSubstring("abcdef", 1, 2));
            Assert.Equal("[x]", StringUtil.Quote('[', ']', "x"));
        }

        [Fact]
        public void ConverterFormatsChineseAmountsHexAndPinyin()
        {
            Assert.Equal("壹拾元伍角整", Converter.Decimal2CNum(10.5m));
            Assert.Equal("0x0AFF", Converter.BytesToHexString(new byte[] { 10, 255 }));
            Assert.Equal(new byte[] { 10, 255 }, Converter.HexStringToByteArray("0aff"));
            // Chinese characters become their pinyin initials, while other characters pass through
            // unchanged.
            Assert.Equal("zgr A1", Converter.GetPinYin("中国人 A1"));
        }
    }
}
