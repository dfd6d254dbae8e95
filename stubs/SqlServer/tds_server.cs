// A plain stand-in for Microsoft SQL Server, which is not available here: a TDS 7.4 listener on
// 127.0.0.1 that the real System.Data.SqlClient client connects to (no TLS: PRELOGIN answers
// encryption NOT_SUP). It takes SQL batches and sp_executesql calls and hands their statements to
// SQLite (tsql.cs), where the data lives.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public class tds_server : IDisposable
    {
        readonly TcpListener listener;
        readonly object gate = new object();
        SqliteConnection db;
        tsql engine;
        public int port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Serves the SQLite database in db_file (":memory:" for one that lives only in memory).</summary>
        public tds_server(int port, string db_file)
        {
            open(db_file);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        void open(string db_file)
        {
            db?.Dispose();
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = db_file, Pooling = false }.ToString());
            db.Open();
            engine = new tsql(db);
        }

        /// <summary>Starts over with a new, empty database in memory.</summary>
        public void reset()
        {
            lock (gate) open(":memory:");
        }

        public List<outcome> run_script(string script)
        {
            lock (gate) return engine.run_script(script);
        }

        void accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (gate) db.Dispose();
        }

        // ---- packets ----

        static byte[] read_message(Stream s, out byte type, out byte status)
        {
            var body = new MemoryStream();
            type = 0; status = 0;
            var header = new byte[8];
            while (true)
            {
                if (!read_exact(s, header, 8)) return null;
                type = header[0];
                status = header[1];
                int len = (header[2] << 8) | header[3];
                var payload = new byte[len - 8];
                if (!read_exact(s, payload, payload.Length)) return null;
                body.Write(payload, 0, payload.Length);
                if ((status & 0x01) != 0) return body.ToArray();
            }
        }

        static bool read_exact(Stream s, byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buffer, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        static void send(Stream s, int packet_size, byte type, byte[] data)
        {
            int max = packet_size - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - offset);
                bool last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)((n + 8) & 0xFF);
                packet[5] = 51;
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, n);
                s.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            s.Flush();
        }

        void serve(TcpClient client)
        {
            using (client)
            using (var s = client.GetStream())
            {
                int packet_size = 4096;
                try
                {
                    while (true)
                    {
                        var msg = read_message(s, out byte type, out byte status);
                        if (msg == null) return;
                        var w = new writer();
                        switch (type)
                        {
                            case 0x12: send(s, packet_size, 0x04, prelogin()); continue;
                            // Any LOGIN7 is accepted: the user name, password and database in it
                            // are never read, while SQL Server checks the login and refuses a bad
                            // one with an error.
                            case 0x10: packet_size = login(msg, w); break;
                            case 0x01: batch(msg, w); break;
                            case 0x03: rpc(msg, w); break;
                            case 0x0E: transaction(msg, w); break;
                            // An attention gets a DONE with its attention bit at once; each
                            // request has already run to its end before the next message is read,
                            // so nothing is cancelled, unlike SQL Server, which stops the running
                            // batch.
                            case 0x06: w.done(0x20, 0, 0); break;
                            default: w.error(50000, "Unsupported request."); w.done(0x02, 0, 0); break;
                        }
                        send(s, packet_size, 0x04, w.bytes());
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        static byte[] prelogin()
        {
            return new byte[] {
                0x00, 0x00, 0x1A, 0x00, 0x06, 0x01, 0x00, 0x20, 0x00, 0x01, 0x02, 0x00, 0x21, 0x00, 0x01,
                0x03, 0x00, 0x22, 0x00, 0x00, 0x04, 0x00, 0x22, 0x00, 0x01, 0xFF,
                0x10, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };
        }

        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>Answers LOGIN7; gives the packet size the client asked for.</summary>
        static int login(byte[] msg, writer w)
        {
            int packet_size = Math.Clamp((int)BitConverter.ToUInt32(msg, 4), 512, 32767);
            // Only collation and packet size ENVCHANGEs are sent at login; SQL Server also reports
            // the database and language there.
            w.envchange(0x07, collation, new byte[0]);
            var ack = new writer();
            ack.u8(0x01);
            ack.raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.b_varchar("Microsoft SQL Server");
            ack.raw(new byte[] { 0x10, 0x00, 0x0F, 0xA0 });
            w.token(0xAD, ack.bytes());
            var size = new writer();
            size.u8(0x04);
            size.b_varchar(packet_size.ToString());
            size.b_varchar("4096");
            w.token(0xE3, size.bytes());
            w.done(0, 0, 0);
            return packet_size;
        }

        static int skip_headers(byte[] msg)
        {
            return (int)BitConverter.ToUInt32(msg, 0);
        }

        void batch(byte[] msg, writer w)
        {
            int start = skip_headers(msg);
            string sql = Encoding.Unicode.GetString(msg, start, msg.Length - start);
            List<outcome> outcomes;
            lock (gate) outcomes = engine.run(sql, null);
            w.outcomes(outcomes);
        }

        void transaction(byte[] msg, writer w)
        {
            int i = skip_headers(msg);
            int request = BitConverter.ToUInt16(msg, i);
            var descriptor = new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 };
            lock (gate)
            {
                // BEGIN, COMMIT and ROLLBACK run on the one SQLite connection that every client
                // shares through gate, so a transaction begun by one connection covers the
                // statements of all others until it ends, whereas SQL Server keeps a transaction
                // per session. The descriptor is always 1, where SQL Server gives each transaction
                // its own, and any other request, such as a save point, gets only DONE.
                if (request == 5) { engine.run("BEGIN", null); w.envchange(0x08, descriptor, new byte[0]); }
                else if (request == 7) { engine.run("COMMIT", null); w.envchange(0x09, new byte[0], descriptor); }
                else if (request == 8) { engine.run("ROLLBACK", null); w.envchange(0x0A, new byte[0], descriptor); }
            }
            w.done(0, 0, 0);
        }

        /// <summary>sp_executesql (ProcID 10): the statement, the declarations, then the named values.</summary>
        void rpc(byte[] msg, writer w)
        {
            var r = new reader(msg, skip_headers(msg));
            int name_len = r.u16();
            // Only sp_executesql, called by its ProcID, is run; a procedure called by name, which
            // SQL Server would run, gets error 2812 here.
            if (name_len != 0xFFFF || r.u16() != 10)
            {
                w.error(2812, "Only sp_executesql is supported.");
                w.done(0x02, 0, 0);
                return;
            }
            r.u16();
            string sql = null;
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            while (r.more)
            {
                string name = r.b_varchar();
                r.u8();
                object value = r.typed_value();
                if (index == 0) sql = value as string;
                else if (index > 1) parameters[name.StartsWith("@") ? name : "@" + name] = value;
                index++;
            }
            List<outcome> outcomes;
            lock (gate) outcomes = engine.run(sql ?? "", parameters);
            w.outcomes(outcomes);
        }

        class reader
        {
            readonly byte[] b;
            int i;
            public reader(byte[] b, int i) { this.b = b; this.i = i; }
            public bool more => i < b.Length;
            public byte u8() => b[i++];
            public int u16() { int v = BitConverter.ToUInt16(b, i); i += 2; return v; }
            public uint u32() { uint v = BitConverter.ToUInt32(b, i); i += 4; return v; }
            public byte[] take(int n) { var v = new byte[n]; Array.Copy(b, i, v, 0, n); i += n; return v; }
            public string b_varchar() { int n = u8(); return Encoding.Unicode.GetString(take(n * 2)); }

            byte[] plp()
            {
                ulong total = BitConverter.ToUInt64(b, i); i += 8;
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                while (true)
                {
                    uint n = u32();
                    if (n == 0) break;
                    ms.Write(b, i, (int)n); i += (int)n;
                }
                return ms.ToArray();
            }

            /// <summary>A parameter's TYPE_INFO and value.</summary>
            public object typed_value()
            {
                byte type = u8();
                switch (type)
                {
                    case 0x26: case 0x6D: case 0x68: case 0x6F: case 0x24:
                        {
                            u8();
                            int n = u8();
                            if (n == 0) return DBNull.Value;
                            var v = take(n);
                            if (type == 0x26) return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v) : n == 4 ? BitConverter.ToInt32(v) : BitConverter.ToInt64(v);
                            if (type == 0x6D) return n == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
                            if (type == 0x68) return v[0] != 0;
                            if (type == 0x24) return new Guid(v);
                            if (n == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
                            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
                        }
                    case 0x30: return take(1)[0];
                    case 0x34: return BitConverter.ToInt16(take(2));
                    case 0x38: return BitConverter.ToInt32(take(4));
                    case 0x7F: return BitConverter.ToInt64(take(8));
                    case 0x3E: return BitConverter.ToDouble(take(8));
                    case 0x32: return take(1)[0] != 0;
                    case 0x6A: case 0x6C:
                        {
                            u8(); u8(); int scale = u8();
                            int n = u8();
                            if (n == 0) return DBNull.Value;
                            bool positive = u8() == 1;
                            var mag = take(n - 1);
                            var value = new System.Numerics.BigInteger(mag.Concat(new byte[] { 0 }).ToArray());
                            decimal d = (decimal)value / (decimal)Math.Pow(10, scale);
                            return positive ? d : -d;
                        }
                    case 0x2A: case 0x28:
                        {
                            int scale = type == 0x2A ? u8() : 0;
                            int n = u8();
                            if (n == 0) return DBNull.Value;
                            var v = take(n);
                            int date_at = n - 3;
                            int days = v[date_at] | (v[date_at + 1] << 8) | (v[date_at + 2] << 16);
                            long ticks = 0;
                            for (int k = date_at - 1; k >= 0; k--) ticks = (ticks << 8) | v[k];
                            for (int k = scale; k < 7; k++) ticks *= 10;
                            return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                        }
                    case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                        {
                            int max = u16();
                            bool text = type != 0xA5 && type != 0xAD;
                            if (text) take(5);
                            byte[] v;
                            if (max == 0xFFFF) v = plp();
                            else
                            {
                                int n = u16();
                                v = n == 0xFFFF ? null : take(n);
                            }
                            if (v == null) return DBNull.Value;
                            if (!text) return v;
                            return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                        }
                    case 0x63: case 0x23:
                        {
                            u32(); take(5);
                            uint n = u32();
                            if (n == uint.MaxValue) return DBNull.Value;
                            var v = take((int)n);
                            return type == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                        }
                    default:
                        throw new InvalidDataException($"Unsupported parameter type 0x{type:X2}.");
                }
            }
        }

        class writer
        {
            readonly MemoryStream ms = new MemoryStream();
            public byte[] bytes() => ms.ToArray();
            public void u8(int v) => ms.WriteByte((byte)v);
            public void u16(int v) { u8(v & 0xFF); u8((v >> 8) & 0xFF); }
            public void u32(uint v) => raw(BitConverter.GetBytes(v));
            public void u64(ulong v) => raw(BitConverter.GetBytes(v));
            public void raw(byte[] b) => ms.Write(b, 0, b.Length);
            public void b_varchar(string s) { s = s.Length > 255 ? s.Substring(0, 255) : s; u8(s.Length); raw(Encoding.Unicode.GetBytes(s)); }
            public void us_varchar(string s) { u16(s.Length); raw(Encoding.Unicode.GetBytes(s)); }

            public void token(int type, byte[] body) { u8(type); u16(body.Length); raw(body); }

            public void envchange(int type, byte[] new_value, byte[] old_value)
            {
                var b = new writer();
                b.u8(type); b.u8(new_value.Length); b.raw(new_value); b.u8(old_value.Length); b.raw(old_value);
                token(0xE3, b.bytes());
            }

            public void done(int status, int cur_cmd, long count)
            {
                u8(0xFD); u16(status); u16(cur_cmd); u64((ulong)count);
            }

            public void error(int number, string message)
            {
                var b = new writer();
                b.u32((uint)number); b.u8(1); b.u8(16);
                b.us_varchar(message); b.b_varchar("sqlserver-stand-in"); b.b_varchar(""); b.u32(1);
                token(0xAA, b.bytes());
            }

            public void outcomes(List<outcome> list)
            {
                if (list.Count == 0) { done(0, 0, 0); return; }
                for (int k = 0; k < list.Count; k++)
                {
                    var o = list[k];
                    int more = k < list.Count - 1 ? 0x01 : 0;
                    if (o.error != null)
                    {
                        error(o.error_number, o.error);
                        done(0x02, 0, 0);
                        return;
                    }
                    if (o.names != null) result(o);
                    done(more | (o.count.HasValue ? 0x10 : 0), o.cur_cmd, o.count ?? 0);
                }
            }

            void result(outcome o)
            {
                var max = new bool[o.names.Count];
                u8(0x81); u16(o.names.Count);
                for (int c = 0; c < o.names.Count; c++)
                {
                    u32(0); u16(0x0009);
                    switch (o.types[c])
                    {
                        case 'b': raw(new byte[] { 0x68, 0x01 }); break;
                        case 'i': raw(new byte[] { 0x26, 0x04 }); break;
                        case 'l': raw(new byte[] { 0x26, 0x08 }); break;
                        case 'f': raw(new byte[] { 0x6D, 0x08 }); break;
                        // A column typed d, which comes from any declaration containing DATE,
                        // always goes out as an 8-byte DATETIME; SQL Server sends DATE, DATETIME2
                        // and the other date types in their own formats.
                        case 'd': raw(new byte[] { 0x6F, 0x08 }); break;
                        default:
                            // Each text column is sent as NVARCHAR(4000), or as NVARCHAR(MAX) when
                            // a value in this result is longer than 4000 characters, whatever its
                            // declared type and length, so the client can see other metadata than
                            // SQL Server gives for the same table.
                            max[c] = o.rows.Any(x => x[c] is string s && s.Length > 4000);
                            raw(max[c] ? new byte[] { 0xE7, 0xFF, 0xFF } : new byte[] { 0xE7, 0x40, 0x1F });
                            raw(collation);
                            break;
                    }
                    b_varchar(o.names[c]);
                }
                foreach (var row in o.rows)
                {
                    u8(0xD1);
                    for (int c = 0; c < row.Length; c++) value(row[c], o.types[c], max[c]);
                }
            }

            void value(object v, char type, bool max)
            {
                bool none = v is DBNull || v == null;
                switch (type)
                {
                    case 'b': if (none) u8(0); else { u8(1); u8((bool)v ? 1 : 0); } break;
                    case 'i': if (none) u8(0); else { u8(4); raw(BitConverter.GetBytes((int)(long)v)); } break;
                    case 'l': if (none) u8(0); else { u8(8); raw(BitConverter.GetBytes((long)v)); } break;
                    case 'f': if (none) u8(0); else { u8(8); raw(BitConverter.GetBytes((double)v)); } break;
                    case 'd':
                        if (none) { u8(0); break; }
                        var dt = (DateTime)v;
                        u8(8);
                        raw(BitConverter.GetBytes((int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays));
                        u32((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 3 / 10));
                        break;
                    default:
                        if (max)
                        {
                            if (none) { u64(ulong.MaxValue); break; }
                            var b = Encoding.Unicode.GetBytes((string)v);
                            u64((ulong)b.Length);
                            if (b.Length > 0) { u32((uint)b.Length); raw(b); }
                            u32(0);
                        }
                        else
                        {
                            if (none) { u16(0xFFFF); break; }
                            var b = Encoding.Unicode.GetBytes((string)v);
                            u16(b.Length); raw(b);
                        }
                        break;
                }
            }
        }
    }
}
