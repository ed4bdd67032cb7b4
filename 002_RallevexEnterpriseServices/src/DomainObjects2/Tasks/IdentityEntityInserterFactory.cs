/*
 * Decorates an inserter factory for identity keys. After the wrapped insert runs, it reads the
 * last identity value through the session's transaction and stores it in the id field, converted
 * to that field's type.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    using System;
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils;
    using Rallevex.Utils.Data;

    internal sealed class IdentityEntityInserterFactory : Decorate<IDmoInserterFactory>, IDmoInserterFactory
    {
        private readonly IDmoFieldInfo mIDField;

        public IdentityEntityInserterFactory(IDmoInserterFactory baseFactory, IDmoFieldInfo idField)
            : base(baseFactory)
        {
            mIDField = idField;
        }

        public IDmoObjectTask CreateInserter(object dmoObject)
        {
            var inner = Inner.CreateInserter(dmoObject);
            return new Inserter(inner, mIDField);
        }

        private sealed class Inserter : ObjectTaskDecorate<IDmoObjectTask>, IDmoObjectTask
        {
            private readonly IDmoFieldInfo mIDField;

            public Inserter(IDmoObjectTask baseInserter, IDmoFieldInfo idField)
                : base(baseInserter)
            {
                PCheck.IsNotNullA(idField, "idField");

                mIDField = idField;
            }

            public void Execute(IDmoSessionService session)
            {
                PCheck.IsNotNullA(session, "session");

                // The insert must run first, since the identity value exists only after the row is
                // written.
                Inner.Execute(session);
                SqlExecutor sql = SqlDom.Build(new LastIdentityDom(), session);
                // Runs on session.Transaction.SqlUtil, the connection the insert used, and
                // converts the scalar to the field's declared type before setting it.
                mIDField.SetValue(DmoObject, Converter.ChangeType(sql.ExecuteScaler(session.Transaction.SqlUtil), mIDField.FieldType));
            }
        }
    }
}
