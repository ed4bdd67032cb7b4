/*
 * Brings a live database's tables and views in line with an expected schema. The constructor reads
 * the current database schema once, and later checks compare against that snapshot, so changes
 * made during Update are not re-read. Update handles tables first and then views. A missing table
 * is created; an existing one is altered with generated SQL, or skipped when that SQL is empty. A
 * view that is missing, or whose definition text differs, is queued for creation (a changed view
 * is dropped first). All SQL goes through ExecuteSql, which reports the text and runs it only when
 * Pretend is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DBMaintains {
    public sealed class DatabaseUpdater {
        private readonly ISqlUtil mSqlUtil;
        private readonly Rallevex.EnterpriseServices.DataDictionary.Dictionary mExpectedSchema;
        private readonly Rallevex.EnterpriseServices.DataDictionary.Dictionary mDbSchema;

        public DatabaseUpdater(ISqlUtil sqlUtil, Rallevex.EnterpriseServices.DataDictionary.Dictionary expectedSchema) {
            mSqlUtil = sqlUtil;
            mExpectedSchema = expectedSchema;
            mDbSchema = DbFactory.Parse(sqlUtil);
        }

        public Rallevex.EnterpriseServices.DataDictionary.Dictionary ExpectedSchema {
            get {
                return mExpectedSchema;
            }
        }

        /// <summary>
        /// Counts finished table and view steps across the instance's lifetime. RaiseProgress
        /// reports it against TotalSteps.
        /// </summary>
        private int mStep;

        /// <summary>
        /// When true, SQL is reported through Progress but never sent to the database.
        /// </summary>
        private bool mPretend;
        public bool Pretend {
            get {
                return mPretend;
            }
            set {
                mPretend = value;
            }
        }

        public event EventHandler<ProgressEventArgs> Progress;

        public void Update() {
            UpdateTables();
            UpdateViews();
        }

        private void UpdateViews() {
            var toBeCreatedViews = new List<ViewDef>();
            foreach (var view in ExpectedSchema.Views) {
                if (ViewNotExist(view))
                    toBeCreatedViews.Add(view);
                else if (ViewChanged(view)) {
                    // The drop runs at once, while the re-creation waits for CreateViews, so a
                    // failed create leaves the view absent.
                    DropView(view);
                    toBeCreatedViews.Add(view);
                }
                else
                    SkipView(view);
            }
            CreateViews(toBeCreatedViews);
        }

        private void UpdateTables() {
            foreach (var table in ExpectedSchema.Tables) {
                if (TableNotExist(table))
                    CreateTable(table);
                else
                    UpdateTable(table);
            }
        }

        private void UpdateTable(TableDef table) {
            string sql = SqlGenerator.GenAlterTable(mDbSchema.Tables[table.PhyName], table, mSqlUtil);
            if (sql.Length == 0)
                RaiseProgress("skip not changed table " + table.PhyName);
            else {
                ExecuteSql(sql);
                RaiseProgress("Table " + table.PhyName + " updated");
            }
        }

        private void CreateTable(TableDef table) {
            string sql = SqlGenerator.GenCreateTable(table, mSqlUtil);
            ExecuteSql(sql);
            RaiseProgress("Table " + table.PhyName + " Created");
        }

        private bool TableNotExist(TableDef table) {
            return !mDbSchema.Tables.Contains(table.PhyName);
        }

        private void SkipView(ViewDef view) {
            RaiseProgress("Skip unchanged view " + view.PhyName);
        }

        /// <summary>
        /// Creates views in rounds, because a view may reference another view that has not been
        /// created yet. For example, with [A, B] where A selects from B: in round one A fails with
        /// error 208 and B is created. The list drops from 2 to 1 and is reversed, and in round two
        /// A succeeds. Any other database error is rethrown. A round that creates nothing throws,
        /// listing the views that are left.
        /// </summary>
        private void CreateViews(List<ViewDef> views) {
            // Works on a copy so the caller's list is not emptied. Inside the loop it iterates
            // over a second copy, because successful views are removed from `views` during the
            // foreach.
            views = new List<ViewDef>(views);
            while (views.Count != 0) {
                int count = views.Count;
                foreach (var view in new List<ViewDef>(views)) {
                    try {
                        CreateView(view);
                        views.Remove(view);
                    }
                    catch (SqlUtilException ex) {
                        var dbEx = (System.Data.SqlClient.SqlException)ex.InnerException;
                        if (dbEx.Number == 208)
                            continue;  // cannot resolve reference to other view, will process in next round
                        throw;
                    }
                }
                if (count == views.Count)
                    throw new RallevexLibException(
                       "数据库更新失败，视图相互依赖？相关视图："
                       + string.Join(", ", views.Select(v => v.PhyName))
                    );
                // Reversing changes the order tried in the next round.
                views.Reverse();
            }
        }

        private void DropView(ViewDef view) {
            string sql = "drop view [" + view.PhyName + "]";
            ExecuteSql(sql);
        }

        private bool ViewChanged(ViewDef view) {
            ViewDef existingView = mDbSchema.Views[view.PhyName];
            // Plain string comparison, so any whitespace or case difference in the stored
            // definition counts as a change and forces a drop and re-create.
            return existingView.Definition != view.Definition;
        }

        private bool ViewNotExist(ViewDef view) {
            return !mDbSchema.Views.Contains(view.PhyName);
        }

        private void CreateView(ViewDef view) {
            ExecuteSql(view.Definition);
            RaiseProgress("View " + view.PhyName + " created");
        }

        /// <summary>
        /// Builds SQL from a DOM. When the SQL is empty it returns false without reporting or
        /// executing anything; otherwise it reports the SQL, runs it unless Pretend is set, and
        /// returns true.
        /// </summary>
        private bool ExecuteDom(ISqlDom dom) {
            SqlExecutor executor = SqlDom.Build(dom, (IMultiDbEnabled)mSqlUtil);
            if (executor.Sql.Length != 0) {
                RaiseProgress(executor.Sql, true);
                if (!Pretend) {
                    executor.ExecuteNonQuery(mSqlUtil);
                }
                return true;
            }
            return false;
        }
        
        private void ExecuteSql(string sql) {
            RaiseProgress(sql, true);
            if (!Pretend) {
                mSqlUtil.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// SQL text is reported with notInc so that only one message per table or view advances the
        /// counter. Across one Update, each table and each view raises exactly one counting
        /// message, so mStep reaches TotalSteps. Copying the event to a local first avoids a
        /// handler being removed between the null check and the call.
        /// </summary>
        private void RaiseProgress(string stepMessage, bool notInc = false) {
            if (!notInc)
                mStep++;
            var eh = Progress;
            if (eh != null) {
                var ea = new ProgressEventArgs(mStep, TotalSteps, stepMessage);
                eh(this, ea);
            }
        }

        private int TotalSteps {
            get {
                return ExpectedSchema.Tables.Count + ExpectedSchema.Views.Count;
            }
        }
    }
}
