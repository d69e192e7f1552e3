/*
 * Computes ledger amounts for accounts mapped to statistics codes, builds an XML balance-list
 * report from them, validates a written file against an embedded schema and uploads it to the
 * statistics portal. StatistikAustriaDatenErmitteln reads the account mapping and values each
 * account through the GuV, balance-sheet and opening-balance query helpers.
 * ExportDateiErstellenAsync takes that list and passes it to the section builders, which attach
 * each account as a detail line under its code. Every betrag attribute and group total, however,
 * comes from KennziffernManuelleEingabe, not from the account sums. All queries share the Von–Bis
 * range and the connection properties, so these must be set before any call.
 */
using QuavoLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Newtonsoft.Json;
using RalvaFen;
using static PribeRel.SMST_Win1AFiBu;

namespace PribeRel.StatistikAustria
{
    /// <summary>
    /// Instances are configured only through the public properties below; no constructor fills
    /// them. Connectionstring, Provider, Mandant, Von, Bis, Zusatz, Arbeitsstaetten and
    /// KennziffernManuelleEingabe must be assigned before the export methods run. Otherwise the
    /// first member access on an unset reference throws, either inside the database loop or while a
    /// section is being built.
    /// </summary>
    public sealed class cStatAustriaAktion
    {
        /// <summary>
        /// Selects which of the three per-account amounts kontenDetailBilanz both filters on and
        /// prints. EBSaldo is the opening amount, LaufenderSaldo the running amount and Endsaldo
        /// maps to the Saldo property, the end balance.
        /// </summary>
        private enum enSaldoauswahl
        {
            EBSaldo,
            LaufenderSaldo,
            Endsaldo
        }

        /// <summary>
        /// Kind of submission passed to Versenden. restServiceSenden turns each value into one
        /// status letter in the upload URL, so adding a value here also needs a matching case
        /// there.
        /// </summary>
        public enum enUebermittlungtyp
        {
            Meldung,
            Korrekturmeldung,
            Testmeldung
        }

        /// <summary>
        /// Namespace prefix given to every element the export creates, so each element is written
        /// as p:Name in the url namespace.
        /// </summary>
        private const string prefix = "p";
        /// <summary>
        /// Serves both as the namespace of every exported element and as the target namespace under
        /// which Validieren registers the embedded schema. The two uses must stay equal, or written
        /// files no longer match the schema they are validated against.
        /// </summary>
        private const string url    = "https://www.statistik.at";

        /// <summary>
        /// Chooses the database dialect. Only SQLServer adds the Mandant filter and its parameter
        /// to the account query in StatistikAustriaDatenErmitteln.
        /// </summary>
        public cConnection.enProvider Provider { get; set; }
        public string                 Connectionstring { get; set; }
        public int                    Wirtschaftsjahr { get; set; }
        /// <summary>
        /// Von and Bis are the inclusive lower and upper Belegdatum bounds of every sum query in
        /// this class. They also supply the reporting months and years in BZRBEG and BZRENDE, and
        /// Bis gives the year in the JAHR element.
        /// </summary>
        public DateTime               Von { get; set; }
        public DateTime               Bis { get; set; }
        public cMandant               Mandant { get; set; }
        public cStatAustriaZusatz     Zusatz { get; set; }
        public List<cStatAustriaArbeitsstaette> Arbeitsstaetten { get; set; }
        /// <summary>
        /// Konten.Nr values of the two mandatory accounts. A mapped row whose Nr equals
        /// PflichtkontoErgebnisvortrag is valued by ergebnisvortrag, and one equal to
        /// PflichtkontoJahresGewinnVerlust by the profit-and-loss calculation, instead of by the
        /// ordinary balance queries.
        /// </summary>
        public int                    PflichtkontoErgebnisvortrag { get; set; }
        public int                    PflichtkontoJahresGewinnVerlust { get; set; }
        /// <summary>
        /// Manually entered value per code. Every betrag attribute and every group or result total
        /// in the export is looked up here by exact, case-sensitive code match, with 0 where a code
        /// has no entry.
        /// </summary>
        public List<cStatAustriaKennziffer>     KennziffernManuelleEingabe { get; set; }
        /// <summary>
        /// Written unchanged into the SOFTWARE element of the identification block.
        /// </summary>
        public string                           Software { get; set; }

        /// <summary>
        /// Runs the synchronous calculation on a thread-pool thread so a caller can await it. The
        /// list it yields is the one the direct call returns.
        /// </summary>
        public async Task<List<cStatAustriaKonto>> StatistikAustriaDatenErmittelnAsync()
        {
            return await Task.Run(() =>
            {
                return StatistikAustriaDatenErmitteln();
            });
        }

