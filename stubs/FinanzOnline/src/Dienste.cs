// Stands in for the FinanzOnline web services: answers each SOAP call from the participants in the
// settings file and the data stored per participant in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace FinanzOnline
{
    public class Dienste
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string NsSession = "https://finanzonline.bmf.gv.at/fon/ws/session";
        private const string NsUpload = "https://finanzonline.bmf.gv.at/fon/ws/fileupload";
        private const string NsDatabox = "https://finanzonline.bmf.gv.at/fon/ws/databox";
        private const string NsUid = "https://finanzonline.bmf.gv.at/fon/ws/uidAbfrage";
        private const string NsRkdb = "https://finanzonline.bmf.gv.at/rkdb";

        private readonly XmlElement einstellungen;
        private readonly string daten;
        // session id -> "tid|benid"
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly object sperre = new object();

        public Dienste(XmlElement einstellungen, string daten)
        {
            this.einstellungen = einstellungen;
            this.daten = daten;
            Directory.CreateDirectory(daten);
        }

        public void Bearbeiten(HttpListenerContext ctx)
        {
            string antwort;
            try
            {
                var doc = new XmlDocument();
                using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    doc.LoadXml(sr.ReadToEnd());
                }
                XmlElement body = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body");
                XmlElement anfrage = body.ChildNodes.OfType<XmlElement>().First();
                lock (sperre)
                {
                    antwort = Ausfuehren(anfrage);
                }
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                antwort = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + WebUtility.HtmlEncode(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + antwort + "</soap:Body></soap:Envelope>");
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        private string Ausfuehren(XmlElement a)
        {
            switch (a.LocalName)
            {
                case "loginRequest": return Login(a);
                case "logoutRequest": return Logout(a);
                case "fileuploadRequest": return Upload(a);
                case "getDatabox": return Databox(a);
                case "getDataboxEntry": return DataboxEintrag(a);
                case "uidAbfrageServiceRequest": return UidAbfrage(a);
                case "rkdbRequest": return Rkdb(a);
                default: throw new InvalidOperationException("Unbekannte Operation " + a.LocalName);
            }
        }

        #region Hilfen

        private static string Wert(XmlElement e, string name)
        {
            XmlElement k = e.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == name);
            return k == null ? null : k.InnerText;
        }

        private static string Antwort(string element, string ns, params string[] namenUndWerte)
        {
            var sb = new StringBuilder("<" + element + " xmlns=\"" + ns + "\">");
            for (int i = 0; i < namenUndWerte.Length; i += 2)
            {
                if (namenUndWerte[i + 1] != null)
                {
                    sb.Append("<" + namenUndWerte[i] + ">" + WebUtility.HtmlEncode(namenUndWerte[i + 1]) + "</" + namenUndWerte[i] + ">");
                }
            }
            return sb.Append("</" + element + ">").ToString();
        }

        private bool SessionGueltig(XmlElement a)
        {
            string id = Wert(a, "id") ?? "";
            string wer;
            return sessions.TryGetValue(id, out wer) && wer == Wert(a, "tid") + "|" + Wert(a, "benid");
        }

        private string Ordner(XmlElement a, string unterordner)
        {
            string pfad = Path.Combine(daten, Wert(a, "tid"), unterordner);
            Directory.CreateDirectory(pfad);
            return pfad;
        }

        #endregion

        #region session

        private string Login(XmlElement a)
        {
            bool bekannt = einstellungen.GetElementsByTagName("Teilnehmer").OfType<XmlElement>().Any(t =>
                t.GetAttribute("tid") == Wert(a, "tid") && t.GetAttribute("benid") == Wert(a, "benid") && t.GetAttribute("pin") == Wert(a, "pin"));
            if (!bekannt)
            {
                return Antwort("loginResponse", NsSession, "rc", "-4", "msg", "Die Anmeldedaten sind ungültig.");
            }
            string id = Guid.NewGuid().ToString("N");
            sessions[id] = Wert(a, "tid") + "|" + Wert(a, "benid");
            return Antwort("loginResponse", NsSession, "id", id, "rc", "0", "msg", null);
        }

        private string Logout(XmlElement a)
        {
            if (!SessionGueltig(a))
            {
                return Antwort("logoutResponse", NsSession, "rc", "-1", "msg", "Die Session ist ungültig oder abgelaufen.");
            }
            sessions.Remove(Wert(a, "id"));
            return Antwort("logoutResponse", NsSession, "rc", "0", "msg", null);
        }

        #endregion

        #region fileupload

        private string Upload(XmlElement a)
        {
            if (!SessionGueltig(a))
            {
                return Antwort("fileuploadResponse", NsUpload, "rc", "-1", "msg", "Die Session ist ungültig oder abgelaufen.");
            }
            var daten = new XmlDocument();
            try
            {
                daten.LoadXml(Wert(a, "data") ?? "");
            }
            catch (XmlException ex)
            {
                return Antwort("fileuploadResponse", NsUpload, "rc", "-4", "msg", "Die Datei ist nicht gültig: " + ex.Message);
            }
            string art = Wert(a, "art");
            string test = Wert(a, "uebermittlung") == "T" ? " (Testübermittlung)" : "";
            string applkey = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N").Substring(0, 6);
            File.WriteAllText(Path.Combine(Ordner(a, "uploads"), applkey + "_" + art + ".xml"), Wert(a, "data"), Encoding.UTF8);

            // The protocol lands in the participant's databox.
            Func<string, string> erstes = n => daten.GetElementsByTagName(n).Count > 0 ? daten.GetElementsByTagName(n)[0].InnerText : "";
            int anzahl = daten.GetElementsByTagName("ERKLAERUNG").Count;
            var prot = new StringBuilder("<XML>");
            prot.Append("<FASTNR>" + WebUtility.HtmlEncode(erstes("FASTNR")) + "</FASTNR>");
            prot.Append("<PAKET_NR>" + WebUtility.HtmlEncode(erstes("PAKET_NR")) + "</PAKET_NR>");
            prot.Append("<DATUM_ERSTELLUNG>" + DateTime.Now.ToString("yyyy-MM-dd") + "</DATUM_ERSTELLUNG>");
            prot.Append("<UHRZEIT_ERSTELLUNG>" + DateTime.Now.ToString("HH:mm:ss") + "</UHRZEIT_ERSTELLUNG>");
            prot.Append("<ANZAHL_ERKLAERUNGEN>" + anzahl + "</ANZAHL_ERKLAERUNGEN>");
            prot.Append("<TEXT>" + WebUtility.HtmlEncode("Übermittlung " + art + test + " übernommen, " + anzahl + " Erklärung(en).") + "</TEXT>");
            prot.Append("</XML>");
            EintragAblegen(Wert(a, "tid"), applkey, "P", art, "Protokoll_" + applkey, erstes("FASTNR"), Encoding.UTF8.GetBytes(prot.ToString()));

            return Antwort("fileuploadResponse", NsUpload, "rc", "0", "msg", "Die Übermittlung wurde übernommen" + test + ".");
        }

        #endregion

        #region databox

        // One entry = one file <applkey>.xml in <daten>/<tid>/databox, carrying the list fields as
        // attributes and the content as base64 text. Tests may place such files there themselves.
        private void EintragAblegen(string tid, string applkey, string erltyp, string anbringen, string filebez, string stnr, byte[] inhalt)
        {
            string ordner = Path.Combine(daten, tid, "databox");
            Directory.CreateDirectory(ordner);
            var e = new XmlDocument();
            XmlElement r = e.CreateElement("Eintrag");
            r.SetAttribute("erltyp", erltyp);
            r.SetAttribute("anbringen", anbringen);
            r.SetAttribute("filebez", filebez);
            r.SetAttribute("fileart", "XML");
            r.SetAttribute("stnr", stnr);
            r.SetAttribute("name", "");
            r.SetAttribute("appl", "FON");
            r.SetAttribute("datbesch", DateTime.Now.ToString("yyyy-MM-dd"));
            r.SetAttribute("ts_zust", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            r.InnerText = Convert.ToBase64String(inhalt);
            e.AppendChild(r);
            e.Save(Path.Combine(ordner, applkey + ".xml"));
        }

        private string Databox(XmlElement a)
        {
            if (!SessionGueltig(a))
            {
                return Antwort("getDataboxResponse", NsDatabox, "rc", "-1", "msg", "Die Session ist ungültig oder abgelaufen.");
            }
            string von = Wert(a, "ts_zust_von"), bis = Wert(a, "ts_zust_bis");
            DateTime dVon = von == null ? DateTime.MinValue : XmlConvert.ToDateTime(von, XmlDateTimeSerializationMode.Local);
            DateTime dBis = bis == null ? DateTime.MaxValue : XmlConvert.ToDateTime(bis, XmlDateTimeSerializationMode.Local);
            if ((von == null) != (bis == null))
            {
                return Antwort("getDataboxResponse", NsDatabox, "rc", "-4", "msg", "Es ist kein vollständiger Zeitraum angegeben.");
            }
            if (von != null && dVon < DateTime.Now.AddDays(-31))
            {
                return Antwort("getDataboxResponse", NsDatabox, "rc", "-5", "msg", "Der Zeitraum darf höchstens 31 Tage in der Vergangenheit beginnen.");
            }
            if (bis != null && dBis > DateTime.Now.AddDays(7))
            {
                return Antwort("getDataboxResponse", NsDatabox, "rc", "-6", "msg", "Der Zeitraum darf höchstens 7 Tage in der Zukunft enden.");
            }
            string erltyp = Wert(a, "erltyp") ?? "";
            var sb = new StringBuilder("<getDataboxResponse xmlns=\"" + NsDatabox + "\"><rc>0</rc>");
            foreach (string datei in Directory.GetFiles(Ordner(a, "databox"), "*.xml").OrderBy(d => d))
            {
                var e = new XmlDocument();
                e.Load(datei);
                XmlElement r = e.DocumentElement;
                DateTime zust = XmlConvert.ToDateTime(r.GetAttribute("ts_zust"), XmlDateTimeSerializationMode.Local);
                if ((erltyp != "" && r.GetAttribute("erltyp") != erltyp) || zust < dVon || zust > dBis)
                {
                    continue;
                }
                sb.Append("<result>");
                foreach (string feld in new[] { "stnr", "name", "anbringen", "datbesch", "erltyp", "fileart", "ts_zust" })
                {
                    sb.Append("<" + feld + ">" + WebUtility.HtmlEncode(r.GetAttribute(feld)) + "</" + feld + ">");
                }
                sb.Append("<applkey>" + WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(datei)) + "</applkey>");
                sb.Append("<filebez>" + WebUtility.HtmlEncode(r.GetAttribute("filebez")) + "</filebez>");
                sb.Append("<appl>" + WebUtility.HtmlEncode(r.GetAttribute("appl")) + "</appl>");
                sb.Append("</result>");
            }
            return sb.Append("</getDataboxResponse>").ToString();
        }

        private string DataboxEintrag(XmlElement a)
        {
            if (!SessionGueltig(a))
            {
                return Antwort("getDataboxEntryResponse", NsDatabox, "rc", "-1", "msg", "Die Session ist ungültig oder abgelaufen.");
            }
            string datei = Path.Combine(Ordner(a, "databox"), Path.GetFileName(Wert(a, "applkey") ?? "") + ".xml");
            if (!File.Exists(datei))
            {
                return Antwort("getDataboxEntryResponse", NsDatabox, "rc", "-3", "msg", "Der Eintrag " + Wert(a, "applkey") + " existiert nicht.");
            }
            var e = new XmlDocument();
            e.Load(datei);
            return Antwort("getDataboxEntryResponse", NsDatabox, "rc", "0", "msg", null, "result", e.DocumentElement.InnerText.Trim());
        }

        #endregion

        #region uidAbfrage

        private string UidAbfrage(XmlElement a)
        {
            const string el = "uidAbfrageServiceResponse";
            if (!SessionGueltig(a))
            {
                return Antwort(el, NsUid, "rc", "-1", "msg", "Die Session ist ungültig oder abgelaufen.");
            }
            if (!(Wert(a, "uid_tn") ?? "").StartsWith("ATU"))
            {
                return Antwort(el, NsUid, "rc", "101", "msg", "Die UID des Antragstellers beginnt nicht mit ATU.");
            }
            XmlElement u = einstellungen.GetElementsByTagName("UID").OfType<XmlElement>().FirstOrDefault(x => x.GetAttribute("uid") == Wert(a, "uid"));
            if (u == null)
            {
                return Antwort(el, NsUid, "rc", "1", "msg", "Die UID " + Wert(a, "uid") + " ist nicht gültig.");
            }
            if (Wert(a, "stufe") != "2")
            {
                return Antwort(el, NsUid, "rc", "0", "msg", null);
            }
            return Antwort(el, NsUid, "rc", "0", "msg", null, "name", u.GetAttribute("name"),
                "adrz1", u.GetAttribute("adrz1"), "adrz2", u.GetAttribute("adrz2"), "adrz3", u.GetAttribute("adrz3"),
                "adrz4", u.GetAttribute("adrz4"), "adrz5", u.GetAttribute("adrz5"), "adrz6", u.GetAttribute("adrz6"));
        }

        #endregion

        #region rkdb

        // Registered cash registers and signature units: one line per message in <daten>/<tid>/rkdb/<key>.txt.
        private string Rkdb(XmlElement a)
        {
            bool gueltig = SessionGueltig(a);
            XmlElement rkdb = a.ChildNodes.OfType<XmlElement>().First(x => x.LocalName == "rkdb");
            var sb = new StringBuilder("<rkdbResponse xmlns=\"" + NsRkdb + "\">");
            foreach (XmlElement item in rkdb.ChildNodes.OfType<XmlElement>().Where(x => x.NamespaceURI == NsRkdb && !new[] { "fastnr", "paket_nr", "ts_erstellung" }.Contains(x.LocalName)))
            {
                sb.Append("<result><satznr>" + WebUtility.HtmlEncode(Wert(item, "satznr")) + "</satznr>");
                if (!gueltig)
                {
                    sb.Append(Meldung("-1", "Die Session ist ungültig oder abgelaufen."));
                }
                else if (item.LocalName == "belegpruefung")
                {
                    bool jws = (Wert(item, "beleg") ?? "").Split('.').Length == 3;
                    sb.Append("<verificationResultList><verificationState>" + (jws ? "0" : "1") + "</verificationState><verificationResultDetailedMessage>"
                        + (jws ? "Beleg lesbar" : "Der Beleg ist keine JWS-Signatur") + "</verificationResultDetailedMessage></verificationResultList>");
                }
                else
                {
                    sb.Append(RkdbItem(a, item));
                }
                sb.Append("</result>");
            }
            return sb.Append("</rkdbResponse>").ToString();
        }

        private static string Meldung(string rc, string msg)
        {
            return "<rkdbMessage><rc>" + rc + "</rc><msg>" + WebUtility.HtmlEncode(msg) + "</msg></rkdbMessage>";
        }

        private string RkdbItem(XmlElement a, XmlElement item)
        {
            XmlElement zert = item.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == "zertifikatsseriennummer");
            bool kasse = item.LocalName.EndsWith("_kasse");
            string schluessel = kasse ? Wert(item, "kassenidentifikationsnummer") : (zert == null ? null : zert.InnerText);
            string was = kasse ? "Registrierkasse" : "Signaturerstellungseinheit";
            if (string.IsNullOrEmpty(schluessel))
            {
                return Meldung("1", kasse ? "Die Kassenidentifikationsnummer fehlt." : "Die Zertifikatsseriennummer fehlt.");
            }
            string datei = Path.Combine(Ordner(a, "rkdb"), (kasse ? "kasse_" : "se_") + string.Concat(schluessel.Split(Path.GetInvalidFileNameChars())) + ".txt");
            bool registriert = File.Exists(datei);
            if (item.LocalName.StartsWith("registrierung"))
            {
                if (registriert)
                {
                    return Meldung("2", was + " " + schluessel + " ist bereits registriert.");
                }
                if (kasse && string.IsNullOrEmpty(Wert(item, "benutzerschluessel")))
                {
                    return Meldung("1", "Der Benutzerschlüssel fehlt.");
                }
            }
            else if (!registriert)
            {
                return Meldung("3", was + " " + schluessel + " ist nicht registriert.");
            }
            File.AppendAllText(datei, DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + item.OuterXml + Environment.NewLine, Encoding.UTF8);
            return Meldung("0", "Meldung " + item.LocalName + " für " + was + " " + schluessel + " übernommen.");
        }

        #endregion
    }
}
