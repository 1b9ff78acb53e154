// Stand-in for SQL Server, so that MelvaVik runs and is tested on a machine that has none.
// It listens on TCP on this machine and speaks only the part of TDS that System.Data.SqlClient
// uses here: PRELOGIN (answered with encryption not supported), LOGIN7 (every login is accepted)
// and SQL batches. Each batch's text goes as written to an in-memory SQLite database loaded from
// a seed file; its result set comes back with every column as NVARCHAR text, and SQLite's error
// comes back as an ERROR token.
// Usage: SqlServerStandIn PORT SEED_FILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Program
    {
        private const int PacketSize = 4096;

        // Latin1_General_CI_AS: LCID 0x0409, flags 0xD0, sort id 0x34.
        private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static SqliteConnection database;

        static void Main(string[] args)
        {
            database = new SqliteConnection("Data Source=:memory:");
            database.Open();
            SqliteCommand seed = database.CreateCommand();
            seed.CommandText = File.ReadAllText(args[1]);
            seed.ExecuteNonQuery();

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on localhost," + args[0]);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread serving = new Thread(delegate() { Serve(client); });
                serving.IsBackground = true;
                serving.Start();
            }
        }

        /// <summary>
        /// Answers one connection's messages until the client closes it. A pooled connection sends
        /// the reset flag in the header of its next batch; it is served like any other.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] message;

                try
                {
                    while (ReadMessage(stream, out type, out message))
                    {
                        switch (type)
                        {
                            case 0x12:
                                Send(stream, PreLoginResponse());
                                break;
                            case 0x10:
                                Send(stream, LoginResponse());
                                break;
                            case 0x01:
                                Send(stream, BatchResponse(message));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads packets up to the one whose status has the end-of-message bit; false when the
        /// client has closed the connection.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            message = null;

            do
            {
                if (!ReadExactly(stream, header, 8))
                    return false;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, body, body.Length))
                    return false;
                payload.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);

            message = payload.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Sends a reply as tabular-result packets, the last one marked end of message.
        /// </summary>
        private static void Send(Stream stream, byte[] reply)
        {
            int offset = 0;
            byte packetId = 1;

            do
            {
                int length = Math.Min(PacketSize - 8, reply.Length - offset);
                bool last = offset + length == reply.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(reply, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < reply.Length);
        }

        /// <summary>
        /// Options VERSION, ENCRYPTION (not supported, so the login is not wrapped in TLS),
        /// INSTOPT and MARS (off), each a 5-byte entry pointing at its value, then the terminator.
        /// </summary>
        private static byte[] PreLoginResponse()
        {
            byte[][] values = {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0x00 }
            };
            byte[] options = { 0x00, 0x01, 0x02, 0x04 };
            MemoryStream reply = new MemoryStream();
            int offset = options.Length * 5 + 1;

            for (int i = 0; i < options.Length; i++)
            {
                reply.WriteByte(options[i]);
                reply.Write(new byte[] { (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length }, 0, 4);
                offset += values[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (byte[] value in values)
                reply.Write(value, 0, value.Length);

            return reply.ToArray();
        }

        private static byte[] LoginResponse()
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);

            // LOGINACK: interface SQL, TDS 7.4 (high byte first), program name and version.
            Token(writer, 0xAD, delegate(BinaryWriter body)
            {
                body.Write((byte)0x01);
                body.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                WriteBVarchar(body, "SqlServerStandIn");
                body.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            WriteDone(writer, 0x0000, 0);

            return reply.ToArray();
        }

        /// <summary>
        /// Runs the batch's SQL text, which follows the ALL_HEADERS block, and answers with its
        /// result set (COLMETADATA, ROW tokens, DONE with the count) or with SQLite's error.
        /// </summary>
        private static byte[] BatchResponse(byte[] message)
        {
            int headersLength = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);

            lock (database)
            {
                try
                {
                    SqliteCommand command = database.CreateCommand();
                    command.CommandText = sql;

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        writer.Write((byte)0x81);
                        writer.Write((ushort)reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // User type, flags (nullable), NVARCHAR(4000) with its collation, name.
                            writer.Write(0);
                            writer.Write((ushort)0x0001);
                            writer.Write((byte)0xE7);
                            writer.Write((ushort)8000);
                            writer.Write(collation);
                            WriteBVarchar(writer, reader.GetName(i));
                        }

                        long rows = 0;
                        while (reader.Read())
                        {
                            writer.Write((byte)0xD1);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (reader.IsDBNull(i))
                                {
                                    writer.Write((ushort)0xFFFF);
                                }
                                else
                                {
                                    byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
                                    writer.Write((ushort)text.Length);
                                    writer.Write(text);
                                }
                            }
                            rows++;
                        }

                        WriteDone(writer, 0x0010, rows);
                    }
                }
                catch (SqliteException ex)
                {
                    reply.SetLength(0);
                    // ERROR: number, state, class 16 (so that SqlClient throws), message, server,
                    // procedure and line.
                    Token(writer, 0xAA, delegate(BinaryWriter body)
                    {
                        body.Write(50000);
                        body.Write((byte)1);
                        body.Write((byte)16);
                        body.Write((ushort)ex.Message.Length);
                        body.Write(Encoding.Unicode.GetBytes(ex.Message));
                        WriteBVarchar(body, "SqlServerStandIn");
                        WriteBVarchar(body, "");
                        body.Write(1);
                    });
                    WriteDone(writer, 0x0002, 0);
                }
            }

            return reply.ToArray();
        }

        /// <summary>
        /// Writes a token whose body is preceded by its length in bytes.
        /// </summary>
        private static void Token(BinaryWriter writer, byte type, Action<BinaryWriter> write)
        {
            MemoryStream body = new MemoryStream();
            write(new BinaryWriter(body));
            writer.Write(type);
            writer.Write((ushort)body.Length);
            writer.Write(body.ToArray());
        }

        private static void WriteDone(BinaryWriter writer, ushort status, long rows)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0x00C1);
            writer.Write(rows);
        }

        private static void WriteBVarchar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
