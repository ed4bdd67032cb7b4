/*
 * Wraps an insert task for a class whose id is generated by the database. After the base insert
 * runs, it queries the last generated identity in the same session and writes it into the object's
 * id field, converted to that field's type.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 创建：IDmoFieldInfoWithIdentity.CreateInserter
    internal sealed class IdentityEntityInserter : IDmoTask
    {
        #region 字段
        private readonly IDmoTask mBaseInserter;
        private readonly object mDmoObject;
        private readonly IDmoFieldInfo mIDField;
        #endregion // 字段

        public IdentityEntityInserter(IDmoTask baseInserter, object dmoObject, IDmoFieldInfo idField)
        {
            PCheck.IsNotNullA(baseInserter, "baseInserter");
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            PCheck.IsNotNullA(idField, "idField");

            mBaseInserter = baseInserter;
            mDmoObject = dmoObject;
            mIDField = idField;
        }

        public void Execute(IDmoSessionService session)
        {
            PCheck.IsNotNullA(session, "session");
            // The identity query must follow the insert in the same session and transaction, since
            // it reads the value produced by that insert.
            mBaseInserter.Execute(session);

            // 插入之后立即得到本次插入的ID，并赋予该Identity属性字段
            SqlExecutor executor = SqlDoms.SqlDom.Build(new SqlDoms.LastIdentityDom(), session);
            // The scalar comes back in whatever type the database returns, so it is converted to
            // the id field's type before being set.
            mIDField.SetValue(mDmoObject, Converter.ChangeType(executor.ExecuteScaler(session.Transaction.SqlUtil), mIDField.FieldType));
        }
    }
}
