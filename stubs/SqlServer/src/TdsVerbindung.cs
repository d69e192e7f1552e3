// Stand-in for Microsoft SQL Server: the transport of one client connection. TDS packets come
// straight on the socket or, when the client asked for MARS, inside SMP (session multiplexing)
// frames, one SMP session per active command; all sessions share the connection's database.
using System;
using System.Collections.Generic;
using System.IO;

namespace SqlServer
{
    internal sealed class TdsVerbindung
    {
        sealed class Kanal
        {
            public readonly MemoryStream Puffer = new MemoryStream();
            public readonly Queue<byte[]> Ausgang = new Queue<byte[]>();
            public uint Empfangen, Gesendet, Fenster = 4;
        }

        const byte Smid = 0x53, Syn = 0x01, Ack = 0x02, Fin = 0x04, Data = 0x08;
        readonly Stream netz;
        readonly Dictionary<ushort, Kanal> kanaele = new Dictionary<ushort, Kanal>();
        ushort sid;
        bool ueberSmp;

        public TdsVerbindung(Stream netz) { this.netz = netz; }

        /// <summary>The next complete request message (all its packets); null when the client closed.</summary>
        public byte[] Lesen(out byte typ, out byte status)
        {
            typ = status = 0;
            while (true)
            {
                foreach (KeyValuePair<ushort, Kanal> k in kanaele)
                {
                    byte[] nachricht = Nachricht(k.Value.Puffer, out typ, out status);
                    if (nachricht != null) { sid = k.Key; ueberSmp = true; return nachricht; }
                }
                byte[] kopf = new byte[8];
                if (!Fuellen(kopf, 8)) return null;
                if (kopf[0] == Smid)
                {
                    if (!SmpLesen(kopf)) return null;
                    continue;
                }
                ueberSmp = false;
                typ = kopf[0];
                status = kopf[1];
                MemoryStream ms = new MemoryStream();
                while (true)
                {
                    byte[] teil = new byte[((kopf[2] << 8) | kopf[3]) - 8];
                    if (!Fuellen(teil, teil.Length)) return null;
                    ms.Write(teil, 0, teil.Length);
                    if ((kopf[1] & 0x01) != 0) return ms.ToArray();
                    if (!Fuellen(kopf, 8)) return null;
                }
            }
        }

        /// <summary>Sends the answer's packets on the session the request came from; under MARS as far as
        /// the client's window allows, the rest as it acknowledges (meanwhile other sessions go on).</summary>
        public void Schreiben(List<byte[]> pakete)
        {
            Kanal k;
            if (ueberSmp && kanaele.TryGetValue(sid, out k))
            {
                foreach (byte[] p in pakete) k.Ausgang.Enqueue(p);
                Senden(sid, k);
            }
            else if (!ueberSmp)
            {
                foreach (byte[] p in pakete) netz.Write(p, 0, p.Length);
            }
            netz.Flush();
        }

        void Senden(ushort id, Kanal k)
        {
            while (k.Ausgang.Count > 0 && k.Gesendet < k.Fenster)
            {
                byte[] p = k.Ausgang.Dequeue();
                SmpKopf(id, Data, k.Gesendet++, k.Empfangen + 4, p.Length);
                netz.Write(p, 0, p.Length);
            }
        }

        bool SmpLesen(byte[] kopf)
        {
            byte[] rest = new byte[8];
            if (!Fuellen(rest, 8)) return false;
            byte flags = kopf[1];
            ushort id = BitConverter.ToUInt16(kopf, 2);
            int laenge = BitConverter.ToInt32(kopf, 4);
            Kanal k;
            if (!kanaele.TryGetValue(id, out k)) kanaele[id] = k = new Kanal();
            k.Fenster = BitConverter.ToUInt32(rest, 4);
            if ((flags & Fin) != 0)
            {
                kanaele.Remove(id);
            }
            else if ((flags & Data) != 0)
            {
                byte[] daten = new byte[laenge - 16];
                if (!Fuellen(daten, daten.Length)) return false;
                k.Puffer.Write(daten, 0, daten.Length);
                k.Empfangen++;
                SmpKopf(id, Ack, k.Gesendet == 0 ? 0 : k.Gesendet - 1, k.Empfangen + 4, 0);
            }
            if (kanaele.ContainsKey(id)) Senden(id, k);
            netz.Flush();
            return true;
        }

        void SmpKopf(ushort id, byte flags, uint nummer, uint fenster, int nutzlaenge)
        {
            byte[] h = new byte[16];
            h[0] = Smid;
            h[1] = flags;
            BitConverter.GetBytes(id).CopyTo(h, 2);
            BitConverter.GetBytes(16 + nutzlaenge).CopyTo(h, 4);
            BitConverter.GetBytes(nummer).CopyTo(h, 8);
            BitConverter.GetBytes(fenster).CopyTo(h, 12);
            netz.Write(h, 0, 16);
        }

        /// <summary>Takes one complete TDS message out of a session's buffer, if it holds one.</summary>
        static byte[] Nachricht(MemoryStream puffer, out byte typ, out byte status)
        {
            typ = status = 0;
            byte[] b = puffer.ToArray();
            MemoryStream ms = new MemoryStream();
            int pos = 0;
            while (pos + 8 <= b.Length)
            {
                int laenge = (b[pos + 2] << 8) | b[pos + 3];
                if (pos + laenge > b.Length) break;
                if (pos == 0) { typ = b[0]; status = b[1]; }
                ms.Write(b, pos + 8, laenge - 8);
                bool ende = (b[pos + 1] & 0x01) != 0;
                pos += laenge;
                if (ende)
                {
                    puffer.SetLength(0);
                    puffer.Write(b, pos, b.Length - pos);
                    return ms.ToArray();
                }
            }
            return null;
        }

        bool Fuellen(byte[] puffer, int n)
        {
            int pos = 0;
            while (pos < n)
            {
                int k = netz.Read(puffer, pos, n - pos);
                if (k <= 0) return false;
                pos += k;
            }
            return true;
        }
    }
}
