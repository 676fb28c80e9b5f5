// A small stand-in for SQL Server, which these machines can't have. It listens on 127.0.0.1, speaks enough
// TDS 7.4 for System.Data.SqlClient (pre-login with no encryption, login, SQL batch) and runs each batch on
// the SQLite database <folder>/<database>.db, where <database> is the one the connection string names.
// Rows come back with their column names and types (integer, real, text, null); a failing statement
// comes back as a SQL error carrying SQLite's message.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Servers
{
    public class SqlServerStandIn : IDisposable
    {
        private const int PacketSize = 4096;
        private readonly TcpListener listener;
        private readonly string folder;

        public SqlServerStandIn(int port, string folder)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            SqliteConnection database = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] message;
                    byte type;
                    while ((message = Receive(stream, out type)) != null)
                    {
                        var answer = new BinaryWriter(new MemoryStream());
                        if (type == 0x12)
                            PreLogin(answer);
                        else if (type == 0x10)
                            database = Login(message, answer);
                        else if (type == 0x01)
                            Batch(database, message, answer);
                        else
                            Done(answer, 0x20, 0);  // an attention, acknowledged
                        Send(stream, ((MemoryStream)answer.BaseStream).ToArray());
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
            finally
            {
                database?.Dispose();
            }
        }

        private static byte[] Receive(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>Sends a tabular result, split into packets.</summary>
        private static void Send(Stream stream, byte[] data)
        {
            byte id = 1;
            int at = 0;
            do
            {
                int size = Math.Min(PacketSize - 8, data.Length - at);
                bool last = at + size == data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, id++, 0 }, 0, 8);
                stream.Write(data, at, size);
                at += size;
            } while (at < data.Length);
        }

        /// <summary>Version 15.0.2000, and encryption not supported, so the client encrypts nothing.</summary>
        private static void PreLogin(BinaryWriter w)
        {
            w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
        }

        /// <summary>
        /// Unlike SQL Server, the login's user name and password are never checked. Only the
        /// database name, found through the offset and length at bytes 68 and 70, is used.
        /// </summary>
        private SqliteConnection Login(byte[] login, BinaryWriter w)
        {
            string name = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), 2 * BitConverter.ToUInt16(login, 70));
            var database = new SqliteConnection("Data Source=" + Path.Combine(folder, name + ".db") + ";Mode=ReadWrite");
            try
            {
                database.Open();
            }
            catch (SqliteException e)
            {
                Error(w, 4060, string.Format("Cannot open database \"{0}\" requested by the login. {1}", name, e.Message));
                Done(w, 0x02, 0);
                return null;
            }
            Token(w, 0xE3, t =>
            {
                t.Write((byte)1);
                BVarChar(t, name);
                BVarChar(t, "master");
            });
            Token(w, 0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0, 0, 0x04 });
                BVarChar(t, "SQLite stand-in");
                t.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            Done(w, 0, 0);
            return database;
        }

        private static void Batch(SqliteConnection database, byte[] batch, BinaryWriter w)
        {
            int headers = BitConverter.ToInt32(batch, 0);
            string sql = Encoding.Unicode.GetString(batch, headers, batch.Length - headers);
            try
            {
                using (var command = new SqliteCommand(sql, database))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        string[] declared = Enumerable.Range(0, reader.FieldCount).Select(i => Declared(reader, i)).ToArray();
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            rows.Add(values);
                        }
                        Result(w, reader, declared, rows);
                    } while (reader.NextResult());
                    Done(w, 0x10, Math.Max(reader.RecordsAffected, 0));
                }
            }
            catch (SqliteException e)
            {
                // A failing statement throws away everything already written for the batch,
                // including results of earlier statements. SQL Server sends those results ahead of
                // the error.
                w.BaseStream.SetLength(0);
                // The error number is SQLite's error code, not a SQL Server error number, so
                // SqlException.Number will not match SQL Server's numbers. The class is always 16.
                Error(w, e.SqliteErrorCode, e.Message);
                Done(w, 0x02, 0);
            }
        }

        private static string Declared(SqliteDataReader reader, int column)
        {
            try
            {
                return reader.GetDataTypeName(column).ToUpperInvariant();
            }
            catch (InvalidOperationException)
            {
                return "";
            }
        }

        /// <summary>Column metadata, the rows and their count. 'i' is bigint, 'r' float, 't' nvarchar.</summary>
        private static void Result(BinaryWriter w, SqliteDataReader reader, string[] declared, List<object[]> rows)
        {
            var kinds = new char[declared.Length];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                // Only bigint, float and nvarchar(4000) are reported. The type comes from the
                // values actually returned, or from the declared type when every value is null.
                // SQL Server reports each column's declared type, such as int, decimal or
                // datetime.
                var seen = rows.Select(r => r[i]).Where(v => v != DBNull.Value).Select(v => v is long ? 'i' : v is double ? 'r' : 't').Distinct().ToList();
                if (seen.Count == 0)
                    kinds[i] = declared[i].Contains("INT") ? 'i' : declared[i].Contains("REAL") || declared[i].Contains("FLOA") || declared[i].Contains("DOUB") ? 'r' : 't';
                else
                    kinds[i] = seen.Count == 1 ? seen[0] : seen.Contains('t') ? 't' : 'r';
                w.Write(0u);
                w.Write((ushort)0x0001);  // nullable
                if (kinds[i] == 't')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });  // Latin1_General_CI_AS
                }
                else
                    w.Write(new byte[] { (byte)(kinds[i] == 'i' ? 0x26 : 0x6D), 8 });
                BVarChar(w, reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    if (row[i] == DBNull.Value)
                        w.Write(kinds[i] == 't' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                    else if (kinds[i] == 'i')
                    {
                        w.Write((byte)8);
                        w.Write((long)row[i]);
                    }
                    else if (kinds[i] == 'r')
                    {
                        w.Write((byte)8);
                        w.Write(Convert.ToDouble(row[i]));
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                }
            }
            Done(w, 0x11, rows.Count);
        }

        private static void Error(BinaryWriter w, int number, string message)
        {
            Token(w, 0xAA, t =>
            {
                t.Write(number);
                t.Write((byte)1);   // state
                t.Write((byte)16);  // class: an error the user can fix
                t.Write((ushort)message.Length);
                t.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(t, "SQLite stand-in");
                BVarChar(t, "");
                t.Write(1);
            });
        }

        private static void Done(BinaryWriter w, ushort status, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }

        /// <summary>A token whose body is preceded by its length.</summary>
        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            var t = new BinaryWriter(new MemoryStream());
            body(t);
            w.Write(token);
            w.Write((ushort)t.BaseStream.Length);
            w.Write(((MemoryStream)t.BaseStream).ToArray());
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
