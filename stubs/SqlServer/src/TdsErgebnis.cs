// Stand-in for Microsoft SQL Server: turns one SQLite result set into TDS column metadata and
// rows, choosing for each column the SQL Server type a client expects from its declared type
// (bit -> bool, datetime -> DateTime, money/decimal -> decimal, uniqueidentifier -> Guid, ...).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal static class TdsErgebnis
    {
        enum Art { Int, Bit, Float, Money, Decimal, DateTime, Guid, NVarChar, VarBinary }

        sealed class Spalte
        {
            public string Name, BasisName, Tabelle;
            public Art Art;
            public int Laenge;          // INTN/FLTN byte size, string/binary max bytes (0xFFFF = max)
            public byte Skala;
            public bool Nullbar = true, Identitaet, Schluessel, Ausdruck;
        }

        static readonly DateTime Basis1900 = new DateTime(1900, 1, 1);
        static readonly Regex Datum = new Regex(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$");

        /// <summary>Writes COLMETADATA (with TABNAME/COLINFO in browse mode) and the rows; returns the row count.</summary>
        public static long Schreiben(SqliteDataReader r, TdsAntwort a, bool nurSchema, bool browse)
        {
            int n = r.VisibleFieldCount;
            DataTable schema = r.GetSchemaTable();
            List<object[]> zeilen = new List<object[]>();
            while (!nurSchema && r.Read())
            {
                object[] z = new object[n];
                for (int i = 0; i < n; i++)
                {
                    try { z[i] = r.IsDBNull(i) ? null : r.GetValue(i); }
                    catch (FormatException) { z[i] = null; }   // e.g. text in a datetime column
                }
                zeilen.Add(z);
            }

            Spalte[] spalten = new Spalte[n];
            for (int i = 0; i < n; i++)
            {
                DataRow s = schema.Rows[i];
                Spalte sp = new Spalte { Name = r.GetName(i) };
                sp.BasisName = s["BaseColumnName"] as string;
                sp.Tabelle = s["BaseTableName"] as string;
                sp.Ausdruck = string.IsNullOrEmpty(sp.Tabelle);
                sp.Schluessel = Wahr(s["IsKey"]);
                sp.Identitaet = Wahr(s["IsAutoIncrement"]);
                if (!sp.Ausdruck) sp.Nullbar = Wahr(s["AllowDBNull"]);
                string deklariert = (s["DataTypeName"] as string ?? "").ToLowerInvariant();
                Type typ = s["DataType"] as Type;
                if (deklariert == "" || typ == null || typ == typeof(object))
                {
                    typ = typeof(string);
                    foreach (object[] z in zeilen) if (z[i] != null) { typ = z[i].GetType(); break; }
                }
                // an expression over a datetime column (MAX, MIN, ISNULL) comes back from SQLite as text
                if (deklariert == "" && typ == typeof(string) && zeilen.Exists(z => z[i] != null)
                    && zeilen.TrueForAll(z => z[i] == null || Datum.IsMatch(Convert.ToString(z[i]))))
                {
                    typ = typeof(DateTime);
                    foreach (object[] z in zeilen) if (z[i] != null) z[i] = DateTime.Parse((string)z[i], System.Globalization.CultureInfo.InvariantCulture);
                }
                ArtBestimmen(sp, typ, deklariert, zeilen, i);
                spalten[i] = sp;
            }

            // COLMETADATA
            a.W.Write((byte)0x81);
            a.W.Write((ushort)n);
            foreach (Spalte sp in spalten)
            {
                a.W.Write(0);   // user type
                ushort flags = (ushort)((sp.Nullbar ? 0x01 : 0) | (sp.Ausdruck ? 0 : 0x08) | (sp.Identitaet ? 0x10 : 0));
                a.W.Write(flags);
                TypSchreiben(a, sp);
                a.BVarChar(sp.Name);
            }

            if (browse)
            {
                List<string> tabellen = new List<string>();
                foreach (Spalte sp in spalten)
                    if (!sp.Ausdruck && !tabellen.Contains(sp.Tabelle)) tabellen.Add(sp.Tabelle);
                a.Token(0xA4, t =>
                {
                    foreach (string tab in tabellen) { t.W.Write((byte)1); t.UsVarChar(tab); }
                });
                a.Token(0xA5, t =>
                {
                    for (int i = 0; i < n; i++)
                    {
                        Spalte sp = spalten[i];
                        bool anders = !sp.Ausdruck && !string.IsNullOrEmpty(sp.BasisName) && sp.BasisName != sp.Name;
                        t.W.Write((byte)(i + 1));
                        t.W.Write((byte)(sp.Ausdruck ? 0 : tabellen.IndexOf(sp.Tabelle) + 1));
                        t.W.Write((byte)((sp.Ausdruck ? 0x04 : 0) | (sp.Schluessel ? 0x08 : 0) | (anders ? 0x20 : 0)));
                        if (anders) t.BVarChar(sp.BasisName);
                    }
                });
            }

            foreach (object[] z in zeilen)
            {
                a.W.Write((byte)0xD1);
                for (int i = 0; i < n; i++) WertSchreiben(a, spalten[i], z[i]);
            }
            return zeilen.Count;
        }

        static bool Wahr(object o) { return o is bool && (bool)o; }

        static void ArtBestimmen(Spalte sp, Type typ, string deklariert, List<object[]> zeilen, int i)
        {
            Match laenge = Regex.Match(deklariert, @"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");
            if (typ == typeof(bool)) { sp.Art = Art.Bit; sp.Laenge = 1; }
            else if (typ == typeof(byte)) { sp.Art = Art.Int; sp.Laenge = 1; }
            else if (typ == typeof(short)) { sp.Art = Art.Int; sp.Laenge = 2; }
            else if (typ == typeof(int)) { sp.Art = Art.Int; sp.Laenge = 4; }
            else if (typ == typeof(long))
            {
                // SQLite widens every integer to 64 bits; only a declared bigint stays bigint when the values fit in int.
                sp.Art = Art.Int; sp.Laenge = 4;
                if (deklariert.StartsWith("bigint")) sp.Laenge = 8;
                foreach (object[] z in zeilen)
                    if (z[i] is long && ((long)z[i] > int.MaxValue || (long)z[i] < int.MinValue)) sp.Laenge = 8;
            }
            else if (typ == typeof(float) || typ == typeof(double)) { sp.Art = Art.Float; sp.Laenge = 8; }
            else if (typ == typeof(decimal))
            {
                if (deklariert.Contains("money")) { sp.Art = Art.Money; sp.Laenge = 8; }
                else { sp.Art = Art.Decimal; sp.Laenge = 17; sp.Skala = (byte)(laenge.Groups[2].Success ? int.Parse(laenge.Groups[2].Value) : 4); }
            }
            else if (typ == typeof(DateTime)) { sp.Art = Art.DateTime; sp.Laenge = 8; }
            else if (typ == typeof(Guid)) { sp.Art = Art.Guid; sp.Laenge = 16; }
            else if (typ == typeof(byte[]))
            {
                sp.Art = Art.VarBinary; sp.Laenge = 8000;
                if (deklariert.Contains("image") || deklariert.Contains("max") || deklariert.Contains("blob")) sp.Laenge = 0xFFFF;
                foreach (object[] z in zeilen) if (z[i] is byte[] && ((byte[])z[i]).Length > 8000) sp.Laenge = 0xFFFF;
            }
            else
            {
                sp.Art = Art.NVarChar; sp.Laenge = 8000;
                if (laenge.Success && deklariert.Contains("char") && int.Parse(laenge.Groups[1].Value) <= 4000) sp.Laenge = 2 * int.Parse(laenge.Groups[1].Value);
                if (deklariert.Contains("text") || deklariert.Contains("max") || deklariert.Contains("memo")) sp.Laenge = 0xFFFF;
                foreach (object[] z in zeilen) if (z[i] != null && Convert.ToString(z[i]).Length * 2 > sp.Laenge) sp.Laenge = 0xFFFF;
            }
        }

        static void TypSchreiben(TdsAntwort a, Spalte sp)
        {
            switch (sp.Art)
            {
                case Art.Int: a.W.Write((byte)0x26); a.W.Write((byte)sp.Laenge); break;
                case Art.Bit: a.W.Write((byte)0x68); a.W.Write((byte)1); break;
                case Art.Float: a.W.Write((byte)0x6D); a.W.Write((byte)8); break;
                case Art.Money: a.W.Write((byte)0x6E); a.W.Write((byte)8); break;
                case Art.Decimal: a.W.Write((byte)0x6A); a.W.Write((byte)17); a.W.Write((byte)38); a.W.Write(sp.Skala); break;
                case Art.DateTime: a.W.Write((byte)0x6F); a.W.Write((byte)8); break;
                case Art.Guid: a.W.Write((byte)0x24); a.W.Write((byte)16); break;
                case Art.VarBinary: a.W.Write((byte)0xA5); a.W.Write((ushort)sp.Laenge); break;
                default: a.W.Write((byte)0xE7); a.W.Write((ushort)sp.Laenge); a.W.Write(TdsAntwort.Collation); break;
            }
        }

        static void WertSchreiben(TdsAntwort a, Spalte sp, object wert)
        {
            BinaryWriter w = a.W;
            if (sp.Art == Art.NVarChar || sp.Art == Art.VarBinary)
            {
                byte[] b = wert == null ? null
                    : sp.Art == Art.VarBinary ? (wert as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(wert)))
                    : Encoding.Unicode.GetBytes(wert is DateTime ? ((DateTime)wert).ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(wert, System.Globalization.CultureInfo.InvariantCulture));
                if (sp.Laenge != 0xFFFF)
                {
                    if (b == null) w.Write((ushort)0xFFFF);
                    else { w.Write((ushort)b.Length); w.Write(b); }
                }
                else if (b == null) w.Write(ulong.MaxValue);
                else
                {
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                    w.Write(0);
                }
                return;
            }
            // SqlClient reads a NOT NULL int/bit/float/money/datetime column as the fixed-length type, without length byte
            bool fest = !sp.Nullbar && sp.Art != Art.Decimal && sp.Art != Art.Guid;
            if (wert == null && !fest) { w.Write((byte)0); return; }
            if (wert == null) wert = sp.Art == Art.DateTime ? (object)Basis1900 : 0;
            if (!fest) w.Write((byte)sp.Laenge);
            switch (sp.Art)
            {
                case Art.Int:
                    long l = Convert.ToInt64(wert);
                    if (sp.Laenge == 1) w.Write((byte)l);
                    else if (sp.Laenge == 2) w.Write((short)l);
                    else if (sp.Laenge == 4) w.Write((int)l);
                    else w.Write(l);
                    break;
                case Art.Bit: w.Write((byte)(Convert.ToBoolean(wert) ? 1 : 0)); break;
                case Art.Float: w.Write(Convert.ToDouble(wert)); break;
                case Art.Money:
                    long m = (long)Math.Round(Convert.ToDecimal(wert) * 10000m);
                    w.Write((int)(m >> 32)); w.Write((uint)m);
                    break;
                case Art.Decimal:
                    decimal d = Math.Round(Convert.ToDecimal(wert), sp.Skala);
                    // Scale the 96-bit mantissa from the value's own scale to the column's scale.
                    decimal ganz = Math.Abs(d);
                    for (int s = 0; s < sp.Skala; s++) ganz *= 10;
                    ganz = decimal.Truncate(ganz);
                    int[] bits = decimal.GetBits(ganz);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                    break;
                case Art.DateTime:
                    DateTime dt = wert is DateTime ? (DateTime)wert : Convert.ToDateTime(wert);
                    int tage = (dt.Date - Basis1900).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 25920000) ticks = 25919999;
                    w.Write(tage); w.Write((uint)ticks);
                    break;
                case Art.Guid:
                    w.Write((wert is Guid ? (Guid)wert : new Guid(Convert.ToString(wert))).ToByteArray());
                    break;
            }
        }
    }
}
