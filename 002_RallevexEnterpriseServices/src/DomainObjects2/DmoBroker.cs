/*
 * Maps domain objects to and from database rows. Each operation looks up the object's DmoInfo,
 * gets a SqlExecutor from Database, lets the SqlCreator fill it, and runs it on the session
 * transaction's SqlUtil. Insert, both Deletes and Update then invalidate the class in
 * Dmo.InterCache. Loading fills plain fields by column position and queues one-to-many collections
 * as session tasks, which later fill the child lists through OneToManyPropertyLoader.
 * RefreshDependency re-reads reference fields whose join uses a given set of properties, running
 * one query per referenced class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils;
using System.Data;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    static class DmoBroker
    {
        /// <summary>
        /// Returns null when no row matches, and otherwise builds an object from the first row
        /// only, since LoadNext reads once.
        /// </summary>
        public static object Load(IDmoSessionService session, IDmoIdentity id)
        {
            DmoInfo dmoInfo = DmoInfo.Get(id.DmoClass);
            SqlExecutor sql = Database.GetLoadSql(session, dmoInfo);
            dmoInfo.SqlCreator.FillLoad(id, sql);
            // The reader is disposed only after LoadNext returns, so the object's fields are set
            // before the reader closes. Child lists are queued as tasks and are not read from this
            // reader.
            using (IDataReader reader = sql.ExecuteReader(session.Transaction.SqlUtil))
                return LoadNext(session, dmoInfo, reader);
        }

        private static object LoadNext(IDmoSessionService session, DmoInfo dmoInfo, IDataReader reader)
        {
            // Advances the reader by one row and returns null at the end of the results.
            if(!reader.Read())return null;
            return LoadCurrent(session, dmoInfo, reader);
        }

        /// <summary>
        /// Fields are read by position, so the record's columns must come in the same order as
        /// dmoInfo.Fields: field 0 from column 0, field 1 from column 1, and so on. A record with
        /// fewer columns than fields fails on the indexer.
        /// </summary>
        public static object LoadCurrent(IDmoSessionService session, DmoInfo dmoInfo, IDataRecord record)
        {
            PCheck.IsNotNullA(record, "reader");
            object dmoObject = dmoInfo.CreateInstance();
            int index = 0;
            foreach (IDmoFieldInfo field in dmoInfo.Fields)
            {
                // DBNull becomes null first, so each TypeConverter.FromDB receives null for a
                // missing value.
                object dbValue = DmoHelper.MapDBNullToNull(record[index]);
                object value = field.TypeConverter.FromDB(dbValue);
                field.SetValue(dmoObject, value);
                ++index;
            }
            // Each one-to-many field becomes a session task that later queries the detail rows
            // with this object's join values, so the plain fields above must already be set.
            foreach (OneToManyFieldInfo dmoField in dmoInfo.OneToManyFields)
            {
                session.AddTask(new OneToManyPropertyLoader(dmoObject, dmoInfo, dmoField));
            }
            return dmoObject;
        }

        public static void Insert(IDmoSessionService session, object dmo)
        {
            DmoInfo dmoInfo = DmoInfo.Get(dmo);
            SqlExecutor sql = Database.GetInsertSql(session, dmoInfo);
            dmoInfo.SqlCreator.FillInsert(dmo, sql);
            sql.ExecuteNonQuery(session.Transaction.SqlUtil);
            // This runs only after the statement succeeds, because an exception from
            // ExecuteNonQuery skips it.
            Dmo.InterCache.Invalid(dmoInfo.DmoClass);
        }

        public static void Delete(IDmoSessionService session, IDmoIdentity id)
        {
            DmoInfo dmoInfo = DmoInfo.Get(id.DmoClass);
            SqlExecutor sql = Database.GetDeleteSql(session, dmoInfo);
            dmoInfo.SqlCreator.FillDeleteById(id, sql);
            sql.ExecuteNonQuery(session.Transaction.SqlUtil);
            Dmo.InterCache.Invalid(dmoInfo.DmoClass);
        }

        /// <summary>
        /// Returns the affected row count. Unlike Update, zero rows is not an error here.
        /// </summary>
        public static int Delete(IDmoSessionService session, object dmoObject)
        {
            DmoInfo dmoInfo = DmoInfo.Get(dmoObject);
            SqlExecutor sql = Database.GetDeleteSql(session, dmoInfo);
            dmoInfo.SqlCreator.FillDelete(dmoObject, sql);
            int ar = sql.ExecuteNonQuery(session.Transaction.SqlUtil);
            Dmo.InterCache.Invalid(dmoInfo.DmoClass);
            return ar;
        }

        public static void Update(IDmoSessionService session, object dmoObject)
        {
            DmoInfo dmoInfo = DmoInfo.Get(dmoObject);
            SqlExecutor sql = Database.GetUpdateSql(session, dmoInfo);
            dmoInfo.SqlCreator.FillUpdate(dmoObject, sql);
            // Zero affected rows is reported as an optimistic-lock failure, and the cache is then
            // left untouched.
            if (sql.ExecuteNonQuery(session.Transaction.SqlUtil) == 0)
                throw new OptimizerLockException("乐观锁定失败，数据库中的数据和待更新的数据版本不同。数据已经被修改或者删除");
            Dmo.InterCache.Invalid(dmoInfo.DmoClass);
        }

        /// <summary>
        /// props names the object's own properties that form a join. Only reference fields whose
        /// join uses exactly those left properties are refreshed, and props must be non-null.
        /// Example: for props {"CustomerId"}, with fields Name and Code both referencing Customer
        /// through CustomerId → ID, a single query selects the two referenced properties where ID
        /// equals the object's CustomerId.
        /// </summary>
        public static void RefreshDependency(IDmoSessionWithTransaction session, object dmoObject, string[] props)
        {
            PCheck.IsNotNullA(session, "session");
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            PCheck.Assert(props.Length>0, "RefreshDependency()缺少props");
            DmoInfo dmoInfo = DmoInfo.Get(dmoObject);
            IList<IDmoFieldInfo> fields = GetDependencyFields(dmoInfo, props);
            // GetFieldGroup removes each group from fields, so the loop ends once every referenced
            // class has been queried.
            while (fields.Count > 0)
            {
                ITypeDesc refType;
                IList<IDmoFieldInfo> group;
                GetFieldGroup(fields, out refType, out group);
                DQueryDom dom = new DQueryDom(new JoinAlias(refType));
                foreach(IDmoFieldInfo field in group)
                {
                    ReferenceToAttribute toAttr = (ReferenceToAttribute)field.FieldMapAttr;
                    dom.Columns.Add(DQSelectColumn.Field(toAttr.RefProperty));
                }
                // The filter for the whole group is built from the first field's join conditions.
                foreach(JoinCondition jc in group[0].GetJoinAttrs())
                    dom.Where.Conditions.Add(DQCondition.EQ(jc.RightProp, dmoInfo.Fields[jc.LeftProp].GetValue(dmoObject)));
                using (IDQDataReader reader = ((IDmoSession) session).ExecuteReader(dom))
                {
                    // If no referenced row exists, the fields take the value a fresh load gives.
                    if (reader.Read())
                    {
                        // Column i holds group[i]'s RefProperty because the columns were added in
                        // group order. These values are set without TypeConverter.FromDB.
                        PCheck.Assert(reader.FieldCount == group.Count);
                        for (int i = 0; i < group.Count; i++)
                            group[i].SetValue(dmoObject, reader[i]);
                    }
                    else
                    {
                        foreach (IDmoFieldInfo field in group)
                            field.SetValue(dmoObject, field.TypeConverter.FromDB(null));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only reference-kind fields whose join matches props, in dmoInfo.Fields order.
        /// </summary>
        private static IList<IDmoFieldInfo> GetDependencyFields(DmoInfo dmoInfo, string[] props)
        {
            List<IDmoFieldInfo> fieldList = new List<IDmoFieldInfo>(4);
            foreach(IDmoFieldInfo field in dmoInfo.Fields)
            {
                if (field.Kind != DmoFieldKind.reference || !InJoin(props, field))
                    continue;
                fieldList.Add(field);
            }
            return fieldList;
        }

        /// <summary>
        /// Takes the referenced class of the first remaining field, then moves every field with
        /// that same RefDmoClass from fields into group. Only the first field is checked for
        /// ReferenceToAttribute; the later fields are cast directly.
        /// </summary>
        private static void GetFieldGroup(IList<IDmoFieldInfo> fields, out ITypeDesc refType, out IList<IDmoFieldInfo> group)
        {
            IDmoFieldInfo field = fields[0];
            ReferenceToAttribute toAttr = field.FieldMapAttr as ReferenceToAttribute;
            PCheck.IsNotNull(toAttr, "RefreshDependency目前只支持ReferenceToField");
            refType = toAttr.RefDmoClass;
            group = new List<IDmoFieldInfo>(fields.Count);
            // The loop iterates over a copy because fields is modified inside it.
            foreach(IDmoFieldInfo fi in new List<IDmoFieldInfo>(fields))
            {
                toAttr = (ReferenceToAttribute) fi.FieldMapAttr;
                if(toAttr.RefDmoClass != refType)
                    continue;
                fields.Remove(fi);
                group.Add(fi);
            }
        }

        /// <summary>
        /// Returns true only when the join has as many conditions as props and every LeftProp is in
        /// props. With props {"A","B"}, a join on A and B matches, a join on A alone fails the
        /// count, and a join on A and C fails the lookup.
        /// </summary>
        static bool InJoin(string[] props, IDmoFieldInfo field)
        {
            JoinCondition[] JoinCondition_jcs = field.GetJoinAttrs();
            if (JoinCondition_jcs.Length != props.Length)
                return false;
            foreach (JoinCondition jc in JoinCondition_jcs)
            {
                if (Array.IndexOf(props, jc.LeftProp) == -1)
                    return false;
            }
            return true;
        }

        #region OneToManyPropertyLoader
        /// <summary>
        /// A deferred task that LoadCurrent queues for one owner object and one of its one-to-many
        /// fields.
        /// </summary>
        sealed class OneToManyPropertyLoader : IDmoTask
        {
            private readonly object mOwner;
            private readonly DmoInfo mDmoInfo;
            private readonly OneToManyFieldInfo mField;
            public OneToManyPropertyLoader(object owner, DmoInfo dmoInfo, OneToManyFieldInfo dmoField)
            {
                PCheck.IsNotNullA(owner, "owner");
                PCheck.IsNotNullA(dmoInfo, "dmoInfo");
                PCheck.IsNotNullA(dmoField, "dmoField");
                mOwner = owner;
                mDmoInfo = dmoInfo;
                mField = dmoField;
            }
            
            /// <summary>
            /// Filters the detail class so that each condition's RightProp equals the owner's
            /// LeftProp value, and sorts by SortProperty when one is set. The rows are added to the
            /// owner's existing list through AddLoaded, so they count as loaded and unchanged
            /// rather than new.
            /// </summary>
            public void Execute(IDmoSessionService session)
            {
                DmoInfo detailInfo = mField.DetailInfo;
                JoinAlias alias = new JoinAlias(detailInfo);
                DQuery.DmoQuery dQuery = new DQuery.DmoQuery(alias);
                foreach (JoinCondition jc in mField.JoinConditions)
                {
                    IDmoFieldInfo leftField = mDmoInfo.Fields[jc.LeftProp];
                    object value = leftField.GetValue(mOwner);
                    dQuery.Where.Conditions.Add(DQCondition.EQ(alias, jc.RightProp, value));
                }
                if (!string.IsNullOrEmpty(mField.SortProperty))
                {
                    dQuery.OrderBy.Expressions.Add(DQOrderByExpression.Create(mField.SortProperty, mField.IsDesc));
                }
                IDmoList list = mField.GetValue(mOwner);
                foreach (object dmoObject in new DmoObjectReader(session, dQuery, true))
                {
                    list.AddLoaded(dmoObject);
                }
            }
        }
        #endregion
    }
}
