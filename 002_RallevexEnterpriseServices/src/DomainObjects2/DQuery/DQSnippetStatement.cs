/*
 * Statement node that holds raw SQL text; the SQL visitor writes it unchanged on a new line, and
 * it has no joins to resolve.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public sealed class DQSnippetStatement : IDQStatement, IDQueryDom {
        private readonly string mSql;

        internal DQSnippetStatement(string sql) {
            this.mSql = sql;
        }

        public string Sql {
            get { return this.mSql; }
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitSnippetStatement(this);
        }

        public void BuildJoin() {
        }
    }
}
