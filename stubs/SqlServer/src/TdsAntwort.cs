// Stand-in for Microsoft SQL Server: builds the TDS tokens of one server answer (login ack,
// result sets with column metadata, DONE row counts, errors, environment changes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServer
{
    internal sealed class TdsAntwort
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        /// <summary>Latin1_General_CI_AS (LCID 0x0409, case/kana/width-insensitive, sort 52).</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly MemoryStream ms = new MemoryStream();
        public readonly BinaryWriter W;
        public bool HatFehler;

        public TdsAntwort() { W = new BinaryWriter(ms, Encoding.Unicode); }

        public byte[] Bytes { get { return ms.ToArray(); } }

        public void BVarChar(string s) { s = s ?? ""; W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s = s ?? ""; W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token with a USHORT length in front of the body written by inhalt.</summary>
        public void Token(byte token, Action<TdsAntwort> inhalt)
        {
            TdsAntwort teil = new TdsAntwort();
            inhalt(teil);
            byte[] b = teil.Bytes;
            W.Write(token);
            W.Write((ushort)b.Length);
            W.Write(b);
        }

        public void DoneToken(byte token, ushort status, ushort befehl, long anzahl)
        {
            W.Write(token);
            W.Write(status);
            W.Write(befehl);
            W.Write(anzahl);
        }

        public void EnvChange(byte typ, string neu, string alt)
        {
            Token(0xE3, t => { t.W.Write(typ); t.BVarChar(neu); t.BVarChar(alt); });
        }

        public void EnvChangeBytes(byte typ, byte[] neu, byte[] alt)
        {
            Token(0xE3, t =>
            {
                t.W.Write(typ);
                t.W.Write((byte)neu.Length); t.W.Write(neu);
                t.W.Write((byte)alt.Length); t.W.Write(alt);
            });
        }

        public void LoginAck()
        {
            Token(0xAD, t =>
            {
                t.W.Write((byte)1);                                   // SQL_TSQL
                t.W.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });     // TDS 7.4, high byte first
                t.BVarChar("Microsoft SQL Server");
                t.W.Write(new byte[] { 11, 0, 0x0C, 0x38 });          // 11.0.3128
            });
        }

        public void Fehler(int nummer, string text)
        {
            HatFehler = true;
            Token(0xAA, t =>
            {
                t.W.Write(nummer);
                t.W.Write((byte)1);    // state
                t.W.Write((byte)16);   // class: user error
                t.UsVarChar(text);
                t.BVarChar("SqlServer");
                t.BVarChar("");
                t.W.Write(1);          // line number
            });
        }

        public void ReturnStatus(int wert)
        {
            W.Write((byte)0x79);
            W.Write(wert);
        }

        /// <summary>Cuts the answer into packets of type 4 (tabular result) no bigger than paketGroesse.</summary>
        public List<byte[]> Pakete(int paketGroesse)
        {
            List<byte[]> pakete = new List<byte[]>();
            byte[] daten = Bytes;
            int nutz = paketGroesse - 8, pos = 0;
            byte nr = 1;
            do
            {
                int n = Math.Min(nutz, daten.Length - pos);
                bool letztes = pos + n >= daten.Length;
                byte[] paket = new byte[n + 8];
                paket[0] = 0x04;
                paket[1] = (byte)(letztes ? 1 : 0);
                paket[2] = (byte)((n + 8) >> 8);
                paket[3] = (byte)(n + 8);
                paket[6] = nr++;
                Buffer.BlockCopy(daten, pos, paket, 8, n);
                pakete.Add(paket);
                pos += n;
            } while (pos < daten.Length);
            return pakete;
        }
    }
}
