/*
 * A disposable reader over query results: Read advances, the indexer gets columns by position, and
 * DQuery returns the source query.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public interface IDQDataReader : IDisposable {
        int FieldCount { get; }

        Boolean Read();

        int RecordsAffected { get; }

        Object this[int index] { get; }

        DQueryDom DQuery { get; }
    }
}
