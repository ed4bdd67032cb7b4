/*
 * Writes and reads a seekable database backup stream laid out as an ASCII signature, a decimal
 * format version, a BackupFileInfo block, a table catalog of name/offset pairs, and then each
 * table as a list of column definitions followed by a list of rows. DBBackupFileWriter writes the
 * header in its constructor and a placeholder catalog with -1 offsets in WriteTableCatelog. It
 * appends each table at the stream's end through BeginWriteTable, WriteRow and EndWriteTable, then
 * rewrites the catalog with the real offsets on Close. DBBackupFileReader checks the signature and
 * version, loads the catalog, rejects any -1 offset as an unfinished backup, and reads one table
 * at a time by seeking to its recorded offset.
 */
namespace Rallevex.EnterpriseServices.DBMaintains
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Rallevex.Utils;
    using Rallevex.Utils.IO;
    using Rallevex.Utils.Serialization;
    using System.Linq;
    using System.Data;
    /// <summary>
    /// 数据库备份文件格式
    /// 
    /// Magic number 27 bytes
    /// BackupFileVersion decimal
    /// fileInfo（ datetime, dbVersion, dbName)
    /// TableCatalog
    /// 
    /// COLUMN
    ///   ColLen ColName ColType(serialized)
    /// ROW
    ///   wrote by IBinaryWriter.Write(object[])
    /// 
    /// TableCatalog
    ///   count (TableName FilePointer)
    /// </summary>
    public sealed class DBBackupFileWriter : IDisposable
    {
        /// <summary>
        /// Written as ASCII, one byte per character, so its Length is also the byte length of the
        /// signature that the reader compares and that SetVersion skips.
        /// </summary>
        internal const string BackupFileDescription = "Rallevex DataBase Backup File\u001A";

        private Stream stream;
        /// <summary>
        /// Stream offset just past the header, where the catalog is written and later overwritten.
        /// It stays -1 until the constructor sets it, which writeFileHeader asserts.
        /// </summary>
        private readonly long tableCatelogPos = -1;

        internal const decimal BackupFileVersion = (decimal)1.0;
        /// <summary>
        /// Catalog order as passed to WriteTableCatelog; the catalog is written in this order, and
        /// only these names appear in it.
        /// </summary>
        private IList<string> tableCollection;
        private IDictionary<string, long> tableCatalog;
        private readonly RallevexBinaryWriter mWriter;

        public DBBackupFileWriter(BackupFileInfo fileInfo, string filename) :
            this(fileInfo, new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, 64 * 1024))
        {
        }

        public DBBackupFileWriter(BackupFileInfo fileInfo, Stream stream)
        {
            PCheck.IsNotNullA(stream, "stream");
            PCheck.Assert(stream.CanWrite);
            PCheck.Assert(stream.CanSeek);

            this.stream = stream;
            // The writer must exist before writeFileHeader runs, because the header's version and
            // file info go through it.
            mWriter = new RallevexBinaryWriter(stream);
            this.tableCatelogPos = writeFileHeader(fileInfo);
        }

        public void WriteTableCatelog(string[] tables)
        {
            // A second call would reset every recorded offset back to -1.
            PCheck.Assert(tableCatalog == null, "[DBBackupFileWriter] WriteTableCatelog()方法只能被调用一次");
            tableCatalog = new Dictionary<string, long>(tables.Length);
            tableCollection = new List<string>(tables);

            for (int i = 0; i < tables.Length; i++)
            {
                // -1 marks a table not yet written; if the backup stops before Close, the reader
                // sees it and refuses the file.
                tableCatalog[tables[i]] = -1;
            }

            writeTableCatelog();
        }

        public void Close()
        {
            if (stream != null)
            {
                // Requires WriteTableCatelog to have been called, since the catalog assertions
                // fail otherwise; this second write replaces the -1 placeholders with the offsets
                // BeginWriteTable stored.
                writeTableCatelog();
                stream.Flush();
                stream.Close();
            }
            stream = null;
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        public static void SetVersion(string file, decimal newDbVersion)
        {
            using (Stream stream = System.IO.File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // Reading the header here moves the stream, so the next step seeks back
                // explicitly.
                if (!DBBackupFileReader.IsDBBackupFile(stream))
                    throw new FormatException(string.Format("文件'{0}'不是数据库备份文件", file));
                RallevexBinaryReader reader = new RallevexBinaryReader(stream);
                RallevexBinaryWriter writer = new RallevexBinaryWriter(stream);

                // Positions just after the signature, then reads past the file version and one
                // string so the following decimal can be overwritten in place by the write below.
                stream.Seek(BackupFileDescription.Length, SeekOrigin.Begin);
                reader.ReadDecimal();
                reader.ReadString();
                writer.Write(newDbVersion);
            }
        }

        private long writeFileHeader(BackupFileInfo fileInfo)
        {
            PCheck.Assert(tableCatelogPos == -1);

            byte[] descriptionBytes = Encoding.ASCII.GetBytes(BackupFileDescription);
            stream.Write(descriptionBytes, 0, descriptionBytes.Length);

            mWriter.Write(BackupFileVersion);
            fileInfo.SaveToStream(mWriter);

            // The position after the file info becomes tableCatelogPos, so the catalog always
            // starts right after the header.
            return stream.Position;
        }

        private void writeTableCatelog()
        {
            PCheck.Assert(tableCatelogPos != -1, "[DBBackupFileWriter] 表头还没有写");
            PCheck.Assert(tableCatalog != null, "[DBBackupFileWriter] 表目录没有初始化");

            // Seeks back to the fixed catalog position on both calls, so the second write lands on
            // top of the first.
            stream.Seek(tableCatelogPos, SeekOrigin.Begin);

            mWriter.WriteListBegin();

            foreach (var tableName in tableCollection)
            {
                mWriter.NextElement();
                mWriter.Write(tableName);
                mWriter.Write(tableCatalog[tableName]);
            }

            mWriter.WriteListEnd();
        }

        private void writeTableColumnDefs(DataColumnDef[] columnDefs)
        {
            PCheck.Assert(stream != null);

            mWriter.WriteListBegin();
            foreach (var colDef in columnDefs)
            {
                mWriter.NextElement();
                mWriter.Write(colDef.Name);
                // The column type is stored as a binary-serialized byte array, which
                // readColumnDefs turns back into a Type.
                mWriter.Write(SerializeUtil.BinSerialize(colDef.Type));
            }

            mWriter.WriteListEnd();
        }

        public void BeginWriteTable(string name, DataColumnDef[] columns)
        {
            // Tables are always appended at the end, after the catalog and any earlier tables,
            // whatever position the last catalog rewrite left.
            stream.Seek(0, SeekOrigin.End);
            // The recorded offset points at the column definitions, which is where BeginRead seeks
            // on the reader side.
            tableCatalog[name] = stream.Position;    // remember pos
            writeTableColumnDefs(columns);

            // Opens the row list that WriteRow adds elements to and EndWriteTable closes; calls
            // must come in that order for each table.
            mWriter.WriteListBegin();
        }

        public void EndWriteTable()
        {
            mWriter.WriteListEnd();
        }

        public void WriteRow(object[] data)
        {
            mWriter.NextElement();
            mWriter.Write((Array)data);
        }
    }

    public class DBBackupFileReader : IDisposable
    {
        private readonly Stream mStream;
        private Dictionary<string, long> tableCatalog;
        private string curTable;
        private readonly RallevexBinaryReader reader;

        /// <summary>
        /// Stream position after the last read step; ReadNextRow compares it with the current
        /// position to detect seeks made between calls.
        /// </summary>
        private long lastPosition = long.MinValue;
        private readonly BackupFileInfo fileInfo;

        public DBBackupFileReader(string filename) :
            this(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024))
        {
        }

        public DBBackupFileReader(Stream stream)
        {
            PCheck.IsNotNullA(stream, "stream");
            PCheck.Assert(stream.CanRead);
            PCheck.Assert(stream.CanSeek);

            mStream = stream;
            // Reads the signature, version and file info from the current position, so the stream
            // must start at the beginning of the backup.
            decimal version = GetFileVersion(mStream, out fileInfo);
            if (version == (decimal)-1.0)
                throw new IOException("文件不是合法的备份文件。");
            // -1 is ruled out above, so any other version that is not 1.0 reaches this check.
            if (version != DBBackupFileWriter.BackupFileVersion)
                throw new NotSupportedException("备份文件的版本不支持，联系软件供应商更新软件。");

            reader = new RallevexBinaryReader(mStream);
            // The catalog follows the file info directly, so it is read from where GetFileVersion
            // left the stream.
            readTableCatalog();
        }

        public string[] GetTables()
        {
            return tableCatalog.Keys.ToArray();
        }

        public BackupFileInfo FileInfo
        {
            get { return fileInfo; }
        }
        /// <summary>
        /// 打开一张表，读取此表的列结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataColumnDef[] BeginRead(string tableName)
        {
            PCheck.IsNotNull(tableCatalog);
            if (!tableCatalog.ContainsKey(tableName))
                throw new ArgumentException("表" + tableName + "没有保存在备份文件里", "tableName");
            if (curTable != null)
                throw new InvalidOperationException("同一个时刻只能打开一个表进行读操作！");
            // An offset at or beyond the stream length means the table data was never fully
            // written.
            if (mStream.Length <= tableCatalog[tableName])
                throw new RallevexLibException("备份文件错误或者被意外截断");

            mStream.Seek(tableCatalog[tableName], SeekOrigin.Begin);
            DataColumnDef[] cols = readColumnDefs();
            reader.ReadListBegin();
            curTable = tableName;
            // Reading now sits at the first row, inside the row list opened above.
            lastPosition = mStream.Position;
            return cols;
        }

        public void EndRead()
        {
            if (curTable == null)
                throw new InvalidOperationException("目前没有打开任何表进行读操作！");
            curTable = null;
        }

        public object[] ReadNextRow()
        {
            PCheck.Assert(curTable != null, "目前没有打开任何表进行读操作！");
            // Seeks on the shared stream between BeginRead and EndRead would make the reader parse
            // rows from the wrong place.
            PCheck.Assert(lastPosition == mStream.Position, "在BeinRead/ReadNextRow/EndRead方法之间不允许对数据流进行操作！");
            try
            {
                if(reader.HasMoreElement())
                    return reader.ReadArray();
                // Consumes the row-list end marker and returns null, so callers loop until null,
                // for example two rows give row, row, null.
                reader.ReadListEnd();
                return null;
            }
            catch (Exception ex)
            {
                throw new RallevexLibException("读取数据遇到错误，大概位置：" + mStream.Position, ex);
            }
            finally
            {
                // Runs even when reading throws, so the position check on the next call matches
                // wherever the failed read stopped.
                lastPosition = mStream.Position;
            }
        }

        public void Close()
        {
            mStream.Close();
        }

        #region IDisposable ³ÉÔ±

        void IDisposable.Dispose()
        {
            Close();
        }

        #endregion

        private void readTableCatalog()
        {
            System.Diagnostics.Debug.Assert(tableCatalog == null);

            tableCatalog = new Dictionary<string, long>();

            reader.ReadListBegin();
            while (reader.HasMoreElement()) 
            {
                string tableName = reader.ReadString();
                long pos = reader.ReadInt64();
                // A -1 offset survives only if the writer's Close never rewrote the catalog.
                if (pos == -1)
                    throw new RallevexLibException("不是完整的备份文件。原因：备份操作没有执行完毕");
                tableCatalog.Add(tableName, pos);
            }
            reader.ReadListEnd();
        }

        private DataColumnDef[] readColumnDefs()
        {
            List<DataColumnDef> cols = new List<DataColumnDef>();

            reader.ReadListBegin();
            while (reader.HasMoreElement())
            {
                // Each element holds a name string and then the serialized Type bytes, in the
                // order writeTableColumnDefs wrote them.
                cols.Add(new DataColumnDef(
                    reader.ReadString(),
                    (Type)SerializeUtil.BinDeserializeValue(reader.ReadByteArray())));
            }
            reader.ReadListEnd();
            return cols.ToArray();
        }

        /// <param name="stream"></param>
        /// <returns>-1.0 version is invalid<br/>
        /// 1.0 version is valid
        /// </returns>
        public static decimal GetFileVersion(Stream stream, out BackupFileInfo fileInfo)
        {
            PCheck.IsNotNullA(stream, "stream");

            // On a mismatch the stream is left just past the signature bytes and fileInfo is null.
            if (ValidDesc(stream))
            {
                RallevexBinaryReader reader = new RallevexBinaryReader(stream);
                decimal result = reader.ReadDecimal();
                fileInfo = BackupFileInfo.ReadFromStream(reader);
                return result;
            }
            fileInfo = null;
            return (decimal)-1.0;
        }

        private static bool ValidDesc(Stream stream)
        {
            // One byte per signature character, compared against each character cast to a byte.
            byte[] bytes = new byte[DBBackupFileWriter.BackupFileDescription.Length];
            stream.Read(bytes, 0, bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != (byte)DBBackupFileWriter.BackupFileDescription[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsDBBackupFile(Stream stream)
        {
            BackupFileInfo fileInfo;
            // Any readable version counts, because only a failed signature yields -1, so this does
            // not check against the supported version.
            return GetFileVersion(stream, out fileInfo) > 0;
        }
    }

    

    
}
