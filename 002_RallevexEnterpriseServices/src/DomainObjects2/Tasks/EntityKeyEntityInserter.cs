/*
 * Wraps another insert task. Before that task runs, a fresh entity key from the factory is written
 * into the object's key field, so the base insert saves the object with that key.
 */
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 创建EntityKeyEntityInserter的地方：DmoInfo.CreateInserter(object obj)
    internal sealed class EntityKeyEntityInserter : IDmoTask
    {
        #region 字段
        private readonly IDmoTask mBaseInserter;
        private readonly object mDmoObject;
        private readonly EntityKeyInserterFactory mFactory;
        #endregion // 字段

        #region 构造函数
        public EntityKeyEntityInserter(IDmoTask baseInserter, object dmoObject, EntityKeyInserterFactory factory)
        {
            PCheck.IsNotNullA(baseInserter, "baseInserter");
            PCheck.IsNotNullA(dmoObject, "dmoObject");

            mBaseInserter = baseInserter;
            mDmoObject = dmoObject;
            mFactory = factory;
        }
        #endregion

        public void Execute(IDmoSessionService session)
        {
            PCheck.IsNotNullA(session, "session");

            // 先设置属性
            mFactory.mEntityKeyField.SetValue(mDmoObject, mFactory.NewKey(session));

            // The key is set first so that the insert which follows stores it. Swapping these
            // steps would insert the object without the new key.
            mBaseInserter.Execute(session);
        }
    }
}
