/*
 * Provides the shared base and the insert task for row-versioned objects. The base requires the
 * version field to be Int32 and holds the wrapped task, the field and the object. The inserter
 * runs the base insert, then queues at lowest priority a task that writes the object's version
 * back into memory.
 */
using System;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal abstract class RowVersionTaskBase
    {
        protected readonly IDmoTask mBaseTask;
        protected readonly IDmoFieldInfo mRowVersionField;
        protected readonly object mDmoObject;

        protected RowVersionTaskBase(IDmoTask baseTask, IDmoFieldInfo rowVersionField, object dmoObject)
        {
            PCheck.IsNotNullA(baseTask, "baseTask");
            PCheck.IsNotNullA(rowVersionField, "rowVersionField");
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            mBaseTask = baseTask;

            // RowVersion必须是int32类型
            PCheck.Assert(rowVersionField.FieldType == TypeDesc.Get(typeof(Int32)), "RowVersion字段必须是int32类型");
            mRowVersionField = rowVersionField;

            mDmoObject = dmoObject;

        }
    }

    // RowVersionInserter存在的意义在于：在Insert之后将Dmo的RowVersion属性设置为0
    internal sealed class RowVersionInserter : RowVersionTaskBase, IDmoTask
    {
        public RowVersionInserter(IDmoTask baseInserter, IDmoFieldInfo rowVersionField, object dmoObject)
            : base(baseInserter, rowVersionField, dmoObject)
        {
        }

        public void Execute(IDmoSessionService session)
        {
            mBaseTask.Execute(session);

            // Unboxing to int is valid because the constructor requires the field to be Int32.
            int rowVersionValue = (int)mRowVersionField.GetValue(mDmoObject);
            // Only -1 is mapped to 0; any other value, say 3, is passed on unchanged as 3.
            if(rowVersionValue == -1)
            {
                rowVersionValue = 0;
            }

            // 更新dmo对象的rowversion的值
            session.AddTask(new RowVersionPropertyUpdater(mRowVersionField, mDmoObject, rowVersionValue),
                TaskPriority.Lowest);
        }
    }
}
