// Stand-in for Microsoft SQL Server, which cannot run here. It listens on loopback, speaks the
// part of TDS that System.Data.SqlClient uses in this project and hands each statement to SQLite.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStub
    {
        private static readonly byte[] g_collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Regex g_top = new Regex(@"^\s*select\s+top\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly TcpListener m_listener;
        private readonly string m_connectionString;

        public SqlServerStub(int port)
        {
            this.m_listener = new TcpListener(IPAddress.Loopback, port);
            // Each stub instance gets a new SQLite file, so data lasts only as long as that file
            // and is shared by every client of this instance.
            this.m_connectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db") + ";Pooling=False";
        }

        public void Start()
        {
            this.m_listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = this.m_listener.AcceptTcpClient();
                    new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                using (BinaryReader reader = new BinaryReader(stream))
                using (SqliteConnection db = new SqliteConnection(this.m_connectionString))
                {
                    client.NoDelay = true;
                    db.Open();
                    SqliteTransaction tran = null;
                    byte[] body;

                    while ((body = Read(reader)) != null)
                    {
                        MemoryStream output = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(output, Encoding.Unicode);
                        int pos = body[0] < 0x10 ? 1 + BitConverter.ToInt32(body, 1) : 1;

                        if (body[0] == 0x12)
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 0x0F, 0, 0x07, 0xD0, 0, 0, 2 });
                        else if (body[0] == 0x10)
                            Login(w);
                        else if (body[0] == 0x0E)
                            tran = Transaction(w, db, tran, body[pos]);
                        else
                        {
                            SqliteCommand cmd = db.CreateCommand();
                            cmd.Transaction = tran;
                            if (body[0] == 0x01)
                                cmd.CommandText = Encoding.Unicode.GetString(body, pos, body.Length - pos);
                            else
                                ReadRpc(cmd, new BinaryReader(new MemoryStream(body, pos + 6, body.Length - pos - 6), Encoding.Unicode));
                            // SQLite has no select top, so only a top at the very start of the
                            // statement is rewritten to limit; a top in a subquery or after other
                            // text reaches SQLite unchanged, whereas SQL Server accepts it
                            // anywhere.
                            cmd.CommandText = g_top.Replace(cmd.CommandText, "select $2 limit $1");
                            Execute(w, cmd, body[0] == 0x03);
                        }
                        Write(stream, output.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or sent what is not read here: drop the connection.
            }
        }

        /// <summary>
        /// Reads one message: its type, then its packets' bodies.
        /// </summary>
        private static byte[] Read(BinaryReader r)
        {
            MemoryStream body = new MemoryStream();
            byte[] header;

            do
            {
                if ((header = r.ReadBytes(8)).Length < 8)
                    return null;
                if (body.Length == 0)
                    body.WriteByte(header[0]);
                body.Write(r.ReadBytes((header[2] << 8 | header[3]) - 8));
            } while ((header[1] & 0x01) == 0);

            return body.ToArray();
        }

        private static void Write(Stream stream, byte[] body)
        {
            for (int offset = 0, id = 1; offset < body.Length; id++)
            {
                int size = Math.Min(4088, body.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size == body.Length ? 1 : 0);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = (byte)id;
                Array.Copy(body, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
        }

        private static void Login(BinaryWriter w)
        {
            const string program = "SqlServerStub";
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
            w.Write(g_collation);
            w.Write(new byte[] { 0, 0xAD, (byte)(10 + 2 * program.Length), 0, 1, 0x74, 0, 0, 4, (byte)program.Length });
            w.Write(program.ToCharArray());
            w.Write(new byte[] { 0x0F, 0, 0x07, 0xD0 });
            WriteDone(w, 0xFD, 0, 0, 0);
        }

        /// <summary>
        /// Begins (5), commits (7) or rolls back (8) the connection's transaction.
        /// </summary>
        private static SqliteTransaction Transaction(BinaryWriter w, SqliteConnection db, SqliteTransaction tran, byte request)
        {
            if (request == 5)
                w.Write(new byte[] { 0xE3, 11, 0, 8, 8, 1, 0, 0, 0, 0, 0, 0, 0, 0 });
            else
            {
                if (request == 7)
                    tran.Commit();
                else
                    tran.Rollback();
                w.Write(new byte[] { 0xE3, 11, 0, (byte)(request == 7 ? 9 : 10), 0, 8, 1, 0, 0, 0, 0, 0, 0, 0 });
            }
            WriteDone(w, 0xFD, 0, 0, 0);
            return request == 5 ? db.BeginTransaction() : null;
        }

        /// <summary>
        /// Reads an sp_executesql call: the statement, the declarations, then the named values.
        /// </summary>
        private static void ReadRpc(SqliteCommand cmd, BinaryReader r)
        {
            for (int index = 0; r.BaseStream.Position < r.BaseStream.Length; index++)
            {
                string name = new string(r.ReadChars(r.ReadByte()));
                // The parameter status byte is skipped, so output parameters never get values
                // back, unlike SQL Server.
                r.ReadByte();
                object value = ReadValue(r);

                if (index == 0)
                    cmd.CommandText = (string)value;
                else if (index > 1)
                    cmd.Parameters.AddWithValue(name, value);
            }
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();

            if (type == 0xE7)
            {
                r.ReadBytes(7);
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? (object)DBNull.Value : new string(r.ReadChars(length / 2));
            }

            r.ReadByte();
            byte size = r.ReadByte();

            if (size == 0)
                return DBNull.Value;
            if (type == 0x68)
                return r.ReadByte() != 0;
            if (type == 0x6D)
                return r.ReadDouble();
            if (type == 0x6F)
                return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
            return size == 4 ? (object)r.ReadInt32() : r.ReadInt64();
        }

        private static void Execute(BinaryWriter w, SqliteCommand cmd, bool rpc)
        {
            try
            {
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    do
                    {
                        if (r.FieldCount > 0)
                            WriteResult(w, r, rpc ? (byte)0xFF : (byte)0xFD);
                    } while (r.NextResult());

                    WriteDone(w, rpc ? (byte)0xFE : (byte)0xFD, (ushort)(r.RecordsAffected < 0 ? 0 : 0x10), 0, Math.Max(r.RecordsAffected, 0));
                }
            }
            catch (Exception e)
            {
                w.Flush();
                w.BaseStream.SetLength(0);
                // Output written before the error is discarded, and every error is sent with
                // number 50000 and severity 16 and SQLite's message text, whereas SQL Server
                // reports its own error number and message, so SqlException.Number here is always
                // 50000.
                w.Write((byte)0xAA);
                w.Write((ushort)(14 + 2 * e.Message.Length));
                w.Write(50000);
                w.Write(new byte[] { 1, 16 });
                w.Write((ushort)e.Message.Length);
                w.Write(e.Message.ToCharArray());
                w.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
                WriteDone(w, 0xFD, 0x02, 0, 0);
            }
        }

        private static void WriteResult(BinaryWriter w, SqliteDataReader r, byte done)
        {
            byte[] types = new byte[r.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)types.Length);

            for (int i = 0; i < types.Length; i++)
            {
                string name = r.GetDataTypeName(i).ToUpperInvariant();
                // Only these SQLite type names keep a numeric or date type; any other column, such
                // as decimal or bit, reaches the client as nvarchar text, unlike SQL Server.
                types[i] = name == "INT" || name == "INTEGER" ? (byte)4 : name == "BIGINT" ? (byte)8
                    : name == "REAL" || name == "FLOAT" ? (byte)0x6D : name == "DATETIME" ? (byte)0x6F : (byte)0xE7;
                w.Write(0);
                w.Write((ushort)1);
                if (types[i] == 0xE7)
                {
                    w.Write(new byte[] { 0xE7, 0x40, 0x1F });
                    w.Write(g_collation);
                }
                else
                    w.Write(new byte[] { types[i] < 0x10 ? (byte)0x26 : types[i], Math.Min(types[i], (byte)8) });
                w.Write((byte)r.GetName(i).Length);
                w.Write(r.GetName(i).ToCharArray());
            }

            long rows = 0;
            for (; r.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                    WriteValue(w, r, i, types[i]);
            }
            WriteDone(w, done, 0x11, 0xC1, rows);
        }

        private static void WriteValue(BinaryWriter w, SqliteDataReader r, int i, byte type)
        {
            if (type == 0xE7)
            {
                string value = r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture);
                w.Write((ushort)(value == null ? 0xFFFF : 2 * value.Length));
                w.Write((value ?? "").ToCharArray());
            }
            else if (r.IsDBNull(i))
                w.Write((byte)0);
            else
            {
                w.Write(type == 4 ? type : (byte)8);
                if (type == 0x6F)
                {
                    DateTime value = r.GetDateTime(i);
                    w.Write((int)(value.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Round(value.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else if (type == 0x6D)
                    w.Write(r.GetDouble(i));
                else if (type == 4)
                    w.Write(r.GetInt32(i));
                else
                    w.Write(r.GetInt64(i));
            }
        }

        private static void WriteDone(BinaryWriter w, byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }
    }
}