        /// <summary>
        /// Builds one cStatAustriaKonto per mapped account, ordered by Kontonummer, leaving out
        /// accounts whose computed amounts are all zero. Revenue and expense accounts get only an
        /// end amount from the GuV queries. Balance-sheet accounts also get an opening amount, with
        /// the sign chosen by whether their code is listed in the Aktiva or the Passiva group.
        /// </summary>
        public List<cStatAustriaKonto> StatistikAustriaDatenErmitteln()
        {
            var     konten        = new List<cStatAustriaKonto>();
            var     result        = new cStatAustriaKennziffer();
            // Code definitions for this Mandant, read from the XML definitions. They are split by
            // Gruppe so the balance helpers can decide the sign of a balance from the account's
            // Gliederung code.
            var     kennzahlen    = result.ErmittleKennziffernAusXML(Connectionstring, Provider, Mandant.Nr);
            var     aktivaKes     = kennzahlen.FindAll(x => x.Gruppe.Equals("Aktiva"));
            var     passivaKes    = kennzahlen.FindAll(x => x.Gruppe.Equals("Passiva"));

            // One connection is opened here and handed to each per-account helper. ergebnisvortrag
            // opens a separate connection of its own from the same settings.
            using (var conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();
                using (var dtKonten = new DataTable())
                {
                    // The inner join means only accounts with a row in StatAustriaKontenzuweisung
                    // are read. Gliederung is the statistics code the account is reported under
                    // and later becomes its Kennziffer.
                    string sql = @"SELECT Konten.Nr, Kontonummer, Bezeichnung, Sachkontoart, Nicht_abziehbar_ReverseCharge, StatAustriaKontenzuweisung.Gliederung
                                        FROM StatAustriaKontenzuweisung
                                        INNER JOIN Konten ON StatAustriaKontenzuweisung.KontoNr=Konten.Nr";
                    // The WHERE clause and the @Mandant parameter are both added only for
                    // SQLServer. The two checks must stay aligned so the command never carries an
                    // unused or an unbound parameter.
                    if (Provider == cConnection.enProvider.SQLServer)
                    {
                        sql += " WHERE Konten.Mandant=@Mandant";
                    }
                    sql += " ORDER BY Kontonummer";
                    using (var dbCommand = new cCommand(sql, conn))
                    {
                        if (Provider == cConnection.enProvider.SQLServer)
                        {
                            dbCommand.Parameters.Add(new cParameter("@Mandant", Mandant.Nr));
                        }
                        // The reader is loaded into the DataTable and closed before the loop
                        // starts, which frees the shared connection for the per-account queries
                        // below.
                        var reader = dbCommand.ExecuteReader();
                        dtKonten.Load(reader);
                        reader.Close();
                    }

                    foreach (DataRow row in dtKonten.Rows)
                    {
                        // All three amounts restart at zero for each row, and a branch fills only
                        // the ones it computes. Expense and revenue accounts therefore always keep
                        // an opening amount of 0.
                        var ebBetrag            = 0.0;
                        var laufenderBetrag     = 0.0;
                        var endBetrag           = 0.0;
                        // Sachkontoart is read as an integer and cast to the account-type enum;
                        // any value other than revenue or expense falls to the default branch.
                        var sachkontoart        = (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]);
                        switch (sachkontoart)
                        {
                            // Revenue accounts keep the GuV result as it comes, which is credits
                            // minus debits. Example: 1000 credited and 200 debited gives 800.
                            case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto:
                                endBetrag = ermittleKontobetragGuV(cHelper.VarToInt(row["Nr"]), conn, cHelper.VarToBool(row["Nicht_abziehbar_ReverseCharge"]));
                                break;
                            case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto:
                                endBetrag = ermittleKontobetragGuV(cHelper.VarToInt(row["Nr"]), conn, cHelper.VarToBool(row["Nicht_abziehbar_ReverseCharge"]));
                                // ermittleKontobetragGuV returns an expense account as a negative
                                // credits-minus-debits figure, so multiplying by -1 makes the cost
                                // positive. Example: 500 debited and 50 credited returns -450,
                                // stored as 450.
                                endBetrag = cHelper.Round(endBetrag * -1.00, 2);
                                break;
                            default:
                                // Every other account type is treated as a balance-sheet account.
                                // The two mandatory accounts are matched by Konten.Nr first, so
                                // they never reach the generic balance queries.
                                if (cHelper.VarToInt(row["Nr"]) == PflichtkontoErgebnisvortrag)
                                {
                                    // The Ergebnisvortrag account takes its own
                                    // credits-minus-debits sum, and its opening amount stays 0.
                                    endBetrag = ergebnisvortrag();
                                }
                                else if (cHelper.VarToInt(row["Nr"]) == PflichtkontoJahresGewinnVerlust)
                                {
                                    var cls = new cGuVZuZeitpunktAktion();
                                    // The period profit or loss for the mandatory account comes
                                    // from cGuVZuZeitpunktAktion over Von–Bis for this Mandant,
                                    // using the shared connection.
                                    endBetrag = cls.ErmittleGuVZuZeitpunkt(conn, Von, Bis, false, true, Mandant.Nr, true);
                                }
                                else
                                {
                                    // For ordinary balance accounts the end amount covers all
                                    // postings in the range, opening postings included. The second
                                    // call covers only postings flagged EBBuchung. Both use the
                                    // same Aktiva/Passiva sign rule.
                                    endBetrag = ermittleKontobetragBilanz(cHelper.VarToInt(row["Nr"]), conn, cHelper.VarToString(row["Gliederung"]), aktivaKes, passivaKes);
                                    ebBetrag = ermittleEBBetragBilanz(cHelper.VarToInt(row["Nr"]), conn, cHelper.VarToString(row["Gliederung"]), aktivaKes, passivaKes);
                                }
                                break;
                        }

                        // Rows whose three amounts are all exactly zero are dropped, so accounts
                        // without postings in the range never appear as detail lines in the
                        // export.
                        if (ebBetrag == 0.0 && laufenderBetrag == 0.0 && endBetrag == 0.0)
                        {
                            continue;
                        }

                        // Kennziffer carries the Gliederung code. The XML builders select accounts
                        // by comparing it exactly with the code of the element they are writing.
                        var konto = new cStatAustriaKonto
                        {
                            Kennziffer = cHelper.VarToString(row["Gliederung"]),
                            Kontonummer = cHelper.VarToString(row["Kontonummer"]),
                            Kontobezeichnung = cHelper.VarToString(row["Bezeichnung"]),
                            Sachkontoart = GetSachkontoartBezeichnung((EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"])),
                            SakoArt = (EnumKONTO_SAKO_ART)cHelper.VarToInt(row["Sachkontoart"]),
                            KontoNr = cHelper.VarToInt(row["Nr"]),
                            Saldo = endBetrag,
                            EBSaldo = ebBetrag,
                            LaufenderSaldo = laufenderBetrag,
                        };
                        konten.Add(konto);
                    }
                }
            }
            // Accounts come back in the Kontonummer order of the query.
            return konten;
        }

        /// <summary>
        /// Uploads the file and then stores the returned payload as a PDF beside it. Returns true
        /// with an empty message on success. Otherwise returns false, with the server reason phrase
        /// or the exception text in message.
        /// </summary>
        public bool Versenden(string datei, enUebermittlungtyp uebermittlungtyp, string benutzer, string kennwort, out string message)
        {
            // The upload task is read through Result below, so the calling thread blocks until the
            // request has finished.
            var senden = restServiceSenden(datei, uebermittlungtyp, benutzer, kennwort);
            bool result;
            senden.ConfigureAwait(true);
            if (senden.Result.Gesendet)
            {
                try
                {
                    // The response body is decoded as Base64. A malformed body throws here and is
                    // reported by the catch as false with the exception text.
                    var base64 = senden.Result.Base64;
                    var bytes = Convert.FromBase64String(base64);
                    var fi = new FileInfo(datei);
                    // The target keeps the XML file's directory and swaps .xml for .pdf in the
                    // name, so report.xml becomes report.pdf. Replace is case-sensitive and
                    // replaces every occurrence in the name. FileMode.Create overwrites an
                    // existing file of that name.
                    using (var streamWriter = new BinaryWriter(new FileStream(Path.Combine(fi.Directory.FullName, fi.Name.Replace(".xml", ".pdf")), FileMode.Create)))
                    {
                        streamWriter.Write(bytes);
                    }
                    // An empty message together with true signals a stored PDF to the caller.
                    message = string.Empty;
                    result = true;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    result = false;
                }
            }
            else
            {
                // A failed upload returns false at once. The message is either the HTTP reason
                // phrase or the exception message that restServiceSenden put into ReasonPhrase.
                message = senden.Result.ReasonPhrase;
                return false;
            }
            return result;
        }

        /// <summary>
        /// Fetches the site data registered for a UID number from the portal with Basic
        /// authentication and deserializes the JSON reply. Returns null both for a non-success
        /// status and for any exception, so a caller cannot tell the two cases apart.
        /// </summary>
        public async Task<cStatAustriaStandortdaten> StandortdatenAbrufenAsync(string benutzer, string kennwort, string uidnummer)
        {
            cStatAustriaStandortdaten result = null;
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    using (var client = new HttpClient(handler))
                    {
                        // The UID number is appended directly as the uid query parameter.
                        var url = "https://portal.statistik.at/statistik.at/lsesalden/server/getStandortdaten?uid=" + uidnummer;

                        // The credentials are set on the client's default headers, so they are
                        // sent with the GET below.
                        client.DefaultRequestHeaders.Authorization = new BasicAuthenticationHeaderValue(benutzer, kennwort);
                        // The GET is waited on through Result, while the body read below is
                        // awaited.
                        var response = client.GetAsync(url).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            result = JsonConvert.DeserializeObject<cStatAustriaStandortdaten>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Performs the PUT upload and wraps the outcome in cStatAustriaSenden. On success Gesendet
        /// is true and Base64 holds the response body. On failure Gesendet is false and
        /// ReasonPhrase holds the HTTP reason or the exception message, so exceptions never leave
        /// this method.
        /// </summary>
        private async Task<cStatAustriaSenden> restServiceSenden(string datei, enUebermittlungtyp uebermittlungtyp, string benutzer, string kennwort)
        {
            var result = new cStatAustriaSenden();
            try
            {
                using (var client = new HttpClient
                {
                    BaseAddress = new Uri("https://portal.statistik.at/statistik.at/lsesalden/server/sendSaldenliste"),
                })
                {
                    var stat = string.Empty;
                    // Each submission type maps to one status letter: Testmeldung to T, Meldung to
                    // M and Korrekturmeldung to K. An undefined enum value leaves stat empty, and
                    // the request is then sent with an empty status.
                    switch (uebermittlungtyp)
                    {
                        case enUebermittlungtyp.Testmeldung:
                            stat = "T";
                            break;
                        case enUebermittlungtyp.Meldung:
                            stat = "M";
                            break;
                        case enUebermittlungtyp.Korrekturmeldung:
                            stat = "K";
                            break;
                    }
                    // Basic credentials go with every request made by this client.
                    client.DefaultRequestHeaders.Authorization = new BasicAuthenticationHeaderValue(benutzer, kennwort);
                    // The request body is the whole file as Base64 text, produced by
                    // getBase64Content, not the raw XML.
                    using (var content = new StringContent(getBase64Content(datei)))
                    {
                        // An absolute URL is passed to PutAsync, so the request goes to
                        // sendSaldenliste with the status letter as its status query parameter.
                        var response = client.PutAsync("https://portal.statistik.at/statistik.at/lsesalden/server/sendSaldenliste?status=" + stat, content).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            // On success the body is kept as plain text. Versenden treats it as
                            // Base64 and decodes it into the PDF bytes.
                            result.Base64 = await response.Content.ReadAsStringAsync();
                            result.Gesendet = true;
                        }
                        else
                        {
                            result.Gesendet = false;
                            result.ReasonPhrase = response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Gesendet = false;
                result.ReasonPhrase = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Reads the file as UTF-8 text and encodes that text back to UTF-8 bytes before Base64
        /// encoding. The reader consumes a leading byte-order mark, and GetBytes adds none, so the
        /// mark is not part of the encoded bytes.
        /// </summary>
        private static string getBase64Content(string datei)
        {
            using (var sr = new StreamReader(datei, System.Text.Encoding.UTF8))
            {
                var content = sr.ReadToEnd();
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(content));
            }
        }

        /// <summary>
        /// Validates an XML file against the schema embedded as a manifest resource. Returns an
        /// empty string when the file passes and the exception text otherwise. A missing resource,
        /// an unreadable file and the first schema problem therefore all come back as a message
        /// instead of an exception.
        /// </summary>
        public string Validieren(string datei)
        {
            try
            {
                // A new schema set is built on each call, so the embedded schema is read again
                // every time.
                var schemas = new XmlSchemaSet();
                var assembly = typeof(cStatAustriaKennziffer).Assembly;
                // The schema is looked up by this manifest resource name in the assembly that
                // defines cStatAustriaKennziffer. A null stream from a wrong name makes
                // XmlReader.Create throw, and the catch returns that text.
                using (Stream schemaStream = assembly.GetManifestResourceStream("PribeRel.StatistikAustria.StatAustriaSchema.xsd"))
                using (XmlReader schemaReader = XmlReader.Create(schemaStream))
                {
                    // The schema is registered under the namespace in url, so it applies to
                    // elements in that namespace, which is the one the export writes.
                    schemas.Add(url, schemaReader);
                }
                // The file is opened by path. A missing or malformed file throws into the catch,
                // and its message is returned.
                using (var reader = XmlReader.Create(datei))
                {
                    // SetLineInfo keeps line numbers on the loaded nodes, so a validation
                    // exception can report the line and position of the offending node.
                    var options = LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo;
                    XDocument doc = XDocument.Load(reader, options);
                    // Validate calls the handler for each reported problem. The handler throws, so
                    // validation stops at the first problem and the catch turns it into the return
                    // value.
                    doc.Validate(schemas, validationEventHandler);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Turns a reported schema problem into an exception whose message carries the line and
        /// position of the offending node.
        /// </summary>
        private void validationEventHandler(object sender, ValidationEventArgs e)
        {
            var severity = XmlSeverityType.Warning;
            // TryParse reads the literal text Error, so severity is set to Error before the
            // comparison below.
            if (Enum.TryParse("Error", out severity))
            {
                if (severity == XmlSeverityType.Error)
                {
                    throw new Exception(e.Message + " Zeile: " + cHelper.VarToString(e.Exception.LineNumber) + "Position: " + cHelper.VarToString(e.Exception.LinePosition));
                }
            }
        }

        /// <summary>
        /// Computes the period result of one GuV account as credits minus debits on Buchung lines
        /// within Von–Bis. Every query also filters on Konten.Sachkontoart. For a revenue account
        /// only the first two sums can be non-zero, and for an expense account only the next two,
        /// plus the tax sums when nichtabziehbarevst is set.
        /// </summary>
        private double ermittleKontobetragGuV(int konto, cConnection conn, bool nichtabziehbarevst)
        {
            // The names of the accumulators do not describe their content. endSumme holds
            // expense-account debits and ebBetrag expense-account credits; vstSumme and
            // nichtAbzVSTSumme hold tax-line debits and credits.
            var     ebBetrag        = 0.0d;
            var     sollSumme       = 0.0d;
            var     endSumme        = 0.0d;
            var     habenSumme      = 0.0d;
            var     vstSumme        = 0.0d;
            var     nichtAbzVSTSumme= 0.0d;

            // Credits to the account, counted only while its type is revenue.
            using (var cmd = new cCommand("SELECT SUM(Buchungen.Habenbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Habenkonto " +
                                             "WHERE Konten.Sachkontoart=@Sachkontoart AND Buchungen.Habenkonto=@Habenkonto " +
                                             "AND Buchungen.Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                habenSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Debits to the account, counted only while its type is revenue.
            using (var cmd = new cCommand("SELECT SUM(Buchungen.Sollbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Sollkonto " +
                                                         "WHERE Konten.Sachkontoart=@Sachkontoart AND Buchungen.Sollkonto=@Sollkonto " +
                                                         "AND Buchungen.Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                sollSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Debits to the account, counted only while its type is expense, and stored in
            // endSumme.
            using (var cmd = new cCommand("SELECT SUM(Buchungen.Sollbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Sollkonto " +
                                                          "WHERE Konten.Sachkontoart=@Sachkontoart AND Buchungen.Sollkonto=@Sollkonto " +
                                                         "AND Buchungen.Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                endSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }

            // Credits to the account, counted only while its type is expense, and stored in
            // ebBetrag.
            using (var cmd = new cCommand("SELECT SUM(Buchungen.Habenbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Habenkonto " +
                                         "WHERE Konten.Sachkontoart=@Sachkontoart AND Buchungen.Habenkonto=@Habenkonto " +
                                         "AND Buchungen.Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                ebBetrag += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Only accounts flagged Nicht_abziehbar_ReverseCharge also include the Steuer lines
            // posted to them, and only while the account type is expense.
            if(nichtabziehbarevst)
            {
                using (var cmd = new cCommand("SELECT SUM(Buchungen.Sollbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Sollkonto " +
                                              "WHERE Konten.Sachkontoart=@Sachkontoart AND Buchungen.Sollkonto=@Sollkonto " +
                                              "AND Buchungen.Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                    cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                    cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                    vstSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
                }
                using (var cmd = new cCommand("SELECT SUM(Buchungen.Habenbetrag) FROM Konten INNER JOIN Buchungen ON Konten.Nr = Buchungen.Habenkonto " +
                                              "WHERE Konten.Sachkontoart=@Sachkontoart AND Buchungen.Habenkonto=@Habenkonto " +
                                              "AND Buchungen.Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sachkontoart", EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                    cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                    cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                    nichtAbzVSTSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
                }
            }
            // Example for an expense account with 500 debited, 50 credited and tax lines of 20
            // debited: 0 - 0 - (500 - 50) - (20 - 0) = -470, which the caller turns into 470. For
            // a revenue account with 1000 credited and 200 debited the result is 1000 - 200 = 800.
            return cHelper.Round(habenSumme - sollSumme - (endSumme - ebBetrag) - (vstSumme - nichtAbzVSTSumme), 2);
        }

        /// <summary>
        /// Computes the opening amount of a balance-sheet account. It sums only postings with
        /// EBBuchung set inside Von–Bis, adding normal Buchung lines to Durchbuchung and Steuer
        /// lines on each side before the sign rule is applied.
        /// </summary>
        private double ermittleEBBetragBilanz(int konto, cConnection conn, string statAustriaGliederung, List<cStatAustriaKennziffer> aktivaKennziffern, List<cStatAustriaKennziffer> passivaKennziffern)
        {
            var         habenEBSumme        = 0.0d;
            var         habenDurchSumme     = 0.0d;
            var         sollEBSumme         = 0.0d;
            var         sollDurchSumme      = 0.0d;
            var         ermittlungnachArt   = true;

            using (var cmd = new cCommand("SELECT SUM(Habenbetrag) FROM Buchungen " +
                                          "WHERE Habenkonto=@Habenkonto AND Zeilentyp=@Zeilentyp " +
                                          "AND (Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum) " +
                                          "AND EBBuchung=@EBBuchung", conn))
            {
                cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                cmd.Parameters.Add(new cParameter("@EBBuchung", true));
                habenEBSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Durchbuchung and Steuer lines are summed together in one query per side, so both
            // kinds count toward the opening amount.
            using (var cmd = new cCommand("SELECT SUM(Habenbetrag) FROM Buchungen " +
                                          "WHERE Habenkonto=@Habenkonto AND (Zeilentyp=@Durchbuchung OR Zeilentyp=@UST) " +
                                          "AND (Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum) " +
                                          "AND EBBuchung=@EBBuchung", conn))
            {
                cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                cmd.Parameters.Add(new cParameter("@Durchbuchung", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Durchbuchung));
                cmd.Parameters.Add(new cParameter("@UST", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                cmd.Parameters.Add(new cParameter("@EBBuchung", true));
                habenDurchSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            using (var cmd = new cCommand("SELECT SUM(Sollbetrag) FROM Buchungen " +
                             "WHERE Sollkonto=@Sollkonto AND Zeilentyp=@Zeilentyp " +
                             "AND (Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum) " +
                             "AND EBBuchung=@EBBuchung", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                cmd.Parameters.Add(new cParameter("@EBBuchung", true));
                sollEBSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            using (var cmd = new cCommand("SELECT SUM(Sollbetrag) FROM Buchungen " +
                                          "WHERE Sollkonto=@Sollkonto AND (Zeilentyp=@Durchbuchung OR Zeilentyp=@UST) " +
                                          "AND (Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum) " +
                                          "AND EBBuchung=@EBBuchung", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                cmd.Parameters.Add(new cParameter("@Durchbuchung", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Durchbuchung));
                cmd.Parameters.Add(new cParameter("@UST", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                cmd.Parameters.Add(new cParameter("@EBBuchung", true));
                sollDurchSumme += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // The sign follows the code's group. A code listed under Passiva gives credits minus
            // debits; any other code, including Aktiva codes and codes in neither list, gives
            // debits minus credits. If a code appears in both lists, Passiva wins because it is
            // checked last.
            ermittlungnachArt = true;
            if (aktivaKennziffern.FindAll(x => x.Kennziffer.Equals(statAustriaGliederung)).Count > 0)
            {
                ermittlungnachArt = true;
            }
            if (passivaKennziffern.FindAll(x => x.Kennziffer.Equals(statAustriaGliederung)).Count > 0)
            {
                ermittlungnachArt = false;
            }
            if (ermittlungnachArt)
            {
                // Example: opening debits of 1200 and opening credits of 200 yield 1000 for an
                // Aktiva code and -1000 for a Passiva code.
                return cHelper.Round((sollEBSumme + sollDurchSumme) - (habenEBSumme + habenDurchSumme), 2);
            }
            return cHelper.Round((habenEBSumme + habenDurchSumme) - (sollEBSumme + sollDurchSumme), 2);
        }

        /// <summary>
        /// Computes the end balance of a balance-sheet account from all postings in Von–Bis,
        /// opening postings included. It combines normal, Durchbuchung and Steuer lines per side
        /// and uses the same Aktiva/Passiva sign rule as ermittleEBBetragBilanz.
        /// </summary>
        private double ermittleKontobetragBilanz(int konto, cConnection conn, string statAustriaGliederung, List<cStatAustriaKennziffer> aktivaKennziffern, List<cStatAustriaKennziffer> passivaKennziffern)
        {
            bool ermittlungnachArt;
            var  habenSummeGesamt = 0.0d;
            var  sollSummeGesamt  = 0.0d;
            // Haben Einzel
            using (var cmd = new cCommand("SELECT SUM(Habenbetrag) FROM Buchungen " +
                                          "WHERE Habenkonto=@Habenkonto AND Zeilentyp=@Zeilentyp " +
                                          "AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                habenSummeGesamt += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Haben DB
            using (var cmd = new cCommand("SELECT SUM(Habenbetrag) FROM Buchungen " +
                                          "WHERE Habenkonto=@Habenkonto AND (Zeilentyp=@Durchbuchung OR Zeilentyp=@UST) " +
                                          "AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Habenkonto", konto));
                cmd.Parameters.Add(new cParameter("@Durchbuchung", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Durchbuchung));
                cmd.Parameters.Add(new cParameter("@UST", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                habenSummeGesamt += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Soll Einzel
            using (var cmd = new cCommand("SELECT SUM(Sollbetrag) FROM Buchungen WHERE Sollkonto=@Sollkonto AND Zeilentyp=@Zeilentyp " +
                                          "AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                sollSummeGesamt += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // Soll DB
            using (var cmd = new cCommand("SELECT SUM(Sollbetrag) FROM Buchungen " +
                                          "WHERE Sollkonto=@Sollkonto AND (Zeilentyp=@Durchbuchung OR Zeilentyp=@UST) " +
                                          "AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
            {
                cmd.Parameters.Add(new cParameter("@Sollkonto", konto));
                cmd.Parameters.Add(new cParameter("@Durchbuchung", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Durchbuchung));
                cmd.Parameters.Add(new cParameter("@UST", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Steuer));
                cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                sollSummeGesamt += cHelper.VarToDbl(cmd.ExecuteScalar());
            }
            // This is the same choice as for the opening amount: debits minus credits unless the
            // code is in the Passiva list. Example: 3000 credited and 500 debited on a Passiva
            // code gives 2500.
            ermittlungnachArt = true;
            if (aktivaKennziffern.FindAll(x => x.Kennziffer.Equals(statAustriaGliederung)).Count > 0)
            {
                ermittlungnachArt = true;
            }
            if (passivaKennziffern.FindAll(x => x.Kennziffer.Equals(statAustriaGliederung)).Count > 0)
            {
                ermittlungnachArt = false;
            }
            if (ermittlungnachArt)
            {
                return cHelper.Round(sollSummeGesamt - habenSummeGesamt, 2);
            }
            return cHelper.Round(habenSummeGesamt - sollSummeGesamt, 2);
        }


        /// <summary>
        /// Builds the complete XML document on a thread-pool thread. It first recalculates the
        /// account amounts from the database, then appends identification, GuV, balance sheet,
        /// additional data and workplaces to the root, in that order. The document is neither
        /// validated nor saved here.
        /// </summary>
        public Task<XmlDocument> ExportDateiErstellenAsync()
        {
            return Task.Run(() =>
            {
                var xDoc = new XmlDocument();
                var konten = new List<cStatAustriaKonto>();

                konten = StatistikAustriaDatenErmitteln();

                xDoc.AppendChild(xDoc.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\""));
                // The root is saldenliste in the url namespace. The explicit xmlns attributes and
                // the schemaLocation attribute that follow point that namespace to
                // saldenliste.xsd.
                var root = xDoc.CreateElement("p", "saldenliste", url);
                xDoc.AppendChild(root);
                xDoc.DocumentElement.SetAttribute("xmlns:p", url);
                xDoc.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                xDoc.DocumentElement.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "https://www.statistik.at saldenliste.xsd ");

                // Identifikationsmerkmal
                root.AppendChild(identifikationsmerkmale(xDoc));
                // GuV
                root.AppendChild(guv(xDoc, konten));
                // Bilanz
                root.AppendChild(bilanz(xDoc, konten));
                // Zusatz
                root.AppendChild(zusatzmerkmale(xDoc));
                // Arbeitsstätten
                root.AppendChild(arbeitsstaettenmerkmale(xDoc));
                return xDoc;
            });
        }

        /// <summary>
        /// Builds the identification block from Mandant and Zusatz. The elements are appended in
        /// the order below, and the values are copied as plain text.
        /// </summary>
        private XmlElement identifikationsmerkmale(XmlDocument xDoc)
        {
            var xmlIdentifikationsmerkmale = xDoc.CreateElement(prefix, "Identifikationsmerkmale", url);
            var jahr            = xDoc.CreateElement(prefix, "JAHR", url);
            // JAHR is LSE followed by the four-digit year of Bis.
            jahr.InnerText      = "LSE" + Bis.Year.ToString();
            xmlIdentifikationsmerkmale.AppendChild(jahr);
            var software        = xDoc.CreateElement(prefix, "SOFTWARE", url);
            software.InnerText  = Software;
            xmlIdentifikationsmerkmale.AppendChild(software);
            var kzz             = xDoc.CreateElement(prefix, "KZZ", url);
            kzz.InnerText       = Zusatz.KZZ;
            xmlIdentifikationsmerkmale.AppendChild(kzz);
            var fbnr            = xDoc.CreateElement(prefix, "FBNR", url);
            fbnr.InnerText      = cHelper.VarToString(Mandant.Firmenbuch);
            xmlIdentifikationsmerkmale.AppendChild(fbnr);
            var uid             = xDoc.CreateElement(prefix, "UID", url);
            uid.InnerText       = cHelper.VarToString(Mandant.UID);
            xmlIdentifikationsmerkmale.AppendChild(uid);
            var f1              = xDoc.CreateElement(prefix, "F1", url);
            f1.InnerText        = Mandant.Firmenname;
            xmlIdentifikationsmerkmale.AppendChild(f1);
            var adresse         = xDoc.CreateElement(prefix, "ADRESSE", url);
            // ADRESSE takes the combined street line that Mandant.StrasseKomplett returns.
            adresse.InnerText   = Mandant.StrasseKomplett();
            xmlIdentifikationsmerkmale.AppendChild(adresse);
            var plz             = xDoc.CreateElement(prefix, "PLZ", url);
            plz.InnerText       = Mandant.PLZ;
            xmlIdentifikationsmerkmale.AppendChild(plz);
            var ort             = xDoc.CreateElement(prefix, "ORT", url);
            ort.InnerText       = Mandant.Ort;
            xmlIdentifikationsmerkmale.AppendChild(ort);
            var websabe         = xDoc.CreateElement(prefix, "WEBSABE", url);
            websabe.InnerText   = Zusatz.Sachbearbeiter;
            xmlIdentifikationsmerkmale.AppendChild(websabe);
            var webmail         = xDoc.CreateElement(prefix, "WEBMAIL", url);
            webmail.InnerText   = Zusatz.SachbearbeiterEMail;
            xmlIdentifikationsmerkmale.AppendChild(webmail);
            // The six third-party elements are written only when Drittmelder is set, so DRITTM,
            // whenever it is present, is J.
            if (Zusatz.Drittmelder)
            {
                var drittm          = xDoc.CreateElement(prefix, "DRITTM", url);
                drittm.InnerText    = Zusatz.Drittmelder ? "J" : "N";
                xmlIdentifikationsmerkmale.AppendChild(drittm);
                var ueberuid        = xDoc.CreateElement(prefix, "UEBUID", url);
                ueberuid.InnerText  = Zusatz.UIDMelder;
                xmlIdentifikationsmerkmale.AppendChild(ueberuid);
                var rid             = xDoc.CreateElement(prefix, "RID", url);
                rid.InnerText       = Zusatz.RespondentenID;
                xmlIdentifikationsmerkmale.AppendChild(rid);
                var uebpers         = xDoc.CreateElement(prefix, "UEBPERS", url);
                uebpers.InnerText   = Zusatz.UebermittlerName;
                xmlIdentifikationsmerkmale.AppendChild(uebpers);
                var uebTel          = xDoc.CreateElement(prefix, "UEBTEL", url);
                uebTel.InnerText    = Zusatz.UebermittlerTelefon;
                xmlIdentifikationsmerkmale.AppendChild(uebTel);
                var uebmail         = xDoc.CreateElement(prefix, "UEBMAIL", url);
                uebmail.InnerText   = Zusatz.UebermittlerEMail;
                xmlIdentifikationsmerkmale.AppendChild(uebmail);
            }
            // SLINFO carries the free-text remarks and is written in every case, empty or not.
            var allgMerkung     = xDoc.CreateElement(prefix, "SLINFO", url);
            allgMerkung.InnerText = Zusatz.AllgemeineBemerkungen;
            xmlIdentifikationsmerkmale.AppendChild(allgMerkung);
            var bzrBeg          = xDoc.CreateElement(prefix, "BZRBEG", url);
            // BZRBEG and BZRENDE are the month padded to two digits followed by the four-digit
            // year. Month 3 gives 03 and month 11 gives 11 before the year.
            bzrBeg.InnerText    = string.Format("{0:0#}", Von.Month) + Von.Year.ToString();
            xmlIdentifikationsmerkmale.AppendChild(bzrBeg);
            var bzrEnd          = xDoc.CreateElement(prefix, "BZRENDE", url);
            bzrEnd.InnerText    = string.Format("{0:0#}", Bis.Month) + Bis.Year.ToString();
            xmlIdentifikationsmerkmale.AppendChild(bzrEnd);
            // HTBJLSE takes the OENACE value from Zusatz.
            var oenace          = xDoc.CreateElement(prefix, "HTBJLSE", url);
            oenace.InnerText    = Zusatz.OENACE;
            xmlIdentifikationsmerkmale.AppendChild(oenace);

            return xmlIdentifikationsmerkmale;
        }

        /// <summary>
        /// Adds a betrag attribute with the amount in the dot-decimal form of zahlenformat. The
        /// group builders use it for totals they compute themselves.
        /// </summary>
        private void addBetragAttributeBilanz(XmlDocument xDoc, XmlElement node, double betrag)
        {
            var attrBetrag      = xDoc.CreateAttribute("betrag");
            attrBetrag.InnerText = zahlenformat(betrag);
            node.Attributes.Append(attrBetrag);
        }


        /// <summary>
        /// Writes the liabilities group EKPC with child codes EKPC1 to EKPC8, each carrying its own
        /// manual value, and sets the group's betrag to the rounded sum of those eight values.
        /// </summary>
        private XmlElement verbindlichkeiten(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            // The loop bound and the hardcoded list in the total must match. Changing only the
            // bound changes the children but not the total.
            var xml = xDoc.CreateElement(prefix, "EKPC", url);
            for (int i = 1; i <= 8; i++)
            {
                knotenDetail(xDoc, "EKPC"+i.ToString(), konten, false, ref xml);
            }
            addBetragAttributeBilanz(xDoc, xml, cHelper.Round(
                ermittleKZWert("EKPC1")+ ermittleKZWert("EKPC2")+
                ermittleKZWert("EKPC3") + ermittleKZWert("EKPC4")+
                ermittleKZWert("EKPC5") + ermittleKZWert("EKPC6")+
                ermittleKZWert("EKPC7") + ermittleKZWert("EKPC8"), 2));
            return xml;
        }

        /// <summary>
        /// Writes the provisions group EKPB with children EKPB1 to EKPB4 and a group total of their
        /// four manual values.
        /// </summary>
        private XmlElement rueckstellungen(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            var xml = xDoc.CreateElement(prefix, "EKPB", url);
            for (int i = 1; i <= 4; i++)
            {
                knotenDetail(xDoc, "EKPB"+i.ToString(), konten, false, ref xml);
            }
            addBetragAttributeBilanz(xDoc, xml, 
                cHelper.Round(ermittleKZWert("EKPB1") + ermittleKZWert("EKPB2") + 
                ermittleKZWert("EKPB3") + ermittleKZWert("EKPB4") , 2));
            return xml;
        }

        /// <summary>
        /// Writes the equity group EKPA: EKPAI, the subgroup EKPAII with two codes and EKPAIII with
        /// three, each with its own subtotal, then EKPAIV and EKPAV. The group total adds the eight
        /// leaf codes directly rather than the subtotals.
        /// </summary>
        private XmlElement eigenkapital(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            var xml = xDoc.CreateElement(prefix, "EKPA", url);
            
            knotenDetail(xDoc, "EKPAI", konten, false, ref xml);

            // The subgroups are attached to EKPA first and filled afterwards. Their children still
            // end up inside them, because the elements are attached by reference.
            var xmlII = xDoc.CreateElement(prefix, "EKPAII", url);
            xml.AppendChild(xmlII);
            knotenDetail(xDoc, "EKPAII1", konten, false, ref xmlII);
            knotenDetail(xDoc, "EKPAII2", konten, false, ref xmlII);
            addBetragAttributeBilanz(xDoc, xmlII, cHelper.Round(ermittleKZWert("EKPAII1") + ermittleKZWert("EKPAII2"),2));
            var xmlIII = xDoc.CreateElement(prefix, "EKPAIII", url);
            xml.AppendChild(xmlIII);
            knotenDetail(xDoc, "EKPAIII1", konten, false, ref xmlIII);
            knotenDetail(xDoc, "EKPAIII2", konten, false, ref xmlIII);
            knotenDetail(xDoc, "EKPAIII3", konten, false, ref xmlIII);
            addBetragAttributeBilanz(xDoc, xmlIII, cHelper.Round(ermittleKZWert("EKPAIII1") + ermittleKZWert("EKPAIII2") + ermittleKZWert("EKPAIII3"),2));
            // EKPAIV and EKPAV follow the subgroups directly under EKPA.
            knotenDetail(xDoc, "EKPAIV", konten, false, ref xml);
            knotenDetail(xDoc, "EKPAV", konten, false, ref xml);

            var sum = cHelper.Round(ermittleKZWert("EKPAI") +
                                     ermittleKZWert("EKPAII1") +
                                     ermittleKZWert("EKPAII2") +
                                     ermittleKZWert("EKPAIII1") +
                                     ermittleKZWert("EKPAIII2") +
                                     ermittleKZWert("EKPAIII3") +
                                     ermittleKZWert("EKPAIV") +
                                     ermittleKZWert("EKPAV"), 2);
            addBetragAttributeBilanz(xDoc, xml, sum);
            return xml;
        }

        /// <summary>
        /// Writes the current-assets group UVB with subgroups UVBI to UVBIII and the single code
        /// UVBIV. Under the UVBI codes, the codes beginning LVJ list accounts by opening amount and
        /// the codes beginning LBJ list them by end balance. Only accounts whose selected amount is
        /// non-zero are listed.
        /// </summary>
        private XmlElement umlaufvermoegen(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            var xml = xDoc.CreateElement(prefix, "UVB", url);

            var xmlBI = xDoc.CreateElement(prefix, "UVBI", url);
            xml.AppendChild(xmlBI);
            // knotenDetail returns the element it appended, so the LVJ and LBJ codes that follow
            // are nested inside UVBI1 rather than placed beside it.
            var konto1 = knotenDetail(xDoc, "UVBI1", konten, false, ref xmlBI);
            kontenDetailBilanz(xDoc, "LVJBRENN1", konten, enSaldoauswahl.EBSaldo, ref konto1);
            kontenDetailBilanz(xDoc, "LVJROHST1", konten, enSaldoauswahl.EBSaldo, ref konto1);
            kontenDetailBilanz(xDoc, "LBJBRENN1", konten, enSaldoauswahl.Endsaldo, ref konto1);
            kontenDetailBilanz(xDoc, "LBJROHST1", konten, enSaldoauswahl.Endsaldo, ref konto1);

            var konto2 = knotenDetail(xDoc, "UVBI2", konten, false, ref xmlBI);
            kontenDetailBilanz(xDoc, "LVJUNFERT1", konten, enSaldoauswahl.EBSaldo, ref konto2);
            kontenDetailBilanz(xDoc, "LBJUNFERT1", konten, enSaldoauswahl.Endsaldo, ref konto2);
            
            var konto3 = knotenDetail(xDoc, "UVBI3", konten, false, ref xmlBI);
            kontenDetailBilanz(xDoc, "LVJHW1", konten, enSaldoauswahl.EBSaldo, ref konto3);
            kontenDetailBilanz(xDoc, "LVJFERTIG1", konten, enSaldoauswahl.EBSaldo, ref konto3);
            kontenDetailBilanz(xDoc, "LBJHW1", konten, enSaldoauswahl.Endsaldo, ref konto3);
            kontenDetailBilanz(xDoc, "LBJFERTIG1", konten, enSaldoauswahl.Endsaldo, ref konto3);

            var konto4 = knotenDetail(xDoc, "UVBI4", konten, false, ref xmlBI);
            kontenDetailBilanz(xDoc, "LVJUNFERT2", konten, enSaldoauswahl.EBSaldo, ref konto4);
            kontenDetailBilanz(xDoc, "LBJUNFERT2", konten, enSaldoauswahl.Endsaldo, ref konto4);

            var konto5 = knotenDetail(xDoc, "UVBI5", konten, false, ref xmlBI);
            kontenDetailBilanz(xDoc, "LVJBRENN2", konten, enSaldoauswahl.EBSaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LVJROHST2", konten, enSaldoauswahl.EBSaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LVJHW2", konten, enSaldoauswahl.EBSaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LVJUNFERT3", konten, enSaldoauswahl.EBSaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LVJFERTIG2", konten, enSaldoauswahl.EBSaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LBJBRENN2", konten, enSaldoauswahl.Endsaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LBJROHST2", konten, enSaldoauswahl.Endsaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LBJHW2", konten, enSaldoauswahl.Endsaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LBJUNFERT3", konten, enSaldoauswahl.Endsaldo, ref konto5);
            kontenDetailBilanz(xDoc, "LBJFERTIG2", konten, enSaldoauswahl.Endsaldo, ref konto5);

            // UVBI6 carries only its manual value, with no nested codes.
            knotenDetail(xDoc, "UVBI6", konten, false, ref xmlBI);
            // The UVBI subtotal is the rounded sum of the six UVBI manual values. The nested LVJ
            // and LBJ codes do not enter it.
            addBetragAttributeBilanz(xDoc, xmlBI, cHelper.Round(ermittleKZWert("UVBI1") +
                                                                 ermittleKZWert("UVBI2") +
                                                                 ermittleKZWert("UVBI3") +
                                                                 ermittleKZWert("UVBI4") +
                                                                 ermittleKZWert("UVBI5") +
                                                                 ermittleKZWert("UVBI6"), 2));

            var xmlBII = xDoc.CreateElement(prefix, "UVBII", url);
            xml.AppendChild(xmlBII);
            knotenDetail(xDoc, "UVBII1", konten, false, ref xmlBII);
            knotenDetail(xDoc, "UVBII2", konten, false, ref xmlBII);
            knotenDetail(xDoc, "UVBII3", konten, false, ref xmlBII);
            knotenDetail(xDoc, "UVBII4", konten, false, ref xmlBII);
            addBetragAttributeBilanz(xDoc, xmlBII, cHelper.Round(ermittleKZWert("UVBII1") +
                                                           ermittleKZWert("UVBII2") +
                                                           ermittleKZWert("UVBII3") +
                                                           ermittleKZWert("UVBII4"), 2));

            var xmlBIII = xDoc.CreateElement(prefix, "UVBIII", url);
            xml.AppendChild(xmlBIII);
            knotenDetail(xDoc, "UVBIII1", konten, false, ref xmlBIII);
            knotenDetail(xDoc, "UVBIII2", konten, false, ref xmlBIII);
            addBetragAttributeBilanz(xDoc, xmlBIII, cHelper.Round(ermittleKZWert("UVBIII1") +
                                                           ermittleKZWert("UVBIII2"), 2));
            
            // UVBIV is a direct child of UVB with no subgroup.
            knotenDetail(xDoc, "UVBIV", konten, false, ref xml);

            // The group total sums all thirteen leaf codes again instead of the three subtotals
            // plus UVBIV.
            addBetragAttributeBilanz(xDoc, xml, cHelper.Round(ermittleKZWert("UVBI1") +
                                                           ermittleKZWert("UVBI2") +
                                                           ermittleKZWert("UVBI3") +
                                                           ermittleKZWert("UVBI4") +
                                                           ermittleKZWert("UVBI5") +
                                                           ermittleKZWert("UVBI6") +
                                                           ermittleKZWert("UVBII1") +
                                                           ermittleKZWert("UVBII2") +
                                                           ermittleKZWert("UVBII3") +
                                                           ermittleKZWert("UVBII4") +
                                                           ermittleKZWert("UVBIII1") +
                                                           ermittleKZWert("UVBIII2") +
                                                           ermittleKZWert("UVBIV"),2));
            return xml;
        }

        /// <summary>
        /// Writes the fixed-assets group ANVA with subgroups ANVAI, ANVAII and ANVAIII, each
        /// carrying a subtotal of its manual values, and a group total over all fifteen leaf codes.
        /// </summary>
        private XmlElement anlagevermoegen(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            var xml = xDoc.CreateElement(prefix, "ANVA", url);

            var ai = xDoc.CreateElement(prefix, "ANVAI", url);
            xml.AppendChild(ai);
            
            var konto = knotenDetail(xDoc, "ANVAI1", konten, false, ref ai);
            // The codes nested under ANVAI1 select LaufenderSaldo, so only accounts whose running
            // amount is non-zero appear beneath them.
            kontenDetailBilanz(xDoc, "ISOFT1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IKONZESS1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);

            // ANVAI2 and ANVAI4 carry only their manual values.
            knotenDetail(xDoc, "ANVAI2", konten, false, ref ai);

            var konto2 = knotenDetail(xDoc, "ANVAI3", konten, false, ref ai);
            kontenDetailBilanz(xDoc, "ISOFT2", konten, enSaldoauswahl.LaufenderSaldo, ref konto2);
            kontenDetailBilanz(xDoc, "IKONZESS2", konten, enSaldoauswahl.LaufenderSaldo, ref konto2);
            kontenDetailBilanz(xDoc, "IFIRMW", konten, enSaldoauswahl.LaufenderSaldo, ref konto2);

            knotenDetail(xDoc, "ANVAI4", konten, false, ref ai);

            addBetragAttributeBilanz(xDoc, ai, cHelper.Round(ermittleKZWert("ANVAI1") +
                                                                 ermittleKZWert("ANVAI2") +
                                                                 ermittleKZWert("ANVAI3") +
                                                                 ermittleKZWert("ANVAI4"), 2));

            var bii = xDoc.CreateElement(prefix, "ANVAII", url);
            xml.AppendChild(bii);

            // konto is reused for each ANVAII parent in turn. Every kontenDetailBilanz call
            // appends to the parent assigned most recently, so the order of these lines decides
            // where each detail code lands.
            konto = knotenDetail(xDoc, "ANVAII1", konten, false, ref bii);
            kontenDetailBilanz(xDoc, "IGRUND1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IALTBAU1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IBAU1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);

            konto = knotenDetail(xDoc, "ANVAII2", konten, false, ref bii);
            kontenDetailBilanz(xDoc, "IBUERO1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IRFFN1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IGEBRSA1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IMASCH1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);

            konto = knotenDetail(xDoc, "ANVAII3", konten, false, ref bii);
            kontenDetailBilanz(xDoc, "ITRANSP1", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IBUERO2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IRFFN2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IGEBRSA2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IMASCH2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IGWG", konten, enSaldoauswahl.LaufenderSaldo, ref konto);

            konto = knotenDetail(xDoc, "ANVAII4", konten, false, ref bii);
            kontenDetailBilanz(xDoc, "IGRUND2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IALTBAU2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IBAU2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IMASCH3", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "ITRANSP2", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IGEBRSA3", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IBUERO3", konten, enSaldoauswahl.LaufenderSaldo, ref konto);
            kontenDetailBilanz(xDoc, "IRFFN3", konten, enSaldoauswahl.LaufenderSaldo, ref konto);

            // ANVAII5 carries only its manual value.
            knotenDetail(xDoc, "ANVAII5", konten, false, ref bii);

            addBetragAttributeBilanz(xDoc, bii, cHelper.Round(ermittleKZWert("ANVAII1") +
                                                                 ermittleKZWert("ANVAII2") +
                                                                 ermittleKZWert("ANVAII3") +
                                                                 ermittleKZWert("ANVAII4") +
                                                                 ermittleKZWert("ANVAII5"), 2));

            var biii = xDoc.CreateElement(prefix, "ANVAIII", url);
            xml.AppendChild(biii);
            // ANVAIII1 to ANVAIII6 carry only their manual values, with no nested codes.
            for (int i = 1; i <= 6; i++)
            {
                knotenDetail(xDoc, "ANVAIII"+i.ToString(), konten, false, ref biii);
            }
            addBetragAttributeBilanz(xDoc, biii, cHelper.Round(ermittleKZWert("ANVAIII1") +
                                                                 ermittleKZWert("ANVAIII2") +
                                                                 ermittleKZWert("ANVAIII3") +
                                                                 ermittleKZWert("ANVAIII4") +
                                                                 ermittleKZWert("ANVAIII5") +
                                                                 ermittleKZWert("ANVAIII6")
                                                                 , 2));

            // The grand total repeats the fifteen leaf codes rather than adding the three
            // subtotals.
            addBetragAttributeBilanz(xDoc, xml, cHelper.Round(ermittleKZWert("ANVAI1") +
                                                         ermittleKZWert("ANVAI2") +
                                                         ermittleKZWert("ANVAI3") +
                                                         ermittleKZWert("ANVAI4") +
                                                         ermittleKZWert("ANVAII1") +
                                                         ermittleKZWert("ANVAII2") +
                                                         ermittleKZWert("ANVAII3") +
                                                         ermittleKZWert("ANVAII4") +
                                                         ermittleKZWert("ANVAII5") +
                                                         ermittleKZWert("ANVAIII1") +
                                                         ermittleKZWert("ANVAIII2") +
                                                         ermittleKZWert("ANVAIII3") +
                                                         ermittleKZWert("ANVAIII4") +
                                                         ermittleKZWert("ANVAIII5") +
                                                         ermittleKZWert("ANVAIII6"), 2));
            return xml;
        }

        /// <summary>
        /// Assembles the balance-sheet block in this order: fixed assets, current assets, RABGBC,
        /// AKLST, equity, INVZUS, provisions, liabilities, RABGPD and EKPASO. Codes written only
        /// through knotenDetail list no individual accounts, so account details appear only where
        /// kontenDetailBilanz nests them.
        /// </summary>
        private XmlElement bilanz(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            var xmlBilanzmerkmale = xDoc.CreateElement(prefix, "Bilanzmerkmale", url);

            // Anlagevermögen
            xmlBilanzmerkmale.AppendChild(anlagevermoegen(xDoc, konten));
            // Umlaufvermögen

            xmlBilanzmerkmale.AppendChild(umlaufvermoegen(xDoc, konten));
            // Aktive Rechnungsabgrenzung
            knotenDetail(xDoc, "RABGBC", konten, false, ref xmlBilanzmerkmale);
            // Aktive latente Steuern
            knotenDetail(xDoc, "AKLST", konten, false, ref xmlBilanzmerkmale);
            // Eigenkapital
            xmlBilanzmerkmale.AppendChild(eigenkapital(xDoc, konten));
            // Eigenkapital Investitionszuschüsse
            knotenDetail(xDoc, "INVZUS", konten, false, ref xmlBilanzmerkmale);
            // Rückstellungen
            xmlBilanzmerkmale.AppendChild(rueckstellungen(xDoc, konten));
            // Verbindlichkeiten
            xmlBilanzmerkmale.AppendChild(verbindlichkeiten(xDoc, konten));
            // Passive Rechnungsabgrenzung
            knotenDetail(xDoc, "RABGPD", konten, false, ref xmlBilanzmerkmale);
            // Passive latente Steuern
            knotenDetail(xDoc, "EKPASO", konten, false, ref xmlBilanzmerkmale);

            return xmlBilanzmerkmale;
        }

        /// <summary>
        /// Writes six staff and working-time figures from Zusatz, each converted with ToString.
        /// Unlike amounts, they do not pass through zahlenformat.
        /// </summary>
        private XmlElement zusatzmerkmale(XmlDocument xDoc)
        {
            var zusatzmerkmale = xDoc.CreateElement(prefix, "Zusatzmerkmale", url);
            var sbi = xDoc.CreateElement(prefix, "SBI", url);
            sbi.InnerText = Zusatz.SelbststaendigeGesamt.ToString();
            zusatzmerkmale.AppendChild(sbi);
            var sbw = xDoc.CreateElement(prefix, "SBW", url);
            sbw.InnerText = Zusatz.SelbststaendigeWeiblich.ToString();
            zusatzmerkmale.AppendChild(sbw);
            var usbi = xDoc.CreateElement(prefix, "USBI", url);
            usbi.InnerText = Zusatz.Unselbststaendige.ToString();
            zusatzmerkmale.AppendChild(usbi);
            var teilz = xDoc.CreateElement(prefix, "TEILZ", url);
            teilz.InnerText = Zusatz.Teilzeit.ToString();
            zusatzmerkmale.AppendChild(teilz);
            var vze = xDoc.CreateElement(prefix, "VZE", url);
            vze.InnerText = Zusatz.Vollzeit.ToString();
            zusatzmerkmale.AppendChild(vze);
            var arbstd = xDoc.CreateElement(prefix, "ARBSTD", url);
            arbstd.InnerText = Zusatz.GeleisteteArbeitsstunden.ToString();
            zusatzmerkmale.AppendChild(arbstd);
            return zusatzmerkmale;
        }
        /// <summary>
        /// ARB is N when there are no workplaces, and the block then ends after it. Otherwise ARB
        /// is J, ARBANZ holds the count, and one Arbeitsstaette element follows per entry in list
        /// order.
        /// </summary>
        private XmlElement arbeitsstaettenmerkmale(XmlDocument xDoc)
        {
            var arbeitsstaettenmerkmale = xDoc.CreateElement(prefix, "Arbeitsstaettenmerkmale", url);
            var arb = xDoc.CreateElement(prefix, "ARB", url);
            arb.InnerText = Arbeitsstaetten.Count == 0 ? "N" : "J";
            arbeitsstaettenmerkmale.AppendChild(arb);

            if (Arbeitsstaetten.Count == 0)
            {
                return arbeitsstaettenmerkmale;
            }
            var arbAnz = xDoc.CreateElement(prefix, "ARBANZ", url);
            arbAnz.InnerText = Arbeitsstaetten.Count.ToString();
            arbeitsstaettenmerkmale.AppendChild(arbAnz);
            foreach (var arbeitsstaette in Arbeitsstaetten)
            {
                // Each workplace holds address, postal code, place, activity code and staff count,
                // followed by wages, investments and revenue formatted by zahlenformat.
                var xDocArbStatte = xDoc.CreateElement(prefix, "Arbeitsstaette", url);
                var asAdr       = xDoc.CreateElement(prefix, "ASADR", url);
                asAdr.InnerText = arbeitsstaette.Adresse;
                xDocArbStatte.AppendChild(asAdr);
                var asPLZ       = xDoc.CreateElement(prefix, "ASPLZ", url);
                asPLZ.InnerText = arbeitsstaette.PLZ;
                xDocArbStatte.AppendChild(asPLZ);
                var asOrt       = xDoc.CreateElement(prefix, "ASORT", url);
                asOrt.InnerText = arbeitsstaette.Ort;
                xDocArbStatte.AppendChild(asOrt);
                var asTaet      = xDoc.CreateElement(prefix, "ASTAET", url);
                asTaet.InnerText = arbeitsstaette.OENACE;
                xDocArbStatte.AppendChild(asTaet);
                var asBeschaef  = xDoc.CreateElement(prefix, "ASBESCH", url);
                asBeschaef.InnerText = arbeitsstaette.Beschaeftigte.ToString();
                xDocArbStatte.AppendChild(asBeschaef);
                var asLoehne    = xDoc.CreateElement(prefix, "ASLOHN", url);
                asLoehne.InnerText = zahlenformat(arbeitsstaette.Loehne);
                xDocArbStatte.AppendChild(asLoehne);
                var asInv       = xDoc.CreateElement(prefix, "ASINV", url);
                asInv.InnerText = zahlenformat(arbeitsstaette.Investitionen);
                xDocArbStatte.AppendChild(asInv);
                var asUms       = xDoc.CreateElement(prefix, "ASUMS", url);
                asUms.InnerText = zahlenformat(arbeitsstaette.Umsatzerloese);
                xDocArbStatte.AppendChild(asUms);
                arbeitsstaettenmerkmale.AppendChild(xDocArbStatte);
            }
            return arbeitsstaettenmerkmale;
        }

        /// <summary>
        /// Formats an amount with two decimals, no group separator and at least one integer digit,
        /// then turns a comma into a dot so the decimal mark is always a dot. Under a German
        /// culture, 1234.5 first formats as 1234,50 and is written as 1234.50; 0.456 becomes 0.46.
        /// </summary>
        private string zahlenformat(double wert)
        {
            return string.Format("{0:###########0.00}", wert).Replace(",", ".");
        }

        /// <summary>
        /// Returns the manual value of the first entry whose code matches exactly, or 0 when none
        /// matches. Later duplicates of a code are ignored, and the group totals in the export are
        /// built from this lookup.
        /// </summary>
        private double ermittleKZWert(string kennziffer)
        {
            var kz = KennziffernManuelleEingabe.Find(x => x.Kennziffer.Equals(kennziffer));
            if (kz != null)
            {
                return kz.ManuelleEingabe;
            }
            return 0.0;
        }

        // Erfolgsrechnung
        private XmlElement guv(XmlDocument xDoc, List<cStatAustriaKonto> konten)
        {
            // Builds the GuV block. Each revenue or expense code lists its mapped accounts through
            // kontenDetail, and each group and result line gets a betrag computed from manual
            // values. The result lines build on one another in order: SBETRE, SFINE, SERVORST,
            // SENST, SJAHR and SGEWINN.
            var guvKZ = xDoc.CreateElement(prefix, "GuV", url);

            var umsatz = xDoc.CreateElement(prefix, "UMSATZ", url);
            kontenDetail(xDoc, "ELAND", konten, ref umsatz);
            kontenDetail(xDoc, "EBERG", konten, ref umsatz);
            kontenDetail(xDoc, "EPROD", konten, ref umsatz);
            kontenDetail(xDoc, "EENERGIE", konten, ref umsatz);
            kontenDetail(xDoc, "EWASSER", konten, ref umsatz);
            kontenDetail(xDoc, "ELOHN", konten, ref umsatz);
            kontenDetail(xDoc, "EHBAU", konten, ref umsatz);
            kontenDetail(xDoc, "ETBAU", konten, ref umsatz);
            kontenDetail(xDoc, "EBAUNE", konten, ref umsatz);
            kontenDetail(xDoc, "EUNTER", konten, ref umsatz);
            kontenDetail(xDoc, "EGH", konten, ref umsatz);
            kontenDetail(xDoc, "EEH", konten, ref umsatz);
            kontenDetail(xDoc, "EPROV", konten, ref umsatz);
            kontenDetail(xDoc, "EREP", konten, ref umsatz);
            kontenDetail(xDoc, "EVERKEHR", konten, ref umsatz);
            kontenDetail(xDoc, "EBEHERB", konten, ref umsatz);
            kontenDetail(xDoc, "EGASTRO", konten, ref umsatz);
            kontenDetail(xDoc, "EIKT", konten, ref umsatz);
            kontenDetail(xDoc, "EFINANZ", konten, ref umsatz);
            kontenDetail(xDoc, "EVERMIET", konten, ref umsatz);
            kontenDetail(xDoc, "EGRUND", konten, ref umsatz);
            kontenDetail(xDoc, "EFREIB", konten, ref umsatz);
            kontenDetail(xDoc, "ESOWIDL", konten, ref umsatz);
            kontenDetail(xDoc, "EERZIEH", konten, ref umsatz);
            kontenDetail(xDoc, "EGESUND", konten, ref umsatz);
            kontenDetail(xDoc, "EKUNST", konten, ref umsatz);
            kontenDetail(xDoc, "EPERSDL", konten, ref umsatz);
            kontenDetail(xDoc, "EINTERN", konten, ref umsatz);
            kontenDetail(xDoc, "ESONSTGV1", konten, ref umsatz);
            guvKZ.AppendChild(umsatz);
            // The attribute is added after the children have been appended; the order of
            // attributes and child elements does not affect each other.
            var umsatzAttrBetrag = xDoc.CreateAttribute("betrag");
            // UMSATZ totals 26 of the 29 codes written above. ELOHN, EUNTER and EINTERN are listed
            // with their accounts but are not summed, which matches the UMSATZ case of
            // KontrollsummenbildenManuelleEingabe.
            var umsSumme = cHelper.Round(ermittleKZWert("ELAND") + ermittleKZWert("EBERG") + ermittleKZWert("EPROD") + ermittleKZWert("EENERGIE") + ermittleKZWert("EWASSER") + ermittleKZWert("EHBAU") +
                                         ermittleKZWert("ETBAU") + ermittleKZWert("EBAUNE") + ermittleKZWert("EGH") + ermittleKZWert("EEH") + ermittleKZWert("EPROV") + ermittleKZWert("EREP") +
                                         ermittleKZWert("EVERKEHR") + ermittleKZWert("EBEHERB") + ermittleKZWert("EGASTRO") + ermittleKZWert("EIKT") + ermittleKZWert("EFINANZ") + ermittleKZWert("EVERMIET") +
                                         ermittleKZWert("EGRUND") + ermittleKZWert("EFREIB") + ermittleKZWert("ESOWIDL") + ermittleKZWert("EERZIEH") + ermittleKZWert("EGESUND") + ermittleKZWert("EKUNST") +
                                         ermittleKZWert("EPERSDL") + ermittleKZWert("ESONSTGV1"), 2);
            umsatzAttrBetrag.InnerText = zahlenformat(umsSumme);
            umsatz.Attributes.Append(umsatzAttrBetrag);
            // LBESTAND and EEIGEN sit directly under GuV and enter SBETRE individually.
            kontenDetail(xDoc, "LBESTAND", konten, ref guvKZ);
            kontenDetail(xDoc, "EEIGEN", konten, ref guvKZ);
            // ESONSTGV4
            var xmlESonst = xDoc.CreateElement(prefix, "ESONSTGV4", url);
            // ESONSTGV4 groups five other-income codes, and its betrag is the total of all five.
            kontenDetail(xDoc, "EGEBRSA", konten, ref xmlESonst);
            kontenDetail(xDoc, "ERUECKST", konten, ref xmlESonst);
            kontenDetail(xDoc, "EUEBRIG", konten, ref xmlESonst);
            kontenDetail(xDoc, "ESUBV", konten, ref xmlESonst);
            kontenDetail(xDoc, "ESONSTSP", konten, ref xmlESonst);
            guvKZ.AppendChild(xmlESonst);
            var attrBetrag = xDoc.CreateAttribute("betrag");
            var sonstErloese = cHelper.Round(ermittleKZWert("EGEBRSA") +
                                                  ermittleKZWert("ERUECKST") +
                                                  ermittleKZWert("EUEBRIG") +
                                                  ermittleKZWert("ESUBV") +
                                                  ermittleKZWert("ESONSTSP"), 2);
            attrBetrag.InnerText = zahlenformat(sonstErloese);
            xmlESonst.Attributes.Append(attrBetrag);

            // AMGV5a
            var xmlAMGV5a = xDoc.CreateElement(prefix, "AMGV5a", url);
            kontenDetail(xDoc, "AHW", konten, ref xmlAMGV5a);
            kontenDetail(xDoc, "ABRENN1", konten, ref xmlAMGV5a);
            kontenDetail(xDoc, "AMATEINS", konten, ref xmlAMGV5a);
            kontenDetail(xDoc, "AINTERN1", konten, ref xmlAMGV5a);
            kontenDetail(xDoc, "AMSONSTP", konten, ref xmlAMGV5a);
            guvKZ.AppendChild(xmlAMGV5a);
            var xmlAMGV5aAttrBetrag = xDoc.CreateAttribute("betrag");
            // AMGV5a totals AHW, ABRENN1, AMATEINS and AMSONSTP. AINTERN1 is listed but left out
            // of the sum, as in the control-sum method.
            var aufwandAmatBruto = cHelper.Round(ermittleKZWert("AHW") + ermittleKZWert("ABRENN1") + ermittleKZWert("AMATEINS") + ermittleKZWert("AMSONSTP"), 2);
            xmlAMGV5aAttrBetrag.InnerText = zahlenformat(aufwandAmatBruto);
            xmlAMGV5a.Attributes.Append(xmlAMGV5aAttrBetrag);

            // ABEZLGV5b
            var xmlABezlgv5b = xDoc.CreateElement(prefix, "ABEZLGV5b", url);
            kontenDetail(xDoc, "AUNTER", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "ALOHN", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "AREP1", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "AMIETGE1", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "AMIETMA1", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "AFREMDAK1", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "ADL", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "AINTERN2", konten, ref xmlABezlgv5b);
            kontenDetail(xDoc, "ABEZLSP", konten, ref xmlABezlgv5b);
            guvKZ.AppendChild(xmlABezlgv5b);
            var xmlABezlgv5bAttrBetrag = xDoc.CreateAttribute("betrag");
            // ABEZLGV5b totals eight of its nine codes and leaves out AINTERN2, as in the
            // control-sum method.
            var aufwandBezLfremd = cHelper.Round(ermittleKZWert("AUNTER") + ermittleKZWert("ALOHN") + ermittleKZWert("AREP1") + ermittleKZWert("AMIETGE1") + ermittleKZWert("AMIETMA1") +
                                                 ermittleKZWert("AFREMDAK1") + ermittleKZWert("ADL") + ermittleKZWert("ABEZLSP"), 2);
            xmlABezlgv5bAttrBetrag.InnerText = zahlenformat(aufwandBezLfremd);
            xmlABezlgv5b.Attributes.Append(xmlABezlgv5bAttrBetrag);

            // PPERSA receives its betrag first and its two children afterwards. It is attached to
            // GuV only after PLUG and PSOZGES are inside it.
            var xmlPersa = xDoc.CreateElement(prefix, "PPERSA", url);

            var xmlPlug = xDoc.CreateElement(prefix, "PLUG", url);
            // PLOHN, PGEHALT and PLEHRLEINK are nested in PLUG, and each returned element becomes
            // the parent of its SP code. The SP codes inside PLUG therefore sit within their
            // parent code, and no total includes them.
            var xmlPLOHN = kontenDetail(xDoc, "PLOHN", konten, ref xmlPlug);
            kontenDetail(xDoc, "PLOHNSP", konten, ref xmlPLOHN);
            var xmlPGEHALT = kontenDetail(xDoc, "PGEHALT", konten, ref xmlPlug);
            kontenDetail(xDoc, "PGEHALTSP", konten, ref xmlPGEHALT);
            var xmlPLEHRLEINK = kontenDetail(xDoc, "PLEHRLEINK", konten, ref xmlPlug);
            kontenDetail(xDoc, "PLEHRLEINKSP", konten, ref xmlPLEHRLEINK);
            // betrag PLUG
            var xmlPLUGAttrBetrag = xDoc.CreateAttribute("betrag");
            // The PLUG and PSOZGES totals skip the explicit rounding step, but zahlenformat still
            // prints them with two decimals.
            xmlPLUGAttrBetrag.InnerText = zahlenformat(ermittleKZWert("PLOHN") + ermittleKZWert("PGEHALT") + ermittleKZWert("PLEHRLEINK"));
            xmlPlug.Attributes.Append(xmlPLUGAttrBetrag);
            var xmlPersaAttrBetrag = xDoc.CreateAttribute("betrag");
            // PPERSA is PLUG plus PSOZGES, written out as their nine leaf codes.
            var personalaufwand = cHelper.Round(ermittleKZWert("PLOHN") + ermittleKZWert("PGEHALT") + ermittleKZWert("PLEHRLEINK") + ermittleKZWert("PABF") +
                                                ermittleKZWert("PSOZIAL1") + ermittleKZWert("PSOZIAL2") + ermittleKZWert("PSONST1") + ermittleKZWert("PSONST2") +
                                                ermittleKZWert("PSOZGESSP") , 2);
            xmlPersaAttrBetrag.InnerText = zahlenformat(personalaufwand);
            xmlPersa.Attributes.Append(xmlPersaAttrBetrag);
            xmlPersa.AppendChild(xmlPlug);

            var xmlPSozaGes = xDoc.CreateElement(prefix, "PSOZGES", url);
            kontenDetail(xDoc, "PABF", konten, ref xmlPSozaGes);
            kontenDetail(xDoc, "PSOZIAL1", konten, ref xmlPSozaGes);
            kontenDetail(xDoc, "PSOZIAL2", konten, ref xmlPSozaGes);
            kontenDetail(xDoc, "PSONST1", konten, ref xmlPSozaGes);
            kontenDetail(xDoc, "PSONST2", konten, ref xmlPSozaGes);
            kontenDetail(xDoc, "PSOZGESSP", konten, ref xmlPSozaGes);
            // betrag PSOZGES
            var attrPSozialAbgabenGes = xDoc.CreateAttribute("betrag");
            attrPSozialAbgabenGes.InnerText = zahlenformat(ermittleKZWert("PABF") +
                                                           ermittleKZWert("PSOZIAL1") +
                                                           ermittleKZWert("PSOZIAL2") +
                                                           ermittleKZWert("PSONST1") +
                                                           ermittleKZWert("PSONST2") +
                                                           ermittleKZWert("PSOZGESSP"));
            xmlPSozaGes.Attributes.Append(attrPSozialAbgabenGes);
            xmlPersa.AppendChild(xmlPSozaGes);

            guvKZ.AppendChild(xmlPersa);

            var xmlAbschriftenSachanlagen = xDoc.CreateElement(prefix, "AABSCHRGES", url);
            kontenDetail(xDoc, "AABSCHR", konten, ref xmlAbschriftenSachanlagen);
            kontenDetail(xDoc, "AABSCHRUML", konten, ref xmlAbschriftenSachanlagen);
            kontenDetail(xDoc, "AABSCHRGESSP", konten, ref xmlAbschriftenSachanlagen);
            var xmlAbschriftenSachanlagenAttrBetrag = xDoc.CreateAttribute("betrag");
            // AABSCHRGES sums all three of its codes.
            var abschreibungen = cHelper.Round(ermittleKZWert("AABSCHR") + ermittleKZWert("AABSCHRUML") + ermittleKZWert("AABSCHRGESSP") , 2);
            xmlAbschriftenSachanlagenAttrBetrag.InnerText = zahlenformat(abschreibungen);
            xmlAbschriftenSachanlagen.Attributes.Append(xmlAbschriftenSachanlagenAttrBetrag);
            guvKZ.AppendChild(xmlAbschriftenSachanlagen);

            var xmlSonstige = xDoc.CreateElement(prefix, "ASONSTBET", url);
            kontenDetail(xDoc, "ASTEU", konten, ref xmlSonstige);
            kontenDetail(xDoc, "ABRENN2", konten, ref xmlSonstige);
            kontenDetail(xDoc, "AREP2", konten, ref xmlSonstige);
            kontenDetail(xDoc, "AFRACHT", konten, ref xmlSonstige);
            kontenDetail(xDoc, "AFREMDAK2", konten, ref xmlSonstige);
            kontenDetail(xDoc, "AMIETGE2", konten, ref xmlSonstige);
            kontenDetail(xDoc, "AMIETMA2", konten, ref xmlSonstige);
            kontenDetail(xDoc, "ASONST", konten, ref xmlSonstige);
            kontenDetail(xDoc, "AINTERN3", konten, ref xmlSonstige);
            kontenDetail(xDoc, "ASONSTSP", konten, ref xmlSonstige);
            var xmlSonstigeAttrBetrag = xDoc.CreateAttribute("betrag");
            // ASONSTBET sums nine of its ten codes, leaving out AINTERN3.
            var sonstigeAufwendungen = cHelper.Round(ermittleKZWert("ASTEU") + ermittleKZWert("ABRENN2") + ermittleKZWert("AREP2") + ermittleKZWert("AFRACHT") + ermittleKZWert("AFREMDAK2") +
                                                     ermittleKZWert("AMIETGE2") + ermittleKZWert("AMIETMA2") + ermittleKZWert("ASONST") + ermittleKZWert("ASONSTSP"), 2);
            xmlSonstigeAttrBetrag.InnerText = zahlenformat(sonstigeAufwendungen);
            xmlSonstige.Attributes.Append(xmlSonstigeAttrBetrag);
            guvKZ.AppendChild(xmlSonstige);

            // SBETRE: Kontrollsumme
            var betrag = cHelper.Round(umsSumme + ermittleKZWert("LBESTAND") + ermittleKZWert("EEIGEN") + sonstErloese - aufwandAmatBruto - aufwandBezLfremd - personalaufwand - abschreibungen - sonstigeAufwendungen , 2);
            // SBETRE is revenue plus LBESTAND, EEIGEN and other income, minus the five
            // expense-group totals. Example: 1000 + 0 + 0 + 50 - 300 - 100 - 400 - 80 - 70 = 100.
            var sbetre = xDoc.CreateElement(prefix, "SBETRE", url);
            var attrbetrag = xDoc.CreateAttribute("betrag");
            attrbetrag.InnerText = zahlenformat(betrag);
            sbetre.Attributes.Append(attrbetrag);
            guvKZ.AppendChild(sbetre);

            // Beteiligungsertrag EBETEIL
            var xmlBeteilungsertrag = kontenDetail(xDoc, "EBETEIL", konten, ref guvKZ);
            // The returned EBETEIL element becomes the parent of EBETEILVERB. EZINS1, EZINS2,
            // AFINANZ and AZINS nest their sub-codes the same way, and none of the nested codes
            // enters SFINE.
            kontenDetail(xDoc, "EBETEILVERB", konten, ref xmlBeteilungsertrag);
            // Zinserträge
            var xmlZinsertrag = kontenDetail(xDoc, "EZINS1", konten, ref guvKZ);
            kontenDetail(xDoc, "EZINSVERB", konten, ref xmlZinsertrag);
            // sonstige Zinserträge
            var xmlsonstErtrag = kontenDetail(xDoc, "EZINS2", konten, ref guvKZ);
            kontenDetail(xDoc, "ESONSTVERB", konten, ref xmlsonstErtrag);
            // Zuschreibung im Anlagevermögen
            kontenDetail(xDoc, "EZUSCHR", konten, ref guvKZ);
            // Zinsaufwand
            var zinsAufwand = kontenDetail(xDoc, "AFINANZ", konten, ref guvKZ);
            // AABSCHRFINANZ, AVERB and AFINANZSP are nested inside AFINANZ and are not part of any
            // total.
            kontenDetail(xDoc, "AABSCHRFINANZ", konten, ref zinsAufwand);
            kontenDetail(xDoc, "AVERB", konten, ref zinsAufwand);
            kontenDetail(xDoc, "AFINANZSP", konten, ref zinsAufwand);
            // sonstige Zinsen
            var xmlSonstigeZins = kontenDetail(xDoc, "AZINS", konten, ref guvKZ);
            kontenDetail(xDoc, "AZINSVERB", konten, ref xmlSonstigeZins);
            // SFINE is EBETEIL + EZINS1 + EZINS2 + EZUSCHR - AFINANZ - AZINS. Example: 20 + 5 + 0
            // + 0 - 15 - 10 = 0.
            var besFin = cHelper.Round(ermittleKZWert("EBETEIL") +
                                        ermittleKZWert("EZINS1") + ermittleKZWert("EZINS2") +
                                        ermittleKZWert("EZUSCHR") - ermittleKZWert("AFINANZ") -
                                        ermittleKZWert("AZINS"), 2);
            var xmlFinErg = xDoc.CreateElement(prefix, "SFINE", url);
            attrbetrag = xDoc.CreateAttribute("betrag");
            attrbetrag.InnerText = zahlenformat(besFin);
            xmlFinErg.Attributes.Append(attrbetrag);
            guvKZ.AppendChild(xmlFinErg);

            // Ergebnis vor Steuern
            var xmlErgVorSteuern = xDoc.CreateElement(prefix, "SERVORST", url);
            // SERVORST adds the operating result and the financial result. With SBETRE 100 and
            // SFINE 0 it is 100.
            var erbnisVorSteuern = cHelper.Round(betrag + besFin, 2);
            attrbetrag = xDoc.CreateAttribute("betrag");
            attrbetrag.InnerText = zahlenformat(erbnisVorSteuern);
            xmlErgVorSteuern.Attributes.Append(attrbetrag);

            guvKZ.AppendChild(xmlErgVorSteuern);

            // Steuern auf Einkommen, Ertrag
            knotenDetail(xDoc, "SEST", konten, false, ref guvKZ);

            // Ergebnis nach Steuern
            var xmlErgnachSt = xDoc.CreateElement(prefix, "SENST", url);
            // SENST subtracts the SEST tax code. Example: 100 - 25 = 75.
            var ergnachSteuern = cHelper.Round(erbnisVorSteuern - ermittleKZWert("SEST"), 2);
            attrbetrag = xDoc.CreateAttribute("betrag");
            attrbetrag.InnerText = zahlenformat(ergnachSteuern);
            xmlErgnachSt.Attributes.Append(attrbetrag);
            guvKZ.AppendChild(xmlErgnachSt);

            // SONSTST carries only its manual value and enters no later result.
            knotenDetail(xDoc, "SONSTST", konten, false, ref guvKZ);

            // SJAHR recomputes the same terms as SENST from the manual values. With equal inputs
            // both lines carry the same amount, 75 in the example above.
            var jahresErgebnis = cHelper.Round(umsSumme + ermittleKZWert("LBESTAND") + ermittleKZWert("EEIGEN") + sonstErloese - aufwandAmatBruto - aufwandBezLfremd - personalaufwand - abschreibungen - sonstigeAufwendungen +
                                                ermittleKZWert("EBETEIL") +
                                                ermittleKZWert("EZINS1") + ermittleKZWert("EZINS2") +
                                                ermittleKZWert("EZUSCHR") - ermittleKZWert("AFINANZ") -
                                                ermittleKZWert("AZINS") - ermittleKZWert("SEST"),2);
            var xmlJHP = xDoc.CreateElement(prefix, "SJAHR", url);
            attrbetrag = xDoc.CreateAttribute("betrag");
            attrbetrag.InnerText = zahlenformat(jahresErgebnis);
            xmlJHP.Attributes.Append(attrbetrag);
            guvKZ.AppendChild(xmlJHP);

            // These five codes carry only manual values; all except SAGEWR enter SGEWINN below.
            knotenDetail(xDoc, "SAKAPR", konten, false, ref guvKZ);
            knotenDetail(xDoc, "SAGEWR", konten, false, ref guvKZ);
            knotenDetail(xDoc, "SZGEWR", konten, false, ref guvKZ);
            knotenDetail(xDoc, "GEWVERR", konten, false, ref guvKZ);
            knotenDetail(xDoc, "SVORJ", konten, false, ref guvKZ);

            // SGEWINN adds SAKAPR, SZGEWR, GEWVERR and SVORJ to SJAHR. Example: 75 + 10 + 0 + 0 +
            // 5 = 90.
            var gewReinEink = cHelper.Round(jahresErgebnis + ermittleKZWert("SAKAPR") + ermittleKZWert("SZGEWR") + ermittleKZWert("GEWVERR") + ermittleKZWert("SVORJ"),2);
            var xmlGewinn = xDoc.CreateElement(prefix, "SGEWINN", url);
            attrbetrag = xDoc.CreateAttribute("betrag");
            attrbetrag.InnerText = zahlenformat(gewReinEink);
            xmlGewinn.Attributes.Append(attrbetrag);
            guvKZ.AppendChild(xmlGewinn);
            return guvKZ;
        }

        /// <summary>
        /// Returns credits minus debits on the Ergebnisvortrag account for Buchung lines in
        /// Von–Bis. Example: 5000 credited and 1000 debited gives 4000. It opens a second
        /// connection from the same settings instead of using the caller's.
        /// </summary>
        private double ergebnisvortrag()
        {
            var     habenSumme      = 0.0d;
            var     sollSumme       = 0.0d;

            using (var conn = new cConnection(Provider, Connectionstring))
            {
                conn.Open();
                using (var cmd = new cCommand("SELECT SUM(Habenbetrag) FROM Buchungen "  +
                                                 "WHERE Habenkonto=@Habenkonto AND Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Habenkonto", PflichtkontoErgebnisvortrag));
                    cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                    cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                    habenSumme = cHelper.VarToDbl(cmd.ExecuteScalar());
                }
                using (var cmd = new cCommand("SELECT SUM(Sollbetrag) FROM Buchungen "  +
                                                  "WHERE Sollkonto=@Sollkonto AND Zeilentyp=@Zeilentyp AND Belegdatum>=@Startdatum AND Belegdatum<=@Endedatum", conn))
                {
                    cmd.Parameters.Add(new cParameter("@Sollkonto", PflichtkontoErgebnisvortrag));
                    cmd.Parameters.Add(new cParameter("@Zeilentyp", (int)SMST_Win1AFiBu.EnumZEILENTYP.ZEILENTYP_Buchung, cParameter.enDataType.Number));
                    cmd.Parameters.Add(new cParameter("@Startdatum", Von));
                    cmd.Parameters.Add(new cParameter("@Endedatum", Bis));
                    sollSumme = cHelper.VarToDbl(cmd.ExecuteScalar());
                }
            }
            return cHelper.Round(habenSumme - sollSumme, 2);
        }

        /// <summary>
        /// Appends an element for code kz to root that carries only the manual value, as a betrag
        /// attribute or, when withInnerText is set, as element text. Every call in this class
        /// passes false. The new element is returned so callers can nest further codes inside it.
        /// </summary>
        private XmlElement knotenDetail(XmlDocument xDoc, string kz, List<cStatAustriaKonto> konten, bool withInnerText, ref XmlElement root)
        {
            var wert = 0.0d;

            var xml = xDoc.CreateElement(prefix, kz, url);
            var kzw = KennziffernManuelleEingabe.Find(x => x.Kennziffer.Equals(kz));
            if (kzw != null)
            {
                wert = kzw.ManuelleEingabe;
            }
            if (withInnerText)
            {
                xml.InnerText = zahlenformat(wert);
            }
            else
            {
                var attr = xDoc.CreateAttribute("betrag");
                attr.InnerText = zahlenformat(wert);
                xml.Attributes.Append(attr);
            }
            root.AppendChild(xml);
            return xml;
        }

        /// <summary>
        /// Appends an element for a GuV code to root. It holds one Einzelkonto child per account
        /// mapped to that code, in list order, with the account name and its end amount, plus a
        /// betrag attribute from the manual value. The listed account amounts never enter betrag.
        /// </summary>
        private XmlElement kontenDetail(XmlDocument xDoc, string kennziffer, List<cStatAustriaKonto> konten, ref XmlElement root)
        {
            double wert         = 0.0d;

            var xml             = xDoc.CreateElement(prefix, kennziffer, url);
            List<cStatAustriaKonto> item   = null;
            // Code matching is exact and case-sensitive, so a mapping stored in other casing finds
            // no accounts.
            item = konten.FindAll(x => cHelper.VarToString(x.Kennziffer).Equals(kennziffer));
            if (item.Count > 0)
            {
                foreach (var kn in item)
                {
                    // Each Einzelkonto holds Kontenbezeichnung followed by Kontobetrag.
                    var einzel        = xDoc.CreateElement(prefix, "Einzelkonto", url);
                    var kontobezeichn = xDoc.CreateElement(prefix, "Kontenbezeichnung", url);
                    kontobezeichn.InnerText = kn.Kontobezeichnung;
                    einzel.AppendChild(kontobezeichn);
                    var kontobetrag   = xDoc.CreateElement(prefix, "Kontobetrag", url);
                    double betrag     = 0.0d;
                    // Both branches yield Saldo. The default branch rechecks a code that the
                    // filter above has already matched.
                    switch (kn.SakoArt)
                    {
                        case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Ertragskonto:
                        case EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Aufwandskonto:
                            betrag = kn.Saldo;
                            break;
                        default:
                            if (kennziffer.Equals(kn.Kennziffer))
                            {
                                betrag = kn.Saldo;
                            }
                            break;
                    }
                    kontobetrag.InnerText = zahlenformat(betrag);
                    einzel.AppendChild(kontobetrag);
                    xml.AppendChild(einzel);
                }
            }
            // The manual value is looked up as in ermittleKZWert: the first exact match, otherwise
            // 0.
            var kzw = KennziffernManuelleEingabe.Find(x => x.Kennziffer.Equals(kennziffer));
            if (kzw != null)
            {
                wert = kzw.ManuelleEingabe;
            }
            var attr = xDoc.CreateAttribute("betrag");
            attr.InnerText = zahlenformat(wert);
            xml.Attributes.Append(attr);
            root.AppendChild(xml);
            return xml;
        }

        /// <summary>
        /// Works like kontenDetail, but the caller chooses which amount to print, and accounts
        /// whose chosen amount is exactly zero are skipped. The element always gets a betrag
        /// attribute from the manual value and is appended to root, even when no account qualifies.
        /// </summary>
        private XmlElement kontenDetailBilanz(XmlDocument xDoc, string kennziffer, List<cStatAustriaKonto> konten, enSaldoauswahl saldoauswahl, ref XmlElement root)
        {
             var xml         = xDoc.CreateElement(prefix, kennziffer, url);
             var wert        = 0.0d;
             List<cStatAustriaKonto> item = null;
             item = konten.FindAll(x => cHelper.VarToString(x.Kennziffer).Equals(kennziffer));
            if (item.Count > 0)
            {
                foreach (var knt in item)
                {
                    var auswahl = false;
                    // The first switch decides whether the account qualifies, and the second
                    // prints the same amount. The two switches must stay aligned for each
                    // selection.
                    switch (saldoauswahl)
                    {
                        case enSaldoauswahl.EBSaldo:
                            if (knt.EBSaldo != 0.0d)
                            {
                                auswahl = true;
                            }
                            break;
                        case enSaldoauswahl.LaufenderSaldo:
                            if (knt.LaufenderSaldo != 0.0d)
                            {
                                auswahl = true;
                            }
                            break;
                        case enSaldoauswahl.Endsaldo:
                            if (knt.Saldo != 0.0d)
                            {
                                auswahl = true;
                            }
                            break;
                    }

                    if (auswahl)
                    {
                        var einzel = xDoc.CreateElement(prefix, "Einzelkonto", url);
                        var kontobezeichn = xDoc.CreateElement(prefix, "Kontenbezeichnung", url);
                        kontobezeichn.InnerText = knt.Kontobezeichnung;
                        einzel.AppendChild(kontobezeichn);
                        var kontobetrag = xDoc.CreateElement(prefix, "Kontobetrag", url);
                        double betrag = 0.0d;
                        switch (saldoauswahl)
                        {
                            case enSaldoauswahl.EBSaldo:
                                betrag = knt.EBSaldo;
                                break;
                            case enSaldoauswahl.Endsaldo:
                                betrag = knt.Saldo;
                                break;
                            case enSaldoauswahl.LaufenderSaldo:
                                betrag = knt.LaufenderSaldo;
                                break;
                        }
                        kontobetrag.InnerText = zahlenformat(betrag);
                        einzel.AppendChild(kontobetrag);
                        xml.AppendChild(einzel);
                    }
                }
            }
            // The betrag of the element comes from the manual value, never from the listed account
            // amounts.
            var kzw = KennziffernManuelleEingabe.Find(x => x.Kennziffer.Equals(kennziffer));
            if (kzw != null)
            {
                wert = kzw.ManuelleEingabe;
            }
            var attr = xDoc.CreateAttribute("betrag");
            attr.InnerText = zahlenformat(wert);
            xml.Attributes.Append(attr);
            root.AppendChild(xml);
            return xml;

        }

        /// <summary>
        /// Recomputes a group or result total for code kz from two lists of manual values, using
        /// the same code sets as the export totals; an unrecognised code returns 0. Group cases sum
        /// with FindAll, so duplicates all count and absent codes add nothing. Result cases read
        /// single codes with Find, and a code absent from the list leaves Find returning null, so
        /// the property access throws.
        /// </summary>
        public double KontrollsummenbildenManuelleEingabe(string kz, List<cStatAustriaKennziffer> kennziffernGuV, List<cStatAustriaKennziffer> kennziffernBilanz)
        {
            switch (kz)
            {
                case "UMSATZ":
                    // UMSATZ sums the same 26 codes as the export and leaves out ELOHN, EUNTER and
                    // EINTERN.
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("ELAND")    || x.Kennziffer.Equals("EBERG")      ||
                                                      x.Kennziffer.Equals("EPROD")     || x.Kennziffer.Equals("EENERGIE")   ||
                                                      x.Kennziffer.Equals("EWASSER")   || x.Kennziffer.Equals("EHBAU")      ||
                                                      x.Kennziffer.Equals("ETBAU")     || x.Kennziffer.Equals("EBAUNE")     ||
                                                      x.Kennziffer.Equals("EGH")       || x.Kennziffer.Equals("EEH")        ||
                                                      x.Kennziffer.Equals("EPROV")     || x.Kennziffer.Equals("EREP")       ||
                                                      x.Kennziffer.Equals("EVERKEHR")  || x.Kennziffer.Equals("EBEHERB")    ||
                                                      x.Kennziffer.Equals("EGASTRO")   || x.Kennziffer.Equals("EIKT")       ||
                                                      x.Kennziffer.Equals("EFINANZ")   || x.Kennziffer.Equals("EVERMIET")   ||
                                                      x.Kennziffer.Equals("EGRUND")    || x.Kennziffer.Equals("EFREIB")     ||
                                                      x.Kennziffer.Equals("ESOWIDL")   || x.Kennziffer.Equals("EERZIEH")    ||
                                                      x.Kennziffer.Equals("EGESUND")   || x.Kennziffer.Equals("EKUNST")     ||
                                                      x.Kennziffer.Equals("EPERSDL")   || x.Kennziffer.Equals("ESONSTGV1")).Sum(y => y.ManuelleEingabe);
                case "ESONSTGV4":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("EGEBRSA")  || x.Kennziffer.Equals("ERUECKST")   ||
                                                      x.Kennziffer.Equals("EUEBRIG")   || x.Kennziffer.Equals("ESUBV")      ||
                                                      x.Kennziffer.Equals("ESONSTSP")).Sum(y => y.ManuelleEingabe);
                case "AMGV5a":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("AHW")   || x.Kennziffer.Equals("ABRENN1")     ||
                                                      x.Kennziffer.Equals("AMATEINS")      || x.Kennziffer.Equals("AMSONSTP")).Sum(y => y.ManuelleEingabe);
                case "ABEZLGV5b":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("AUNTER")     || x.Kennziffer.Equals("ALOHN")      ||
                                                      x.Kennziffer.Equals("AREP1")       || x.Kennziffer.Equals("AMIETGE1")   ||
                                                      x.Kennziffer.Equals("AMIETMA1")    || x.Kennziffer.Equals("AFREMDAK1")  ||
                                                      x.Kennziffer.Equals("ADL")         || x.Kennziffer.Equals("ABEZLSP")).Sum(y => y.ManuelleEingabe);
                case "PLUG":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("PLOHN")      || x.Kennziffer.Equals("PGEHALT")    ||
                                                      x.Kennziffer.Equals("PLEHRLEINK")).Sum(y => y.ManuelleEingabe);
                case "PSOZGES":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("PABF")      || x.Kennziffer.Equals("PSOZIAL1")    ||
                                                      x.Kennziffer.Equals("PSOZIAL2")   || x.Kennziffer.Equals("PSONST1")     ||
                                                      x.Kennziffer.Equals("PSONST2")    || x.Kennziffer.Equals("PSOZGESSP")).Sum(y => y.ManuelleEingabe);
                case "PPERSA":
                    // PPERSA recurses into PLUG and PSOZGES and adds their results.
                    return KontrollsummenbildenManuelleEingabe("PLUG", kennziffernGuV, kennziffernBilanz) +
                           KontrollsummenbildenManuelleEingabe("PSOZGES", kennziffernGuV, kennziffernBilanz);
                case "AABSCHRGES":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("AABSCHR")      || x.Kennziffer.Equals("AABSCHRUML")    ||
                                                      x.Kennziffer.Equals("AABSCHRGESSP")).Sum(y => y.ManuelleEingabe);
                case "ASONSTBET":
                    return kennziffernGuV.FindAll(x => x.Kennziffer.Equals("ASTEU")      || x.Kennziffer.Equals("ABRENN2")    ||
                                                      x.Kennziffer.Equals("AREP2")       || x.Kennziffer.Equals("AFRACHT")    ||
                                                      x.Kennziffer.Equals("AFREMDAK2")   || x.Kennziffer.Equals("AMIETGE2")   ||
                                                      x.Kennziffer.Equals("AMIETMA2")    || x.Kennziffer.Equals("ASONST")     ||
                                                      x.Kennziffer.Equals("ASONSTSP")).Sum(y => y.ManuelleEingabe);
                // SBETRE combines the group cases recursively with LBESTAND and EEIGEN, which
                // kennziffernGuV must contain.
                case "SBETRE":
                    return cHelper.Round(KontrollsummenbildenManuelleEingabe("UMSATZ", kennziffernGuV, kennziffernBilanz) +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("LBESTAND")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("EEIGEN")).ManuelleEingabe +
                                         KontrollsummenbildenManuelleEingabe("ESONSTGV4", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("AMGV5a", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("ABEZLGV5b", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("PPERSA", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("AABSCHRGES", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("ASONSTBET", kennziffernGuV, kennziffernBilanz), 2);
                // SERVORST recurses into SBETRE and SFINE, so it needs every code those two cases
                // read.
                case "SERVORST":
                    return cHelper.Round(KontrollsummenbildenManuelleEingabe("SBETRE", kennziffernGuV, kennziffernBilanz) +
                                         KontrollsummenbildenManuelleEingabe("SFINE", kennziffernGuV, kennziffernBilanz), 2);
                case "SENST":
                    return cHelper.Round(KontrollsummenbildenManuelleEingabe("SERVORST", kennziffernGuV, kennziffernBilanz) -
                                                      kennziffernGuV.Find(x => x.Kennziffer.Equals("SEST")).ManuelleEingabe, 2);
                case "SFINE":
                    // SFINE sums EBETEIL, EZINS1, EZINS2 and EZUSCHR and subtracts AFINANZ and
                    // AZINS. Example: 20 + 5 - 15 - 10 = 0.
                    return cHelper.Round(kennziffernGuV.FindAll(x => x.Kennziffer.Equals("EBETEIL") || x.Kennziffer.Equals("EZINS1") ||
                                          x.Kennziffer.Equals("EZINS2") || x.Kennziffer.Equals("EZUSCHR")).Sum(y => y.ManuelleEingabe) -
                                          kennziffernGuV.Find(x => x.Kennziffer.Equals("AFINANZ")).ManuelleEingabe -
                                          kennziffernGuV.Find(x => x.Kennziffer.Equals("AZINS")).ManuelleEingabe, 2);
                // SJAHR spells out the same terms as the SBETRE, SFINE and SEST steps instead of
                // recursing, so a change to one of those formulas must be repeated here.
                case "SJAHR":
                    return cHelper.Round(KontrollsummenbildenManuelleEingabe("UMSATZ", kennziffernGuV, kennziffernBilanz) +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("LBESTAND")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("EEIGEN")).ManuelleEingabe +
                                         KontrollsummenbildenManuelleEingabe("ESONSTGV4", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("AMGV5a", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("ABEZLGV5b", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("PPERSA", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("AABSCHRGES", kennziffernGuV, kennziffernBilanz) -
                                         KontrollsummenbildenManuelleEingabe("ASONSTBET", kennziffernGuV, kennziffernBilanz) +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("EBETEIL")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("EZINS1")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("EZINS2")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("EZUSCHR")).ManuelleEingabe -
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("AFINANZ")).ManuelleEingabe -
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("AZINS")).ManuelleEingabe -
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("SEST")).ManuelleEingabe, 2);
                // SGEWINN adds four adjustment codes to SJAHR and leaves out SAGEWR, matching the
                // SGEWINN line of the export.
                case "SGEWINN":
                    return cHelper.Round(KontrollsummenbildenManuelleEingabe("SJAHR", kennziffernGuV, kennziffernBilanz) +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("SAKAPR")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("SZGEWR")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("GEWVERR")).ManuelleEingabe +
                                         kennziffernGuV.Find(x => x.Kennziffer.Equals("SVORJ")).ManuelleEingabe, 2);
                // The balance cases read kennziffernBilanz. The single-code cases, such as UVBIV,
                // return that code's value, summed if the code occurs more than once.
                case "ANVAI":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("ANVAI1") || x.Kennziffer.Equals("ANVAI2") ||
                                                     x.Kennziffer.Equals("ANVAI3") || x.Kennziffer.Equals("ANVAI4")).Sum(y => y.ManuelleEingabe);
                case "ANVAII":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("ANVAII1") || x.Kennziffer.Equals("ANVAII2") ||
                                                     x.Kennziffer.Equals("ANVAII3") || x.Kennziffer.Equals("ANVAII4") ||
                                                     x.Kennziffer.Equals("ANVAII5")).Sum(y => y.ManuelleEingabe);
                case "ANVAIII":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("ANVAIII1") || x.Kennziffer.Equals("ANVAIII2") ||
                                                     x.Kennziffer.Equals("ANVAIII3") || x.Kennziffer.Equals("ANVAIII4") ||
                                                     x.Kennziffer.Equals("ANVAIII5") || x.Kennziffer.Equals("ANVAIII6")).Sum(y => y.ManuelleEingabe);
                case "UVBI":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("UVBI1") || x.Kennziffer.Equals("UVBI2") ||
                                                     x.Kennziffer.Equals("UVBI3") || x.Kennziffer.Equals("UVBI4") ||
                                                     x.Kennziffer.Equals("UVBI5") || x.Kennziffer.Equals("UVBI6")).Sum(y => y.ManuelleEingabe);
                case "UVBII":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("UVBII1") || x.Kennziffer.Equals("UVBII2") ||
                                                     x.Kennziffer.Equals("UVBII3") || x.Kennziffer.Equals("UVBII4")).Sum(y => y.ManuelleEingabe);
                case "UVBIII":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("UVBIII1") || x.Kennziffer.Equals("UVBIII2")).Sum(y => y.ManuelleEingabe);
                case "UVBIV":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("UVBIV")).Sum(y => y.ManuelleEingabe);
                case "EKPAI":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPAI")).Sum(y => y.ManuelleEingabe);
                case "EKPAII":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPAII1") ||
                                                     x.Kennziffer.Equals("EKPAII2")).Sum(y => y.ManuelleEingabe);
                case "EKPAIII":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPAIII1") || x.Kennziffer.Equals("EKPAIII2") ||
                                                     x.Kennziffer.Equals("EKPAIII3")).Sum(y => y.ManuelleEingabe);
                case "EKPAIV":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPAIV")).Sum(y => y.ManuelleEingabe);
                case "EKPAV":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPAV")).Sum(y => y.ManuelleEingabe);
                case "EKPB":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPB1") || x.Kennziffer.Equals("EKPB2") || 
                                                          x.Kennziffer.Equals("EKPB3") || x.Kennziffer.Equals("EKPB4")).Sum(y => y.ManuelleEingabe);
                case "EKPC":
                    return kennziffernBilanz.FindAll(x => x.Kennziffer.Equals("EKPC1") || x.Kennziffer.Equals("EKPC2") ||
                                                          x.Kennziffer.Equals("EKPC3") || x.Kennziffer.Equals("EKPC4") ||
                                                          x.Kennziffer.Equals("EKPC5") || x.Kennziffer.Equals("EKPC6") ||
                                                          x.Kennziffer.Equals("EKPC7") || x.Kennziffer.Equals("EKPC8")).Sum(y => y.ManuelleEingabe);
            }
            // Codes not handled above, including leaf codes and any other text, yield 0.
            return 0.0d;
        }
    }
}
