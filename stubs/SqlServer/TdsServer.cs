// Stand-in for Microsoft SQL Server, which these machines cannot run: the network side.
// A small TDS 7.4 server on 127.0.0.1 (MS-TDS) that System.Data.SqlClient talks to: PRELOGIN
// (encryption not supported), LOGIN7 (no sign-in check), SQL batches, RPC sp_executesql with
// nvarchar and table-valued parameters, and transaction begin/commit/rollback requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Database _database;
        private readonly TcpListener _listener;
        private long _nextTransaction;

        public TdsServer(Database database, int port)
        {
            _database = database;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private class Session
        {
            public long Transaction;
            public List<Action> Undo;
        }

        private void Serve(TcpClient client)
        {
            var session = new Session();
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (ReadMessage(stream, out byte type, out byte status, out byte[] payload))
                    {
                        // Status bit 0x08 asks for a connection reset. This stub only rolls back
                        // the open transaction's undo list, while SQL Server also resets the rest
                        // of the session state, such as temporary tables and SET options.
                        if ((status & 0x08) != 0)
                            Rollback(session);
                        var response = new TdsWriter();
                        switch (type)
                        {
                            case 0x12: PreLogin(response); break;
                            // The LOGIN7 payload is never read, so the database, language and
                            // packet size the client asks for are ignored and every login lands in
                            // master. SQL Server would switch to the requested database.
                            case 0x10: Login(response); break;
                            case 0x01: Batch(new TdsReader(payload), session, response); break;
                            case 0x03: Rpc(new TdsReader(payload), session, response); break;
                            case 0x0E: TransactionRequest(new TdsReader(payload), session, response); break;
                            case 0x06: response.Done(0xFD, 0x0020, 0); break;
                            default: throw new IOException("Unknown TDS message type " + type);
                        }
                        WritePackets(stream, response.ToArray());
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                Rollback(session);
            }
        }

        private static bool ReadMessage(Stream stream, out byte type, out byte status, out byte[] payload)
        {
            var message = new MemoryStream();
            type = status = 0;
            var header = new byte[8];
            do
            {
                if (!ReadExactly(stream, header, message.Length == 0 && type == 0))
                {
                    payload = null;
                    return false;
                }
                if (type == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                ReadExactly(stream, body, false);
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, bool endAllowed)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    if (endAllowed && read == 0)
                        return false;
                    throw new IOException("Connection closed");
                }
                read += count;
            }
            return true;
        }

        private static void WritePackets(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + length == message.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[5] = 0x33;
                packet[6] = packetId++;
                Array.Copy(message, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < message.Length);
        }

        private static void PreLogin(TdsWriter response)
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT, MARS (off); terminator 0xFF.
            var options = new (byte Token, byte[] Data)[]
            {
                (0x00, new byte[] { 16, 0, 0x10, 0x00, 0, 0 }), (0x01, new byte[] { 0x02 }), (0x02, new byte[] { 0x00 }), (0x04, new byte[] { 0x00 })
            };
            int offset = options.Length * 5 + 1;
            foreach (var (token, data) in options)
            {
                response.Byte(token);
                response.UShortBigEndian(offset);
                response.UShortBigEndian(data.Length);
                offset += data.Length;
            }
            response.Byte(0xFF);
            foreach (var (_, data) in options)
                response.Bytes(data);
        }

        private static void Login(TdsWriter response)
        {
            response.EnvChange(1, TdsWriter.BVarChar("master"), TdsWriter.BVarChar("master"));
            response.EnvChange(7, TdsWriter.BVarByte(Collation), TdsWriter.BVarByte(new byte[0]));
            response.EnvChange(2, TdsWriter.BVarChar("us_english"), TdsWriter.BVarChar(""));
            var loginAck = new TdsWriter();
            loginAck.Byte(1);
            loginAck.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            loginAck.Bytes(TdsWriter.BVarChar("Microsoft SQL Server"));
            loginAck.Bytes(new byte[] { 16, 0, 0x10, 0x00 });
            response.Byte(0xAD);
            response.UShort(loginAck.Length);
            response.Bytes(loginAck.ToArray());
            // The packet size is always announced as 4096, while SQL Server normally takes the
            // size the client requested at login.
            response.EnvChange(4, TdsWriter.BVarChar(PacketSize.ToString()), TdsWriter.BVarChar(PacketSize.ToString()));
            response.Done(0xFD, 0, 0);
        }

        private void Batch(TdsReader request, Session session, TdsWriter response)
        {
            request.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(request.Rest());
            Execute(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), session, response, 0xFD);
        }

        private void Rpc(TdsReader request, Session session, TdsWriter response)
        {
            request.SkipAllHeaders();
            int nameLength = request.UShort();
            // Only sp_executesql, given by name or as procedure id 10, is run. Any other stored
            // procedure gets error 2812 here, where SQL Server would execute it.
            bool executeSql = nameLength == 0xFFFF ? request.UShort() == 10 : request.String(nameLength * 2).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            request.UShort();
            var values = new List<(string Name, object Value)>();
            try
            {
                if (!executeSql)
                    throw new SqlError(2812, 16, "Could not find stored procedure.");
                while (!request.AtEnd)
                {
                    string name = request.BVarChar();
                    request.Byte();
                    values.Add((name, request.Parameter(_database)));
                }
            }
            catch (Exception ex)
            {
                response.Error(ex);
                response.Done(0xFE, 0x0002, 0);
                return;
            }
            // The second value, the parameter definition string, is dropped without being parsed.
            // Declared types and missing or extra parameters go unchecked, unlike in SQL Server.
            var parameters = values.Skip(2).ToDictionary(q => q.Name, q => q.Value, StringComparer.OrdinalIgnoreCase);
            if (Execute((string)values[0].Value, parameters, session, response, 0xFF))
                response.ReturnStatus(0);
            response.Done(0xFE, 0, 0);
        }

        private bool Execute(string sql, Dictionary<string, object> parameters, Session session, TdsWriter response, byte doneToken)
        {
            try
            {
                Result result = _database.Execute(sql, parameters, session.Undo ?? new List<Action>());
                if (result.Columns != null)
                {
                    response.ColumnMetadata(result.Columns);
                    foreach (object[] row in result.Rows)
                        response.Row(result.Columns, row);
                }
                response.Done(doneToken, 0x0010, result.RowCount);
                return true;
            }
            catch (Exception ex)
            {
                response.Error(ex);
                response.Done(doneToken, 0x0002, 0);
                return false;
            }
        }

        private void TransactionRequest(TdsReader request, Session session, TdsWriter response)
        {
            request.SkipAllHeaders();
            int requestType = request.UShort();
            byte[] descriptor = BitConverter.GetBytes(session.Transaction);
            switch (requestType)
            {
                case 5: // begin
                    Rollback(session);
                    session.Transaction = Interlocked.Increment(ref _nextTransaction);
                    session.Undo = new List<Action>();
                    response.EnvChange(8, TdsWriter.BVarByte(BitConverter.GetBytes(session.Transaction)), TdsWriter.BVarByte(new byte[0]));
                    break;
                case 7: // commit
                    session.Undo = null;
                    session.Transaction = 0;
                    response.EnvChange(9, TdsWriter.BVarByte(new byte[0]), TdsWriter.BVarByte(descriptor));
                    break;
                case 8: // rollback
                    Rollback(session);
                    response.EnvChange(10, TdsWriter.BVarByte(new byte[0]), TdsWriter.BVarByte(descriptor));
                    break;
                // Only begin, commit and rollback are handled. Other transaction manager requests
                // that SQL Server supports, such as save points or DTC requests, get error 40000
                // here.
                default:
                    response.Error(new SqlError(40000, 16, "Unsupported transaction manager request " + requestType));
                    response.Done(0xFD, 0x0002, 0);
                    return;
            }
            response.Done(0xFD, 0, 0);
        }

        private void Rollback(Session session)
        {
            if (session.Undo != null)
            {
                lock (_database.Sync)
                {
                    for (int i = session.Undo.Count - 1; i >= 0; i--)
                        session.Undo[i]();
                }
            }
            session.Undo = null;
            session.Transaction = 0;
        }

        private class TdsReader
        {
            private readonly byte[] _data;
            private int _position;

            public TdsReader(byte[] data)
            {
                _data = data;
            }

            public bool AtEnd => _position >= _data.Length;

            public byte Byte() => _data[_position++];

            public int UShort() => Byte() | (Byte() << 8);

            public uint UInt() => (uint)(UShort() | (UShort() << 16));

            public byte[] Bytes(int count)
            {
                var bytes = new byte[count];
                Array.Copy(_data, _position, bytes, 0, count);
                _position += count;
                return bytes;
            }

            public byte[] Rest() => Bytes(_data.Length - _position);

            public string String(int byteCount) => Encoding.Unicode.GetString(Bytes(byteCount));

            public string BVarChar() => String(Byte() * 2);

            public void SkipAllHeaders()
            {
                int length = (int)UInt();
                _position += length - 4;
            }

            // One RPC parameter: TYPE_INFO and value.
            public object Parameter(Database database)
            {
                byte type = Byte();
                return type == 0xF3 ? TableValue(database) : Value(type, TypeInfo(type));
            }

            private (int MaxLength, byte Scale) TypeInfo(byte type)
            {
                switch (type)
                {
                    case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                        int maxLength = UShort();
                        Bytes(5);
                        return (maxLength, 0);
                    case 0x63: case 0x23:
                        UInt();
                        Bytes(5);
                        return (0, 0);
                    case 0x26: case 0x68:
                        return (Byte(), 0);
                    case 0x6A: case 0x6C:
                        int length = Byte();
                        Byte();
                        return (length, Byte());
                    case 0x28:
                        return (0, 0);
                    default:
                        // SQL Server accepts many more parameter types than the character, text,
                        // integer, bit, decimal, date and table-valued ones read here. In this
                        // stub the rest fail with error 8016.
                        throw new SqlError(8016, 16, $"The incoming data type 0x{type:X2} is not supported by this server.");
                }
            }

            private object Value(byte type, (int MaxLength, byte Scale) info)
            {
                bool unicode = type == 0xE7 || type == 0xEF || type == 0x63;
                Encoding encoding = unicode ? Encoding.Unicode : Encoding.Latin1;
                switch (type)
                {
                    case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                        if (info.MaxLength == 0xFFFF)
                            return Plp(encoding);
                        int length = UShort();
                        return length == 0xFFFF ? null : encoding.GetString(Bytes(length));
                    case 0x63: case 0x23:
                        int textLength = (int)UInt();
                        return textLength == -1 ? null : encoding.GetString(Bytes(textLength));
                    case 0x26:
                        byte[] integer = Bytes(Byte());
                        switch (integer.Length)
                        {
                            case 0: return null;
                            case 1: return (long)integer[0];
                            case 2: return (long)BitConverter.ToInt16(integer, 0);
                            case 4: return (long)BitConverter.ToInt32(integer, 0);
                            default: return BitConverter.ToInt64(integer, 0);
                        }
                    case 0x68:
                        byte[] bit = Bytes(Byte());
                        return bit.Length == 0 ? null : (object)(bit[0] != 0);
                    case 0x6A: case 0x6C:
                        int decimalLength = Byte();
                        if (decimalLength == 0)
                            return null;
                        bool positive = Byte() == 1;
                        decimal magnitude = (decimal)new BigInteger(Bytes(decimalLength - 1).Concat(new byte[] { 0 }).ToArray()) / (decimal)Math.Pow(10, info.Scale);
                        return positive ? magnitude : -magnitude;
                    default: // 0x28 date
                        byte[] days = Bytes(Byte());
                        return days.Length == 0 ? null : (object)new DateTime(1, 1, 1).AddDays(days[0] | (days[1] << 8) | (days[2] << 16));
                }
            }

            private string Plp(Encoding encoding)
            {
                ulong total = UInt() | ((ulong)UInt() << 32);
                if (total == ulong.MaxValue)
                    return null;
                var bytes = new MemoryStream();
                for (uint chunk = UInt(); chunk != 0; chunk = UInt())
                    bytes.Write(Bytes((int)chunk), 0, (int)chunk);
                return encoding.GetString(bytes.ToArray());
            }

            // TVP_TYPENAME, TVP_COLMETADATA, optional ordering tokens, TVP_END, then TVP_ROWs.
            private Table TableValue(Database database)
            {
                BVarChar();
                string schema = BVarChar();
                Table type = database.TableType(schema, BVarChar());
                int count = UShort();
                var columns = new List<(byte Type, (int MaxLength, byte Scale) Info, bool Default)>();
                for (int i = 0; count != 0xFFFF && i < count; i++)
                {
                    UInt();
                    int flags = UShort();
                    byte columnType = Byte();
                    columns.Add((columnType, TypeInfo(columnType), (flags & 0x0200) != 0));
                    BVarChar();
                }
                for (byte token = Byte(); token != 0x00; token = Byte())
                {
                    int entries = UShort();
                    Bytes(entries * (token == 0x10 ? 3 : 2));
                }
                if (count != 0xFFFF && count != type.Columns.Count)
                    throw new SqlError(8013, 16, $"The table-valued parameter has {count} column(s) where the type {type.Name} requires {type.Columns.Count}.");
                var table = new Table { Name = type.Name, Columns = type.Columns };
                while (Byte() == 0x01)
                {
                    var row = new object[columns.Count];
                    for (int i = 0; i < columns.Count; i++)
                        row[i] = columns[i].Default ? null : Database.Convert(Value(columns[i].Type, columns[i].Info), type.Columns[i]);
                    table.Rows.Add(row);
                }
                return table;
            }
        }

        private class TdsWriter
        {
            private readonly MemoryStream _stream = new MemoryStream();

            public int Length => (int)_stream.Length;

            public byte[] ToArray() => _stream.ToArray();

            public void Byte(byte value) => _stream.WriteByte(value);

            public void Bytes(byte[] value) => _stream.Write(value, 0, value.Length);

            public void UShort(int value) => Bytes(BitConverter.GetBytes((ushort)value));

            public void UShortBigEndian(int value) => Bytes(new[] { (byte)(value >> 8), (byte)value });

            public void UsVarChar(string value)
            {
                UShort(value.Length);
                Bytes(Encoding.Unicode.GetBytes(value));
            }

            public static byte[] BVarChar(string value) => new[] { (byte)value.Length }.Concat(Encoding.Unicode.GetBytes(value)).ToArray();

            public static byte[] BVarByte(byte[] value) => new[] { (byte)value.Length }.Concat(value).ToArray();

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                Byte(0xE3);
                UShort(1 + newValue.Length + oldValue.Length);
                Byte(type);
                Bytes(newValue);
                Bytes(oldValue);
            }

            public void Done(byte token, int status, long rowCount)
            {
                Byte(token);
                UShort(status);
                UShort(0);
                Bytes(BitConverter.GetBytes(rowCount));
            }

            public void ReturnStatus(int value)
            {
                Byte(0x79);
                Bytes(BitConverter.GetBytes(value));
            }

            public void Error(Exception exception)
            {
                var error = exception as SqlError ?? new SqlError(50000, 16, exception.Message);
                var token = new TdsWriter();
                token.Bytes(BitConverter.GetBytes(error.Number));
                token.Byte(1);
                token.Byte(error.Severity);
                token.UsVarChar(error.Message);
                // The server name is fixed and the line number is always 1, while SQL Server
                // reports its own instance name and the line in the batch that failed.
                token.Bytes(BVarChar("SqlServerStandIn"));
                token.Bytes(BVarChar(""));
                token.Bytes(BitConverter.GetBytes(1));
                Byte(0xAA);
                UShort(token.Length);
                Bytes(token.ToArray());
            }

            public void ColumnMetadata(List<Column> columns)
            {
                Byte(0x81);
                UShort(columns.Count);
                foreach (Column column in columns)
                {
                    Bytes(new byte[4]);
                    UShort(0x0001);
                    // Column types other than bigint, int, bit, decimal and date are described as
                    // nvarchar here, while SQL Server sends each type's own metadata.
                    switch (column.Type)
                    {
                        case "bigint": Bytes(new byte[] { 0x26, 8 }); break;
                        case "int": Bytes(new byte[] { 0x26, 4 }); break;
                        case "bit": Bytes(new byte[] { 0x68, 1 }); break;
                        case "decimal": Bytes(new byte[] { 0x6A, 17, column.Precision, column.Scale }); break;
                        case "date": Byte(0x28); break;
                        default:
                            Byte(0xE7);
                            UShort(column.Length < 0 ? 0xFFFF : column.Length * 2);
                            Bytes(Collation);
                            break;
                    }
                    Bytes(BVarChar(column.Name));
                }
            }

            public void Row(List<Column> columns, object[] values)
            {
                Byte(0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    Column column = columns[i];
                    object value = values[i];
                    switch (column.Type)
                    {
                        case "bigint":
                        case "int":
                            if (value == null)
                                Byte(0);
                            else
                                Bytes(new[] { (byte)(column.Type == "int" ? 4 : 8) }.Concat(BitConverter.GetBytes((long)value).Take(column.Type == "int" ? 4 : 8)).ToArray());
                            break;
                        case "bit":
                            Bytes(value == null ? new byte[] { 0 } : new byte[] { 1, (byte)((bool)value ? 1 : 0) });
                            break;
                        case "decimal":
                            if (value == null)
                            {
                                Byte(0);
                                break;
                            }
                            decimal number = (decimal)value;
                            var magnitude = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, column.Scale)).ToByteArray();
                            Byte(17);
                            Byte((byte)(number < 0 ? 0 : 1));
                            Bytes(magnitude.Concat(new byte[16]).Take(16).ToArray());
                            break;
                        case "date":
                            if (value == null)
                            {
                                Byte(0);
                                break;
                            }
                            int days = (int)(((DateTime)value).Date - new DateTime(1, 1, 1)).TotalDays;
                            Bytes(new byte[] { 3, (byte)days, (byte)(days >> 8), (byte)(days >> 16) });
                            break;
                        default:
                            byte[] text = value == null ? null : Encoding.Unicode.GetBytes((string)value);
                            if (column.Length >= 0)
                            {
                                UShort(text == null ? 0xFFFF : text.Length);
                                if (text != null)
                                    Bytes(text);
                                break;
                            }
                            // nvarchar(max): PLP, one chunk and the terminator.
                            Bytes(BitConverter.GetBytes(text == null ? ulong.MaxValue : (ulong)text.Length));
                            if (text == null)
                                break;
                            if (text.Length > 0)
                            {
                                Bytes(BitConverter.GetBytes(text.Length));
                                Bytes(text);
                            }
                            Bytes(new byte[4]);
                            break;
                    }
                }
            }
        }
    }
}
