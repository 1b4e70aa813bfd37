// A stand-in for Microsoft SQL Server, made for StudentCenter's runs and tests: it is not SQL Server.
// It listens on 127.0.0.1, speaks the part of the TDS protocol that Mono's System.Data.SqlClient
// uses with DBO, and hands every statement to SQLite (TSql.cs rewrites the T-SQL that SQLite lacks).
// Usage: SqlServer PORT DATABASE_FILE SCHEMA_SQL DATA_SQL; the database file is made from the two
// scripts when it is missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = args[1], ForeignKeys = true, DefaultTimeout = 30, Pooling = false
            }.ToString();
            if (!File.Exists(args[1]))
            {
                using (var db = new SqliteConnection(connectionString))
                {
                    db.Open();
                    var tsql = new TSql(db);
                    foreach (string script in new[] { "PRAGMA journal_mode=WAL", File.ReadAllText(args[2]), File.ReadAllText(args[3]) })
                        tsql.Run(tsql.Rewrite(script));
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var session = new Session(listener.AcceptTcpClient(), connectionString);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    // One client connection, with a SQLite connection of its own; one message at a time.
    public class Session
    {
        const int PacketSize = 4096;
        // VERSION 15.0.2000 and ENCRYPTION_NOT_SUP
        static readonly byte[] PreLoginAnswer = { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2 };
        static long lastTransaction;
        readonly TcpClient client;
        readonly NetworkStream net;
        readonly SqliteConnection db;
        readonly TSql tsql;
        long transaction;

        public Session(TcpClient client, string connectionString)
        {
            this.client = client;
            net = client.GetStream();
            db = new SqliteConnection(connectionString);
            tsql = new TSql(db);
        }

        public void Run()
        {
            using (client)
            using (db)
            {
                try
                {
                    db.Open();
                    byte type;
                    byte[] message;
                    while ((message = Receive(out type)) != null)
                    {
                        var r = new BinaryReader(new MemoryStream(message));
                        var w = new Tokens();
                        try
                        {
                            if (type == 0x12) w.Write(PreLoginAnswer);
                            else if (type == 0x10) Login(w);
                            else
                            {
                                r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
                                if (type == 0x01) Execute(w, Encoding.Unicode.GetString(r.ReadBytes(message.Length)), null, 0xFD);
                                else if (type == 0x03) Rpc(r, w);
                                else if (type == 0x0E) Transaction(r.ReadUInt16(), w);
                                else throw new NotSupportedException("TDS message type " + type);
                            }
                        }
                        catch (Exception ex)
                        {
                            w.Clear();
                            w.Error(ex.Message);
                            w.Done(0xFD, 2, 0, 0);
                        }
                        Send(w.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("connection closed: " + ex.Message);
                }
            }
        }

        byte[] Receive(out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (net.ReadAtLeast(header, 8, false) < 8) return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                net.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        void Send(byte[] message)
        {
            int at = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(PacketSize - 8, message.Length - at);
                byte status = (byte)(at + n == message.Length ? 1 : 0);
                net.Write(new byte[] { 4, status, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                net.Write(message, at, n);
                at += n;
            } while (at < message.Length);
        }

        /// <summary>
        /// The login message is never read, so any user name, password and database are accepted;
        /// SQL Server authenticates the login and rejects a wrong password with an error.
        /// </summary>
        void Login(Tokens w)
        {
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 9, 4, 0xD0, 0, 0x34, 0 }); // collation
            var ack = new Tokens();
            ack.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            ack.BVarChar("StudentCenter SQL Server stand-in");
            ack.Write(new byte[] { 15, 0, 7, 0xD0 });
            w.Token(0xAD, ack);
            var packetSize = new Tokens();
            packetSize.Write((byte)4);
            packetSize.BVarChar(PacketSize.ToString());
            packetSize.BVarChar(PacketSize.ToString());
            w.Token(0xE3, packetSize);
            w.Done(0xFD, 0, 0, 0);
        }

        // sp_executesql: the SQL text, the declaration list, then the values by name
        void Rpc(BinaryReader r, Tokens w)
        {
            // The procedure named in the request is skipped and every RPC is run as sp_executesql,
            // taking the first value as the SQL text; SQL Server runs whichever procedure the
            // request names.
            r.ReadBytes(6); // 0xFFFF, the procedure's number, option flags
            var values = new List<object>();
            var parameters = new List<SqliteParameter>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = BVarChar(r);
                byte status = r.ReadByte();
                object value = Value(r);
                // a value marked DEFAULT (a null Value in the client) is not supplied
                if (values.Count >= 2 && (status & 2) == 0) parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
                values.Add(value);
            }
            Execute(w, (string)values[0], parameters, 0xFE);
        }

        void Execute(Tokens w, string sql, List<SqliteParameter> parameters, byte done)
        {
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = tsql.Rewrite(sql);
                if (parameters != null) cmd.Parameters.AddRange(parameters);
                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.FieldCount == 0) w.Done(done, 0x10, 0, rdr.RecordsAffected);
                    else w.Done(done, 0x10, 0xC1, w.Result(rdr));
                }
            }
        }

        /// <summary>
        /// Only begin, commit and rollback are handled and any other transaction request throws;
        /// SQL Server serves further transaction-manager requests.
        /// </summary>
        void Transaction(ushort request, Tokens w)
        {
            var change = new Tokens();
            if (request == 5)
            {
                tsql.Run("BEGIN");
                transaction = Interlocked.Increment(ref lastTransaction);
                change.Write(new byte[] { 8, 8 });
                change.Write(transaction);
                change.Write((byte)0);
            }
            else if (request == 7 || request == 8)
            {
                tsql.Run(request == 7 ? "COMMIT" : "ROLLBACK");
                change.Write(new byte[] { (byte)(request == 7 ? 9 : 10), 0, 8 });
                change.Write(transaction);
                transaction = 0;
            }
            else throw new NotSupportedException("transaction request " + request);
            w.Token(0xE3, change);
            w.Done(0xFD, 0, 0, 0);
        }

        static string BVarChar(BinaryReader r)
        {
            return Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
        }

        /// <summary>
        /// Only int, float, nvarchar and varbinary parameters are read and any other type throws,
        /// which the session answers as an error; SQL Server accepts further types such as bit or
        /// datetime.
        /// </summary>
        static object Value(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // int
                    r.ReadByte();
                    return r.ReadByte() == 0 ? null : (object)r.ReadInt32();
                case 0x6D: // float
                    r.ReadByte();
                    return r.ReadByte() == 0 ? null : (object)r.ReadDouble();
                case 0xE7: // nvarchar
                    bool plp = r.ReadUInt16() == 0xFFFF;
                    r.ReadBytes(5); // collation
                    byte[] text = plp ? Plp(r) : Short(r);
                    return text == null ? null : Encoding.Unicode.GetString(text);
                case 0xA5: // varbinary
                    return r.ReadUInt16() == 0xFFFF ? Plp(r) : Short(r);
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        static byte[] Short(BinaryReader r)
        {
            int n = r.ReadUInt16();
            return n == 0xFFFF ? null : r.ReadBytes(n);
        }

        static byte[] Plp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0; ) data.Write(r.ReadBytes(n));
            return data.ToArray();
        }
    }

    // An answer being built: a stream of TDS tokens.
    public class Tokens : BinaryWriter
    {
        public Tokens() : base(new MemoryStream()) { }

        public byte[] ToArray() { return ((MemoryStream)BaseStream).ToArray(); }

        public void Clear() { BaseStream.SetLength(0); }

        public void BVarChar(string s)
        {
            Write((byte)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        public void Token(byte token, Tokens body)
        {
            Write(token);
            Write((ushort)body.BaseStream.Length);
            Write(body.ToArray());
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Write(token);
            Write(status);
            Write(command);
            Write(count);
        }

        public void Error(string message)
        {
            var error = new Tokens();
            // Every error goes out as number 50000, state 1, class 16 with SQLite's message; SQL
            // Server sends the number, state and severity of the error that actually occurred.
            error.Write(50000);
            error.Write(new byte[] { 1, 16 }); // state, class
            error.Write((ushort)message.Length);
            error.Write(Encoding.Unicode.GetBytes(message));
            error.BVarChar("StudentCenter");
            error.BVarChar("");
            error.Write(0);
            Token(0xAA, error);
        }

        // COLMETADATA and the rows; each column's type is taken from the values SQLite returns
        public int Result(SqliteDataReader rdr)
        {
            var rows = new List<object[]>();
            while (rdr.Read())
            {
                var row = new object[rdr.FieldCount];
                rdr.GetValues(row);
                rows.Add(row);
            }
            var kinds = new char[rdr.FieldCount];
            Write((byte)0x81);
            Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                var found = rows.Select(row => row[i]).Where(v => v != DBNull.Value)
                    .Select(v => v is long ? 'i' : v is double ? 'f' : v is byte[] ? 'b' : 's').Distinct().ToList();
                // Column types follow the returned values, not the declared columns: a column of
                // only nulls becomes nvarchar, and a mix of integers and reals becomes float; SQL
                // Server describes each column by its declared type.
                kinds[i] = found.Contains('f') ? 'f' : found.DefaultIfEmpty('s').First();
                Write(0);          // user type
                Write((ushort)9);  // nullable
                if (kinds[i] == 'i') Write(new byte[] { 0x26, 4 });
                else if (kinds[i] == 'f') Write(new byte[] { 0x6D, 8 });
                else if (kinds[i] == 'b') Write(new byte[] { 0xA5, 0xFF, 0xFF });
                else Write(new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 }); // nvarchar(4000)
                BVarChar(rdr.GetName(i));
            }
            foreach (object[] row in rows)
            {
                Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++) Value(kinds[i], row[i]);
            }
            return rows.Count;
        }

        void Value(char kind, object v)
        {
            bool isNull = v == DBNull.Value;
            if (kind == 'b') Plp(isNull ? null : (byte[])v);
            else if (kind == 's' && isNull) Write((ushort)0xFFFF);
            else if (kind == 's')
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v));
                Write((ushort)text.Length);
                Write(text);
            }
            else if (isNull) Write((byte)0);
            else if (kind == 'i')
            {
                Write((byte)4);
                Write(Convert.ToInt32(v));
            }
            else
            {
                Write((byte)8);
                Write(Convert.ToDouble(v));
            }
        }

        void Plp(byte[] data)
        {
            if (data == null)
            {
                Write(ulong.MaxValue);
                return;
            }
            Write((ulong)data.Length);
            if (data.Length > 0)
            {
                Write(data.Length);
                Write(data);
            }
            Write(0);
        }
    }
}
