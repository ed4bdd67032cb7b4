/*
 * Converts a DFDataTable to and from a JSON object with "_meta", "rows" and "sumrow" keys. Column
 * metadata is written as an array of RpcPropertyMeta objects through the "/sbin/RpcPropertyMeta"
 * type. Each row is written as an array of cell values encoded by its column's field type name,
 * and the sum row is written the same way when the table has one. When reading, "_meta" must come
 * before "rows" or "sumrow". On_Meta creates the columns and parses their converters into
 * mColTypes, which the row readers then index by cell position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Json;
using Rallevex.JsonRpc.Client.Data;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class TableRpcType : IRpcType {
        private readonly JsonRpcClient mClient;

        public TableRpcType(JsonRpcClient client) {
            mClient = client;
        }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            var adapter = new TableAdapter(mClient);
            JsonHelper.ReadObject(reader, adapter);
            return adapter.Result;
        }

        public void ToJson(JsonWriter writer, object val) {
            var table = (DFDataTable)val;

            writer.BeginObject();
            {
                // Columns go first so that a reader handling keys in order has the converters
                // before any row.
                WriteColumns(writer, table.Columns);
                WriteRows(writer, table);
                if (table.HasSumRow) {
                    writer.WriteName("sumrow");
                    WriteRow(writer, table.Columns, table.SumRow);
                }
            }
            writer.EndObject();
        }

        private void WriteRows(JsonWriter writer, DFDataTable table) {
            // An empty table omits "rows", and a table without columns omits "_meta" (see
            // WriteColumns), so a reader sees those keys absent.
            if (table.Rows.IsEmpty())
                return;

            writer.WriteName("rows");
            JsonHelper.WriteArray(writer, table.Rows,
                (w, r) => WriteRow(w, table.Columns, r));
        }

        private void WriteRow(JsonWriter writer, IList<DFDataColumn> columns, DFDataRow row) {
            // Cells are written by column position: with columns [Name, Qty], row[0] uses Name's
            // type and row[1] uses Qty's. The row needs one cell per column.
            JsonHelper.WriteArray(writer, columns.Count,
                (w, i) => Helper.ToJson(mClient, columns[i].FieldRpcType, writer, row[i]));
        }

        private void WriteColumns(JsonWriter writer, IList<DFDataColumn> columns) {
            if (columns.IsEmpty())
                return;

            writer.WriteName("_meta");
            JsonHelper.WriteArray(writer, columns, WriteColumn);
        }

        private void WriteColumn(JsonWriter writer, DFDataColumn column) {
            // The default value is null, so the RpcPropertyMeta writer leaves "defaultvalue" out
            // for every column.
            var prop = new RpcPropertyMeta(column.Name, column.FieldRpcType, null);
            Helper.ToJson(mClient, "/sbin/RpcPropertyMeta", writer, prop);
        }
        #endregion

        public Type Type {
            get { return typeof(DFDataTable); }
        }

        public object Pro1DefaultValue {
            get { throw new NotSupportedException(); }
        }

        sealed class TableAdapter : JsonHelper.IReadObjectAdapter {
            private readonly JsonRpcClient mClient;
            /// <summary>
            /// Set by On_Meta and null until then, which ColTypes turns into an error.
            /// </summary>
            IList<IRpcType> mColTypes;

            /// <summary>
            /// Created before any key is read, so an object with no keys reads as an empty table.
            /// </summary>
            public readonly DFDataTable Result = new DFDataTable();

            public TableAdapter(JsonRpcClient client) {
                mClient = client;
            }

            private void On_Meta(ForwardReader reader) {
                var metas = ReadMeta(reader);
                // The converter list and the columns are built from the same metas list, so index
                // i of mColTypes matches column i.
                mColTypes = metas.Select(x => mClient.Parse(x.Type)).ToList();
                CreateColumns(Result, metas);
            }

            private void OnRows(ForwardReader reader) {
                ReadRows(ColTypes, reader, Result);
            }

            private void OnSumRow(ForwardReader reader) {
                ReadRow(ColTypes, reader, Result.SumRow);
            }

            public Action<ForwardReader> GetHandler(string key) {
                switch (key) {
                    case "_meta":
                        return On_Meta;
                    case "rows":
                        return OnRows;
                    case "sumrow":
                        return OnSumRow;
                    default:
                        return null;
                }
            }

            private IList<IRpcType> ColTypes {
                get {
                    if (mColTypes == null) {
                        // Guards both OnRows and OnSumRow. For example,
                        // {"rows":[...],"_meta":[...]} throws here because rows arrive before the
                        // metadata.
                        throw new JsonRpcException("'_meta' field must before 'rows'");
                    }
                    return mColTypes;
                }
            }

            private IList<RpcPropertyMeta> ReadMeta(ForwardReader reader) {
                // Each element goes through the registered RpcPropertyMeta converter, the same one
                // WriteColumn uses for writing.
                var cols = JsonHelper.ReadArray(reader, r => (RpcPropertyMeta)Helper.FromJson(mClient, "/sbin/RpcPropertyMeta", r)).ToList();
                return cols;
            }

            private static void CreateColumns(
                DFDataTable table, IEnumerable<RpcPropertyMeta> props) {
                foreach (var p in props) {
                    table.Columns.Add(CreateColumn(p));
                }
            }

            private static DFDataColumn CreateColumn(RpcPropertyMeta prop) {
                return new DFDataColumn(prop.Name, prop.Type);
            }

            private static void ReadRows(IList<IRpcType> dataTypes, ForwardReader reader, DFDataTable result) {
                JsonHelper.ReadArray(reader, (r, i) => {
                    // NewRow is called once per JSON element, and that row's cells are then filled
                    // by ReadRow.
                    var row = result.Rows.NewRow();
                    ReadRow(dataTypes, r, row);
                });
            }

            private static void ReadRow(IList<IRpcType> colTypes, ForwardReader reader, DFDataRow row) {
                JsonHelper.ReadArray(reader, (r, i) => {
                    // Cell i is decoded with column i's converter and stored at the same position
                    // in the row.
                    row[i] = colTypes[i].FromJson(r);
                });
            }
        }
    }
}
