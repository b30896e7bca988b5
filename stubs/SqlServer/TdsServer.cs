// TdsServer.cs: part of the SQL Server stand-in (stubs/SqlServer) for NormeNo's tests and example; not Microsoft's code.
// The TDS front: speaks just enough TDS 7.4 on 127.0.0.1 for Mono's System.Data.SqlClient (PRELOGIN without TLS,
// LOGIN7, SQL batches, sp_executesql RPCs, attentions) and hands the statements to a SqlSession of the SqlEngine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public sealed class TdsServer
    {
        readonly SqlEngine engine;
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();
        volatile bool stopping;

        public TdsServer(SqlEngine engine, int port)
        {
            this.engine = engine;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port listened on (the one the system chose when 0 was given).</summary>
        public int Port { get; private set; }

        public void Start()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        public void Stop()
        {
            stopping = true;
            listener.Stop();
            lock (clients) { foreach (var c in clients) c.Close(); clients.Clear(); }
        }

        void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception e) { if (stopping) return; Console.Error.WriteLine("accept: " + e.Message); Thread.Sleep(100); continue; }
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TDS connection" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (var conn = new TdsConnection(client.GetStream(), engine)) conn.Run();
            }
            catch (IOException) { }          // the client went away
            catch (ObjectDisposedException) { }
            catch (Exception e) { if (!stopping) Console.Error.WriteLine("connection: " + e); }
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages, answers them.</summary>
    sealed class TdsConnection : IDisposable
    {
        const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 16, PreLogin = 18;
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
        const ushort CmdSelect = 0xC1, CmdOther = 0xC3;
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409 with its compare flags, sort id 52
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        readonly Stream stream;
        readonly SqlEngine engine;
        SqlSession session;
        int packetSize = 4096;
        byte packetId;

        public TdsConnection(Stream stream, SqlEngine engine) { this.stream = stream; this.engine = engine; }

        public void Dispose() { session?.Dispose(); stream.Dispose(); }

        public void Run()
        {
            byte type;
            byte[] msg;
            while ((msg = Receive(out type)) != null)
            {
                switch (type)
                {
                    case PreLogin: Send(PreLoginReply()); break;
                    case Login7: if (!Login(msg)) return; break;
                    case SqlBatch: Send(Execute(() => Tuple.Create(BatchText(msg), (IList<SqlParam>)new SqlParam[0]), false)); break;
                    case Rpc: Send(Execute(() => ReadRpc(msg), true)); break;
                    case Attention: Send(Tokens(w => WriteDone(w, Done, DoneAttn, 0, 0))); break;
                    // Any other message type ends the connection with an exception, including the
                    // transaction manager requests SqlClient sends for BeginTransaction, which SQL
                    // Server serves.
                    default: throw new InvalidDataException("TDS packet type " + type + " is not served");
                }
            }
        }

        // ---- packets ----

        /// <summary>Reads packets up to the end of a message; null when the client closed the connection. Status bits
        /// RESETCONNECTION / RESETCONNECTIONSKIPTRAN need nothing: the session and catalog stay as at login.</summary>
        byte[] Receive(out byte type)
        {
            type = 0;
            var data = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, header.Length)) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                if (length < 8) throw new InvalidDataException("bad TDS packet length " + length);
                var body = new byte[length - 8];
                if (!ReadFully(body, body.Length)) return null;
                data.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0) return data.ToArray();
            }
        }

        bool ReadFully(byte[] buffer, int count)
        {
            for (int got = 0, n; got < count; got += n)
                if ((n = stream.Read(buffer, got, count - got)) <= 0) return false;
            return true;
        }

        /// <summary>Sends one reply message, split over packets of the negotiated size.</summary>
        void Send(byte[] payload)
        {
            int chunk = packetSize - 8, offset = 0;
            do
            {
                int n = Math.Min(chunk, payload.Length - offset);
                bool last = offset + n == payload.Length;
                var packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Every connection reports SPID 51 in every packet, whereas SQL Server gives each
                // session its own number.
                packet[5] = 51;                     // SPID
                packet[6] = ++packetId;
                Buffer.BlockCopy(payload, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < payload.Length);
            stream.Flush();
        }

        static byte[] Tokens(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.Unicode)) write(w);
            return ms.ToArray();
        }

        // ---- login ----

        static byte[] PreLoginReply()
        {
            // options: VERSION (6 bytes), ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT (0), THREADID (4 bytes), MARS (off)
            var values = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            var reply = new List<byte>();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                reply.AddRange(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)values[i].Length });
                offset += values[i].Length;
            }
            reply.Add(0xFF);
            foreach (var v in values) reply.AddRange(v);
            return reply.ToArray();
        }

        /// <summary>Accepts any user; opens the session on the Database field (master when empty).</summary>
        bool Login(byte[] m)
        {
            int requested = BitConverter.ToInt32(m, 8);
            int dbOffset = BitConverter.ToUInt16(m, 68), dbChars = BitConverter.ToUInt16(m, 70);
            string catalog = dbChars == 0 ? "master" : Encoding.Unicode.GetString(m, dbOffset, dbChars * 2);
            try { session = engine.Open(catalog); }
            catch (Exception e)
            {
                // A database that cannot be opened gets the same generic error 50000 as every
                // other failure here, where SQL Server reports error 4060.
                Send(Tokens(w => { WriteError(w, "Cannot open database \"" + catalog + "\": " + e.Message); WriteDone(w, Done, DoneError, 0, 0); }));
                return false;
            }
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            Send(Tokens(w =>
            {
                WriteEnvChange(w, 1, Str(catalog), Str("master"));
                WriteEnvChange(w, 7, Bytes(Collation), Bytes(new byte[0]));
                Token(w, 0xAD, b =>
                {
                    b.Write((byte)1);                                        // interface: T-SQL
                    b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });          // TDS 7.4
                    WriteBVarChar(b, "Microsoft SQL Server");
                    b.Write(new byte[] { 15, 0, 0x07, 0xD0 });               // 15.0.2000
                });
                WriteEnvChange(w, 4, Str(size.ToString(CultureInfo.InvariantCulture)), Str(packetSize.ToString(CultureInfo.InvariantCulture)));
                WriteDone(w, Done, 0, 0, 0);
            }));
            packetSize = size;
            return true;
        }

        static Action<BinaryWriter> Str(string s) => w => WriteBVarChar(w, s);
        static Action<BinaryWriter> Bytes(byte[] b) => w => { w.Write((byte)b.Length); w.Write(b); };

        static void WriteEnvChange(BinaryWriter w, byte type, Action<BinaryWriter> newValue, Action<BinaryWriter> oldValue) =>
            Token(w, 0xE3, b => { b.Write(type); newValue(b); oldValue(b); });

        // ---- requests ----

        static string BatchText(byte[] m)
        {
            int start = (int)BitConverter.ToUInt32(m, 0);   // ALL_HEADERS total length
            return Encoding.Unicode.GetString(m, start, m.Length - start);
        }

        /// <summary>Reads an sp_executesql call: @stmt, @params (ignored), then the named values.</summary>
        static Tuple<string, IList<SqlParam>> ReadRpc(byte[] m)
        {
            var r = new BinaryReader(new MemoryStream(m), Encoding.Unicode);
            r.BaseStream.Position = r.ReadUInt32();          // skip ALL_HEADERS
            int nameLength = r.ReadUInt16();
            // A procedure given by number is accepted only as id 10, which is sp_executesql's, and
            // every other numbered procedure is refused, while SQL Server runs them all.
            string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "procedure id") : ReadChars(r, nameLength);
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlStubException("The SQL Server stand-in runs only sp_executesql, not " + proc);
            r.ReadUInt16();                                  // option flags
            var all = new List<SqlParam>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = ReadChars(r, r.ReadByte());
                r.ReadByte();                                // status flags
                var p = ReadValue(r);
                p.Name = name;
                all.Add(p);
            }
            if (all.Count == 0 || !(all[0].Value is string)) throw new SqlStubException("sp_executesql without @stmt");
            // The @params declarations (the second value) are skipped, so each parameter keeps
            // only the type sent in its TDS type info. Nothing checks the values against those
            // declarations, as SQL Server does.
            return Tuple.Create((string)all[0].Value, (IList<SqlParam>)all.Skip(2).ToList());
        }

        static string ReadChars(BinaryReader r, int chars) => Encoding.Unicode.GetString(r.ReadBytes(chars * 2));

        /// <summary>Reads a parameter's TYPE_INFO and value.</summary>
        static SqlParam ReadValue(BinaryReader r)
        {
            byte t = r.ReadByte();
            int max, len;
            switch (t)
            {
                case 0x1F: return new SqlParam { Type = SqlType.NVarChar, Value = DBNull.Value };   // NULLTYPE
                case 0x30: t = 0x26; max = len = 1; break;   // INT1
                case 0x34: t = 0x26; max = len = 2; break;   // INT2
                case 0x38: t = 0x26; max = len = 4; break;   // INT4
                case 0x7F: t = 0x26; max = len = 8; break;   // INT8
                case 0x32: t = 0x68; max = len = 1; break;   // BIT
                case 0x3B: t = 0x6D; max = len = 4; break;   // FLT4
                case 0x3E: t = 0x6D; max = len = 8; break;   // FLT8
                case 0x3A: t = 0x6F; max = len = 4; break;   // DATETIM4
                case 0x3D: t = 0x6F; max = len = 8; break;   // DATETIME
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    max = r.ReadByte();
                    len = r.ReadByte();
                    break;
                case 0x6A: case 0x6C: return ReadDecimal(r);
                case 0xE7: case 0xEF: return ReadNVarChar(r);
                case 0x63:                                   // NTEXT: SqlClient's type for a command text over 4000 characters
                    r.ReadInt32();
                    r.ReadBytes(5);                          // collation
                    len = r.ReadInt32();
                    return new SqlParam { Type = SqlType.NVarChar, Value = len < 0 ? (object)DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(len)) };
                default: throw new SqlStubException("The SQL Server stand-in reads no parameters of TDS type 0x" + t.ToString("X2"));
            }
            int size = len > 0 ? len : max;
            var p = new SqlParam { Value = DBNull.Value };
            switch (t)
            {
                case 0x26:
                    p.Type = size == 1 ? SqlType.TinyInt : size == 2 ? SqlType.SmallInt : size == 4 ? SqlType.Int : SqlType.BigInt;
                    if (len > 0) p.Value = len == 1 ? r.ReadByte() : len == 2 ? r.ReadInt16() : len == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                    break;
                case 0x68:
                    p.Type = SqlType.Bit;
                    if (len > 0) p.Value = r.ReadByte() != 0;
                    break;
                case 0x6D:
                    p.Type = SqlType.Float;
                    if (len > 0) p.Value = len == 4 ? r.ReadSingle() : r.ReadDouble();
                    break;
                case 0x6F:
                    p.Type = SqlType.DateTime;
                    if (len == 4) p.Value = Epoch.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
                    else if (len == 8) p.Value = Epoch.AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
                    break;
                default:
                    p.Type = SqlType.UniqueIdentifier;
                    if (len > 0) p.Value = new Guid(r.ReadBytes(16));
                    break;
            }
            return p;
        }

        static SqlParam ReadDecimal(BinaryReader r)
        {
            r.ReadByte();                                    // max length
            r.ReadByte();                                    // precision
            byte scale = r.ReadByte();
            int len = r.ReadByte();
            var p = new SqlParam { Type = SqlType.Decimal, Value = DBNull.Value };
            if (len == 0) return p;
            bool positive = r.ReadByte() == 1;
            var m = new byte[16];
            Array.Copy(r.ReadBytes(len - 1), m, len - 1);
            // A value needing the top 32 of the 128 magnitude bits is refused, since decimal holds
            // 96 bits, though SQL Server accepts decimals of up to 38 digits.
            if (BitConverter.ToInt32(m, 12) != 0) throw new SqlStubException("decimal parameter out of range");
            p.Value = new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale);
            return p;
        }

        static SqlParam ReadNVarChar(BinaryReader r)
        {
            int max = r.ReadUInt16();
            r.ReadBytes(5);                                  // collation
            var p = new SqlParam { Type = SqlType.NVarChar, Value = DBNull.Value };
            if (max != 0xFFFF)
            {
                int len = r.ReadUInt16();
                if (len != 0xFFFF) p.Value = Encoding.Unicode.GetString(r.ReadBytes(len));
                return p;
            }
            if (r.ReadUInt64() == ulong.MaxValue) return p;  // PLP NULL
            var text = new MemoryStream();
            for (uint n; (n = r.ReadUInt32()) != 0;) text.Write(r.ReadBytes((int)n), 0, (int)n);
            p.Value = Encoding.Unicode.GetString(text.ToArray());
            return p;
        }

        // ---- answers ----

        /// <summary>Runs a batch (or the statement of an RPC) and writes its tokens; an exception becomes an ERROR token.</summary>
        byte[] Execute(Func<Tuple<string, IList<SqlParam>>> read, bool rpc)
        {
            try
            {
                var request = read();
                var results = session.Execute(request.Item1, request.Item2)
                    .Where(x => (x.Columns != null && x.Columns.Count > 0) || x.RowCount >= 0).ToList();
                return Tokens(w =>
                {
                    for (int i = 0; i < results.Count; i++)
                    {
                        var res = results[i];
                        ushort more = rpc || i < results.Count - 1 ? DoneMore : (ushort)0;
                        if (res.Columns != null && res.Columns.Count > 0)
                        {
                            WriteResultSet(w, res);
                            WriteDone(w, rpc ? DoneInProc : Done, (ushort)(more | DoneCount), CmdSelect, res.Rows.Count);
                        }
                        else WriteDone(w, rpc ? DoneInProc : Done, (ushort)(more | DoneCount), CmdOther, res.RowCount);
                    }
                    if (rpc)
                    {
                        w.Write((byte)0x79);                 // RETURNSTATUS
                        w.Write(0);
                        WriteDone(w, DoneProc, 0, 0, 0);
                    }
                    else if (results.Count == 0) WriteDone(w, Done, 0, 0, 0);
                });
            }
            catch (Exception e)
            {
                // A failure anywhere drops every result set the batch produced before it and sends
                // only the error, while SQL Server would already have sent the earlier results.
                return Tokens(w => { WriteError(w, e.Message); WriteDone(w, rpc ? DoneProc : Done, DoneError, 0, 0); });
            }
        }

        static void WriteResultSet(BinaryWriter w, StatementResult res)
        {
            var cols = res.Columns;
            var scale = new int[cols.Count];
            var plp = new bool[cols.Count];
            for (int c = 0; c < cols.Count; c++)
                foreach (var row in res.Rows)
                {
                    var v = row[c];
                    if (v == null || v is DBNull) continue;
                    if (cols[c].Type == SqlType.Decimal) scale[c] = Math.Max(scale[c], (decimal.GetBits(Convert.ToDecimal(v, CultureInfo.InvariantCulture))[3] >> 16) & 0xFF);
                    if (cols[c].Type == SqlType.NVarChar && Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000) plp[c] = true;
                }
            w.Write((byte)0x81);                             // COLMETADATA
            w.Write((ushort)cols.Count);
            for (int c = 0; c < cols.Count; c++)
            {
                w.Write(0);                                  // user type
                // Every column is declared nullable, whatever the table says, unlike SQL Server,
                // which reports each column's own nullability.
                w.Write((ushort)1);                          // flags: nullable
                switch (cols[c].Type)
                {
                    // Text columns are declared nvarchar(4000), or nvarchar(max) when some value
                    // in this result exceeds 4000 characters, rather than with their declared
                    // length. Decimals always get precision 38 and the largest scale found in the
                    // rows.
                    case SqlType.NVarChar: w.Write((byte)0xE7); w.Write((ushort)(plp[c] ? 0xFFFF : 8000)); w.Write(Collation); break;
                    case SqlType.Decimal: w.Write(new byte[] { 0x6A, 17, 38, (byte)scale[c] }); break;
                    default: w.Write(FixedTypeInfo(cols[c].Type)); break;
                }
                WriteBVarChar(w, cols[c].Name ?? "");
            }
            foreach (var row in res.Rows)
            {
                w.Write((byte)0xD1);                         // ROW
                for (int c = 0; c < cols.Count; c++) WriteValue(w, cols[c].Type, row[c], scale[c], plp[c]);
            }
        }

        static byte[] FixedTypeInfo(SqlType t)
        {
            switch (t)
            {
                case SqlType.TinyInt: return new byte[] { 0x26, 1 };
                case SqlType.SmallInt: return new byte[] { 0x26, 2 };
                case SqlType.Int: return new byte[] { 0x26, 4 };
                case SqlType.BigInt: return new byte[] { 0x26, 8 };
                case SqlType.Bit: return new byte[] { 0x68, 1 };
                case SqlType.Float: return new byte[] { 0x6D, 8 };
                case SqlType.DateTime: return new byte[] { 0x6F, 8 };
                default: return new byte[] { 0x24, 16 };
            }
        }

        static void WriteValue(BinaryWriter w, SqlType type, object v, int scale, bool plp)
        {
            var inv = CultureInfo.InvariantCulture;
            bool isNull = v == null || v is DBNull;
            if (type == SqlType.NVarChar)
            {
                var bytes = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, inv));
                if (!plp) { w.Write((ushort)(isNull ? 0xFFFF : bytes.Length)); if (!isNull) w.Write(bytes); return; }
                w.Write(isNull ? ulong.MaxValue : (ulong)bytes.Length);
                if (isNull) return;
                if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                w.Write(0);                                  // PLP terminator
                return;
            }
            if (isNull) { w.Write((byte)0); return; }
            switch (type)
            {
                case SqlType.TinyInt: w.Write((byte)1); w.Write(Convert.ToByte(v, inv)); break;
                case SqlType.SmallInt: w.Write((byte)2); w.Write(Convert.ToInt16(v, inv)); break;
                case SqlType.Int: w.Write((byte)4); w.Write(Convert.ToInt32(v, inv)); break;
                case SqlType.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(v, inv)); break;
                case SqlType.Bit: w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v, inv) ? 1 : 0)); break;
                case SqlType.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v, inv)); break;
                case SqlType.DateTime:
                    var dt = Convert.ToDateTime(v, inv);
                    int days = (dt.Date - Epoch).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                    break;
                case SqlType.UniqueIdentifier:
                    w.Write((byte)16); w.Write(v is Guid g ? g.ToByteArray() : new Guid(Convert.ToString(v, inv)).ToByteArray());
                    break;
                case SqlType.Decimal:
                    // adding a zero of the column's scale brings the value to that scale (it is the largest of the column)
                    var bits = decimal.GetBits(Convert.ToDecimal(v, inv) + new decimal(0, 0, 0, false, (byte)scale));
                    w.Write((byte)17); w.Write((byte)(bits[3] < 0 ? 0 : 1));
                    w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                    break;
            }
        }

        static void WriteDone(BinaryWriter w, byte token, ushort status, ushort cmd, long count)
        {
            w.Write(token); w.Write(status); w.Write(cmd); w.Write(count);
        }

        static void WriteError(BinaryWriter w, string message)
        {
            if (message.Length > 4000) message = message.Substring(0, 4000);
            Token(w, 0xAA, b =>
            {
                b.Write(50000);                              // number
                b.Write((byte)1);                            // state
                b.Write((byte)16);                           // class
                b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
                WriteBVarChar(b, "SqlServerStub");
                WriteBVarChar(b, "");
                b.Write(1);                                  // line
            });
        }

        static void WriteBVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>Writes a token whose body is preceded by its USHORT length.</summary>
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            var b = Tokens(body);
            w.Write(token); w.Write((ushort)b.Length); w.Write(b);
        }
    }
}
