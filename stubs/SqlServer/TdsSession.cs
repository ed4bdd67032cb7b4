// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    /// <summary>
    /// One client connection: reads TDS messages and answers them.
    /// </summary>
    internal sealed class TdsSession
    {
        private const int DoneMore = 0x01;
        private const int DoneError = 0x02;

        private readonly Server mServer;
        private readonly TcpClient mClient;
        private Stream mStream;
        private long mNextTransactionId = 1;

        public TdsSession(Server server, TcpClient client)
        {
            mServer = server;
            mClient = client;
        }

        public Database Database { get; set; }

        /// <summary>The transaction descriptor, 0 outside a transaction.</summary>
        public long TransactionId { get; private set; }

        /// <summary>SET FMTONLY ON: selects return their columns only.</summary>
        public bool FmtOnly { get; set; }

        /// <summary>The table and columns of the INSERT BULK that the next bulk-load message fills.</summary>
        public BulkInsert PendingBulk { get; set; }

        public void Run()
        {
            try
            {
                mStream = mClient.GetStream();
                int status;
                int type;
                byte[] payload;
                while (ReadMessage(out type, out status, out payload))
                {
                    // A reset-connection flag only rolls back an open transaction; FmtOnly and
                    // PendingBulk keep their values, whereas SQL Server also resets session state
                    // such as SET options.
                    if ((status & 0x08) != 0 && TransactionId != 0)
                        Rollback();
                    TdsWriter w = new TdsWriter();
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(new TdsReader(payload), w); break;
                        case 0x01: Batch(new TdsReader(payload), w); break;
                        case 0x03: Rpc(new TdsReader(payload), w); break;
                        case 0x0E: TransactionRequest(new TdsReader(payload), w); break;
                        case 0x07: BulkLoad(new TdsReader(payload), w); break;
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default:
                            w.Error(50000, 16, "TDS message type " + type + " is not served by the stand-in");
                            w.Done(0xFD, DoneError, 0, 0);
                            break;
                    }
                    w.Send(mStream, 0x04);
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("session ended: " + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                try
                {
                    if (TransactionId != 0)
                        Rollback();
                }
                catch (Exception)
                {
                }
                mClient.Close();
            }
        }

        private bool ReadMessage(out int type, out int status, out byte[] payload)
        {
            MemoryStream ms = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            status = 0;
            payload = null;
            bool first = true;
            while (true)
            {
                if (!ReadFully(header, 8))
                    return false;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int len = (header[2] << 8) | header[3];
                byte[] body = new byte[len - 8];
                if (!ReadFully(body, body.Length))
                    return false;
                ms.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            payload = ms.ToArray();
            return true;
        }

        private bool ReadFully(byte[] buf, int count)
        {
            int pos = 0;
            while (pos < count)
            {
                int n = mStream.Read(buf, pos, count - pos);
                if (n <= 0)
                    return false;
                pos += n;
            }
            return true;
        }

        private void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
            int[] tokens = { 0, 1, 2, 3, 4 };
            int[] lengths = { 6, 1, 1, 4, 1 };
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Byte(tokens[i]);
                w.Byte(offset >> 8);
                w.Byte(offset);
                w.Byte(lengths[i] >> 8);
                w.Byte(lengths[i]);
                offset += lengths[i];
            }
            w.Byte(0xFF);
            w.Bytes(new byte[] { 11, 0, 0x08, 0x00, 0, 0 });
            w.Byte(2);
            w.Byte(0);
            w.Int(0);
            w.Byte(0);
        }

        private void Login(TdsReader r, TdsWriter w)
        {
            // Only the database name is taken from the login record; user name and password are
            // never read, so every login is accepted, unlike SQL Server, which authenticates it.
            r.Position = 68;
            int dbOffset = r.UShort();
            int dbLength = r.UShort();
            r.Position = dbOffset;
            string db = r.Unicode(dbLength);
            Database = mServer.GetDatabase(db);

            w.EnvChange(1, Database.Name, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(4, TdsWriter.PacketSize.ToString(), TdsWriter.PacketSize.ToString());
            string prog = "Microsoft SQL Server";
            w.Byte(0xAD);
            w.UShort(1 + 4 + 1 + prog.Length * 2 + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.BVarChar(prog);
            w.Bytes(new byte[] { 11, 0, 0x08, 0x00 });
            w.Done(0xFD, 0, 0, 0);
        }

        private void Batch(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            string sql = r.Unicode((r.Length() - r.Position) / 2);
            Database.ExecuteBatch(this, sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, false);
        }

        private void Rpc(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            while (!r.EOF)
            {
                int nameLength = r.UShort();
                string proc;
                if (nameLength == 0xFFFF)
                {
                    int id = r.UShort();
                    proc = id == 10 ? "sp_executesql" : "#" + id;
                }
                else
                    proc = r.Unicode(nameLength);
                r.UShort();

                List<string> names = new List<string>();
                List<object> values = new List<object>();
                while (!r.EOF && r.Peek() != 0x80 && r.Peek() != 0xFF)
                {
                    names.Add(r.BVarChar());
                    // The parameter status byte is skipped, so output parameters are handled as
                    // inputs and no value is sent back for them, unlike SQL Server, which returns
                    // them in RETURNVALUE tokens.
                    r.Byte();
                    TypeInfo t = r.ReadTypeInfo();
                    values.Add(r.ReadValue(t));
                }
                if (!r.EOF)
                    r.Byte();

                Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                string lower = proc.ToLowerInvariant();
                int start = lower == "sp_executesql" ? 2 : 0;
                for (int i = start; i < names.Count; i++)
                    parameters[names[i].StartsWith("@") ? names[i] : "@" + names[i]] = values[i];

                if (lower == "sp_executesql")
                    Database.ExecuteBatch(this, (string)values[0], parameters, w, true);
                else
                    Database.ExecuteProcedure(this, proc, parameters, w);
                // The return status is always 0, unlike SQL Server, which sends the procedure's
                // own return value.
                w.Byte(0x79);
                w.Int(0);
                w.Done(0xFE, r.EOF ? 0 : DoneMore, 0, 0);
            }
        }

        private void TransactionRequest(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int request = r.UShort();
            try
            {
                // Only begin, commit and rollback requests are served; others, such as save
                // transaction, get an error, whereas SQL Server serves them.
                if (request == 5)
                    BeginTransaction(w);
                else if (request == 7)
                    CommitTransaction(w);
                else if (request == 8)
                    RollbackTransaction(w);
                else
                    throw new SqlError(50000, "Transaction request " + request + " is not served by the stand-in");
                w.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 16, e.Message);
                w.Done(0xFD, DoneError, 0, 0);
            }
        }

        public void BeginTransaction(TdsWriter w)
        {
            // A second BEGIN is refused, whereas SQL Server nests transactions and counts them in
            // @@TRANCOUNT.
            if (TransactionId != 0)
                throw new SqlError(50000, "Nested transactions are not served by the stand-in");
            Database.Begin(this);
            TransactionId = mNextTransactionId++;
            w.EnvChange(8, BitConverter.GetBytes(TransactionId), new byte[0]);
        }

        public void CommitTransaction(TdsWriter w)
        {
            if (TransactionId == 0)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            byte[] old = BitConverter.GetBytes(TransactionId);
            Database.Commit(this);
            TransactionId = 0;
            w.EnvChange(9, new byte[0], old);
        }

        public void RollbackTransaction(TdsWriter w)
        {
            if (TransactionId == 0)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            byte[] old = BitConverter.GetBytes(TransactionId);
            Rollback();
            w.EnvChange(10, new byte[0], old);
        }

        private void Rollback()
        {
            Database.Rollback(this);
            TransactionId = 0;
        }

        private void BulkLoad(TdsReader r, TdsWriter w)
        {
            BulkInsert bulk = PendingBulk;
            PendingBulk = null;
            try
            {
                if (bulk == null)
                    throw new SqlError(50000, "Bulk load data without INSERT BULK");
                long count = Database.BulkLoad(this, bulk, r);
                w.Done(0xFD, 0x10, 0xF0, count);
            }
            catch (SqlError e)
            {
                w.Error(e.Number, 16, e.Message);
                w.Done(0xFD, DoneError, 0, 0);
            }
        }
    }
}
