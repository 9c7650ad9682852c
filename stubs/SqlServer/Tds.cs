// Stand-in for SQL Server (not a database engine): the TDS 7.4 reading, writing, data types and
// tokens that System.Data.SqlClient needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Stubs
{
    /// <summary>Little-endian reader over one TDS message.</summary>
    sealed class TdsReader
    {
        readonly byte[] buf;
        public int Pos;
        public TdsReader(byte[] buf) { this.buf = buf; }
        public bool End => Pos >= buf.Length;
        public byte Peek => buf[Pos];
        public byte Byte() => buf[Pos++];
        public ushort UShort() { Pos += 2; return BitConverter.ToUInt16(buf, Pos - 2); }
        public int Int() { Pos += 4; return BitConverter.ToInt32(buf, Pos - 4); }
        public ulong ULong() { Pos += 8; return BitConverter.ToUInt64(buf, Pos - 8); }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(buf, Pos, r, 0, n); Pos += n; return r; }
        public string Ucs(int chars) { Pos += chars * 2; return Encoding.Unicode.GetString(buf, Pos - chars * 2, chars * 2); }
        public string BVarChar() => Ucs(Byte());
        public byte[] Slice(int from) { var r = new byte[Pos - from]; Buffer.BlockCopy(buf, from, r, 0, r.Length); return r; }
        /// <summary>Skips the ALL_HEADERS block that starts every request of TDS 7.2 and later.</summary>
        public void SkipAllHeaders() { Pos = BitConverter.ToInt32(buf, 0); }
    }

    /// <summary>Little-endian writer for tokens.</summary>
    sealed class TdsWriter
    {
        readonly MemoryStream s = new MemoryStream();
        public TdsWriter B(int v) { s.WriteByte((byte)v); return this; }
        public TdsWriter U16(int v) { s.WriteByte((byte)v); s.WriteByte((byte)(v >> 8)); return this; }
        public TdsWriter I32(int v) { return Raw(BitConverter.GetBytes(v)); }
        public TdsWriter I64(long v) { return Raw(BitConverter.GetBytes(v)); }
        public TdsWriter Raw(byte[] b) { s.Write(b, 0, b.Length); return this; }
        public TdsWriter BVarChar(string v) { B(v.Length); return Raw(Encoding.Unicode.GetBytes(v)); }
        public TdsWriter USVarChar(string v) { U16(v.Length); return Raw(Encoding.Unicode.GetBytes(v)); }
        public byte[] ToArray() => s.ToArray();
    }

    /// <summary>
    /// A column or parameter type: the TDS type byte with its length, precision and scale, and the
    /// conversion of values to and from the wire, the data file and T-SQL literals.
    /// </summary>
    sealed class SqlType
    {
        public byte Tds;
        public int Len;
        public byte Prec, Scale;
        bool fixedLen;

        /// <summary>
        /// Every character column and return value, as well as the login ENVCHANGE, uses this one
        /// collation, whereas in SQL Server each column and database has its own.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        bool ByteLen => Tds == 0x24 || Tds == 0x26 || Tds == 0x68 || Tds == 0x6A || Tds == 0x6C || Tds == 0x6D || Tds == 0x6E || Tds == 0x6F || (Tds >= 0x28 && Tds <= 0x2B);
        bool UShortLen => Tds == 0xA5 || Tds == 0xA7 || Tds == 0xAD || Tds == 0xAF || Tds == 0xE7 || Tds == 0xEF;
        bool LongLen => Tds == 0x22 || Tds == 0x23 || Tds == 0x63 || Tds == 0x62;
        public bool Plp => UShortLen && Len == 0xFFFF;
        bool HasCollation => Tds == 0xA7 || Tds == 0xAF || Tds == 0xE7 || Tds == 0xEF || Tds == 0x23 || Tds == 0x63;
        bool Unicode => Tds == 0xE7 || Tds == 0xEF || Tds == 0x63;
        public bool IsChars => HasCollation;

        /// <summary>A type written in the data file: int, nvarchar(50), nvarchar(max), decimal(18,2)...</summary>
        public static SqlType Parse(string decl)
        {
            // Only the names in the switch below are known; date, time, datetime2, datetimeoffset,
            // xml, sql_variant and timestamp raise FormatException, although SQL Server has these
            // types.
            var m = System.Text.RegularExpressions.Regex.Match(decl.Trim().ToLowerInvariant(), @"^(\w+)\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?$");
            if (!m.Success) throw new FormatException("unknown column type '" + decl + "'");
            string n = m.Groups[1].Value, a = m.Groups[2].Value;
            int size = a == "max" ? 0xFFFF : a == "" ? -1 : int.Parse(a);
            switch (n)
            {
                case "int": return new SqlType { Tds = 0x26, Len = 4 };
                case "smallint": return new SqlType { Tds = 0x26, Len = 2 };
                case "tinyint": return new SqlType { Tds = 0x26, Len = 1 };
                case "bigint": return new SqlType { Tds = 0x26, Len = 8 };
                case "bit": return new SqlType { Tds = 0x68, Len = 1 };
                case "float": return new SqlType { Tds = 0x6D, Len = 8 };
                case "real": return new SqlType { Tds = 0x6D, Len = 4 };
                case "money": return new SqlType { Tds = 0x6E, Len = 8 };
                case "datetime": return new SqlType { Tds = 0x6F, Len = 8 };
                case "smalldatetime": return new SqlType { Tds = 0x6F, Len = 4 };
                case "uniqueidentifier": return new SqlType { Tds = 0x24, Len = 16 };
                case "decimal":
                case "numeric":
                    byte p = (byte)(size < 0 ? 18 : size);
                    return new SqlType { Tds = 0x6A, Prec = p, Scale = (byte)(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0), Len = p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17 };
                case "nvarchar": return new SqlType { Tds = 0xE7, Len = size < 0 ? 8000 : size == 0xFFFF ? size : size * 2 };
                case "nchar": return new SqlType { Tds = 0xEF, Len = size < 0 ? 2 : size * 2 };
                case "varchar": return new SqlType { Tds = 0xA7, Len = size < 0 ? 8000 : size };
                case "char": return new SqlType { Tds = 0xAF, Len = size < 0 ? 1 : size };
                case "varbinary": return new SqlType { Tds = 0xA5, Len = size < 0 ? 8000 : size };
                case "binary": return new SqlType { Tds = 0xAD, Len = size < 0 ? 1 : size };
                case "ntext": return new SqlType { Tds = 0x63, Len = 0x7FFFFFFE };
                case "text": return new SqlType { Tds = 0x23, Len = 0x7FFFFFFF };
                case "image": return new SqlType { Tds = 0x22, Len = 0x7FFFFFFF };
            }
            throw new FormatException("unknown column type '" + decl + "'");
        }

        /// <summary>Reads a TYPE_INFO of an RPC parameter; fixed-length types become their nullable forms.</summary>
        public static SqlType Read(TdsReader r)
        {
            var t = new SqlType { Tds = r.Byte() };
            switch (t.Tds)
            {
                case 0x30: return Fixed(0x26, 1);
                case 0x34: return Fixed(0x26, 2);
                case 0x38: return Fixed(0x26, 4);
                case 0x7F: return Fixed(0x26, 8);
                case 0x32: return Fixed(0x68, 1);
                case 0x3B: return Fixed(0x6D, 4);
                case 0x3E: return Fixed(0x6D, 8);
                case 0x7A: return Fixed(0x6E, 4);
                case 0x3C: return Fixed(0x6E, 8);
                case 0x3A: return Fixed(0x6F, 4);
                case 0x3D: return Fixed(0x6F, 8);
                case 0x28: t.Len = 3; return t;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.Byte(); return t;
            }
            // Types outside these length classes, such as xml, user-defined types and table-valued
            // parameters, throw NotSupportedException, which Handle turns into error 50000; SQL
            // Server accepts such parameters.
            if (t.ByteLen)
            {
                t.Len = r.Byte();
                if (t.Tds == 0x6A || t.Tds == 0x6C) { t.Prec = r.Byte(); t.Scale = r.Byte(); }
            }
            else if (t.UShortLen) t.Len = r.UShort();
            else if (t.LongLen) t.Len = r.Int();
            else throw new NotSupportedException(string.Format("TDS type 0x{0:X2} is not supported by the stand-in", t.Tds));
            if (t.HasCollation) r.Bytes(5);
            return t;
        }

        static SqlType Fixed(byte tds, int len) => new SqlType { Tds = tds, Len = len, fixedLen = true };

        /// <summary>Reads a parameter value as the client sends it in an RPC.</summary>
        public object ReadValue(TdsReader r)
        {
            if (fixedLen) return Decode(r.Bytes(Len));
            if (ByteLen) { int n = r.Byte(); return n == 0 ? null : Decode(r.Bytes(n)); }
            if (Plp)
            {
                ulong total = r.ULong();
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (int n = r.Int(); n != 0; n = r.Int()) { var b = r.Bytes(n); ms.Write(b, 0, n); }
                return Decode(ms.ToArray());
            }
            if (UShortLen) { int n = r.UShort(); return n == 0xFFFF ? null : Decode(r.Bytes(n)); }
            int len = r.Int();
            return len == -1 ? null : Decode(r.Bytes(len));
        }

        object Decode(byte[] b)
        {
            switch (Tds)
            {
                case 0x26: return b.Length == 1 ? b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0) : b.Length == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                case 0x68: return b[0] != 0;
                case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : (object)BitConverter.ToDouble(b, 0);
                case 0x6E: return b.Length == 4 ? BitConverter.ToInt32(b, 0) / 10000m : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                case 0x6F:
                    if (b.Length == 4) return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10.0 / 3));
                case 0x24: return new Guid(b);
                case 0x6A:
                case 0x6C:
                    var mag = new BigInteger(b.Skip(1).Concat(new byte[] { 0 }).ToArray());
                    decimal d = (decimal)mag / (decimal)BigInteger.Pow(10, Scale);
                    return b[0] == 0 ? -d : d;
                case 0x28: return DateTime.MinValue.AddDays(Units(b, 0, 3));
                case 0x29: return TimeSpan.FromTicks(Units(b, 0, b.Length) * (long)Math.Pow(10, 7 - Scale));
                case 0x2A: return DateTime.MinValue.AddDays(Units(b, b.Length - 3, 3)).AddTicks(Units(b, 0, b.Length - 3) * (long)Math.Pow(10, 7 - Scale));
                case 0x2B:
                    var utc = DateTime.MinValue.AddDays(Units(b, b.Length - 5, 3)).AddTicks(Units(b, 0, b.Length - 5) * (long)Math.Pow(10, 7 - Scale));
                    var off = TimeSpan.FromMinutes(BitConverter.ToInt16(b, b.Length - 2));
                    return new DateTimeOffset(utc + off, off);
            }
            if (IsChars) return (Unicode ? Encoding.Unicode : Ansi).GetString(b);
            return b;
        }

        static long Units(byte[] b, int from, int n)
        {
            long v = 0;
            for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[from + i];
            return v;
        }

        /// <summary>Writes the TYPE_INFO of a column (with the table name of text/ntext/image) or of a RETURNVALUE.</summary>
        public void WriteInfo(TdsWriter w, bool column)
        {
            w.B(Tds);
            if (Tds == 0x28) return;
            if (Tds >= 0x29 && Tds <= 0x2B) { w.B(Scale); return; }
            if (ByteLen) { w.B(Len); if (Tds == 0x6A || Tds == 0x6C) w.B(Prec).B(Scale); }
            else if (UShortLen) w.U16(Len);
            else w.I32(Len);
            if (HasCollation) w.Raw(Collation);
            // The table name of a text, ntext or image column is always the one-part name t,
            // whereas SQL Server sends the column's real table name.
            if (LongLen && column) w.B(1).USVarChar("t");
        }

        /// <summary>Writes a value as it appears in a ROW or a RETURNVALUE.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            // For text, ntext and image, the last branch writes a zeroed text pointer and
            // timestamp, whereas SQL Server sends a real text pointer that the client can use.
            byte[] b = v == null ? null : Encode(v);
            if (Plp)
            {
                if (b == null) { w.I64(-1); return; }
                w.I64(b.Length);
                if (b.Length > 0) w.I32(b.Length).Raw(b);
                w.I32(0);
            }
            else if (ByteLen) { if (b == null) w.B(0); else w.B(b.Length).Raw(b); }
            else if (UShortLen) { if (b == null) w.U16(0xFFFF); else w.U16(b.Length).Raw(b); }
            else if (b == null) w.B(0);
            else w.B(16).Raw(new byte[16]).Raw(new byte[8]).I32(b.Length).Raw(b);   // text pointer, timestamp, data
        }

        /// <summary>Bytes a value takes on the wire; null when the value is null.</summary>
        public byte[] Encode(object v)
        {
            switch (Tds)
            {
                case 0x26: return BitConverter.GetBytes(Convert.ToInt64(v, CultureInfo.InvariantCulture)).Take(Len).ToArray();
                case 0x68: return new[] { (byte)(Convert.ToBoolean(v, CultureInfo.InvariantCulture) ? 1 : 0) };
                case 0x6D: return Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, CultureInfo.InvariantCulture)) : BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                case 0x6E:
                    long money = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m);
                    return Len == 4 ? BitConverter.GetBytes((int)money) : BitConverter.GetBytes((int)(money >> 32)).Concat(BitConverter.GetBytes((uint)money)).ToArray();
                case 0x6F:
                    var t = (DateTime)v;
                    if (Len == 4) return BitConverter.GetBytes((ushort)(t - Epoch1900).Days).Concat(BitConverter.GetBytes((ushort)t.TimeOfDay.TotalMinutes)).ToArray();
                    long ticks300 = (long)Math.Round(t.TimeOfDay.Ticks * 3 / 100000.0);
                    int days = (int)Math.Floor((t.Date - Epoch1900).TotalDays);
                    if (ticks300 >= 25920000) { days++; ticks300 = 0; }
                    return BitConverter.GetBytes(days).Concat(BitConverter.GetBytes((uint)ticks300)).ToArray();
                case 0x24: return ((Guid)v).ToByteArray();
                case 0x6A:
                case 0x6C:
                    decimal dv = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                    var mag = BigInteger.Parse(Math.Abs(Math.Round(dv, Scale)).ToString("F" + Scale, CultureInfo.InvariantCulture).Replace(".", ""));
                    var bytes = new byte[Len];
                    bytes[0] = (byte)(dv < 0 ? 0 : 1);
                    var mb = mag.ToByteArray();
                    Buffer.BlockCopy(mb, 0, bytes, 1, Math.Min(mb.Length, Len - 1));
                    return bytes;
            }
            if (IsChars) return (Unicode ? Encoding.Unicode : Ansi).GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            if (v is byte[] raw) return raw;
            throw new NotSupportedException(string.Format("writing a value of TDS type 0x{0:X2} is not supported by the stand-in", Tds));
        }

        /// <summary>A value written in the data file, as the object this type encodes.</summary>
        public object FromText(string s)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (Tds)
            {
                case 0x26: return long.Parse(s, inv);
                case 0x68: return s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                case 0x6D: return double.Parse(s, inv);
                case 0x6E: case 0x6A: case 0x6C: return decimal.Parse(s, NumberStyles.Float, inv);
                case 0x6F: return DateTime.Parse(s, inv);
                case 0x24: return Guid.Parse(s);
            }
            if (IsChars) return s;
            if (Tds == 0xA5 || Tds == 0xAD || Tds == 0x22) return Hex(s);
            throw new NotSupportedException(string.Format("a data-file value for TDS type 0x{0:X2} is not supported by the stand-in", Tds));
        }

        public static byte[] Hex(string s)
        {
            s = s.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
            var b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber);
            return b;
        }

        /// <summary>A value as a T-SQL literal, for the log and for matching; long binaries are cut short.</summary>
        public string Literal(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (v)
            {
                case null: return "NULL";
                case string s: return (Unicode ? "N'" : "'") + s.Replace("'", "''") + "'";
                case bool b: return b ? "1" : "0";
                case Guid g: return "'" + g.ToString().ToUpperInvariant() + "'";
                case DateTime d: return "'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", inv) + "'";
                case DateTimeOffset o: return "'" + o.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", inv) + "'";
                case TimeSpan ts: return "'" + ts.ToString("c", inv) + "'";
                case double f: return f.ToString("R", inv);
                case float f: return f.ToString("R", inv);
                case byte[] bytes:
                    var hex = "0x" + BitConverter.ToString(bytes, 0, Math.Min(bytes.Length, 64)).Replace("-", "");
                    return bytes.Length > 64 ? hex + "...(" + bytes.Length + " bytes)" : hex;
            }
            return Convert.ToString(v, inv);
        }
    }

    /// <summary>Token streams of responses.</summary>
    static class Tokens
    {
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        public const int More = 0x01, Error = 0x02, Count = 0x10, Attn = 0x20;

        public static byte[] DoneToken(byte token, int status, int curCmd, long count)
            => new TdsWriter().B(token).U16(status).U16(curCmd).I64(count).ToArray();

        public static byte[] ColMetadata(IList<Column> cols)
        {
            var w = new TdsWriter().B(0x81).U16(cols.Count);
            foreach (var c in cols)
            {
                // Every column goes out with user type 0 and only the nullable flag, so identity,
                // computed or non-null columns look like plain nullable ones, unlike SQL Server,
                // which reports each column's own flags.
                w.I32(0).U16(0x0001);           // user type, flags: nullable
                c.Type.WriteInfo(w, true);
                w.BVarChar(c.Name);
            }
            return w.ToArray();
        }

        public static byte[] Row(IList<Column> cols, object[] values)
        {
            var w = new TdsWriter().B(0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(w, i < values.Length ? values[i] : null);
            return w.ToArray();
        }

        public static byte[] Message(Msg m, string server, string proc)
        {
            // The line number is always 1, and the procedure name is that of the RPC or empty,
            // whereas SQL Server gives the line and procedure where the message arose.
            var body = new TdsWriter().I32(m.Number).B(m.State).B(m.Class).USVarChar(m.Text).BVarChar(server).BVarChar(proc ?? "").I32(1).ToArray();
            return new TdsWriter().B(m.Error ? 0xAA : 0xAB).U16(body.Length).Raw(body).ToArray();
        }

        public static byte[] ReturnStatus(int status) => new TdsWriter().B(0x79).I32(status).ToArray();

        /// <summary>An output parameter: its value is either re-encoded or echoed as the client sent it.</summary>
        public static byte[] ReturnValue(int ordinal, Param p, bool hasValue, object value)
        {
            var w = new TdsWriter().B(0xAC).U16(ordinal).BVarChar(p.Name).B(0x01).I32(0).U16(0);
            p.Type.WriteInfo(w, false);
            if (hasValue) p.Type.WriteValue(w, value); else w.Raw(p.Raw);
            return w.ToArray();
        }

        public static byte[] EnvChange(int type, string newValue, string oldValue)
        {
            var body = new TdsWriter().B(type).BVarChar(newValue).BVarChar(oldValue).ToArray();
            return new TdsWriter().B(0xE3).U16(body.Length).Raw(body).ToArray();
        }

        public static byte[] EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            var body = new TdsWriter().B(type).B(newValue.Length).Raw(newValue).B(oldValue.Length).Raw(oldValue).ToArray();
            return new TdsWriter().B(0xE3).U16(body.Length).Raw(body).ToArray();
        }

        public static byte[] LoginAck(int[] version)
        {
            var body = new TdsWriter().B(1).Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }).BVarChar("SQL Server stand-in")
                .B(version[0]).B(version[1]).B(version[2] >> 8).B(version[2]).ToArray();
            return new TdsWriter().B(0xAD).U16(body.Length).Raw(body).ToArray();
        }

        /// <summary>The tokens of an answer: result sets and messages in order, then the closing DONE (or, for an RPC, the return status, output parameters and DONEPROC).</summary>
        public static List<byte[]> Encode(Answer a, Request req, string server)
        {
            var list = new List<byte[]>();
            bool rpc = req.Params != null, error = false;
            foreach (var item in a.Items)
            {
                if (item is ResultSet rs)
                {
                    list.Add(ColMetadata(rs.Columns));
                    foreach (var row in rs.Rows) list.Add(Row(rs.Columns, row));
                    list.Add(DoneToken(rpc ? DoneInProc : Done, More | Count, 0xC1, rs.Rows.Count));
                }
                else
                {
                    var m = (Msg)item;
                    list.Add(Message(m, server, rpc ? req.Proc : null));
                    error |= m.Error;
                }
            }
            int status = (error ? Error : 0) | (a.Rows.HasValue ? Count : 0);
            if (!rpc)
            {
                list.Add(DoneToken(Done, status, 0, a.Rows ?? 0));
                return list;
            }
            list.Add(ReturnStatus(a.Return));
            for (int i = 0; i < req.Params.Count; i++)
            {
                var p = req.Params[i];
                if (!p.Output) continue;
                bool has = a.Outputs.TryGetValue(p.Name, out string text);
                list.Add(ReturnValue(i, p, has, has && text != null ? p.Type.FromText(text) : null));
            }
            list.Add(DoneToken(DoneProc, status, 0xE0, a.Rows ?? 0));
            return list;
        }
    }
}
