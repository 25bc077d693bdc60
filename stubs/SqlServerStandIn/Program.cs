// Stand-in for Microsoft SQL Server, backed by SQLite. It is not SQL Server: it speaks only the part of
// TDS that System.Data.SqlClient uses for SQLScriptDBTool (PRELOGIN, LOGIN7, begin/commit/rollback,
// SQL batches) and runs every batch it receives on a SQLite database file, one connection per client.
// Usage: SqlServerStandIn [port, 1433] [database file, standin.db]; it listens on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            var databaseFile = args.Length > 1 ? args[1] : "standin.db";
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in (SQLite " + databaseFile + ") listening on 127.0.0.1," + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, databaseFile)).Start();
            }
        }

        private static void Serve(TcpClient client, string databaseFile)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var connection = new SqliteConnection("Data Source=" + databaseFile))
            {
                connection.Open();
                SqliteTransaction transaction = null;
                long transactionId = 0;
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new BinaryWriter(new MemoryStream());
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: VERSION and ENCRYPTION (not supported), then their data
                                reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                                break;
                            case 0x10: // LOGIN7
                                var programName = Encoding.Unicode.GetBytes("SQLite");
                                reply.Write((byte)0xAD);
                                reply.Write((ushort)(10 + programName.Length));
                                reply.Write(new byte[] { 1, 0x74, 0, 0, 0x04, (byte)(programName.Length / 2) });
                                reply.Write(programName);
                                reply.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                                WriteDone(reply, 0, 0);
                                break;
                            case 0x0E: // transaction manager request
                                var request = BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0));
                                var descriptor = BitConverter.GetBytes(request == 5 ? ++transactionId : transactionId);
                                if (request == 5)
                                {
                                    transaction = connection.BeginTransaction();
                                    WriteEnvChange(reply, 8, descriptor, new byte[0]);
                                }
                                else
                                {
                                    if (request == 7)
                                        transaction.Commit();
                                    else
                                        transaction.Rollback();
                                    transaction.Dispose();
                                    transaction = null;
                                    WriteEnvChange(reply, (byte)(request == 7 ? 9 : 10), new byte[0], descriptor);
                                }
                                WriteDone(reply, 0, 0);
                                break;
                            case 0x01: // SQL batch
                                var headersLength = BitConverter.ToInt32(message, 0);
                                try
                                {
                                    using (var command = connection.CreateCommand())
                                    {
                                        command.Transaction = transaction;
                                        // The batch text goes to SQLite as it is, with no
                                        // translation, so T-SQL that SQLite does not accept fails
                                        // here although SQL Server would run it.
                                        command.CommandText = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
                                        WriteDone(reply, 0x10, Math.Max(command.ExecuteNonQuery(), 0));
                                    }
                                }
                                catch (SqliteException exception)
                                {
                                    WriteError(reply, exception);
                                    WriteDone(reply, 0x02, 0);
                                }
                                break;
                        }
                        WriteMessage(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    // a client that closes the connection leaves nothing open
                    if (transaction != null)
                        transaction.Dispose();
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    type = 0;
                    return null;
                }
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static void WriteMessage(Stream stream, byte[] message)
        {
            var offset = 0;
            do
            {
                var length = Math.Min(4088, message.Length - offset);
                var last = offset + length == message.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                stream.Write(message, offset, length);
                offset += length;
            } while (offset < message.Length);
        }

        private static void WriteDone(BinaryWriter reply, ushort status, long rowCount)
        {
            reply.Write((byte)0xFD);
            reply.Write(status);
            reply.Write((ushort)0);
            reply.Write(rowCount);
        }

        private static void WriteEnvChange(BinaryWriter reply, byte type, byte[] newValue, byte[] oldValue)
        {
            reply.Write((byte)0xE3);
            reply.Write((ushort)(3 + newValue.Length + oldValue.Length));
            reply.Write(type);
            reply.Write((byte)newValue.Length);
            reply.Write(newValue);
            reply.Write((byte)oldValue.Length);
            reply.Write(oldValue);
        }

        private static void WriteError(BinaryWriter reply, SqliteException exception)
        {
            var message = Encoding.Unicode.GetBytes(exception.Message);
            var server = Encoding.Unicode.GetBytes(Environment.MachineName);
            reply.Write((byte)0xAA);
            reply.Write((ushort)(14 + message.Length + server.Length));
            reply.Write(exception.SqliteErrorCode);
            reply.Write(new byte[] { 1, 16 });
            reply.Write((ushort)(message.Length / 2));
            reply.Write(message);
            reply.Write((byte)(server.Length / 2));
            reply.Write(server);
            reply.Write((byte)0);
            reply.Write(1);
        }
    }
}
