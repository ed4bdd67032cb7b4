/*
 * FormsProduct carries DataForm attributes that DFInfo.Get turns into field descriptions. The
 * tests check the metadata read from them, conversion and display through ValidateAndSet and
 * ToDisplayString, and which inputs the NotEmpty, Regex and Range validators reject and with what
 * message.
 */
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataForm;
using Xunit;

namespace Rallevex.Tests.Forms
{
    [DFClass]
    [LogicName("产品")]
    public class FormsProduct
    {
        [DFPrompt("编码")]
        [DFNotEmpty]
        [DFRegex("^[A-Z]{2}[0-9]+$")]
        [DFExtProperty("width", 80)]
        public string Code { get; set; }

        [LogicName("数量")]
        [DFRange(1, 100)]
        public int? Qty { get; set; }

        [DFDataKind("money")]
        [DFFormatStringDisplayFormatter("{0:0.00}")]
        [DFRange(0, 1000, false)]
        public decimal? Price { get; set; }

        [NonDFProperty]
        public string Memo { get; set; }
    }

    public class DataFormTests
    {
        private static IDFField Field(string name)
        {
            return DFInfo.Get(typeof(FormsProduct)).Fields[name];
        }

        [Fact]
        public void DFInfoDescribesEachPropertyAndRoundTripsInput()
        {
            DFInfo info = DFInfo.Get(typeof(FormsProduct));

            Assert.Equal("产品", info.LogicName);
            // Memo is missing because of NonDFProperty; the names are sorted because field order
            // is not what is checked.
            Assert.Equal(new[] { "Code", "Price", "Qty" }, info.Fields.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("编码", Field("Code").Prompt);
            Assert.Equal("数量", Field("Qty").Prompt);
            // The prompt falls back from DFPrompt to LogicName and then to the property name.
            Assert.Equal("Price", Field("Price").Prompt);
            Assert.Equal("money", Field("Price").DataKind);
            Assert.Equal(80, Field("Code").ExtProperties["width"]);

            var product = new FormsProduct();
            // The spaces around 12 do not stop the conversion.
            Field("Qty").ValidateAndSet(product, " 12 ");
            Field("Price").ValidateAndSet(product, "3.5");
            Assert.Equal(12, product.Qty);
            // The {0:0.00} formatter shows the stored 3.5 as 3.50; Qty, which has no formatter,
            // shows plainly.
            Assert.Equal("3.50", Field("Price").ToDisplayString(product));
            Assert.Equal("12", Field("Qty").ToDisplayString(product));

            Assert.Throws<DFValidationException>(() => Field("Qty").ValidateAndSet(product, "abc"));
            // A rejected input throws before setting anything, so Qty keeps 12.
            Assert.Equal(12, product.Qty);
        }

        [Theory]
        [InlineData("Code", "AB12", true)]
        [InlineData("Code", "", false)]          // NotEmpty: '编码'输入不能为空
        [InlineData("Code", "ab12", false)]      // Regex
        [InlineData("Code", "XAB12", false)]     // Regex anchored by its template
        [InlineData("Qty", "1", true)]           // Range bounds are included
        [InlineData("Qty", "100", true)]
        [InlineData("Qty", "0", false)]
        [InlineData("Qty", "101", false)]
        [InlineData("Qty", "", true)]            // Range allows null by default
        [InlineData("Price", "1000", true)]
        [InlineData("Price", "1000.01", false)]
        [InlineData("Price", " ", false)]        // Range with allowNull false
        public void ValidatorsRejectBadInput(string field, string input, bool valid)
        {
            // Record.Exception returns the thrown exception or null, and as turns it into a
            // DFValidationException or null.
            DFValidationException e = Record.Exception(() => Field(field).ValidAndConvert(input)) as DFValidationException;

            Assert.Equal(valid, e == null);
        }

        [Fact]
        public void ValidationMessagesNameTheFieldPrompt()
        {
            Assert.Equal("'编码'输入不能为空", Assert.Throws<DFValidationException>(() => Field("Code").ValidAndConvert(null)).Message);
            Assert.Equal("'编码'输入格式不正确", Assert.Throws<DFValidationException>(() => Field("Code").ValidAndConvert("a")).Message);
            // ValidAndConvert also accepts an int, and 200 fails the 1 to 100 range.
            Assert.Equal("'数量'值必须在1在100之间", Assert.Throws<DFValidationException>(() => Field("Qty").ValidAndConvert(200)).Message);
            // Price has allowNull false, so null fails, and its message falls back to the property
            // name.
            Assert.Equal("'Price'不允许输入空值", Assert.Throws<DFValidationException>(() => Field("Price").ValidAndConvert(null)).Message);
        }
    }
}
