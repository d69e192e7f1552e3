// Stand-in for Microsoft SQL Server: reads the typed parameter values (TYPE_INFO + value) that
// SqlClient sends in an RPC request, as .NET values.
using System;
using System.IO;
using System.Text;

namespace SqlServer
{
    internal static class TdsWerte
    {
        static readonly DateTime Basis1900 = new DateTime(1900, 1, 1);

        public static object Lesen(byte[] d, ref int p)
        {
            byte typ = d[p++];
            switch (typ)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6E: // MONEYN
                case 0x6F: // DATETIMN
                case 0x24: // GUID
                {
                    p++;   // max length
                    int n = d[p++];
                    if (n == 0) return null;
                    object w = Fest(typ, d, p, n);
                    p += n;
                    return w;
                }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                {
                    p++;
                    p++;   // precision
                    byte skala = d[p++];
                    int n = d[p++];
                    if (n == 0) return null;
                    bool positiv = d[p] == 1;
                    byte[] b = new byte[16];
                    Buffer.BlockCopy(d, p + 1, b, 0, Math.Min(16, n - 1));
                    p += n;
                    return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), !positiv, skala);
                }
                case 0x28: // DATE
                {
                    int n = d[p++];
                    if (n == 0) return null;
                    DateTime w = DateTime.MinValue.AddDays(d[p] | d[p + 1] << 8 | d[p + 2] << 16);
                    p += n;
                    return w;
                }
                case 0x29: // TIME
                case 0x2A: // DATETIME2
                case 0x2B: // DATETIMEOFFSET
                {
                    byte skala = d[p++];
                    int n = d[p++];
                    if (n == 0) return null;
                    int zeitLaenge = skala <= 2 ? 3 : skala <= 4 ? 4 : 5;
                    long zeit = 0;
                    for (int i = zeitLaenge - 1; i >= 0; i--) zeit = zeit << 8 | d[p + i];
                    for (int i = skala; i < 7; i++) zeit *= 10;
                    TimeSpan uhrzeit = new TimeSpan(zeit);
                    if (typ == 0x29) { p += n; return uhrzeit; }
                    int q = p + zeitLaenge;
                    DateTime w = DateTime.MinValue.AddDays(d[q] | d[q + 1] << 8 | d[q + 2] << 16).Add(uhrzeit);
                    if (typ == 0x2B) w = DateTime.SpecifyKind(w, DateTimeKind.Utc).ToLocalTime();   // sent as UTC plus the offset
                    p += n;
                    return w;
                }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // BIGVARCHAR
                case 0xAF: // BIGCHAR
                {
                    int max = BitConverter.ToUInt16(d, p); p += 2;
                    p += 5;   // collation
                    byte[] b = max == 0xFFFF ? Plp(d, ref p) : Kurz(d, ref p);
                    if (b == null) return null;
                    return typ == 0xE7 || typ == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                }
                case 0xA5: // BIGVARBINARY
                case 0xAD: // BIGBINARY
                {
                    int max = BitConverter.ToUInt16(d, p); p += 2;
                    return max == 0xFFFF ? Plp(d, ref p) : Kurz(d, ref p);
                }
                case 0x63: // NTEXT
                case 0x23: // TEXT
                case 0x22: // IMAGE
                {
                    p += 4;   // max length
                    if (typ != 0x22) p += 5;
                    int n = BitConverter.ToInt32(d, p); p += 4;
                    if (n < 0) return null;
                    byte[] b = new byte[n];
                    Buffer.BlockCopy(d, p, b, 0, n);
                    p += n;
                    if (typ == 0x22) return b;
                    return typ == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                }
                default:
                    throw new NotSupportedException("Parameter type 0x" + typ.ToString("X2") + " is not supported by the stand-in.");
            }
        }

        static object Fest(byte typ, byte[] d, int p, int n)
        {
            switch (typ)
            {
                case 0x26: return n == 1 ? d[p] : n == 2 ? BitConverter.ToInt16(d, p) : n == 4 ? BitConverter.ToInt32(d, p) : (object)BitConverter.ToInt64(d, p);
                case 0x68: return d[p] != 0;
                case 0x6D: return n == 4 ? BitConverter.ToSingle(d, p) : BitConverter.ToDouble(d, p);
                case 0x6E:
                    long geld = n == 4 ? BitConverter.ToInt32(d, p) : ((long)BitConverter.ToInt32(d, p) << 32) | BitConverter.ToUInt32(d, p + 4);
                    return geld / 10000m;
                case 0x6F:
                    if (n == 4) return Basis1900.AddDays(BitConverter.ToUInt16(d, p)).AddMinutes(BitConverter.ToUInt16(d, p + 2));
                    return Basis1900.AddDays(BitConverter.ToInt32(d, p)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, p + 4) / 0.3));
                default:
                    byte[] g = new byte[16];
                    Buffer.BlockCopy(d, p, g, 0, 16);
                    return new Guid(g);
            }
        }

        static byte[] Kurz(byte[] d, ref int p)
        {
            int n = BitConverter.ToUInt16(d, p); p += 2;
            if (n == 0xFFFF) return null;
            byte[] b = new byte[n];
            Buffer.BlockCopy(d, p, b, 0, n);
            p += n;
            return b;
        }

        /// <summary>Partially length-prefixed value: total length, then chunks up to a zero-length one.</summary>
        static byte[] Plp(byte[] d, ref int p)
        {
            ulong gesamt = BitConverter.ToUInt64(d, p); p += 8;
            if (gesamt == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int n = BitConverter.ToInt32(d, p); p += 4;
                if (n == 0) break;
                ms.Write(d, p, n);
                p += n;
            }
            return ms.ToArray();
        }
    }
}
