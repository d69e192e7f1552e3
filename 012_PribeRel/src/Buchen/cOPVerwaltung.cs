/*
 * Derives open items (receivables and payables) from the lines of a booking and either stores them
 * as new open items or settles existing ones. It writes rows into the debtor or creditor
 * open-item, history and tax-rate tables. OffenePostenVerwaltung is the entry point: it calls
 * ophinzufuegen for each debtor or creditor side of every booking line, which fills the shared
 * offeneposten list, and then dispatches each collected item. Items whose counter account is a
 * bank or cash account are treated as payments and go either to the OPAusgleich event handler or
 * to the built-in matching in opSuchenUndAusziffern. All other items go to opNeuAnlegen, as do
 * payments the built-in matching cannot place. Every query runs on the booking's connection with
 * the Transaction property, so Buchung and Transaction have to be set before the entry point runs.
 */
using QuavoLix;
using RalvaFen;


using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace PribeRel.Buchen
{
    public sealed class cOPVerwaltung
    {
        /// <summary>
        /// Signature for an external settlement handler. It receives the item, the booking and the
        /// open transaction, and returns true when settlement succeeded. It may set
        /// gutschriftOPAnlegen to ask for a new open item to be created from the same item, and it
        /// passes back the settlements it made through the list.
        /// </summary>
        public delegate bool OPAusgleichDelegate(cOffenerPosten op, cBuchung buchung, DbTransaction transaction, ref bool gutschriftOPAnlegen, ref List<cOPAusgleich> ausgeglicheneOffenePosten);
        /// <summary>
        /// Raised only by opAusziffern. With no subscriber the invocation yields false, so a
        /// payment item on that path fails the whole run.
        /// </summary>
        public event OPAusgleichDelegate OPAusgleich;

        #region OP Ausgleich Historie


        //Stapelbuchung
        internal const string OPHistorie_STAPELBUCHUNG = "Stapelbuchung";
        //Buchung
        internal const string OPHistorie_BUCHUNG = "Buchung";
        //Stornobuchung
        internal const string OPHistorie_STORNOBUCHUNG = "Stornobuchung";
        //Manuell
        internal const string OPHistorie_manuell = "manuell";
        //Gelöscht
        internal const string OPHistorie_geloescht = "gelöscht";
        //Verrechnet
        internal const string OPHistorie_verrechnet = "verrechnet";
        //Wiederhergestellt
        internal const string OPHistorie_wiederhergestellt = "wiederhergestellt";
        /// <summary>
        /// Texts for the Bezeichnung column of the open-item history. OPHistorie_STAPELBUCHUNG also
        /// serves as a column name of the history table in opNeuAnlegen, so changing its value
        /// changes which column is written.
        /// </summary>
        internal const string OPHistorie_bereinigt = "bereinigt";
        #endregion
        /// <summary>
        /// Items collected by ophinzufuegen for the current run. OffenePostenVerwaltung replaces it
        /// with a new list each time, and ophinzufuegen appends to it, so ophinzufuegen cannot run
        /// before this list exists.
        /// </summary>
        private List<cOffenerPosten> offeneposten;

        /// <summary>
        /// Booking whose lines are scanned. The constructor and the Buchung property both write
        /// this field.
        /// </summary>
        private cBuchung _buchung;

        /// <summary>
        /// Controls whether ophinzufuegen fills net and tax amounts and whether opNeuAnlegen writes
        /// tax details into the history row. It is separate from the booking's own Istversteuerung
        /// flag, which OffenePostenVerwaltung uses to choose its dispatch branch, so the caller
        /// sets both.
        /// </summary>
        public bool Istversteuerung { get; set; }

        public cBuchung Buchung { get => _buchung; set => _buchung = value; }

        /// <summary>
        /// Settlements made in the run. opAusziffern replaces it with the list returned by the
        /// event handler, while opSuchenUndAusziffern creates it on first use and appends to it.
        /// </summary>
        public List<cOPAusgleich> AusgeglicheneOffenePosten { get; set; }

        /// <summary>
        /// Passed to every command, data adapter and settlement call here, so all reads and writes
        /// of one run share this transaction.
        /// </summary>
        public DbTransaction Transaction { get; set; }

        /// <summary>
        /// Leaves the booking unset; Buchung has to be assigned before OffenePostenVerwaltung or
        /// any method reading it runs.
        /// </summary>
        public cOPVerwaltung()
        {
        }

        public cOPVerwaltung(cBuchung buchung)
        {
            _buchung = buchung;
        }

        /// <summary>
        /// Returns true when every item was handled, or when no line touches a debtor or creditor
        /// account. On the first failure it stops and returns false. error is filled only by the
        /// paths that write it.
        /// </summary>
        public bool OffenePostenVerwaltung(ref string error)
        {
            bool success = true;
            // A fresh list per run keeps items of an earlier call from being processed again.
            offeneposten = new List<cOffenerPosten>();

            // A line with debtor or creditor accounts on both sides yields two items, one per
            // side.
            foreach (cBuchungszeile bz in _buchung.Buchungszeilen)
            {
                if (bz.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || bz.Sollkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    ophinzufuegen(true, bz);
                if (bz.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto || bz.Habenkonto_Sachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                    ophinzufuegen(false, bz);
            }
            // Nothing to do when no line touches a debtor or creditor account.
            if (offeneposten.Count == 0)
                return true;
            // Without the booking's Istversteuerung flag, items of the same account may be merged.
            // With it, each item is handled on its own and payments always go to the event
            // handler.
            if (!_buchung.Istversteuerung)
            {
                if (offeneposten.Count > 1)
                {
                    // mitkurs becomes true as soon as any item's rate differs from the first
                    // item's rate. In that case every item is kept separate below.
                    bool mitkurs = false;
                    double firstkurs = offeneposten[0].Kurs;
                    foreach (cOffenerPosten op in offeneposten)
                    {
                        if (op.Kurs != firstkurs)
                        {
                            mitkurs = true;
                            break;
                        }
                    }
                    // Merging by Personenkonto: the first item of an account is kept, and later
                    // items of that account are added into it. Example: two lines for one account
                    // with Ausstand 100.00 and 50.00 at the same rate give one item with Ausstand
                    // 150.00. Sollbetrag and Habenbetrag are summed the same way, and all sums are
                    // rounded to 2 decimals.
                    List<cOffenerPosten> filteredlist = new List<cOffenerPosten>();
                    foreach (cOffenerPosten op in offeneposten)
                    {
                        cOffenerPosten vorhanden = filteredlist.FindAll(x => x.Personenkonto == op.Personenkonto).FirstOrDefault();
                        if (vorhanden == null || mitkurs)
                            filteredlist.Add(op);
                        else
                        {
                            vorhanden.Ausstand = cHelper.Round(vorhanden.Ausstand + op.Ausstand, 2);
                            vorhanden.Sollbetrag = cHelper.Round(vorhanden.Sollbetrag + op.Sollbetrag, 2);
                            vorhanden.Habenbetrag = cHelper.Round(vorhanden.Habenbetrag + op.Habenbetrag, 2);
                            // Only the first tax-rate entry of the merged item is considered. Its
                            // base is added to the kept item's entry with the same UStNr, or the
                            // entry is appended when that UStNr is new.
                            if (op.Steuersatz.Count > 0)
                            {
                                cOffenerPostenSteuersatz vop = vorhanden.Steuersatz.FindAll(x => x.UStNr == op.Steuersatz[0].UStNr).FirstOrDefault();
                                if (vop == null)
                                {
                                    if (op.Steuersatz.Count > 0)
                                        vorhanden.Steuersatz.Add(op.Steuersatz[0]);
                                }
                                else
                                    vop.Bemessungsgrundlage = cHelper.Round(vop.Bemessungsgrundlage + op.Steuersatz[0].Bemessungsgrundlage, 2);
                            }
                        }
                    }
                    // Each remaining item goes to settlement when its counter account is a bank or
                    // cash account; otherwise it is created as a new open item. SilentOPVerwaltung
                    // selects the built-in matching instead of the event handler. The loop stops
                    // at the first failure, so later items stay unprocessed.
                    foreach (cOffenerPosten op in filteredlist)
                    {
                        if (op.GegenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || op.GegenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                        {
                            if (!Buchung.SilentOPVerwaltung)
                                success = opAusziffern(op, ref error);
                            else
                                success = opSuchenUndAusziffern(op, ref error);
                        }
                        else
                            success = opNeuAnlegen(op, ref error);
                        if (!success)
                            break;
                    }
                }
                else
                {
                    // A single item follows the same dispatch, without any merging or rate check.
                    if (offeneposten[0].GegenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || offeneposten[0].GegenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                    {
                        if (!Buchung.SilentOPVerwaltung)
                            success = opAusziffern(offeneposten[0], ref error);
                        else
                            success = opSuchenUndAusziffern(offeneposten[0], ref error);
                    }
                    else
                        success = opNeuAnlegen(offeneposten[0], ref error);
                }
            }
            else
            {
                // Under the booking's Istversteuerung, items are never merged and
                // SilentOPVerwaltung is ignored: payments always go through opAusziffern.
                foreach (cOffenerPosten op in offeneposten)
                {
                    if (op.GegenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Bank || op.GegenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kasse)
                        success = opAusziffern(op, ref error);
                    else
                        success = opNeuAnlegen(op, ref error);
                    if (!success)
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// Hands settlement to the OPAusgleich handler. If the handler reports success and sets
        /// gutschriftOPAnlegen, a new open item is also created from op, and that outcome becomes
        /// the result. error is not written here, so a failing handler leaves it as it was.
        /// </summary>
        private bool opAusziffern(cOffenerPosten op, ref string error)
        {
            bool gutschriftOPAnlegen = false;

            List<cOPAusgleich> op1 = null;

            // With no subscriber the null-conditional invocation gives null, and ?? turns that
            // into false.
            bool _result = OPAusgleich?.Invoke(op, _buchung, this.Transaction, ref gutschriftOPAnlegen, ref op1) ?? false;
            if (_result)
            {
                // The handler's list replaces any earlier settlements, even when the handler
                // passes back null.
                AusgeglicheneOffenePosten = op1;
                if (gutschriftOPAnlegen)
                {
                    // The flag is reused to carry the success result of opNeuAnlegen back as the
                    // return value.
                    FAusgleich_GutschriftOPAnlegen(ref gutschriftOPAnlegen, op);
                    return gutschriftOPAnlegen;
                }
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Settles a payment item against the oldest matching open item of the same account, with
        /// no user interaction. The payment amount is the negated Ausstand. A row matches when its
        /// Ausstand equals that amount exactly, or equals it after one of the discount rates. When
        /// the account has no open items, none is outstanding, or none matches, the payment is
        /// stored as a new open item instead.
        /// </summary>
        private bool opSuchenUndAusziffern(cOffenerPosten op, ref string error)
        {
            int count = 0;
            // Any account kind other than debtor maps to the creditor tables.
            string opTable = op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto ? "Debitoren_OP" : "Kreditoren_OP";
            string sql = "";
            error = string.Empty;
            // Quick existence check on the account before the larger joined query.
            using (cCommand cmd = new cCommand("SELECT COUNT(Nr) FROM " + opTable + " WHERE Kontonummer=@Kontonummer", Buchung.Datenbank.Conn, Transaction))
            {
                cmd.Parameters.Add(new cParameter("@Kontonummer", op.Personenkonto));
                // count only decides whether to skip straight to creating a new item.
                count = cHelper.VarToInt(cmd.ExecuteScalar());
            }
            if (count == 0)
            {
                bool success = false;
                FAusgleich_GutschriftOPAnlegen(ref success, op);
                return success;
            }
            // Loads outstanding items of the account with their own discount terms and the
            // discount rates of the linked payment term. The LEFT JOINs keep items that have no
            // currency or no payment term.
            sql = "SELECT " + opTable + ".Nr, OPNummer, Belegdatum, Ausstand, Buchungstext, Belegkreis, Belegnummer, " + opTable + ".Tage1, " + opTable + ".Tage2, " + opTable + ".TageNetto, " + opTable +
                ".Skonto1, " + opTable + ".Skonto2, " + opTable + ".Zahlungszielnr, Kurs, Waehrungen.ISOCode, Zahlungsziele.Skonto1 AS ZZSkonto1, Zahlungsziele.Skonto2 AS ZZSkonto2 ";
            sql += "FROM ((" + opTable + " INNER JOIN Konten ON " + opTable + ".Kontonummer = Konten.Nr) LEFT JOIN Waehrungen ON " + opTable + ".Waehrungennr = Waehrungen.Nr) LEFT JOIN ";
            sql += " Zahlungsziele ON " + opTable + ".Zahlungszielnr = Zahlungsziele.Nr ";
            // Ordering by Belegdatum and then OPNummer makes the loop settle the oldest match
            // first.
            sql += "WHERE " + opTable + ".Kontonummer=@Kontonummer AND Ausstand<>0 AND StapelOP=@StapelOP ORDER BY Belegdatum ASC, OPNummer ASC";
            using (cCommand cmd = new cCommand(sql, Buchung.Datenbank.Conn, Transaction))
            {
                cmd.Parameters.Add(new cParameter("@Kontonummer", op.Personenkonto));
                // Batch open items are excluded from matching.
                cmd.Parameters.Add(new cParameter("@StapelOP", false));
                using (cDataAdapter da = new cDataAdapter(cmd))
                {
                    using (DataSet ds = new DataSet())
                    {
                        da.Fill(ds);
                        // Items exist for the account but none is outstanding outside batches, so
                        // the payment becomes a new item.
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            bool success = false;
                            FAusgleich_GutschriftOPAnlegen(ref success, op);
                            return success;
                        }
                        // A customer payment, credited to the debtor, has a negative Ausstand, so
                        // negating it gives a positive amount comparable with the stored Ausstand.
                        // Example: Ausstand -98.00 gives zahlbetrag 98.00.
                        double zahlbetrag = cHelper.Round(op.Ausstand * -1.0, 2);
                        double skonto = 0.0;
                        bool found = false;
                        // Rows are tested in date order. Within one row the tests run in this
                        // order: exact, Skonto1, Skonto2, then the payment term's two rates. The
                        // first hit fixes skonto.
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            double ausstand = cHelper.VarToDbl(dr["Ausstand"]);
                            // Exact match: the payment covers the item in full with no discount.
                            if (cHelper.Round(zahlbetrag - ausstand, 2) == 0.0)
                            {
                                skonto = 0.0;
                                found = true;
                            }
                            // First discount tier of the item itself, used only when both Skonto1
                            // and Tage1 are set. A match means zahlbetrag equals ausstand minus
                            // Skonto1 percent. Example: ausstand 100.00 and Skonto1 2 give 100.00
                            // - (98.00 + 2.00) = 0, so a payment of 98.00 matches and skonto
                            // becomes 2.00.
                            if (!found && (cHelper.VarToDbl(dr["Skonto1"]) != 0.0 && cHelper.VarToInt(dr["Tage1"]) != 0) && cHelper.Round(ausstand - (zahlbetrag + ausstand / 100.0 * cHelper.VarToDbl(dr["Skonto1"])), 2) == 0.0)
                            {
                                skonto = cHelper.Round(ausstand / 100.0 * cHelper.VarToDbl(dr["Skonto1"]), 2);
                                found = true;
                            }
                            // Second tier, with the same rule using Skonto2 and Tage2; reached
                            // only when no earlier test matched.
                            if (!found && (cHelper.VarToDbl(dr["Skonto2"]) != 0.0 && cHelper.VarToInt(dr["Tage2"]) != 0) && cHelper.Round(ausstand - (zahlbetrag + ausstand / 100.0 * cHelper.VarToDbl(dr["Skonto2"])), 2) == 0.0)
                            {
                                skonto = cHelper.Round(ausstand / 100.0 * cHelper.VarToDbl(dr["Skonto2"]), 2);
                                found = true;
                            }
                            // Fallback to the discount rates of the linked payment term. These
                            // tiers check only the rate, not a day count.
                            if (!found && cHelper.VarToInt(dr["Zahlungszielnr"]) != 0)
                            {
                                if (!found && cHelper.VarToDbl(dr["ZZSkonto1"]) != 0.0 && cHelper.Round(ausstand - (zahlbetrag + ausstand / 100.0 * cHelper.VarToDbl(dr["ZZSkonto1"])), 2) == 0.0)
                                {
                                    skonto = cHelper.Round(ausstand / 100.0 * cHelper.VarToDbl(dr["ZZSkonto1"]), 2);
                                    found = true;
                                }
                                if (!found && cHelper.VarToDbl(dr["ZZSkonto2"]) != 0.0 && cHelper.Round(ausstand - (zahlbetrag + ausstand / 100.0 * cHelper.VarToDbl(dr["ZZSkonto2"])), 2) == 0.0)
                                {
                                    skonto = cHelper.Round(ausstand / 100.0 * cHelper.VarToDbl(dr["ZZSkonto2"]), 2);
                                    found = true;
                                }
                            }
                            // found is never reset, but the method returns inside this block, so
                            // only the first matching row is settled.
                            if (found)
                            {
                                // Builds a settlement that clears the row in full: AusstandNeu is
                                // 0 and the paid amount is zahlbetrag, all in the row's currency.
                                var ausgleich = new cOPAusgleich();
                                ausgleich.Verbuchen = true;
                                ausgleich.OPAusgleichTyp = op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto ? cOPAusgleich.enOPAusgleichTyp.Kreditoren : cOPAusgleich.enOPAusgleichTyp.Debitoren;
                                ausgleich.Stapelbuchung = Buchung.Stapelbuchung;
                                ausgleich.OPNr = cHelper.VarToInt(dr["Nr"]);
                                ausgleich.OPNummer = cHelper.VarToString(dr["OPNummer"]);
                                ausgleich.Belegdatum = cHelper.VarToDate(dr["Belegdatum"]);
                                ausgleich.BuchungNr = cHelper.VarToInt(Buchung.Nr);
                                ausgleich.BuchungBelegdatum = cHelper.VarToDate(Buchung.Belegdatum);
                                // The old Ausstand is kept in both Ausstand and AusstandAlt for
                                // the settlement record, while the new one is 0.
                                ausgleich.Ausstand = cHelper.VarToDbl(dr["Ausstand"]);
                                ausgleich.AusstandAlt = cHelper.VarToDbl(dr["Ausstand"]);
                                ausgleich.AusstandNeu = 0.0;
                                ausgleich.Zahlbetrag = zahlbetrag;
                                ausgleich.AusstandWaehrung = cHelper.VarToString(dr["ISOCode"]);
                                ausgleich.ZahlbetragWaehrung = ausgleich.AusstandWaehrung;
                                // Skonto is booked only when a discount tier matched. An exact
                                // match leaves Skontobetrag and SkontoBuchen untouched.
                                if (skonto != 0.0)
                                {
                                    ausgleich.Skontobetrag = skonto;
                                    ausgleich.SkontoBuchen = true;
                                }
                                ausgleich.SkontobetragWaehrung = ausgleich.AusstandWaehrung;
                                ausgleich.AusstandNeuWaehrung = ausgleich.AusstandWaehrung;
                                ausgleich.Kurs = cHelper.VarToDbl(dr["Kurs"]);
                                // Items without a currency link get no ISOCode from the LEFT JOIN,
                                // so all four currency fields default to EUR.
                                if (string.IsNullOrEmpty(ausgleich.AusstandWaehrung))
                                {
                                    ausgleich.AusstandWaehrung = "EUR";
                                    ausgleich.ZahlbetragWaehrung = "EUR";
                                    ausgleich.SkontobetragWaehrung = "EUR";
                                    ausgleich.AusstandNeuWaehrung = "EUR";
                                }
                                ausgleich.Buchungstext = cHelper.VarToString(dr["Buchungstext"]);
                                ausgleich.Belegkreis = cHelper.VarToString(dr["Belegkreis"]);
                                ausgleich.Belegnummer = cHelper.VarToString(dr["Belegnummer"]);
                                ausgleich.SystembenutzerBezeichnung = Buchung.Systembenutzer;
                                ausgleich.Personenkonto = op.Personenkonto;
                                ausgleich.Buchung = Buchung;
                                string opAusgleichMsg = string.Empty;
                                // The discount booking is created before the settlement itself. If
                                // it fails, the method returns false with its message and
                                // OPAusgleich is not called.
                                if (cHelper.VarToBool(ausgleich.SkontoBuchen) && cHelper.VarToDbl(ausgleich.Skontobetrag) != 0.0)
                                {
                                    string msg = string.Empty;
                                    if (!ausgleich.SkontobuchungErstellen(this.Transaction, ausgleich.Kurs, op.Waehrungennr, ref msg))
                                    {
                                        error = msg;
                                        return false;
                                    }
                                }
                                // Writes the settlement. Only a successful one is added to
                                // AusgeglicheneOffenePosten, which is created on first use. Its
                                // message becomes error in both cases.
                                bool r = ausgleich.OPAusgleich(Buchung.Datenbank, this.Transaction, ref opAusgleichMsg);
                                if (r)
                                {
                                    if (this.AusgeglicheneOffenePosten == null)
                                        this.AusgeglicheneOffenePosten = new List<cOPAusgleich>();
                                    this.AusgeglicheneOffenePosten.Add(ausgleich);
                                }
                                error = opAusgleichMsg;
                                return r;
                            }
                        }
                        // No row matched, so the payment is kept as a new open item.
                        if (!found)
                        {
                            bool success = false;
                            FAusgleich_GutschriftOPAnlegen(ref success, op);
                            return success;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps opNeuAnlegen for the settlement paths: success receives its result, while its
        /// error text is dropped.
        /// </summary>
        private void FAusgleich_GutschriftOPAnlegen(ref bool success, cOffenerPosten op)
        {
            string error = string.Empty;
            success = opNeuAnlegen(op, ref error);
        }

        /// <summary>
        /// Inserts one open item, with its history row and tax-rate rows, into the debtor or
        /// creditor tables chosen by the item's account kind. Rows are added through
        /// command-builder inserts within the current Transaction. Any exception returns false with
        /// its message in error.
        /// </summary>
        public bool opNeuAnlegen(cOffenerPosten op, ref string error)
        {

            try
            {
                string tableop = op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto ? "Debitoren_OP" : "Kreditoren_OP";
                string tablehistorie = op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto ? "Debitoren_OP_Historie" : "Kreditoren_OP_Historie";
                string tablesteuer = op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto ? "Debitoren_OP_Steuersaetze" : "Kreditoren_OP_Steuersaetze";
                // nr is shared by all three inserts: it is the Nr of the item, the OPNr of the
                // history row and the OPNummer of each tax-rate row.
                int nr = -1;

                // Höchste Nr Suchen
                nr = hoechsteOPNummer(tableop, _buchung.Datenbank);
                // OP Satz anlegen
                string sql = string.Empty;
                // The query only supplies the table schema for the command builder. Under Access,
                // WHERE TRUE=FALSE returns no rows. Other providers load at most one existing row,
                // which stays unchanged, so Update inserts only the new row.
                if (_buchung.Datenbank.Conn.Provider == cConnection.enProvider.Access)
                    sql = "SELECT * FROM " + tableop + " WHERE TRUE=FALSE";
                else
                    sql = "SELECT TOP 1 * FROM " + tableop;
                using (cCommand cmd = new cCommand(sql, _buchung.Datenbank.Conn, this.Transaction))
                {
                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        using (cCommandBuilder cb = new cCommandBuilder(da))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                da.Fill(ds);
                                DataRow dr = ds.Tables[0].NewRow();
                                dr["Nr"] = nr;
                                dr["Kontonummer"] = op.Personenkonto;
                                // Payment term and currency are written only when set to a
                                // positive number; otherwise the new row leaves those columns
                                // unset.
                                if (cHelper.VarToInt(op.Zahlungszielnr) > 0)
                                    dr["Zahlungszielnr"] = op.Zahlungszielnr;
                                if (cHelper.VarToInt(op.Waehrungennr) > 0)
                                    dr["Waehrungennr"] = op.Waehrungennr;
                                dr["Belegdatum"] = op.BuchungDatum;
                                // Valutadatum wird nur übergeben, wenn vorhanden
                                if (op.Valutadatum != null)
                                    dr["Valutadatum"] = op.Valutadatum;
                                dr["Belegkreis"] = op.Belegkreis;
                                dr["Belegnummer"] = op.Belegnummer;
                                dr["OPNummer"] = op.OPNummer;
                                dr["Buchungstext"] = op.Buchungstext;
                                dr["Sollbetrag"] = op.Sollbetrag;
                                dr["Habenbetrag"] = op.Habenbetrag;
                                dr["Ausstand"] = op.Ausstand;
                                dr["Kurs"] = op.Kurs;
                                dr["Tage1"] = cHelper.VarToInt(op.Tage1);
                                dr["Skonto1"] = cHelper.VarToDbl(op.Skonto1);
                                dr["Tage2"] = cHelper.VarToInt(op.Tage2);
                                dr["Skonto2"] = cHelper.VarToDbl(op.Skonto2);
                                dr["TageNetto"] = cHelper.VarToInt(op.TageNetto);
                                // Dunning level, last dunning date and dunning block are written
                                // only for debtor items.
                                if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                                {
                                    dr["Mahnstufe"] = cHelper.VarToInt(op.Mahnstufe);
                                    if (op.ZuletztGemahnt != null)
                                        dr["zuletzt_gemahnt"] = op.ZuletztGemahnt.Value;
                                    dr["OPMahnsperre"] = op.Mahnsperre;
                                }
                                dr["StapelOP"] = op.StapelOP;
                                dr["Anzahlung"] = op.Anzahlung;
                                // Due date comes from faelligkeitErrechnen, which reads the
                                // payment term within the same transaction.
                                dr["Faelligkeit"] = faelligkeitErrechnen(op, _buchung.Datenbank);
                                dr["geaendert_von"] = _buchung.Systembenutzer;
                                // Uses the booking's change time when it has one, otherwise the
                                // current time.
                                dr["geaendert_am"] = _buchung.Geaendert_Am != null ? _buchung.Geaendert_Am.Value : DateTime.Now;
                                // Mandant is filled from the database object only on SQL Server.
                                if (_buchung.Datenbank.Conn.Provider == cConnection.enProvider.SQLServer)
                                    dr["Mandant"] = _buchung.Datenbank.Mandant;
                                ds.Tables[0].Rows.Add(dr);
                                da.Update(ds);
                            }
                        }
                    }
                }
                // History Satz
                if (_buchung.Datenbank.Conn.Provider == cConnection.enProvider.Access)
                    sql = "SELECT * FROM " + tablehistorie + " WHERE TRUE=FALSE";
                else
                    sql = "SELECT TOP 1 * FROM " + tablehistorie;

                using (cCommand cmd = new cCommand(sql, _buchung.Datenbank.Conn, this.Transaction))
                {
                    using (cDataAdapter da = new cDataAdapter(cmd))
                    {
                        // This builder quotes identifiers with square brackets.
                        using (cCommandBuilder cb = new cCommandBuilder(da, "[", "]"))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                da.Fill(ds);
                                DataRow dr = ds.Tables[0].NewRow();
                                // The first history entry of a new item always has Position 1, and
                                // its Aenderung_Ausstand is the full Ausstand.
                                dr["OPNr"] = nr;
                                dr["Position"] = 1;
                                dr[OPHistorie_STAPELBUCHUNG] = op.StapelOP;
                                dr["Buchung_Nummer"] = _buchung.Nr;
                                dr["Buchung_Datum"] = op.BuchungDatum;
                                dr["Aenderung_Ausstand"] = op.Ausstand;
                                // The change date is the value date when there is one, otherwise
                                // the booking date.
                                if (op.Valutadatum == null)
                                    dr["Aenderung_Datum"] = op.BuchungDatum;
                                else
                                    dr["Aenderung_Datum"] = op.Valutadatum.Value;
                                // Bezeichnung marks whether the item came from a batch booking or
                                // a normal one.
                                dr["Bezeichnung"] = _buchung.Stapelbuchung ? OPHistorie_STAPELBUCHUNG : OPHistorie_BUCHUNG;
                                dr["Zahlung"] = false;
                                // With this instance's Istversteuerung flag set, the history keeps
                                // the counter account, net, tax and the first tax rate, with
                                // discount 0. Otherwise these columns are written as DBNull.
                                if (Istversteuerung)
                                {
                                    dr["KontoNr"] = op.Gegenkonto;
                                    dr["Nettobetrag"] = op.Nettobetrag;
                                    dr["Steuerbetrag"] = op.Steuerbetrag;
                                    dr["Skontobetrag"] = 0;
                                    if (op.Steuersatz.Count > 0)
                                        dr["Umsatzsteuersatz"] = op.Steuersatz[0].Steuersatz;
                                    else
                                        dr["Umsatzsteuersatz"] = 0;
                                    if (op.Zahlung != null)
                                        dr["Zahlung"] = op.Zahlung.Value;
                                }
                                else
                                {
                                    dr["KontoNr"] = DBNull.Value;
                                    dr["Nettobetrag"] = DBNull.Value;
                                    dr["Steuerbetrag"] = DBNull.Value;
                                    dr["Skontobetrag"] = DBNull.Value;
                                    dr["Umsatzsteuersatz"] = DBNull.Value;
                                }
                                ds.Tables[0].Rows.Add(dr);
                                da.Update(ds);
                            }
                        }
                    }
                }
                // Steuersätze
                if (op.Steuersatz != null && op.Steuersatz.Count > 0)
                {
                    if (_buchung.Datenbank.Conn.Provider == cConnection.enProvider.Access)
                        sql = "SELECT * FROM " + tablesteuer + " WHERE TRUE=FALSE";
                    else
                        sql = "SELECT TOP 1 * FROM " + tablesteuer;

                    using (cCommand cmd = new cCommand(sql, _buchung.Datenbank.Conn, this.Transaction))
                    {
                        using (cDataAdapter da = new cDataAdapter(cmd))
                        {
                            using (cCommandBuilder cb = new cCommandBuilder(da))
                            {
                                using (DataSet ds = new DataSet())
                                {
                                    da.Fill(ds);
                                    int index = 1;
                                    foreach (cOffenerPostenSteuersatz ops in op.Steuersatz)
                                    {
                                        DataRow dr = ds.Tables[0].NewRow();
                                        // The rows of this loop are saved only by the single
                                        // Update after it, so the value from
                                        // ErmittleMaxNrZuTabelle cannot count them. Adding index
                                        // keeps the new Nr values apart within the batch, e.g. the
                                        // value plus 1, then plus 2.
                                        dr["Nr"] = cHelper.ErmittleMaxNrZuTabelle(_buchung.Datenbank.Conn, tablesteuer, "Nr", this.Transaction) + index;
                                        // OPNummer here holds the internal Nr of the new item, not
                                        // op.OPNummer.
                                        dr["OPNummer"] = nr;
                                        dr["UStNummer"] = ops.UStNr;
                                        dr["Bemessungsgrundlage"] = ops.Bemessungsgrundlage;
                                        ds.Tables[0].Rows.Add(dr);
                                        index += 1;
                                    }
                                    da.Update(ds);
                                }
                            }
                        }
                    }
                }
                error = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends one line to the booking that moves the tax share of the item's Ausstand between
        /// a not-yet-due tax account and istversteuerungSteuerkonto. Any exception returns false
        /// with its message in msg.
        /// </summary>
        public bool IstversteuerungSteuerUmbuchungErstellen(cOffenerPosten op, double istversteuerungSatz, int istversteuerungSteuerkonto, DbTransaction trans, ref string msg)
        {
            try
            {
                // A rate of 0 means there is no tax to move: nothing is added and the call
                // succeeds.
                if (istversteuerungSatz == 0)
                {
                    msg = string.Empty;
                    return true;
                }
                // The amount uses the absolute Ausstand; the sign only decides the direction of
                // the entry below.
                double ausstand = Math.Abs(cHelper.VarToDbl(op.Ausstand));
                cBuchungszeile bz = new cBuchungszeile();
                bz.Transaction = trans;
                bz.oesterreich = Buchung.Oesterreich;
                // Belegdatum, Belegkreis and Belegnummer come from the booking's first line, so
                // the booking needs at least one line.
                bz.Belegdatum = Buchung.Buchungszeilen[0].Belegdatum;
                bz.Belegkreis = Buchung.Buchungszeilen[0].Belegkreis;
                bz.Belegnummer = Buchung.Buchungszeilen[0].Belegnummer;
                // Tax share contained in a gross amount. Example: 119.00 at a rate of 19 gives
                // 119.00 - 119.00 / 1.19 = 19.00.
                bz.Buchungsbetrag = cHelper.Round(ausstand - ausstand / (1 + istversteuerungSatz / 100), 2);
                string bt = string.Empty;
                if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                    bt = "Umbuchung USt";
                else
                    bt = "Umbuchung VSt";
                if (!string.IsNullOrEmpty(Buchung.Buchungszeilen[0].Buchungstext))
                    bt += " " + Buchung.Buchungszeilen[0].Buchungstext;
                // The text is cut to 255 characters.
                if (bt.Length > 255)
                    bt = bt.Substring(0, 255);
                bz.Buchungstext = bt;
                bz.datenbank = Buchung.Datenbank;
                bz.EARechnung = false;
                bz.EBBuchung = false;
                // For a debtor, a negative Ausstand debits UmsatzsteuerNichtFaellig and credits
                // the tax account, and a positive one does the reverse. Creditor items use
                // VorsteuerNichtFaellig with the opposite pairing.
                if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                {
                    if (op.Ausstand < 0)
                    {
                        bz.Sollkonto_Nr = cPflichtkonten.UmsatzsteuerNichtFaellig;
                        bz.Habenkonto_Nr = istversteuerungSteuerkonto;
                    }
                    else
                    {
                        bz.Sollkonto_Nr = istversteuerungSteuerkonto;
                        bz.Habenkonto_Nr = cPflichtkonten.UmsatzsteuerNichtFaellig;
                    }
                }
                else
                {
                    if (op.Ausstand < 0)
                    {
                        bz.Sollkonto_Nr = istversteuerungSteuerkonto;
                        bz.Habenkonto_Nr = cPflichtkonten.VorsteuerNichtFaellig;
                    }
                    else
                    {
                        bz.Sollkonto_Nr = cPflichtkonten.VorsteuerNichtFaellig;
                        bz.Habenkonto_Nr = istversteuerungSteuerkonto;
                    }
                }
                // The line is only appended to the booking's lines; this method itself runs no
                // query.
                Buchung.Buchungszeilen.Add(bz);
                msg = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The due date is the value date, or the booking date when there is none, plus the net
        /// days of the linked payment term, or of the item itself when no term is set. Example: a
        /// term with TageNetto 30 puts the due date 30 days after the value date. Any exception
        /// returns the booking date.
        /// </summary>
        private DateTime faelligkeitErrechnen(cOffenerPosten op, SMSDatenbank db)
        {
            try
            {
                int tageNetto = 0;
                // A payment term takes precedence over the item's own TageNetto.
                if (cHelper.VarToInt(op.Zahlungszielnr) != 0)
                {
                    using (cCommand cmd = new cCommand("SELECT TageNetto FROM Zahlungsziele WHERE Nr=@Nr", db.Conn, this.Transaction))
                    {
                        cmd.Parameters.Add(new cParameter("@Nr", op.Zahlungszielnr));
                        tageNetto = cHelper.VarToInt(cmd.ExecuteScalar());
                    }
                }
                else
                    tageNetto = cHelper.VarToInt(op.TageNetto);
                DateTime? x;
                if (op.Valutadatum != null)
                    x = op.Valutadatum.Value.AddDays(tageNetto);
                else
                    x = op.BuchungDatum.AddDays(tageNetto);
                return x.Value;
            }
            catch
            {
                return op.BuchungDatum;
            }
        }

        /// <summary>
        /// Next free Nr, computed as MAX(Nr)+1 of the given table. A converted result of 0 becomes
        /// 1, so numbering starts at 1.
        /// </summary>
        private int hoechsteOPNummer(string tabelle, SMSDatenbank db)
        {
            int result = 0;
            using (cCommand cmd = new cCommand("SELECT MAX(Nr)+1 FROM " + tabelle, db.Conn, this.Transaction))
            {
                result = cHelper.VarToInt(cmd.ExecuteScalar());
            }
            if (result == 0)
                result = 1;
            return result;
        }

        /// <summary>
        /// Builds one open item from one side of a booking line and appends it to offeneposten.
        /// sollkonto true takes the debit account as Personenkonto and the credit account as
        /// Gegenkonto; false takes the reverse. It reads the account's currency, payment terms and
        /// dunning block, and the tax number of the counter account, from the database.
        /// </summary>
        internal void ophinzufuegen(bool sollkonto, cBuchungszeile buchungszeile)
        {
            cOffenerPosten op = new cOffenerPosten();
            op.Steuersatz = new List<cOffenerPostenSteuersatz>();
            cOffenerPostenSteuersatz ss = null;
            double back = 0.0;
            int kontonr = cHelper.VarToInt(sollkonto ? buchungszeile.Sollkonto_Nr : buchungszeile.Habenkonto_Nr);
            op.BuchungNr = cHelper.VarToInt(_buchung.Nr);
            op.BuchungDatum = buchungszeile.Belegdatum;
            op.StapelOP = _buchung.Stapelbuchung;
            op.Personenkonto = kontonr;
            if (sollkonto)
            {
                op.PersonenkontoSachkontoart = buchungszeile.Sollkonto_Sachkontoart;
                op.Gegenkonto = cHelper.VarToInt(buchungszeile.Habenkonto_Nr);
                op.GegenkontoSachkontoart = buchungszeile.Habenkonto_Sachkontoart;
            }
            else
            {
                op.PersonenkontoSachkontoart = buchungszeile.Habenkonto_Sachkontoart;
                op.Gegenkonto = cHelper.VarToInt(buchungszeile.Sollkonto_Nr);
                op.GegenkontoSachkontoart = buchungszeile.Sollkonto_Sachkontoart;
            }
            op.Belegkreis = buchungszeile.Belegkreis;
            op.Belegnummer = buchungszeile.Belegnummer;
            op.OPNummer = buchungszeile.OPNummer;
            op.Buchungstext = buchungszeile.Buchungstext;
            int wNr = waehrungenNrPersonenkonto(op.Personenkonto, _buchung.Datenbank);
            // Base amounts and EUR are used when the line has no rate or the account has no
            // currency. Otherwise the second amount set (_2) and the account's currency are used.
            if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
            {
                if (sollkonto)
                {
                    op.Sollbetrag = buchungszeile.Sollbetrag;
                    op.Habenbetrag = 0.0;
                }
                else
                {
                    op.Sollbetrag = 0.0;
                    op.Habenbetrag = buchungszeile.Habenbetrag;
                }
                op.WaehrungISOCode = "EUR";
            }
            else
            {
                if (sollkonto)
                {
                    op.Sollbetrag = buchungszeile.Sollbetrag_2;
                    op.Habenbetrag = 0.0;
                }
                else
                {
                    op.Sollbetrag = 0.0;
                    op.Habenbetrag = buchungszeile.Habenbetrag_2;
                }
                op.Waehrungennr = wNr;
                if (cHelper.VarToInt(op.Waehrungennr) > 0)
                    op.WaehrungISOCode = waehrungISOCode(cHelper.VarToInt(op.Waehrungennr), _buchung.Datenbank);
                else
                    op.WaehrungISOCode = "EUR";
            }
            // Sign of Ausstand: the debit side of a debtor and the credit side of a creditor give
            // a positive value, and the opposite sides give a negative one. Example: 119.00
            // debited to a debtor gives +119.00, while a payment of 119.00 credited to that debtor
            // gives -119.00.
            if (sollkonto)
            {
                if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                {
                    if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
                        back = buchungszeile.Sollbetrag;
                    else
                        back = buchungszeile.Sollbetrag_2;
                }
                else
                {
                    if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
                        back = buchungszeile.Sollbetrag * -1.0;
                    else
                        back = buchungszeile.Sollbetrag_2 * -1.0;
                }
                // With this instance's Istversteuerung set, net and tax come from the counter side
                // of the line and take the sign of Ausstand.
                if (Istversteuerung)
                {
                    if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
                    {
                        op.Nettobetrag = cHelper.Round(buchungszeile.Habenbetrag * (back < 0.0 ? -1 : 1), 2);
                        op.Steuerbetrag = cHelper.Round(buchungszeile.Umsatzsteuer * (back < 0.0 ? -1 : 1), 2);
                    }
                    else
                    {
                        op.Nettobetrag = cHelper.Round(buchungszeile.Habenbetrag_2 * (back < 0.0 ? -1 : 1), 2);
                        op.Steuerbetrag = cHelper.Round(buchungszeile.Umsatzsteuer_2 * (back < 0.0 ? -1 : 1), 2);
                    }
                }
            }
            else
            {
                if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Kreditorenkonto)
                {
                    if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
                        back = buchungszeile.Habenbetrag;
                    else
                        back = buchungszeile.Habenbetrag_2;
                }
                else
                {
                    if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
                        back = buchungszeile.Habenbetrag * -1.0;
                    else
                        back = buchungszeile.Habenbetrag_2 * -1.0;
                }
                // On the credit side, the tax comes from Umsatzsteuer for debtors and from
                // Vorsteuer for all other accounts.
                if (Istversteuerung)
                {
                    if (cHelper.VarToDbl(buchungszeile.Kurs) == 0.0 || wNr == 0)
                    {
                        op.Nettobetrag = cHelper.Round(buchungszeile.Sollbetrag * (back < 0.0 ? -1 : 1), 2);
                        if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                            op.Steuerbetrag = cHelper.Round(buchungszeile.Umsatzsteuer * (back < 0.0 ? -1 : 1), 2);
                        else
                            op.Steuerbetrag = cHelper.Round(buchungszeile.Vorsteuer * (back < 0.0 ? -1 : 1), 2);
                    }
                    else
                    {
                        op.Nettobetrag = cHelper.Round(buchungszeile.Sollbetrag_2 * (back < 0.0 ? -1 : 1), 2);
                        if (op.PersonenkontoSachkontoart == SMST_Win1AFiBu.EnumKONTO_SAKO_ART.KONTO_SAKO_ART_Debitorenkonto)
                            op.Steuerbetrag = cHelper.Round(buchungszeile.Umsatzsteuer_2 * (back < 0.0 ? -1 : 1), 2);
                        else
                            op.Steuerbetrag = cHelper.Round(buchungszeile.Vorsteuer_2 * (back < 0.0 ? -1 : 1), 2);
                    }
                }
            }
            op.Ausstand = back;
            op.Valutadatum = buchungszeile.Valutadatum;
            // Payment terms come from the line when ZZ_gesetzt is set, otherwise from the account
            // record.
            if (buchungszeile.ZZ_gesetzt)
            {
                op.Tage1 = buchungszeile.Tage1;
                op.Skonto1 = buchungszeile.Skonto1;
                op.Tage2 = buchungszeile.Tage2;
                op.Skonto2 = buchungszeile.Skonto2;
                op.TageNetto = buchungszeile.TageNetto;
                op.Zahlungszielnr = buchungszeile.Zahlungszielnr;
            }
            else
            {
                int tage1a = 0;
                double skonto1a = 0.0;
                int tage2a = 0;
                double skonto2a = 0.0;
                int tagenettoa = 0;
                int zahlungszielnra = 0;
                zahlungszielinformationenAusPersonenkonto(op.Personenkonto, buchungszeile.datenbank, ref tage1a, ref skonto1a, ref tage2a, ref skonto2a, ref tagenettoa, ref zahlungszielnra);
                op.Tage1 = tage1a;
                op.Skonto1 = skonto1a;
                op.Tage2 = tage2a;
                op.Skonto2 = skonto2a;
                op.TageNetto = tagenettoa;
                op.Zahlungszielnr = zahlungszielnra;
            }
            // The dunning block is read only when a payment term is set. It comes from the term
            // linked on the account, not from op.Zahlungszielnr.
            if (op.Zahlungszielnr != null && cHelper.VarToInt(op.Zahlungszielnr) > 0)
                op.Mahnsperre = mahnsperreAusZahlungsziel(op.Personenkonto, _buchung.Datenbank);
            op.Kurs = cHelper.VarToDbl(buchungszeile.Kurs);
            op.Anzahlung = buchungszeile.Anzahlung;
            // A tax-rate entry is made only when the counter account is of type Umsatzsteuer,
            // nicht_steuerbar or Vorsteuer_teilabzugsfaehig. Its base is the counter side's amount
            // in base currency.
            if (sollkonto)
            {
                if (buchungszeile.Habenkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer || buchungszeile.Habenkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar ||
                    buchungszeile.Habenkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig)
                {
                    ss = new cOffenerPostenSteuersatz();
                    ss.UStNr = uStNummer(cHelper.VarToInt(buchungszeile.Habenkonto_Nr), _buchung.Datenbank);
                    ss.Bemessungsgrundlage = buchungszeile.Habenbetrag;
                    ss.Steuersatz = buchungszeile.Umsatzsteuersatz;
                }
            }
            else
            {
                if (buchungszeile.Sollkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Umsatzsteuer || buchungszeile.Sollkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_nicht_steuerbar ||
                    buchungszeile.Sollkonto_Typ == SMST_Win1AFiBu.EnumKONTO_TYP.KONTO_TYP_Vorsteuer_teilabzugsfaehig)
                {
                    ss = new cOffenerPostenSteuersatz();
                    ss.UStNr = uStNummer(cHelper.VarToInt(buchungszeile.Sollkonto_Nr), _buchung.Datenbank);
                    ss.Bemessungsgrundlage = buchungszeile.Sollbetrag;
                    ss.Steuersatz = buchungszeile.Umsatzsteuersatz;
                }
            }
            if (ss != null)
                op.Steuersatz.Add(ss);
            // A missing rate becomes 1 only after the currency choice above, so the rate
            // comparison in OffenePostenVerwaltung sees lines without a rate as rate 1.
            if (op.Kurs == 0.0)
                op.Kurs = 1;
            offeneposten.Add(op);
        }

        /// <summary>
        /// Reads the payment terms stored on the account. When the account row is missing, the ref
        /// values are left as passed in, which ophinzufuegen sets to zero.
        /// </summary>
        private void zahlungszielinformationenAusPersonenkonto(int personenkonto, SMSDatenbank db, ref int tage1, ref double skonto1, ref int tage2, ref double skonto2, ref int tagenetto, ref int zahlungszielnr)
        {
            using (cCommand cmd = new cCommand("SELECT Tage1, Skonto1, Tage2, Skonto2, TageNetto, Zahlungszielnr FROM Konten WHERE Nr=@Nr", db.Conn, this.Transaction))
            {
                cmd.Parameters.Add(new cParameter("@Nr", personenkonto));
                // The reader is closed explicitly before the command is disposed.
                DbDataReader dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    tage1 = cHelper.VarToInt(dr["Tage1"]);
                    skonto1 = cHelper.VarToDbl(dr["Skonto1"]);
                    tage2 = cHelper.VarToInt(dr["Tage2"]);
                    skonto2 = cHelper.VarToDbl(dr["Skonto2"]);
                    tagenetto = cHelper.VarToInt(dr["TageNetto"]);
                    zahlungszielnr = cHelper.VarToInt(dr["Zahlungszielnr"]);
                }
                dr.Close();
            }
        }

        /// <summary>
        /// Reads the Mahnsperre flag of the payment term the account points to.
        /// </summary>
        private bool mahnsperreAusZahlungsziel(int kontonr, SMSDatenbank db)
        {
            using (cCommand cmd = new cCommand("SELECT Zahlungsziele.Mahnsperre FROM Zahlungsziele INNER JOIN Konten ON(Zahlungsziele.Nr = Konten.Zahlungszielnr) AND(Zahlungsziele.Nr = Konten.Zahlungszielnr) WHERE Konten.Nr=@KontoNr", db.Conn, this.Transaction))
            {
                cmd.Parameters.Add(new cParameter("@KontoNr", kontonr));
                return cHelper.VarToBool(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Currency number stored on the account. In ophinzufuegen, a value of 0 selects the
        /// base-currency path.
        /// </summary>
        private int waehrungenNrPersonenkonto(int kontonr, SMSDatenbank db)
        {
            using (cCommand cmd = new cCommand("SELECT Waehrungennr FROM Konten WHERE Nr=@Nr", db.Conn, this.Transaction))
            {
                cmd.Parameters.Add(new cParameter("@Nr", kontonr));
                return cHelper.VarToInt(cmd.ExecuteScalar());
            }
        }
        /// <summary>
        /// ISO code for a currency number; ophinzufuegen stores it as the item's currency.
        /// </summary>
        private string waehrungISOCode(int waehrungennr, SMSDatenbank db)
        {
            using (cCommand cmd = new cCommand("SELECT ISOCode FROM Waehrungen WHERE Nr=@Nr", db.Conn, this.Transaction))
            {
                cmd.Parameters.Add(new cParameter("@Nr", waehrungennr));
                return cHelper.VarToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Number of the USt record referenced by the account. It is used as the UStNr of tax-rate
        /// entries and as the merge key for those entries in OffenePostenVerwaltung.
        /// </summary>
        private int uStNummer(int kontonr, SMSDatenbank db)
        {
            using (cCommand cmd = new cCommand("SELECT USt.Nr FROM USt, Konten where USt.nr = Konten.USt AND Konten.Nr = @KontoNr", db.Conn, this.Transaction))
            {
                cmd.Parameters.Add(new cParameter("@KontoNr", kontonr));
                return cHelper.VarToInt(cmd.ExecuteScalar());
            }
        }

    }
}
