/*
 * Turns a list of SEPA orders into XML payment files, with one file per sender BIC, and reports
 * the outcome through a text log and an event. Exportieren checks that all orders share one
 * Auftragsart, starts a fresh log and routes to either the credit-transfer path or the
 * direct-debit path. The direct-debit path also splits the orders into Core and B2B sets. Each
 * path checks every order with auftragPruefen, adds one batch per position to a SepaCreditTransfer
 * or SepaDirectDebit object, flags the position as ExportedToBatch and writes the file with
 * ToFileRB71. updateExportStatus then stores each order's export state through one database
 * connection, and ExportProtokoll receives the collected log with an error flag.
 */
using QuavoLix;
using RalvaFen;
using ZaldeVel.SepaObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PribeRel.SEPA
{
    public class cSEPAExportAktion
    {
        /// <summary>
        /// Holds the log for one export run. Exportieren replaces it with a new builder, so the
        /// private export methods rely on Exportieren running first. Both paths append lines per
        /// order and per position. A failed file write clears it down to a single error line before
        /// it goes out through ExportProtokoll.
        /// </summary>
        private StringBuilder protokoll;

        #region PROPERTIES

        /// <summary>
        /// Must hold at least one entry, because several methods read Auftraege[0].
        /// updateExportStatus also takes its database provider and connection string from that
        /// first entry.
        /// </summary>
        public List<cSEPAUeberweisung> Auftraege { get; set; }
        /// <summary>
        /// When set, this date overrides every order's own date and its sofort_durchfuehren flag.
        /// It is also passed unchanged to ExportProtokoll, and null is passed when it is not set.
        /// </summary>
        public DateTime? Durchfuehrungsdatum { get; set; }
        public string Exportverzeichnis { get; set; }
        /// <summary>
        /// Is passed into every direct-debit batch. Exportieren requires it only when the shared
        /// Auftragsart is 4.
        /// </summary>
        public string CreditorID { get; set; }
        /// <summary>
        /// Applies to credit transfers only. When true and a position has Kundendaten, those are
        /// sent and the recipient reference is left blank.
        /// </summary>
        public bool KundendatenUebernehmen { get; set; }
        #endregion

        #region METHODES

        /// <summary>
        /// Returns true when every SEPA file was written. Rejected orders do not make the result
        /// false; they only raise the error count shown in the log. Throws when orders of different
        /// Auftragsart are mixed or a CreditorID is missing.
        /// </summary>
        public bool Exportieren()
        {
            // GroupBy gives one group per distinct Auftragsart, so a count above one means mixed
            // kinds. An empty list gives zero groups and passes this check, but then throws at
            // Auftraege[0] below.
            if (Auftraege.GroupBy(x => x.Auftragsart).Count() > 1)
            {
                throw new Exception("Die Auftragsart muss bei den ausgewählten Überweisungen übereinstimmen, Überweisungen und Einzüge müssen getrennt exportiert werden!");
            }

            if ((Auftraege[0].Auftragsart == 4) && string.IsNullOrEmpty(this.CreditorID))
            {
                throw new Exception("Es wurde keine SEPA Creditor-ID in den Einstellungen hinterlegt!");
            }

            this.protokoll = new StringBuilder();

            // Because every order shares one Auftragsart, the first order decides: 1 selects the
            // credit-transfer path and every other value selects the direct-debit path.
            if (Auftraege[0].Auftragsart == 1)
            {
                return ueberweisungenExportieren();
            }
            else
            {
                return einzuegeExportieren();
            }
        }

        #region PRIVATE METHODES
        /// <summary>
        /// Returns false at the first failing group of checks and logs the reason. The sender check
        /// logs every missing field of its group before returning. The position and mandate checks
        /// stop at the first faulty position. Each caller counts a false result as one failed
        /// order.
        /// </summary>
        private bool auftragPruefen(cSEPAUeberweisung auftrag, DateTime dtDurchfuehrungsdatum, bool einzug)
        {
            string art = einzug ? "Einzug " : "Überweisung ";

            if (string.IsNullOrEmpty(auftrag.Auftraggebername)
                || string.IsNullOrEmpty(auftrag.AuftraggeberIBAN)
                || string.IsNullOrEmpty(auftrag.AuftraggeberBIC))
            {
                if (string.IsNullOrEmpty(auftrag.Auftraggebername))
                {
                    this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde kein Kontoinhaber bei der Auftraggeberbank hinterlegt.\r\n");
                }

                if (string.IsNullOrEmpty(auftrag.AuftraggeberIBAN))
                {
                    this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde kein IbAN bei der Auftraggeberbank hinterlegt.\r\n");
                }

                if (string.IsNullOrEmpty(auftrag.AuftraggeberBIC))
                {
                    this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde kein BIC bei der Auftraggeberbank hinterlegt.\r\n");
                }

                return false;
            }

            // A position missing the recipient name or IBAN rejects the whole order. The recipient
            // BIC is not checked.
            foreach (cSEPAUeberweisungPosition position in auftrag.Positionen)
            {
                if (string.IsNullOrEmpty(position.Empfaengername)
                    || string.IsNullOrEmpty(position.EmpfaengerIBAN))
                {
                    if (string.IsNullOrEmpty(position.Empfaengername))
                    {
                        this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde kein Kontoinhaber bei der Empfängerbank hinterlegt.\r\n");
                    }

                    if (string.IsNullOrEmpty(position.EmpfaengerIBAN))
                    {
                        this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde kein IBAN bei der Empfängerbank hinterlegt.\r\n");
                    }

                    return false;
                }
            }


            // Only debits need a mandate reference and a signing date on every position.
            // erstelleSepaEinzuege later reads UnterzeichnungsdatumMandat.Value, and this check
            // ensures a value is present there.
            if (einzug)
            {
                foreach (cSEPAUeberweisungPosition position in auftrag.Positionen)
                {
                    if (string.IsNullOrEmpty(position.Mandatreferenz))
                    {
                        this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde keine Mandatreferenz beim Personenkonto hinterlegt.\r\n");
                        return false;
                    }

                    if (!position.UnterzeichnungsdatumMandat.HasValue)
                    {
                        this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Es wurde kein Unterzeichnungsdatum des Mandats beim Personenkonto hinterlegt.\r\n");
                        return false;
                    }
                }
            }

            // Only the date parts are compared, so a date of today passes even if its time of day
            // has already gone by, while yesterday fails.
            if (dtDurchfuehrungsdatum.Date < DateTime.Now.Date)
            {
                this.protokoll.Append(art + auftrag.Bezeichnung + " wurde nicht exportiert. Fehler: Das Durchführungsdatum (" + dtDurchfuehrungsdatum.ToShortDateString() + ") liegt in der Vergangenheit.\r\n");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one credit-transfer file per sender BIC and stops at the first file that cannot
        /// be written. Files written before that point stay in the folder.
        /// </summary>
        private bool ueberweisungenExportieren()
        {
            int cntOK = 0;
            int cntFehler = 0;
            // The grouping key is the BIC alone, so two sender accounts at the same bank end up in
            // one file.
            var groupedByAuftraggeber = Auftraege.GroupBy(x => x.AuftraggeberBIC);
            bool ok = false;
            //Mehrere Überweisungen von unterschiedlichen Bankkonten können in einem Export exportiert werden.
            //Es wird eine SEPA Datei pro Bankkonto erstellt
            foreach (var auftraggeber in groupedByAuftraggeber)
            {
                // {0:0#} pads to two digits, so day 5, month 3 at 14:07:09 gives
                // Überweisungen_0503, then the four-digit year, then _140709.xml.
                string dateiname = System.IO.Path.Combine(this.Exportverzeichnis, "Überweisungen_" + string.Format("{0:0#}", DateTime.Now.Day) + string.Format("{0:0#}", DateTime.Now.Month) + DateTime.Now.Year.ToString() + "_" + string.Format("{0:0#}", DateTime.Now.Hour) + string.Format("{0:0#}", DateTime.Now.Minute) + string.Format("{0:0#}", DateTime.Now.Second) + ".xml");
                // With several BICs the timestamped name could repeat from one group to the next.
                // The group's BIC is therefore put between the name and .xml, for example
                // Überweisungen_..._140709_BIC.xml.
                if (groupedByAuftraggeber.Count() > 1)
                {
                    //Pro Bankkonto wird dem Dateinamen die BIC angehängt
                    var fi = new System.IO.FileInfo(dateiname);
                    dateiname = System.IO.Path.Combine(fi.DirectoryName, fi.Name.Replace(fi.Extension, "") + "_" + auftraggeber.Key + fi.Extension);

                    this.protokoll.Append("Auftraggeberbank: " + auftraggeber.Key);
                    this.protokoll.Append(Environment.NewLine);
                    this.protokoll.Append("Dateiname: " + dateiname);
                    this.protokoll.Append(Environment.NewLine);
                }
                else
                {
                    this.protokoll.Append("Auftraggeberbank: " + auftraggeber.Key);
                    this.protokoll.Append(Environment.NewLine);
                    this.protokoll.Append("Dateiname: " + dateiname);
                    this.protokoll.Append(Environment.NewLine);
                }

                SepaCreditTransfer sepa1 = new SepaCreditTransfer();
                sepa1.SenderId = auftraggeber.Key;

                // FindAll picks the same orders as the current group, in list order.
                foreach (cSEPAUeberweisung auftrag in Auftraege.FindAll(x => x.AuftraggeberBIC == auftraggeber.Key))
                {
                    // Orders already flagged Exportiert are counted as failures and skipped, so a
                    // repeat run does not write them again.
                    if (auftrag.Exportiert == true)
                    {
                        this.protokoll.Append("Die Überweisung " + auftrag.Bezeichnung + " wurde bereits exportiert!\r\n");
                        cntFehler++;
                        continue;
                    }

                    DateTime dt = DateTime.Now;

                    // Date priority is the global Durchfuehrungsdatum first, then the current time
                    // for orders marked sofort_durchfuehren, then the order's own date.
                    if (this.Durchfuehrungsdatum.HasValue)
                    {
                        dt = this.Durchfuehrungsdatum.Value;
                    }
                    else if (auftrag.sofort_durchfuehren)
                    {
                        dt = DateTime.Now;
                    }
                    else
                    {
                        dt = auftrag.Durchfuehrungsdatum;
                    }

                    if (!auftragPruefen(auftrag, dt, false))
                    {
                        cntFehler++;
                        continue;
                    }

                    // cntOK counts orders, while the success line below is logged once per
                    // position; an order with three positions logs three lines.
                    cntOK++;

                    foreach (cSEPAUeberweisungPosition position in auftrag.Positionen)
                    {
                        string strKundendaten = string.Empty;
                        string strReferenz = string.Empty;

                        // Exactly one of Kundendaten and the recipient reference is sent, trimmed,
                        // and the other is passed as an empty string.
                        if (KundendatenUebernehmen && !string.IsNullOrEmpty(position.Kundendaten))
                        {
                            strKundendaten = position.Kundendaten.Trim();
                            strReferenz = string.Empty;
                        }
                        else
                        {
                            strReferenz = position.Referenznummer_Empfaenger.Trim();
                            strKundendaten = string.Empty;
                        }

                        // Each position becomes its own batch with a new 22-character id from
                        // toShortGuid.
                        sepa1.AddBatch(toShortGuid(Guid.NewGuid()),
                                       dt,
                                       auftrag.Auftraggebername, //Kontoinhaber
                                       auftrag.AuftraggeberIBAN,
                                       auftrag.AuftraggeberBIC,
                                       strKundendaten,
                                       auftrag.WaehrungISOCode,
                                       position.Betrag,
                                       position.Empfaengername, //Kontoinhaber
                                       position.EmpfaengerIBAN,
                                       position.EmpfaengerBIC,
                                       strReferenz);
                        // updateExportStatus reads this flag to decide whether the order counts as
                        // fully exported.
                        position.ExportedToBatch = true;
                        this.protokoll.Append("Die Überweisung " + auftrag.Bezeichnung + " wurde erfolgreich exportiert.\r\n");
                    }
                }

                // ok holds the result of the most recent file write. A failure ends the loop with
                // ok false.
                ok = sepa1.ToFileRB71(dateiname);

                if (!ok)
                {
                    break;
                }
            }

            // The status update runs over all orders, whether or not the file write succeeded.
            updateExportStatus(Auftraege);

            // On failure the log is replaced by one error line and cntFehler is forced to 1, so
            // the event reports an error.
            if (!ok)
            {
                this.protokoll.Clear();
                this.protokoll.Append("Fehler beim Erstellen der SEPA Datei!");
                cntFehler = 1;
            }
            else
            {
                this.protokoll.Append(Environment.NewLine);
                this.protokoll.Append(cntOK.ToString() + " Aufträge erfolgreich exportiert");
                this.protokoll.Append(Environment.NewLine);
                this.protokoll.Append(cntFehler.ToString() + " Aufträge fehlerhaft");
            }

            // The flag is true when any order was rejected or already exported, or when a file
            // write failed.
            this.ExportProtokoll?.Invoke(this.protokoll.ToString(), this.Durchfuehrungsdatum, cntFehler == 0 ? false : true);

            return ok;
        }

        /// <summary>
        /// Writes the Core files first and the B2B files only if every Core file succeeded. Export
        /// status is updated only for a set whose files were all written.
        /// </summary>
        private bool einzuegeExportieren()
        {
            int cntOK = 0;
            int cntFehler = 0;
            //Sepa-Core und Sepa-B2B zunächst aufteilen, da die Dateien einzeln erstellt werden
            List<cSEPAUeberweisung> einzuegeCore = new List<cSEPAUeberweisung>();
            List<cSEPAUeberweisung> einzuegeB2B = new List<cSEPAUeberweisung>();

            foreach (cSEPAUeberweisung auftrag in this.Auftraege)
            {
                // The first position's EinzugVerfahren decides the set for the whole order, so
                // every debit order needs at least one position.
                if (auftrag.Positionen[0].EinzugVerfahren == cSEPAUeberweisungPosition.enEinzugVerfahren.B2B)
                {
                    einzuegeB2B.Add(auftrag);
                }
                else
                {
                    einzuegeCore.Add(auftrag);
                }
            }

            bool ok = true;

            if (einzuegeCore.Count > 0)
            {
                string dateinameErweiterung = string.Empty;
                // A prefix is added only when both kinds are present, so a single-kind export
                // keeps plain names. With both kinds, the files become Core_Einzüge_... and
                // B2B_Einzüge_....
                if (einzuegeB2B.Count > 0)
                {
                    dateinameErweiterung = "Core_";
                }

                // The counters are passed by ref so that the Core and B2B runs add to the same
                // totals.
                ok = erstelleSepaEinzuege(einzuegeCore, ref cntOK, ref cntFehler, dateinameErweiterung);

                if (ok)
                {
                    updateExportStatus(einzuegeCore);
                }
            }

            if (einzuegeB2B.Count > 0)
            {
                if (ok)
                {
                    string dateinameErweiterung = string.Empty;
                    if (einzuegeCore.Count > 0)
                    {
                        dateinameErweiterung = "B2B_";
                    }
                    ok = erstelleSepaEinzuege(einzuegeB2B, ref cntOK, ref cntFehler, dateinameErweiterung);

                    if (ok)
                    {
                        updateExportStatus(einzuegeB2B);
                    }
                }
            }

            if (!ok)
            {
                this.protokoll.Clear();
                this.protokoll.Append("Fehler beim Erstellen der SEPA Datei!\r\n");
                cntFehler = 1;
            }
            else
            {
                this.protokoll.Append(Environment.NewLine);
                this.protokoll.Append(cntOK.ToString() + " Aufträge erfolgreich exportiert");
                this.protokoll.Append(Environment.NewLine);
                this.protokoll.Append(cntFehler.ToString() + " Aufträge fehlerhaft");
            }

            this.ExportProtokoll?.Invoke(this.protokoll.ToString(), this.Durchfuehrungsdatum, cntFehler == 0 ? false : true);

            return ok;
        }

        /// <summary>
        /// Writes one direct-debit file per sender BIC in the given set and returns false at the
        /// first failed write. The counters and the log are shared with the caller.
        /// </summary>
        private bool erstelleSepaEinzuege(List<cSEPAUeberweisung> einzuege, ref int cntOK, ref int cntFehler, string erweiterungDateiname)
        {
            var groupedByAuftraggeber = einzuege.GroupBy(x => x.AuftraggeberBIC);
            //Mehrere Überweisungen von unterschiedlichen Bankkonten können in einem Export exportiert werden
            foreach (var auftraggeber in groupedByAuftraggeber)
            {
                string dateiname = System.IO.Path.Combine(this.Exportverzeichnis, "Einzüge_" + string.Format("{0:0#}", DateTime.Now.Day) + string.Format("{0:0#}", DateTime.Now.Month) + DateTime.Now.Year.ToString() + "_" + string.Format("{0:0#}", DateTime.Now.Hour) + string.Format("{0:0#}", DateTime.Now.Minute) + string.Format("{0:0#}", DateTime.Now.Second) + ".xml");

                if (groupedByAuftraggeber.Count() > 1)
                {
                    //Pro Bankkonto wird dem Dateinamen die BIC angehängt
                    var fi = new System.IO.FileInfo(dateiname);
                    dateiname = System.IO.Path.Combine(fi.DirectoryName, fi.Name.Replace(fi.Extension, "") + "_" + auftraggeber.Key + fi.Extension);

                    this.protokoll.Append("Auftraggeberbank: " + auftraggeber.Key);
                    this.protokoll.Append(Environment.NewLine);
                    this.protokoll.Append("Dateiname: " + dateiname);
                    this.protokoll.Append(Environment.NewLine);
                }
                else
                {
                    this.protokoll.Append("Auftraggeberbank: " + auftraggeber.Key);
                    this.protokoll.Append(Environment.NewLine);
                    this.protokoll.Append("Dateiname: " + dateiname);
                    this.protokoll.Append(Environment.NewLine);
                }

                SepaDirectDebit sepa1 = new SepaDirectDebit();
                sepa1.SenderId = auftraggeber.Key;

                foreach (cSEPAUeberweisung auftrag in auftraggeber)
                {
                    if (auftrag.Exportiert == true)
                    {
                        this.protokoll.Append("Der Einzug " + auftrag.Bezeichnung + " wurde bereits exportiert!\r\n");
                        cntFehler++;
                        continue;
                    }

                    DateTime dt = DateTime.Now;

                    if (this.Durchfuehrungsdatum.HasValue)
                    {
                        dt = this.Durchfuehrungsdatum.Value;
                    }
                    else if (auftrag.sofort_durchfuehren)
                    {
                        dt = DateTime.Now;
                    }
                    else
                    {
                        dt = auftrag.Durchfuehrungsdatum;
                    }

                    if (!auftragPruefen(auftrag, dt, true))
                    {
                        cntFehler++;
                        continue;
                    }

                    cntOK++;

                    foreach (cSEPAUeberweisungPosition position in auftrag.Positionen)
                    {
                        string strKundendaten = string.Empty;
                        string strReferenz = string.Empty;

                        // Unlike transfers, both Kundendaten and the reference are passed as
                        // stored, without trimming, and KundendatenUebernehmen is ignored.
                        strKundendaten = position.Kundendaten;
                        strReferenz = position.Referenznummer_Empfaenger;

                        // The stored Einzugsart is shifted by one to map onto
                        // SepaDirectDebitSequenceType, so a stored 0 becomes enum value 1.
                        // auftragPruefen has already confirmed that the mandate date has a value.
                        sepa1.AddBatch(toShortGuid(Guid.NewGuid()),
                                       dt,
                                       auftrag.Auftraggebername, //Kontoinhaber
                                       auftrag.AuftraggeberIBAN,
                                       auftrag.AuftraggeberBIC,
                                       strKundendaten,
                                       auftrag.WaehrungISOCode,
                                       position.Betrag,
                                       position.Empfaengername, //Kontoinhaber
                                       position.EmpfaengerIBAN,
                                       position.EmpfaengerBIC,
                                       strReferenz,
                                       position.Mandatreferenz,
                                       position.UnterzeichnungsdatumMandat.Value,
                                       CreditorID,
                                       (SepaDirectDebitSequenceType)(cHelper.VarToInt(position.Einzugsart) + 1));
                        
                        position.ExportedToBatch = true;

                        this.protokoll.Append("Der Einzug " + auftrag.Bezeichnung + " wurde erfolgreich exportiert.\r\n");
                    }
                }

                // The Core_ or B2B_ prefix goes in front of the file name after any BIC suffix has
                // been added, for example Core_Einzüge_..._BIC.xml.
                if (!string.IsNullOrEmpty(erweiterungDateiname))
                {
                    System.IO.FileInfo fiDateiname = new System.IO.FileInfo(dateiname);
                    dateiname = System.IO.Path.Combine(fiDateiname.Directory.FullName, erweiterungDateiname + fiDateiname.Name);
                }

                var ok = false;

                ok = sepa1.ToFileRB71(dateiname);

                if (!ok)
                {
                    return ok;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports, through ExportStatusAendern, for each order not yet flagged Exportiert whether
        /// every one of its positions has ExportedToBatch set. A single position without the flag
        /// makes the reported value false. One connection serves the whole list, and it comes from
        /// Auftraege[0] even when a subset is passed.
        /// </summary>
        private void updateExportStatus(List<cSEPAUeberweisung> auftraege)
        {
            using (cConnection con = new cConnection(this.Auftraege[0].Provider, this.Auftraege[0].ConnectionString))
            {
                con.Open();

                foreach (cSEPAUeberweisung auftrag in auftraege)
                {
                    if (auftrag.Exportiert == false)
                    {
                        bool allPositionsExported = true;

                        foreach (cSEPAUeberweisungPosition position in auftrag.Positionen)
                        {
                            if (position.ExportedToBatch == false)
                            {
                                allPositionsExported = false;
                                break;
                            }
                        }

                        auftrag.ExportStatusAendern(con, allPositionsExported, auftrag.Nr);
                    }
                }
            }
        }

        /// <summary>
        /// A Guid's 16 bytes encode to 24 Base64 characters, the last two of which are padding. The
        /// first 22 characters carry all 128 bits and serve as the batch id, which can contain +
        /// and /.
        /// </summary>
        private string toShortGuid(Guid newGuid)
        {
            string encoded = Convert.ToBase64String(newGuid.ToByteArray());
            return encoded.Substring(0, 22);
        }
        #endregion

        #endregion

        #region EVENTS
        /// <summary>
        /// protokolltext is the full log, and durchfuehrungsdatum is the global date property.
        /// fehlerAufgetreten is true whenever the error count is not zero.
        /// </summary>
        public delegate void ExportProtokollDelegate(string protokolltext, DateTime? durchfuehrungsdatum, bool fehlerAufgetreten);
        public event ExportProtokollDelegate ExportProtokoll;
        #endregion
    }
}
