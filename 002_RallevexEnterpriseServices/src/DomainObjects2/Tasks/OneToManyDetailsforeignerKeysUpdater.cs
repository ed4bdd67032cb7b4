/*
 * Task that copies an owner's join values into every detail object of one of its one-to-many
 * lists. For each join condition, it writes the owner's LeftProp value to the RightProp field of
 * each detail. Values are read at Execute time, so keys assigned to the owner after construction
 * are still picked up.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    using Rallevex.EnterpriseServices.DomainObjects2;
    using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

    internal sealed class OneToManyDetailsforeignerKeysUpdater : IDmoTask
    {
        private readonly DmoInfo mDmoInfo;
        private readonly OneToManyFieldInfo mField;
        private readonly object mOwner;
        private readonly IDmoList mList;

        public OneToManyDetailsforeignerKeysUpdater(DmoInfo dmoClass, OneToManyFieldInfo field, object owner)
        {
            mDmoInfo = dmoClass;
            mField = field;
            mOwner = owner;
            // The list is captured once here, so a list assigned to the owner later is not
            // updated.
            mList = field.GetValue(owner);
        }

        private DmoInfo DetailInfo
        {
            get
            {
                return mField.DetailInfo;
            }
        }

        /// <summary>
        /// Each join condition pass touches every detail object; two conditions mean two passes
        /// over the list.
        /// </summary>
        public void Execute(IDmoSessionService session)
        {
            foreach (JoinCondition joinAttr in mField.JoinConditions)
            {
                IDmoFieldInfo joinDetailField = DetailInfo.Fields[joinAttr.RightProp];
                object value = mDmoInfo.Fields[joinAttr.LeftProp].GetValue(mOwner);
                foreach (object obj in mList)
                {
                    joinDetailField.SetValue(obj, value);
                }
            }
        }
    }
}
