/*
 * Reads table, column and primary-key metadata from the schema rowsets of an OLE DB connection and
 * builds a Dictionary of TableDef objects. ParseTables(ISqlUtil) first gets the user table names
 * through GetTables. Parse then queries the Tables rowset again for each name and adds a TableDef
 * per returned row. ParseTableColumns fills each table's columns and then calls SetColIsKey to
 * mark key columns. The provider's DATA_TYPE codes are mapped to OleDbType through the private
 * DBTYPEENUM in GetColType, and the ISqlUtil passed in must be an OleDbSqlUtil, because both entry
 * paths cast it to reach its connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// Holds only the DBMS kind given to the constructor; every parse keeps its state in locals and
    /// in the Dictionary built for that call.
    /// </summary>
    internal sealed class OleDbParser : DictionaryParser
    {
        /// <summary>
        /// Returned as-is by DBMS; none of the static parsing methods read it.
        /// </summary>
        private readonly DbmsType mDBMS;

        /// <summary>
        /// Each call builds a fresh Dictionary and returns only its table collection; only the
        /// userTable flag is requested, so no views are listed.
        /// </summary>
        public override NamePairCollection<TableDef> ParseTables(ISqlUtil sqlUtil)
        {
            return Parse(sqlUtil, GetTables(sqlUtil, TableType.userTable)).Tables;
        }

        /// <summary>
        /// Runs one schema query per flag set in type, tables first and then views, so a combined
        /// flag returns both name lists joined in that order; with neither flag set the result is
        /// an empty array.
        /// </summary>
        private static string[] GetTables(ISqlUtil sqlUtil, TableType type)
        {
            List<string> list = new List<string>();
            // Throws InvalidCastException if sqlUtil is any other ISqlUtil implementation.
            OleDbConnection oleDbConnection = ((OleDbSqlUtil)sqlUtil).Connection;
            if ((type & TableType.userTable) != TableType.None)
            {
                ParseTables(oleDbConnection, list, "TABLE");
            }
            if ((type & TableType.userView) != TableType.None)
            {
                ParseTables(oleDbConnection, list, "VIEW");
            }
            return list.ToArray();
        }

        private static void ParseTables(OleDbConnection con, ICollection<string> result, string schemaType)
        {
            // The restrictions filter the Tables rowset by catalog, schema, table name and table
            // type, and null leaves a position unfiltered, so only the table type is constrained
            // here.
            DataTable oleDbSchemaTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
            {
                null,
                null,
                null,
                schemaType
            });

            foreach (DataRow dataRow in oleDbSchemaTable.Rows)
            {
                // A row with a null TABLE_NAME adds an empty string instead of being skipped.
                result.Add(SafeGetString(dataRow, "TABLE_NAME"));
            }
        }

        public OleDbParser(DbmsType dbms)
        {
            this.mDBMS = dbms;
        }

        /// <summary>
        /// Adds each TableDef to dict before reading its columns. On the first row without a
        /// TABLE_NAME it throws ApplicationException, which leaves Parse, so the caller gets no
        /// dictionary at all.
        /// </summary>
        private static void ParseTables(OleDbConnection con, Dictionary dict, DataTable tablesSchema)
        {
            foreach (DataRow dataRow in tablesSchema.Rows)
            {
                string text = SafeGetString(dataRow, "DESCRIPTION");
                string text2 = SafeGetString(dataRow, "TABLE_NAME");
                if (text2.Length == 0)
                {
                    throw new ApplicationException("解析表信息时遇到错误，无法获得表名");
                }
                TableDef tableDef = new TableDef(text2);
                // DESCRIPTION becomes the display name only when it is present and non-empty;
                // otherwise DisplayName is left untouched.
                if (text.Length != 0)
                {
                    tableDef.DisplayName = text;
                }
                dict.Tables.Add(tableDef);
                OleDbParser.ParseTableColumns(con, tableDef);
            }
        }

        /// <summary>
        /// Both DBNull and null become an empty string, which is why callers test Length instead of
        /// checking for null; a non-string value throws InvalidCastException.
        /// </summary>
        private static string SafeGetString(DataRow row, string field)
        {
            object obj = row[field];
            if (obj == DBNull.Value || obj == null)
            {
                return string.Empty;
            }
            return (string)obj;
        }

        /// <summary>
        /// Sends one Tables query per name, restricted by exact name and type TABLE, so a name that
        /// matches nothing adds no table and a repeated name is queried again.
        /// </summary>
        private static Dictionary Parse(ISqlUtil sqlUtil, string[] tables)
        {
            OleDbConnection oleDbConnection = ((OleDbSqlUtil)sqlUtil).Connection;
            Dictionary dictionary = new Dictionary();
            string[] array = tables;
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                OleDbParser.ParseTables(oleDbConnection, dictionary, oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
				{
					null,
					null,
					text,
					"TABLE"
				}));
            }
            return dictionary;
        }

        private static void ParseTableColumns(OleDbConnection con, TableDef table)
        {
            // The table name sits in the third restriction slot and the column name slot stays
            // null, so every column of the table is returned.
            DataTable oleDbSchemaTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[]
            {
                null,
                null,
                table.PhyName,
                null
            });
            // Sized by row count so that columns can be placed by position rather than by the
            // order the rows arrive in.
            ColumnDef[] array = new ColumnDef[oleDbSchemaTable.Rows.Count];
            foreach (DataRow dataRow in oleDbSchemaTable.Rows)
            {
                string text = SafeGetString(dataRow, "COLUMN_NAME");
                string text2 = SafeGetString(dataRow, "DESCRIPTION");
                if (text.Length == 0)
                {
                    throw new ApplicationException("解析字段信息时错误，无法解析字段名, Tables: " + table.PhyName);
                }
                MetaType metaType = MetaType.CreateDefault(GetColType(dataRow));
                if (metaType.IsBinType || metaType.IsCharType)
                {
                    // A missing CHARACTER_MAXIMUM_LENGTH becomes length 0.
                    metaType.Length = SafeToInt(dataRow["CHARACTER_MAXIMUM_LENGTH"], 0);
                }
                if (metaType.IsNumberType)
                {
                    // Precision and scale are set only for number types; a missing value becomes
                    // 0.
                    metaType.Precision = SafeToByte(dataRow["NUMERIC_PRECISION"], 0);
                    metaType.Scale = SafeToByte(dataRow["NUMERIC_SCALE"], 0);
                }
                ColumnDef columnDef = new ColumnDef(text, metaType);
                if (text2.Length != 0)
                {
                    columnDef.DisplayName = text2;
                }
                // ORDINAL_POSITION must be boxed as a long for this unboxing cast, and positions
                // must run from 1 to n with no gaps, so for a three-column table positions 1, 2
                // and 3 land in indices 0, 1 and 2.
                int num = (int)((long)dataRow["ORDINAL_POSITION"]) - 1;
                // Checked only in debug builds; in a release build a second row with the same
                // position overwrites the earlier column.
                Debug.Assert(array[num] == null);
                array[num] = columnDef;
                // IS_NULLABLE must be a boxed bool; a DBNull here throws InvalidCastException.
                columnDef.AllowNull = ((bool)dataRow["IS_NULLABLE"]);
            }
            ColumnDef[] array2 = array;
            // Copies the columns in ordinal order, so table.Columns follows column position
            // whatever order the rowset used.
            for (int i = 0; i < array2.Length; i++)
            {
                ColumnDef columnDef = array2[i];
                table.Columns.Add(columnDef);
            }
            // Runs only after every column of the table has been added.
            SetColIsKey(con, table);
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for values above 255, which aborts the parse of
        /// the whole table.
        /// </summary>
        private static byte SafeToByte(object obj, byte defValue)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return defValue;
            }
            return Convert.ToByte(obj);
        }

        /// <summary>
        /// defValue is a byte widened to int; the only caller passes 0.
        /// </summary>
        private static int SafeToInt(object obj, byte defValue)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return defValue;
            }
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// DATA_TYPE must be boxed as an int for the unboxing cast. A missing value, EMPTY, NULL
        /// and any code that matches no case all map to VarWChar, for example 15, 137, or a base
        /// type combined with the ARRAY, BYREF or VECTOR bit, such as 8195.
        /// </summary>
        private static OleDbType GetColType(DataRow row)
        {
            if (row["DATA_TYPE"] == DBNull.Value || row["DATA_TYPE"] == null)
            {
                return OleDbType.VarWChar;
            }
            switch ((OleDbParser.DBTYPEENUM)((int)row["DATA_TYPE"]))
            {
                case OleDbParser.DBTYPEENUM.DBTYPE_EMPTY:
                case OleDbParser.DBTYPEENUM.DBTYPE_NULL:
                    return OleDbType.VarWChar;
                case OleDbParser.DBTYPEENUM.DBTYPE_I2:
                    return OleDbType.SmallInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_I4:
                    return OleDbType.Integer;
                case OleDbParser.DBTYPEENUM.DBTYPE_R4:
                    return OleDbType.Single;
                case OleDbParser.DBTYPEENUM.DBTYPE_R8:
                    return OleDbType.Double;
                case OleDbParser.DBTYPEENUM.DBTYPE_CY:
                    return OleDbType.Currency;
                case OleDbParser.DBTYPEENUM.DBTYPE_DATE:
                    return OleDbType.Date;
                case OleDbParser.DBTYPEENUM.DBTYPE_BSTR:
                    return OleDbType.BSTR;
                case OleDbParser.DBTYPEENUM.DBTYPE_STR:
                    return OleDbType.Char;
                case OleDbParser.DBTYPEENUM.DBTYPE_WSTR:
                    return OleDbType.WChar;
                // These codes throw ApplicationException with the enum member name appended, for
                // example NUMERIC (131) or DBTIMESTAMP (135), so a single such column stops the
                // whole parse.
                case OleDbParser.DBTYPEENUM.DBTYPE_IDISPATCH:
                case OleDbParser.DBTYPEENUM.DBTYPE_ERROR:
                case OleDbParser.DBTYPEENUM.DBTYPE_IUNKNOWN:
                case OleDbParser.DBTYPEENUM.DBTYPE_FILETIME:
                case OleDbParser.DBTYPEENUM.DBTYPE_NUMERIC:
                case OleDbParser.DBTYPEENUM.DBTYPE_UDT:
                case OleDbParser.DBTYPEENUM.DBTYPE_DBDATE:
                case OleDbParser.DBTYPEENUM.DBTYPE_DBTIME:
                case OleDbParser.DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                case OleDbParser.DBTYPEENUM.DBTYPE_HCHAPTER:
                case OleDbParser.DBTYPEENUM.DBTYPE_PROPVARIANT:
                case OleDbParser.DBTYPEENUM.DBTYPE_VARNUMERIC:
                case OleDbParser.DBTYPEENUM.DBTYPE_VECTOR:
                case OleDbParser.DBTYPEENUM.DBTYPE_ARRAY:
                case OleDbParser.DBTYPEENUM.DBTYPE_BYREF:
                case OleDbParser.DBTYPEENUM.DBTYPE_RESERVED:
                    throw new ApplicationException("不支持的数据类型" + (OleDbParser.DBTYPEENUM)(int)row["DATA_TYPE"]);
                case OleDbParser.DBTYPEENUM.DBTYPE_BOOL:
                    return OleDbType.Boolean;
                case OleDbParser.DBTYPEENUM.DBTYPE_VARIANT:
                    return OleDbType.Variant;
                case OleDbParser.DBTYPEENUM.DBTYPE_DECIMAL:
                    return OleDbType.Decimal;
                case OleDbParser.DBTYPEENUM.DBTYPE_UI1:
                    return OleDbType.UnsignedTinyInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_I1:
                    return OleDbType.TinyInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_UI2:
                    return OleDbType.UnsignedSmallInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_UI4:
                    return OleDbType.UnsignedInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_I8:
                    return OleDbType.BigInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_UI8:
                    return OleDbType.UnsignedBigInt;
                case OleDbParser.DBTYPEENUM.DBTYPE_GUID:
                    return OleDbType.Guid;
                case OleDbParser.DBTYPEENUM.DBTYPE_BYTES:
                    return OleDbType.Binary;
            }
            return OleDbType.VarWChar;
        }

        private static void SetColIsKey(OleDbConnection con, TableDef table)
        {
            // Restricts the Primary_Keys rowset by table name in its third slot; catalog and
            // schema stay unfiltered.
            DataTable oleDbSchemaTable = con.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[]
            {
                null,
                null,
                table.PhyName
            });

            // Calls CreateOrAddPrimarKey once for each key-column row, so a composite key makes
            // one call per column; rows with an empty COLUMN_NAME are skipped, and a table without
            // a key is left unchanged.
            foreach (DataRow dataRow in oleDbSchemaTable.Rows)
            {
                string text = SafeGetString(dataRow, "COLUMN_NAME");
                if (text.Length > 0)
                {
                    table.CreateOrAddPrimarKey(text, null, true);
                }
            }
        }

        /// <summary>
        /// Always reports OleDb, whatever DBMS was given to the constructor.
        /// </summary>
        public override DbProviderType DbProvider
        {
            get
            {
                return DbProviderType.OleDb;
            }
        }

        public override DbmsType DBMS
        {
            get
            {
                return this.mDBMS;
            }
        }

        /// <summary>
        /// Members without an explicit value continue from the member before them: EMPTY through
        /// DECIMAL are 0 to 14, UI4 through UI8 are 19 to 21 after UI2 = 18, STR through HCHAPTER
        /// are 129 to 136 after BYTES = 128, and VARNUMERIC is 139. Declaration order differs from
        /// numeric order, so a new member inserted between implicit ones shifts every value after
        /// it.
        /// </summary>
        private enum DBTYPEENUM
        {
            DBTYPE_EMPTY,
            DBTYPE_NULL,
            DBTYPE_I2,
            DBTYPE_I4,
            DBTYPE_R4,
            DBTYPE_R8,
            DBTYPE_CY,
            DBTYPE_DATE,
            DBTYPE_BSTR,
            DBTYPE_IDISPATCH,
            DBTYPE_ERROR,
            DBTYPE_BOOL,
            DBTYPE_VARIANT,
            DBTYPE_IUNKNOWN,
            DBTYPE_DECIMAL,
            DBTYPE_UI1 = 17,
            DBTYPE_ARRAY = 8192,
            DBTYPE_BYREF = 16384,
            DBTYPE_I1 = 16,
            DBTYPE_UI2 = 18,
            DBTYPE_UI4,
            DBTYPE_I8,
            DBTYPE_UI8,
            DBTYPE_GUID = 72,
            DBTYPE_VECTOR = 4096,
            DBTYPE_FILETIME = 64,
            DBTYPE_RESERVED = 32768,
            DBTYPE_BYTES = 128,
            DBTYPE_STR,
            DBTYPE_WSTR,
            DBTYPE_NUMERIC,
            DBTYPE_UDT,
            DBTYPE_DBDATE,
            DBTYPE_DBTIME,
            DBTYPE_DBTIMESTAMP,
            DBTYPE_HCHAPTER,
            DBTYPE_PROPVARIANT = 138,
            DBTYPE_VARNUMERIC
        }
    }
}
