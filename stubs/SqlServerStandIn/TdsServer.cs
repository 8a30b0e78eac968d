// Stand-in for Microsoft SQL Server: the TDS listener. Speaks as much of the protocol as System.Data.SqlClient
// needs (pre-login without encryption, SQL login, SQL batches, sp_executesql, transaction requests, attention)
// and hands each request to the connection's ISession.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts loopback TCP connections without end, giving each one a background thread, its own
    /// session and an spid counting up from 51. TdsConnection reads whole messages, dispatches them
    /// by type to that session and sends the reply built in a TdsWriter, split into packets at the
    /// size chosen at login.
    /// </summary>
    public static class TdsServer
    {
        public static void Run(string dbPath, int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port);
            int spid = 50;
            while (true)
            {
                TdsConnection connection = new TdsConnection(listener.AcceptTcpClient(), dbPath, Interlocked.Increment(ref spid));
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }
    }

    sealed class TdsConnection
    {
        const byte SqlBatch = 1, Rpc = 3, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        /// <summary>
        /// Always answers that encryption is not supported, so TLS is never negotiated, unlike SQL
        /// Server, which can encrypt the login or the whole connection.
        /// </summary>
        static readonly byte[] PreLoginReply =
        {
            0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
            12, 0, 0x07, 0xD0, 0, 0, 2 /* ENCRYPT_NOT_SUP */, 0, 0
        };

        readonly TcpClient client;
        readonly Stream stream;
        readonly string dbPath;
        readonly int spid;
        ISession session;
        int packetSize = 4096, nextPacketSize = 4096;
        long transactionId;

        public TdsConnection(TcpClient client, string dbPath, int spid)
        {
            this.client = client;
            stream = client.GetStream();
            this.dbPath = dbPath;
            this.spid = spid;
            transactionId = (long)spid << 32;
        }

        public void Run()
        {
            try
            {
                using (client)
                using (session = Engine.Open(dbPath))
                {
                    byte type, status;
                    byte[] payload;
                    while ((payload = ReadMessage(out type, out status)) != null)
                    {
                        TdsWriter w = new TdsWriter();
                        try
                        {
                            if ((status & 0x18) != 0)
                            {
                                session.Reset();
                            }
                            Handle(type, payload, w);
                        }
                        catch (Exception e)
                        {
                            w = new TdsWriter();
                            w.Error(e is SqlErrorException se ? se.Number : 50000, e.Message);
                            w.Done(type == Rpc ? TdsWriter.DoneProc : TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
                        }
                        Send(w.ToArray());
                        packetSize = nextPacketSize;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        void Handle(byte type, byte[] payload, TdsWriter w)
        {
            switch (type)
            {
                case PreLogin:
                    w.Bytes(PreLoginReply);
                    break;
                case Login7:
                    TdsReader login = new TdsReader(payload);
                    // Only the database name is read here; user name and password are ignored, so
                    // every SQL login succeeds, unlike SQL Server, which checks the credentials.
                    login.Pos = 68;
                    int offset = login.U16(), length = login.U16();
                    login.Pos = offset;
                    string database = length > 0 ? login.Chars(length) : "master";
                    w.EnvChange(1, database, "master");
                    w.EnvChangeCollation();
                    w.EnvChange(2, "us_english", "");
                    w.LoginAck();
                    nextPacketSize = Math.Clamp(BitConverter.ToInt32(payload, 8), 512, 32767);
                    w.EnvChange(4, nextPacketSize.ToString(), "4096");
                    w.Done(TdsWriter.DoneToken, 0, 0, 0);
                    break;
                case SqlBatch:
                    w.Results(session.Execute(Encoding.Unicode.GetString(payload, BitConverter.ToInt32(payload, 0),
                        payload.Length - BitConverter.ToInt32(payload, 0)), new List<Parameter>()), false);
                    break;
                case Rpc:
                    List<Parameter> parameters;
                    string statement = ReadExecuteSql(new TdsReader(payload), out parameters);
                    w.Results(session.Execute(statement, parameters), true);
                    break;
                case TransactionManager:
                    TdsReader request = new TdsReader(payload);
                    request.Pos = request.I32();
                    int kind = request.U16();
                    // Only begin, commit and rollback requests are handled; any other transaction
                    // request fails, where SQL Server accepts more kinds.
                    if (kind == 5)
                    {
                        session.BeginTransaction();
                        w.EnvChange(8, BitConverter.GetBytes(++transactionId), new byte[0]);
                    }
                    else if (kind == 7 || kind == 8)
                    {
                        if (kind == 7)
                        {
                            session.Commit();
                        }
                        else if (session.InTransaction)
                        {
                            session.Rollback();
                        }
                        w.EnvChange((byte)(kind == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(transactionId));
                    }
                    else
                    {
                        throw new SqlErrorException("Unsupported transaction request " + kind + ".");
                    }
                    w.Done(TdsWriter.DoneToken, 0, 0, 0);
                    break;
                case Attention:
                    // Only acknowledges the attention with the DONE attention flag and cancels
                    // nothing, whereas SQL Server stops the request that is running.
                    w.Done(TdsWriter.DoneToken, 0x20, 0, 0);
                    break;
                default:
                    throw new SqlErrorException("Unsupported TDS message type " + type + ".");
            }
        }

        static string ReadExecuteSql(TdsReader r, out List<Parameter> parameters)
        {
            r.Pos = r.I32();
            int nameLength = r.U16();
            string name = nameLength == 0xFFFF ? "#" + r.U16() : r.Chars(nameLength);
            r.U16();
            // Only sp_executesql, by name or by its procedure id, is accepted as an RPC; SQL
            // Server would run any stored procedure that exists.
            if (name != "#10" && !name.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                throw new SqlErrorException("Could not find stored procedure '" + name + "'.", 2812);
            }
            parameters = new List<Parameter>();
            while (r.Pos < r.Data.Length && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFF)
            {
                parameters.Add(ReadParameter(r));
            }
            string statement = (string)parameters[0].Value;
            parameters.RemoveRange(0, Math.Min(2, parameters.Count));
            return statement;
        }

        static Parameter ReadParameter(TdsReader r)
        {
            Parameter p = new Parameter { Name = r.Chars(r.U8()) };
            if (!p.Name.StartsWith("@"))
            {
                p.Name = "@" + p.Name;
            }
            r.U8();
            byte type = r.U8();
            int length;
            // Only INTN, DATETIMN and NVARCHAR parameters are decoded here, and any other type
            // ends the request with an error, unlike SQL Server, which accepts many more parameter
            // types.
            switch (type)
            {
                case 0x26: // INTN
                    r.U8();
                    length = r.U8();
                    p.Type = length == 2 ? SqlType.SmallInt : SqlType.Int;
                    p.Value = length == 0 ? null : length == 2 ? (short)r.U16() : (object)r.I32();
                    break;
                case 0x6F: // DATETIMN
                    r.U8();
                    length = r.U8();
                    p.Type = SqlType.DateTime;
                    if (length == 8)
                    {
                        p.Value = new DateTime(1900, 1, 1).AddDays(r.I32()).AddMilliseconds(Math.Round((uint)r.I32() * 10 / 3.0));
                    }
                    break;
                case 0xE7: // NVARCHAR
                    bool isPlp = r.U16() == 0xFFFF;
                    r.Bytes(5);
                    p.Type = SqlType.NVarChar;
                    int size = isPlp ? 0 : r.U16();
                    byte[] bytes = isPlp ? r.Plp() : size == 0xFFFF ? null : r.Bytes(size);
                    if (bytes != null)
                    {
                        p.Value = Encoding.Unicode.GetString(bytes);
                    }
                    break;
                default:
                    throw new SqlErrorException("Unsupported parameter type 0x" + type.ToString("X2") + " for " + p.Name + ".");
            }
            return p;
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                if (message.Length == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        bool ReadFully(byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        void Send(byte[] data)
        {
            int chunk = packetSize - 8;
            byte packetId = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += chunk)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                if (last)
                {
                    break;
                }
            }
            stream.Flush();
        }
    }

    sealed class TdsReader
    {
        public readonly byte[] Data;
        public int Pos;

        public TdsReader(byte[] data)
        {
            Data = data;
        }

        public byte[] Bytes(int count)
        {
            byte[] result = new byte[count];
            Array.Copy(Data, Pos, result, 0, count);
            Pos += count;
            return result;
        }

        public byte U8() => Data[Pos++];
        public int U16() => U8() | U8() << 8;
        public int I32() => BitConverter.ToInt32(Bytes(4), 0);
        public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));

        public byte[] Plp()
        {
            if (BitConverter.ToUInt64(Data, Pos) == ulong.MaxValue)
            {
                Pos += 8;
                return null;
            }
            Pos += 8;
            MemoryStream result = new MemoryStream();
            for (int length; (length = I32()) != 0; )
            {
                result.Write(Bytes(length), 0, length);
            }
            return result.ToArray();
        }
    }
}
