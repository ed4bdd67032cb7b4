/*
 * Table creator for DMO classes mapped to views. Loading and CreateUpdate are inherited unchanged,
 * while creating or filling inserts and deletes and filling updates all throw.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.SqlCreators
{
    using System;
    using Rallevex.Utils;
    using Rallevex.Utils.TypeDescs;

    internal sealed class ViewSqlCreator : TableSqlCreator
    {
        public ViewSqlCreator(ITypeDesc dmoClass)
            : base(dmoClass)
        {
        }

        public override SqlExecutor CreateInsert()
        {
            throw Error();
        }

        public override void FillInsert(object dmo, SqlExecutor sql)
        {
            throw Error();
        }

        public override SqlExecutor CreateDelete()
        {
            throw Error();
        }

        public override void FillDelete(object dmo, SqlExecutor sql)
        {
            throw Error();
        }

        public override void FillDeleteById(IDmoIdentity id, SqlExecutor sql)
        {
            throw Error();
        }

        public override void FillUpdate(object dmoObject, SqlExecutor sql)
        {
            throw Error();
        }

        /// <summary>
        /// Throws the exception itself, naming the class and stating that it is a view, so the
        /// callers' "throw Error()" is never reached.
        /// </summary>
        private Exception Error()
        {
            throw new RallevexLibException("Dmo类" + DmoInfo.DmoClass.FullName + "是视图，不支持Update/Delete/Update操作");
        }
    }
}
