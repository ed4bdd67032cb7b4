/*
 * Represents one DMO table under a JoinAlias inside a FROM clause. On its own it adds nothing to a
 * join or a select: BuildJoin only asserts that the alias is already joined in the JoinManager,
 * and Build is empty. The alias must therefore already be joined when BuildJoin runs.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using Rallevex.EnterpriseServices.SqlDoms;
    using PCheck = Rallevex.Utils.PCheck;

    //-------------------
    /// <summary>
    /// 表示一个表  等价与 SQLBuilding.SqlExpressions 中的 SqlTable
    /// </summary>
    [Serializable]
    public class DQDmoSource : IDQDmoSource, ICloneable
    {
        private readonly JoinAlias mAlias;

        public DQDmoSource(JoinAlias alias)
        {
            PCheck.IsNotNullA(alias, "alias");
            this.mAlias = alias;
        }

        public JoinAlias Alias
        {
            get { return mAlias; }
        }

        public void BuildJoin(JoinManager joinMan)
        {
            PCheck.IsNotNullA(joinMan, "joinMan");
            PCheck.Assert(joinMan.IsJoined(Alias), "Internal error: 1626af4e-8752-4b62-96c4-b2cee5e770ca {0}", Alias.DmoSource.DmoClass.FullName);
        }

        public object Clone()
        {
            // Returns the same instance, so clones of a FROM clause or of a join share their table
            // sources; the only field is readonly.
            return this;
        }

        public void Build(JoinManager joinMan, SelectDom select) {
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitDmoSource(this);
        }
    }
    //-------------------
}
//-----------
// EOF
