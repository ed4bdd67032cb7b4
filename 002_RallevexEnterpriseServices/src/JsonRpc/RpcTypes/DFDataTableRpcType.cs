/*
 * Converts a DFDataTable to and from a JSON object with up to three keys. "_meta" holds the column
 * list, "rows" holds an array of rows, and "sumrow" holds a single row; each row is a positional
 * array with one cell per column. Reading builds the columns first, then derives one IRpcType per
 * column from its field type, and decodes every cell with the type at its index. Writing derives
 * the same per-column types as RpcPropertyMeta and leaves out any key whose part is empty. Cells
 * are matched by index, so "_meta" must come before "rows" and "sumrow" in the input.
 */
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class DFDataTableRpcType : IRpcType {
    public Type Type {
      get { return typeof(DFDataTable); }
    }

    public string TypeString {
      get { return "table"; }
    }

    public object FromJson(ForwardReader reader) {
      return JsonHelper.ReadObject(reader, new Adapter());
    }

    /// <summary>
    /// Fills one DFDataTable as keys arrive; mRpcTypes stays null until onMeta sets it, and
    /// ReadCell indexes it by column position.
    /// </summary>
    private sealed class Adapter : JsonHelper.IReadObjectAdapter<DFDataTable> {
      private readonly DFDataTable mResult = new DFDataTable();
      private List<IRpcType> mRpcTypes;

      public DFDataTable Result {
        get { return mResult; }
      }

      public Action<ForwardReader, string> GetHandler(string key) {
        switch (key) {
          case "_meta":
            return onMeta;
          case "rows":
            return onRows;
          case "sumrow":
            return onSumRow;
          default:
            return null;
        }
      }

      private void onSumRow(ForwardReader reader, string key) {
        Eat(JsonHelper.ReadArrayWithIdx(reader, (r, idx) => ReadCell(r, idx, mResult.SumRow)));
      }

      /// <summary>
      /// Counting walks the sequence so the per-element callbacks run for their side effects; the
      /// count itself is discarded.
      /// </summary>
      private static void Eat<T>(IEnumerable<T> iterables) {
        iterables.Count();
      }

      private void onRows(ForwardReader reader, string key) {
        Eat(JsonHelper.ReadArray(reader, ReadRow));
      }

      /// <summary>
      /// NewRow supplies the row, which is then filled cell by cell; the method returns null
      /// because the row is reached through mResult, not through the array's results.
      /// </summary>
      private object ReadRow(ForwardReader reader) {
        var row = mResult.Rows.NewRow();
        Eat(JsonHelper.ReadArrayWithIdx(reader, (r, idx) => ReadCell(r, idx, row)));
        return null;
      }

      /// <summary>
      /// The index idx picks both the column's RpcType and the cell, so a row with more cells than
      /// columns fails at mRpcTypes[idx].
      /// </summary>
      private object ReadCell(ForwardReader reader, int idx, DFDataRow row) {
        row[idx] = mRpcTypes[idx].FromJson(reader);
        return null;
      }

      private void onMeta(ForwardReader reader, string key) {
        mResult.Columns.EAddRange(JsonHelper.ReadArray(reader, ReadColumn));
        // One RpcType per column, in column order, built the same way ToMeta builds it on the
        // writing side.
        mRpcTypes = (from x in mResult.Columns
                                select RpcType.Parse(((IDFFieldCore)x).FieldType.NeedDotNetType())).ToList();
      }

      private static IDFDataColumn ReadColumn(ForwardReader reader) {
        return JsonHelper.ReadObject(reader, new ColumnAdapter());
      }

      /// <summary>
      /// Builds a column from "name" and "type"; both are required, and a "defaultvalue" key
      /// rejects the request with 400.
      /// </summary>
      private sealed class ColumnAdapter : JsonHelper.IReadObjectAdapter<IDFDataColumn> {
        private string mName;
        private Type mType;

        public IDFDataColumn Result {
          get {
            if (mName == null || mType == null) {
              throw new RequestFormatException(400);
            }
            return new DFCustomDataColumn(mName, mType);
          }
        }

        public Action<ForwardReader, string> GetHandler(string key) {
          switch (key) {
            case "name":
              return this.onName;
            case "type":
              return this.onType;
            case "defaultvalue":
              return onDefaultValue;
            default:
              return null;
          }
        }

        private static void onDefaultValue(ForwardReader reader, string key) {
          throw new RequestFormatException(400);
        }

        private void onType(ForwardReader reader, string key) {
          // Reads the current token as a string and maps it to a .NET type through
          // ParseSimpleTypeString.
          mType = RpcTypeString.ParseSimpleTypeString((string)reader.Value);
        }

        private void onName(ForwardReader reader, string key) {
          mName = (string)reader.Value;
        }
      }
    }

    public void ToJson(JsonWriter writer, object val) {
      var resultTable = (DFDataTable)val;
      // Per-column name and RpcType, reused for the meta header and for every row, so each cell is
      // encoded by its own column's type.
      var metaList = (from x in resultTable.Columns
                      select ToMeta(x)).ToArray();

      writer.BeginObject();
      // Empty parts are left out: a table with no columns, no rows and no sum row writes just {}.
      if (resultTable.Columns.Count > 0) {
        WriteMeta(writer, metaList);
      }
      if (resultTable.Rows.Count != 0) {
        WriteRows(writer, metaList, resultTable.Rows);
      }
      if (resultTable.HasSumRow) {
        WriteSumRow(writer, metaList, resultTable.SumRow);
      }
      writer.EndObject();
    }

    private static void WriteSumRow(JsonWriter writer, RpcPropertyMeta[] metaList, DFDataRow sumRow) {
      writer.WriteName("sumrow");
      WriteRow(writer, metaList, sumRow);
    }

    private static void WriteRows(JsonWriter writer, RpcPropertyMeta[] metaList, IEnumerable<DFDataRow> rows) {
      writer.WriteName("rows");
      JsonHelper.WriteArray(writer, rows, (w, x) => WriteRow(w, metaList, x));
    }

    private static void WriteMeta(JsonWriter writer, IEnumerable<RpcPropertyMeta> metaList) {
      writer.WriteName("_meta");
      JsonHelper.WriteArray(writer, metaList, RpcPropertyMetaRpcType.Default);
    }

    private static void WriteRow(JsonWriter writer, RpcPropertyMeta[] metaList, DFDataRow row) {
      // Writes exactly one cell per column, encoding row[i] with column i's type; for example,
      // three columns give [a,b,c].
      JsonHelper.WriteArray(writer, metaList.Count(), (w, i) => metaList[i].Type.ToJson(w, row[i]));
    }

    private static RpcPropertyMeta ToMeta(IDFDataColumn col) {
      Type dotNetType = ((IDFFieldCore)col).FieldType.NeedDotNetType();
      return new RpcPropertyMeta(col.Name, RpcType.Parse(dotNetType));
    }
  }
}
