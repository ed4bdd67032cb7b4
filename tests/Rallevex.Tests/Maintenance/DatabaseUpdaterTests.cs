/*
 * Checks DatabaseUpdater, which compares the tables and views parsed from DMO classes with the
 * database. It creates, alters or skips each one and raises a Progress step per object. MuItemV1
 * and MuItemV2 map to the same table, so running V1 and then V2 forces an alter that adds Price
 * and an index with an included column. MuItemView adds a view over that table, and Pretend mode
 * reports the script without running it.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DBMaintains;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    [MapToTable("MuItem")]
    [KeyField("Id")]
    public class MuItemV1
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [MapToTable("MuItem")]
    [KeyField("Id")]
    [DBIndex("IDX_MuItem_Name", "Name", false, 0)]
    [DBIndexInclude("IDX_MuItem_Name", "Price")]
    public class MuItemV2
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
    }

    /// <summary>
    /// The definition names the DMO class in brackets where the SQL expects a table. Selecting from
    /// the created view shows that it reads MuItem.
    /// </summary>
    [MapToView("MuItemView", Definition = "select a.Id, a.Name from [Rallevex.Tests.Maintenance.MuItemV2] as a")]
    public class MuItemView
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [Collection("Database")]
    public class DatabaseUpdaterTests
    {
        /// <summary>
        /// Runs one update over the given classes and returns each step as "current/count message".
        /// </summary>
        private static List<string> Update(SqlUtil sqlUtil, bool pretend, params System.Type[] dmoClasses)
        {
            DatabaseUpdater updater = new DatabaseUpdater(sqlUtil, DomainObjectParser.Parse(dmoClasses)) { Pretend = pretend };
            List<string> steps = new List<string>();
            updater.Progress += (s, e) => steps.Add(e.CurStep + "/" + e.StepCount + " " + e.CurStepMessage);
            updater.Update();
            return steps;
        }

        [Fact]
        public void TablesAndViewsFollowTheDmoClasses()
        {
            using (SqlUtil sqlUtil = new SqlUtil(Database.ConnectionString("MaintUpdater")))
            {
                Update(sqlUtil, false, typeof(MuItemV1));
                // The row inserted under V1 must survive the alter to V2, with its new Price still
                // null.
                sqlUtil.ExecuteNonQuery("insert into MuItem (Id, Name) values (1, 'Tea')");

                List<string> steps = Update(sqlUtil, false, typeof(MuItemV2), typeof(MuItemView));

                Assert.Contains("1/2 Table MuItem updated", steps);
                Assert.Contains("2/2 View MuItemView created", steps);
                Assert.Equal("Tea", sqlUtil.ExecuteScalar("select Name from MuItemView where Id = 1"));
                Assert.Equal(0, System.Convert.ToInt32(sqlUtil.ExecuteScalar("select count(*) from MuItem where Price is not null")));
                TableDef live = DbFactory.Parse(sqlUtil).Tables["MuItem"];
                Assert.Equal(new[] { "Price" }, live.Indexes["IDX_MuItem_Name"].Includes);

                // A second run with the same classes finds nothing to change and reports exactly
                // two skip steps.
                steps = Update(sqlUtil, false, typeof(MuItemV2), typeof(MuItemView));

                Assert.Equal(new[] { "1/2 skip not changed table MuItem", "2/2 Skip unchanged view MuItemView" }, steps);
            }
        }

        [Fact]
        public void PretendReportsTheScriptAndRunsNothing()
        {
            using (SqlUtil sqlUtil = new SqlUtil(Database.ConnectionString("MaintUpdaterPretend")))
            {
                List<string> steps = Update(sqlUtil, true, typeof(MuItemV2));

                // In pretend mode the first step, numbered 0, carries the create script, and the
                // database still has no tables afterwards.
                Assert.StartsWith("0/1 create table [MuItem]", steps[0]);
                Assert.Equal("1/1 Table MuItem Created", steps.Last());
                Assert.Empty(DbFactory.Parse(sqlUtil).Tables);
            }
        }
    }
}
