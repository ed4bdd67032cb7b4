/*
 * Creates a FormsStock table with three rows once, then reads it through DFDataAdapter using the
 * query Args builds: Code and Qty in Code order, with Qty totalled. Fill, PagedFill, SaveCsv and
 * SaveXls each take a fresh adapter and are checked against the same three rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Xunit;

namespace Rallevex.Tests.Forms
{
    [DFClass]
    [MapToTable("FormsStock")]
    [KeyField("Code")]
    public class FormsStock
    {
        [DFPrompt("编码")]
        public string Code { get; set; }

        [DFPrompt("数量")]
        public int Qty { get; set; }
    }

    [Collection("Database")]
    public class DFDataAdapterTests
    {
        private static readonly Lazy<bool> mInit = new Lazy<bool>(() =>
        {
            Database.InitDmo();
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.ExecuteSqlNonQuery("create table [FormsStock] ([Code] nvarchar(20) not null primary key, [Qty] int not null)");
                session.Insert(new FormsStock { Code = "A1", Qty = 2 });
                session.Insert(new FormsStock { Code = "A2", Qty = 3 });
                session.Insert(new FormsStock { Code = "A3", Qty = 5 });
                session.Commit();
            }
            return true;
        });

        public DFDataAdapterTests()
        {
            Assert.True(mInit.Value);
        }

        private static LoadArguments Args(SelectRange range)
        {
            DQueryDom query = new DQueryDom(new JoinAlias(typeof(FormsStock)));
            query.Columns.Add(DQSelectColumn.Field("Code"));
            query.Columns.Add(DQSelectColumn.Field("Qty"));
            // The false flag gives ascending order, as the expected A1, A2, A3 show.
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("Code", false));
            query.Range = range;
            LoadArguments args = new LoadArguments(query);
            // Index 1 is the second selected column, Qty, so the sum row totals 2 + 3 + 5 = 10.
            args.SumColumns.Add(1);
            return args;
        }

        [Fact]
        public void FillLoadsTheRowsAndTheirTotals()
        {
            DFDataTable table = new DFDataAdapter(Args(SelectRange.All)).Fill();

            // Column prompts come from DFPrompt, not from the property names.
            Assert.Equal(new[] { "编码", "数量" }, table.Columns.Select(c => c.Prompt));
            Assert.Equal(new object[] { "A1", "A2", "A3" }, table.Rows.Select(r => r["Code"]));
            Assert.Equal(3, table.Rows[1]["Qty"]);
            Assert.True(table.HasSumRow);
            Assert.Equal(10, Convert.ToInt32(table.SumRow["Qty"]));
        }

        [Fact]
        public void PagedFillCountsEveryRowAndSumsThemAll()
        {
            // SelectRange(1, 1) skips one row and takes one, which in Code order is A2.
            PagedDFDataTable paged = new DFDataAdapter(Args(new SelectRange(1, 1))).PagedFill();

            // The total count and the sum row cover all three rows, not just the page.
            Assert.Equal(3, paged.TotalCount);
            Assert.Equal(new object[] { "A2" }, paged.Data.Rows.Select(r => r["Code"]));
            Assert.Equal(10, Convert.ToInt32(paged.Data.SumRow["Qty"]));
        }

        [Fact]
        public void SavesCsvAndXls()
        {
            StringWriter csv = new StringWriter();
            new DFDataAdapter(Args(SelectRange.All)).SaveCsv(csv);
            // Newlines become | so all lines compare as one string; the header holds the prompts
            // and the last line holds the totals label with 10.
            Assert.Equal("编码,数量|A1,2|A2,3|A3,5|合计,10|", csv.ToString().Replace(Environment.NewLine, "|"));

            MemoryStream xls = new MemoryStream();
            new DFDataAdapter(Args(SelectRange.All)).SaveXls(xls);
            byte[] bytes = xls.ToArray();
            // A BIFF BOF record first, EOF last, and the totals label in GBK between them.
            Assert.Equal(new byte[] { 0x09, 0x00 }, bytes.Take(2));
            Assert.Equal(new byte[] { 0x0A, 0x00, 0x00, 0x00 }, bytes.Skip(bytes.Length - 4));
            // BitConverter.ToString writes both as dash-separated hex, so Contains finds the
            // label's GBK bytes as a run inside the file.
            Assert.Contains(BitConverter.ToString(Encoding.GetEncoding("gbk").GetBytes("合计")), BitConverter.ToString(bytes));
        }
    }
}
